/*
 * A seed that can be dragged in the duck-feeding menu, launched by `SeedCode`'s pile. While
 * `onscreen`, it follows the pointer as long as it is being dragged. Otherwise it falls, rests on
 * the floor at y = -4 with friction, and bounces off side walls at ±6.88. Touching the duck hides
 * the seed and gives the duck XP through the linked `MenuDuckCode`.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class SeedCode : MonoBehaviour
    {
        public bool blue;
        public float xspeed;
        public float yspeed;
        public bool drag;
        public Vector3 mousepos;
        public bool onscreen;
        public MenuDuckCode duckcode;

        void Start()
        {
        }

        void FixedUpdate()
        {
            if (onscreen)
            {
                // Releasing the mouse ends the drag. `drag` is only set again by a click on the
                // seed or by the pile launching it.
                if (!Input.GetMouseButton(0))
                    drag = false;

                transform.MoveX(xspeed);
                transform.MoveY(yspeed);

                if (drag)
                {
                    mousepos = Input.mousePosition;
                    mousepos.z = 1;
                    mousepos = Camera.main.ScreenToWorldPoint(mousepos);

                    // Velocity is set to half the gap to the pointer, so the seed closes half the
                    // distance each physics step; a gap of 2 units becomes a 1-unit move.
                    xspeed = (mousepos.x - transform.position.x) / 2;
                    yspeed = (mousepos.y - transform.position.y) / 2;
                }
                else
                {
                    // Gravity adds 0.02 of downward speed per fixed step.
                    yspeed -= 0.02f;
                    if (transform.position.y < -4)
                    {
                        transform.SetPosY(-4);
                        // On the floor, horizontal speed decays by 8% per step and vertical speed
                        // is cleared.
                        xspeed = xspeed * 0.92f;
                        yspeed = 0;
                    }
                }
                if (transform.position.x < -6.88f)
                {
                    transform.SetPosX(-6.88f);
                    // At the left wall the speed is made positive and halved; for example, -0.4
                    // becomes 0.2. The right wall mirrors this with a negative result.
                    xspeed = xspeed < 0 ? -xspeed / 2 : xspeed / 2;
                }
                if (transform.position.x > 6.88f)
                {
                    transform.SetPosX(6.88f);
                    xspeed = xspeed < 0 ? xspeed / 2 : -xspeed / 2;
                }
            }
        }

        void OnMouseDown()
        {
            drag = true;
        }

        void OnTriggerEnter2D(Collider2D coll)
        {
            GameObject a = coll.gameObject;

            if (a.tag == "Duck")
            {
                // Sets the duck's x scale to 1 when the seed is to its right, and to -1 otherwise.
                if (transform.position.x > a.transform.position.x)
                {
                    a.transform.SetScaleX(1);
                }
                else
                {
                    a.transform.SetScaleX(-1);
                }
                // Clearing `onscreen` lets the pile launch another seed.
                onscreen = false;
                xspeed = 0;
                yspeed = 0;
                gameObject.SetActive(false);
                // A normal seed gives 2 XP with the "seed" animation; a blue seed gives 10 XP with
                // "blueseed".
                if (!blue)
                {
                    duckcode.anim.SetTrigger("seed");
                    duckcode.getXP(2);
                }
                else
                {
                    duckcode.anim.SetTrigger("blueseed");
                    duckcode.getXP(10);
                }
                duckcode.wheretomove = 0;
            }
        }
    }
}
