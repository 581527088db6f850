/*
 * A bouncing ball obstacle in the running training, active once the run starts. It falls, rebounds
 * from the floor at y = -3.88 with a fixed upward speed of 0.25, and rolls left while spinning.
 * When it leaves the camera on the left, it wraps to the right. Touching the duck kills it.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class TennisBallCode : MonoBehaviour
    {
        public RunningDuck dc;
        public float yspeed;

        void Start()
        {
        }

        void Update()
        {
            if (dc.go)
            {
                yspeed -= 0.005f * Time.deltaTime * 60;
                if (transform.position.y < -3.88f)
                {
                    transform.SetPosY(-3.88f);
                    yspeed = 0.25f;
                }
                // Leftward speed is 3 × the duck's xspeed, capped at 0.15. For example, xspeed
                // 0.04 gives 0.12, and from xspeed 0.05 upward the ball moves at 0.15.
                transform.position += new Vector3(-Mathf.Min(dc.xspeed * 3, 0.15f), yspeed) * Time.deltaTime * 60;
                transform.Rotate(dc.xspeed * 150 * Time.deltaTime * 60);

                if (transform.position.x < CameraFinder.main.BottomLeft().x - 1)
                {
                    // Integer `Random.Range` places the ball 1 to 19 units beyond the right edge,
                    // which spaces out its returns.
                    transform.SetPosX(CameraFinder.main.TopRight().x + Random.Range(1, 20));
                }
            }
        }

        void OnTriggerEnter2D(Collider2D coll)
        {
            if (coll.gameObject.tag == "Duck")
            {
                dc.dead = true;
            }
        }
    }
}
