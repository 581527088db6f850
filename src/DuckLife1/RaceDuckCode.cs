/*
 * Moves the player's duck through a race by writing its Rigidbody2D velocity each physics step
 * according to mode. Run mode uses timed hops, while fly, climb and swim set speeds scaled by the
 * XP values copied from globals in Start. mode and dead are public and set from outside; the fly
 * zone sets mode. A dead duck turns and sinks until its angle leaves a band, then the
 * out-of-energy scene for the active variant flag loads.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class RaceDuckCode : MonoBehaviour
    {

        // Start is called before the first frame update
        void Start()
        {
            runxp = Globals.runxp;
            flyxp = Globals.flyxp;
            swimxp = Globals.swimxp;
            climbxp = 0;
            currentrace = Globals.currentrace;
            // Hop speed grows with running XP, e.g. runxp 1000 gives 3 + 1000/500 = 5.
            jumpsize = 3 + runxp/500;
            // Race numbers start at 1, so race 1 reads element 0 of each start array.
            transform.position = new Vector3(startposx[currentrace-1], startposy[currentrace-1]);
        }

        public Animator anim;
        public int wheretomove = 0;
        public float jumpsize = 3;
        public string mode = "stand";
        public double delay = 50;
        public bool dead = false;
        public float[] startposx;
        public float[] startposy;
        public GameObject swimfoot;
        public GameObject normalfoot;
        public GameObject wing;
        float runxp;
        float flyxp;
        float swimxp;
        float climbxp;
        int currentrace;
        public bool ducklife2;
        public bool ducklife3;
        void FixedUpdate()
        {
            // The velocity is read once, adjusted by the branches below in order and written back
            // at the end, so a later branch overrides an earlier one.
            Vector2 tempvelocity = GetComponent<Rigidbody2D>().velocity;
            if (!dead)
            {
                // A hop lasts while wheretomove is positive, moving right at jumpsize. At 0 the X
                // speed is zeroed once and the counter drops to −1, after which this block leaves
                // X alone.
                if (wheretomove > 0)
                {
                    wheretomove--;
                    tempvelocity.x = jumpsize;
                }
                else if (wheretomove == 0)
                {
                    wheretomove--;
                    tempvelocity.x = 0;
                }

                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Roll"))
                {
                    tempvelocity.x = 2;
                }

                swimfoot.GetComponent<Animator>().SetBool("swim", mode=="swim");
                if (mode == "run")
                {
                    if (transform.eulerAngles.z > -10 && transform.eulerAngles.z < 10)
                    {
                        transform.SetRotation(0);
                    }
                    if (ducklife2 || ducklife3)
                    {
                        swimfoot.SetActive(false);
                        normalfoot.SetActive(true);
                    }
                    wing.SetActive(false);
                    if (transform.eulerAngles.z > 10)
                    {
                        transform.Rotate(10);
                    }
                    GetComponent<Rigidbody2D>().gravityScale = 2;
                    // The next hop comes after (1500 − runxp)/50 + 24 steps, e.g. runxp 500 gives
                    // 20 + 24 = 44 and runxp 1500 gives 24.
                    delay--;
                    if (delay <= 0)
                    {
                        HopRight();
                        delay = ((1500 - runxp)/50)+24;
                    }
                }

                if (mode == "fly")
                {
                    anim.SetBool("flymode", true);
                    
                    // Zeroing delay makes the check below always pass, and a later switch back to
                    // run hops on its first step.
                    delay = 0;
                    if (delay <= 0)
                    {
                        wing.SetActive(true);
                        tempvelocity.x = 1+flyxp/300;
                        GetComponent<Rigidbody2D>().gravityScale = 0;
                        // Near level (Z over 280 or up to 10) the duck turns by −10 and rises at Y
                        // 2, with X raised to 5 if the body's speed at the start of the step was
                        // under 5. Otherwise it descends at Y −1 with X 1 + flyxp/300, e.g. 3 for
                        // flyxp 600.
                        if (transform.eulerAngles.z > 280 || transform.eulerAngles.z <= 10)
                        {
                            transform.Rotate(-10);
                            tempvelocity.y = 2;
                            if (GetComponent<Rigidbody2D>().velocity.x < 5)
                            {
                                tempvelocity.x = 5;
                            }
                        }
                        else
                        {
                            tempvelocity.y = -1;
                        }
                    }
                }
                else
                {
                    anim.SetBool("flymode", false);
                    wing.SetActive(false);
                }
                if (mode == "climb")
                {
                    if (ducklife2 || ducklife3)
                    {
                        swimfoot.SetActive(true);
                        normalfoot.SetActive(false);
                    }
                    tempvelocity.x = 1;
                    tempvelocity.y = 1+climbxp/250;
                    anim.SetBool("climbmode", true);
                    // Past 10 degrees the duck turns back by 10, gets X speed 5 and leaves the
                    // climb animation for this step.
                    if (transform.eulerAngles.z > 10)
                    {
                        transform.Rotate(10);
                        tempvelocity.x = 5;
                        anim.SetBool("climbmode", false);
                    }
                }
                else
                {
                    anim.SetBool("climbmode", false);
                }
                if (mode == "swim")
                {
                    if (ducklife2 || ducklife3)
                    {
                        swimfoot.SetActive(true);
                        normalfoot.SetActive(false);
                    }
                    wing.SetActive(false);
                    // Swim keeps Z in a band near 345–350: above 350 or at exactly 0 it turns by
                    // −5, and between 100 and 345 by +10. X speed is 2 + swimxp/500, e.g. 3 for
                    // 500.
                    if (transform.eulerAngles.z > 350 || transform.eulerAngles.z == 0)
                    {
                        transform.Rotate(-5);
                    }
                    if (transform.eulerAngles.z < 345 && transform.eulerAngles.z > 100)
                    {
                        transform.Rotate(10);
                    }
                    tempvelocity.y = 0;
                    tempvelocity.x = 2+swimxp/500;
                    GetComponent<Rigidbody2D>().gravityScale = 0;
                }
            }
            else
            {
                // A dead duck near level keeps turning by −5 while moving down and forward; once
                // its angle leaves that band, the matching out-of-energy scene loads.
                if (transform.eulerAngles.z > 290 || transform.eulerAngles.z <= 10)
                {
                    transform.Rotate(-5);
                    tempvelocity.y = -4;
                    tempvelocity.x = 2;
                }
                else
                {
                    if (ducklife2)
                    {
                        Application.LoadLevel("OutOfEnergy2");
                    }
                    else
                    if (ducklife3)
                    {
                        Application.LoadLevel("OutOfEnergy3");
                    }
                    else
                    {
                        Application.LoadLevel("OutOfEnergy");
                    }
                }
            }
            GetComponent<Rigidbody2D>().velocity = tempvelocity;
        }
        void HopRight()
        {
            anim.SetTrigger("hop");
            wheretomove = 19;
            transform.SetScaleX(1);
        }
    }

}
