/*
 * Each frame, shows or hides this block's renderer depending on the XP of the skill named in
 * skill.
 */
using UnityEngine;


namespace DuckLife1
{
    public class XPBlockCode : MonoBehaviour
    {

        public string skill;
        public int xpblock;
        public float xp; 

        void Start()
        {
        }

        void Update()
        {
       
            // An unrecognised skill leaves xp at its previous value.
            if (skill == "run")
            {
                xp = Globals.runxp;
            }
            else
            if (skill == "swim")
            {
                xp = Globals.swimxp;
            }
            else
            if (skill == "fly")
            {
                xp = Globals.flyxp;
            }
            else
            if (skill == "energy")
            {
                xp = Globals.energyxp;
            }


            // Takes xp modulo 10 and halves it. For example, xp 27 gives 7, then 3.5, so blocks
            // with xpblock 0 to 3 are shown and block 4 is hidden.
            if (((xp - Mathf.Floor(xp / 10) *10) /2) >= (xpblock))
            {
                GetComponent<Renderer>().enabled = true;
            }
            else
            {
                GetComponent<Renderer>().enabled = false;
            }
        }

    }
}
