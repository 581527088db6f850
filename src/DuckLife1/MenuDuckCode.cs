/*
 * Drives the menu duck: it hops randomly within ±boundary, hops toward an on-screen seed (the blue
 * seed first), and pays energy XP in three parts after getXP. A hop stores a signed step count in
 * wheretomove, and each physics step moves the duck 1/18 unit toward zero, so no new hop starts
 * mid-hop.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class MenuDuckCode : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        public Animator anim;
        public float boundary = 3.5f;
        public double wheretomove = 0;
        public SeedCode seedcode;
        public SeedCode blueseedcode;
        public int xptimer;
        public int xpamount;
        public bool ducklife2;
        public bool ducklife3;

        /// <summary>
        /// Adds XP to the global energy total, capped at 1500; e.g. 1480 plus 50 gives 1500.
        /// </summary>
        void GainXP(int xpamount)
        {
            Haptics.Soft();
            Globals.energyxp += xpamount;
            if (Globals.energyxp > 1500)
            {
                Globals.energyxp = 1500;
            }
        }
        void FixedUpdate()
        {
            // xptimer counts down from the 60 set by getXP, and an award fires at 48, 24 and 0, so
            // one getXP call pays xpamount three times, e.g. 3 × 10 = 30 XP.
            if (xptimer > 0)
            {
                xptimer--;
                if (xptimer == 48)
                {
                    GainXP(xpamount);
                }
                else if (xptimer == 24)
                {
                    GainXP(xpamount);
                }
                else if (xptimer == 0)
                {
                    GainXP(xpamount);
                }
            }

            if (wheretomove > 0)
            {
                wheretomove--;
                transform.MoveX(1 / 18f);
            }
            else
            if (wheretomove < 0)
            {
                wheretomove++;
                transform.MoveX(-1 / 18f);
            }
            else
            {
                //change between still and shuffle abit
                if ((int)Mathf.Ceil(Random.value * 100) == 1)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still"))
                    {
                        if (Mathf.RoundToInt(Random.value) == 1 && transform.position.x > -boundary)
                        {
                            HopLeft();

                        }
                        else
                       if (transform.position.x < boundary)
                        {
                            HopRight();

                        }
                    }
                }
            }
            if (blueseedcode.onscreen && wheretomove == 0)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still"))
                {
                    if (blueseedcode.gameObject.transform.position.x > transform.position.x)
                    {
                        if (transform.position.x < boundary)
                        {
                            HopRight();
                        }
                    }
                    else
                    if (transform.position.x > -boundary)
                    {
                        HopLeft();
                    }
                    // Returning here keeps the ordinary seed from being considered in the same
                    // step, so the blue seed takes priority.
                    return;
                }
            }
            if (seedcode.onscreen && wheretomove == 0)
            {
                if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still"))
                {
                    if (seedcode.gameObject.transform.position.x > transform.position.x)
                    {
                        if (transform.position.x < boundary)
                        {
                            HopRight();
                        }
                    }
                    else
                    if (transform.position.x > -boundary)
                    {
                        HopLeft();
                    }
                }
            }

        }
        void HopRight()
        {
            anim.SetTrigger("hop");
            // 19 steps of 1/18 unit move the duck 19/18 ≈ 1.06 units, and the X scale flips the
            // sprite to face the hop.
            wheretomove = 19;
            transform.SetScaleX(1);
        }
        void HopLeft()
        {
            anim.SetTrigger("hop");
            wheretomove = -19;
            transform.SetScaleX(-1);
        }

        public void getXP(int amount)
        {
            xptimer = 60;
            xpamount = amount;
        }
    }

}
