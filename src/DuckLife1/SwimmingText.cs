/*
 * Shows the swimming skill as "Swim: Level N", or "Lvl" when `shorthand` is set, in English or
 * French. N is swimxp / 10 rounded down, and the text is rebuilt every frame.
 */
using UnityEngine;

namespace DuckLife1
{
    public class SwimmingText : MonoBehaviour
    {
        public DynamicText tm;
        public bool shorthand;

        void Update()
        {
            var l = MultiTranslate("Swim", "Nager");
            tm.SetText(l + ": " + (shorthand ? "Lvl " : "Level ") + Mathf.Floor(Globals.swimxp / 10));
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
