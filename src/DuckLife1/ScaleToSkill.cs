/*
 * Each frame, sets the object's x scale to the chosen skill's XP as a fraction of 1500. For
 * example, runxp 750 gives a bar at half width.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class ScaleToSkill : MonoBehaviour
    {
        public string skill;

        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // A `skill` value other than these four leaves the scale unchanged.
            if (skill == "run")
            {
                transform.SetScaleX(Globals.runxp / 1500);
            }
            if (skill == "swim")
            {
                transform.SetScaleX(Globals.swimxp / 1500);
            }
            if (skill == "fly")
            {
                transform.SetScaleX(Globals.flyxp / 1500);
            }
            if (skill == "energy")
            {
                transform.SetScaleX(Globals.energyxp / 1500);
            }
        }
    }
}
