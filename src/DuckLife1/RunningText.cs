/*
 * Shows the running skill as "Running: Level N", or "Lvl" when `shorthand` is set, in English or
 * French. N is runxp / 10 rounded down, and the text is rebuilt every frame.
 */
using UnityEngine;

namespace DuckLife1
{
    public class RunningText : MonoBehaviour
    {
        public DynamicText tm;
        public bool shorthand;

        void Update()
        {
            var l = MultiTranslate("Running", "Courir");
            tm.SetText(l + ": " + (shorthand ? "Lvl " : "Level ") + Mathf.Floor(Globals.runxp / 10));
        }

        /// <summary>
        /// Any language other than French falls back to English.
        /// </summary>
        string MultiTranslate(string english, string french)
        {
            if (G.language == G.Languages.English) return english;
            if (G.language == G.Languages.French) return french;
            return english;
        }
    }
}
