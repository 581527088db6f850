/*
 * While the swimming duck moves, scrolls an obstacle group left by the duck's speed. Once it is 5
 * units past the left camera edge, it moves 33 units right and shows a newly chosen random child.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class ObstacleCode : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            ChangeToRandomObstacle();
        }

        // Update is called once per frame

        public SwimmingDuck dc;
        public GameObject[] ob;
        void Update()
        {
            if (dc.go)
            {
                transform.MoveX(-dc.speed);
                if (transform.position.x < CameraFinder.main.BottomLeft().x - 5)
                {
                    transform.MoveX(33f);
                    ChangeToRandomObstacle();
                }
            }
        }
        void ChangeToRandomObstacle()
        {
            // Picks an index from 0 to 5, and every child except the one at that index is
            // deactivated.
            int i = Mathf.FloorToInt(Random.value * 6);
            for (int j = 0; j < ob.Length; j++)
            {
                if (j == i)
                {
                    ob[j].SetActive(true);
                }
                else
                {
                    ob[j].SetActive(false);
                }
            }
        }

    }

}
