/*
 * Rolls a log leftward at twice the running duck's speed while the duck moves, spinning it as it
 * goes. Once it leaves the left camera edge it reappears 1 to 19 units past the right edge, and a
 * duck touching it sets the duck's dead flag.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class LogCode : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        public RunningDuck dc;
        void Update()
        {
            if (dc.go)
            {
                float tempspeed = dc.xspeed * Time.deltaTime * 60;
                transform.MoveX(-tempspeed*2);
                transform.Rotate(tempspeed * 100);
                if (transform.position.x < CameraFinder.main.BottomLeft().x - 1)
                {
                    transform.SetPosX(CameraFinder.main.TopRight().x + Random.Range(1,20));
                }
            }
        }
        void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag=="Duck")
            {
                dc.dead = true;
            }
        }
    }
}
