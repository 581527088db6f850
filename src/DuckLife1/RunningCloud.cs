using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class RunningCloud : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        
        public RunningDuck dc;
        void Update()
        {
            // Not scaled by time; clouds move at the duck's full speed.
            transform.MoveX(-dc.speed);
            if (transform.position.x < CameraFinder.main.BottomLeft().x - 2.5f)
            {
                transform.SetPosX(CameraFinder.main.TopRight().x + 2.5f);
                transform.SetPosY(Random.Range(-2, 5));
            }
        }
    }
}
