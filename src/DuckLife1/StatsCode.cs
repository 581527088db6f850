/*
 * Fills the stats screen once, at Start. Each skill level is its XP / 10 rounded down. The total
 * level is the four XPs summed, divided by 10 and rounded down. The rank text comes from that
 * total, the next rank from the total + 100, and the duck type from the strongest skill.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1
{
    public class StatsCode : MonoBehaviour
    {
        public TextMesh flytxt;
        public TextMesh swimtxt;
        public TextMesh runtxt;
        public TextMesh energytxt;
        public TextMesh totaltxt;
        public TextMesh xptxt;
        public TextMesh coinstxt;
        public TextMesh ranktxt;
        public TextMesh nextranktxt;
        public TextMesh ducktypetxt;

        void Start()
        {
            // For example, fly 400, swim 250, run 1500 and energy 55 sum to 2205, giving 220.5 and
            // then 220.
            float total = Globals.flyxp + Globals.swimxp + Globals.runxp + Globals.energyxp;
            total = total / 10;
            total = total.FloorToInt();

            flytxt.text = (Globals.flyxp / 10).FloorToInt() + "";
            swimtxt.text = (Globals.swimxp / 10).FloorToInt() + "";
            runtxt.text = (Globals.runxp / 10).FloorToInt() + "";
            energytxt.text = (Globals.energyxp / 10).FloorToInt() + "";
            totaltxt.text = total + "";
            // The XP shown is the total × 10, so 2205 XP appears as 2200.
            xptxt.text = (total * 10) + "";
            coinstxt.text = Globals.coins + "";
            ranktxt.text = GetRank(total) + "";
            // A total above 500 makes the next rank "N/A", since total + 100 then exceeds 600.
            nextranktxt.text = GetRank(total + 100) + "";
            ducktypetxt.text = GetDuckType() + "";
        }

        void Update()
        {

        }

        /// <summary>
        /// Thresholds are checked from the top down. For example, 220 gives "Speedy Duck" and 320
        /// gives "Professional"; 160 to 199 is "Amateur".
        /// </summary>
        string GetRank(float input)
        {
            if (input > 600)
            {
                return "N/A";
            }
            if (input > 499)
            {
                return "Duck God";
            }
            else if (input > 399)
            {
                return "King of Ducks";
            }
            else if (input > 299)
            {
                return "Professional";
            }
            else if (input > 199)
            {
                return "Speedy Duck";
            }
            else if (input > 159)
            {
                return "Amateur";
            }
            else if (input > 99)
            {
                return "Trainee";
            }
            else if (input > 49)
            {
                return "Beginner";
            }
            else if (input > 19)
            {
                return "Duckling";
            }
            else
            {
                return "Baby Duckling";
            }
        }

        /// <summary>
        /// Fly must strictly beat all three other skills. If fly ties run, the run check decides,
        /// so fly = run = 500 with swim 0 gives "Sprinter". If all skills are equal, including all
        /// zero, the result is "Energetic".
        /// </summary>
        string GetDuckType()
        {
            if (Globals.flyxp > Globals.runxp && Globals.flyxp > Globals.swimxp && Globals.flyxp > Globals.energyxp)
            {
                return "Aerialist";
            }
            if (Globals.runxp > Globals.swimxp && Globals.runxp > Globals.energyxp)
            {
                return "Sprinter";
            }
            if (Globals.swimxp > Globals.energyxp)
            {
                return "Swimmer";
            }
            return "Energetic";
        }
    }
}
