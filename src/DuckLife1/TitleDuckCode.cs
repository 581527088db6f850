/*
 * A title-screen duck that hops right across the screen. Each hop moves the duck for 19 fixed
 * steps of speed / 1000. Between hops it counts `delay` down and hops again once the animator is
 * in Still. After leaving the right edge, it reappears on the left with a new random hat, body and
 * speed.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class TitleDuckCode : MonoBehaviour
    {
        public Animator anim;
        public double wheretomove;
        public SpriteRenderer hat;
        public SpriteRenderer body;
        public Sprite[] hats;
        public Sprite[] bodies;
        public float speed = 50;
        public float delay;

        void Start()
        {
            GenerateDuck();
        }

        void FixedUpdate()
        {
            if (wheretomove > 0)
            {
                wheretomove--;
                transform.MoveX(speed / 1000);
            }
            else
            {
                delay--;
                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still") && delay <= 0)
                {
                    HopRight();
                    // Faster ducks wait less. For example, speed 70 moves 19 × 0.07 = 1.33 units
                    // per hop, then waits 30 steps.
                    delay = 100 - speed;
                }
            }

            if (transform.position.x > CameraFinder.main.TopRight().x + 1)
            {
                // Integer `Random.Range` places the duck 3 or 2 units left of the camera's left
                // edge.
                transform.SetPosX(CameraFinder.main.BottomLeft().x + Random.Range(-3, -1));
                GenerateDuck();
            }
        }

        void GenerateDuck()
        {
            // With integer arguments, speed is 50 to 99.
            speed = Random.Range(50, 100);
            hat.sprite = hats[Random.Range(0, hats.Length - 1)];
            body.sprite = bodies[Random.Range(0, bodies.Length - 1)];
        }

        void HopRight()
        {
            anim.SetTrigger("hop");
            wheretomove = 19;
        }
    }
}
