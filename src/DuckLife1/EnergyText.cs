/*
 * Each frame, shows the energy level: Globals.energyxp divided by 10 and rounded down, so 157
 * gives 15. The label is localized, and a shorter "Lvl" form is used when shorthand is set.
 */
using UnityEngine;

namespace DuckLife1 {
    public class EnergyText : MonoBehaviour {

		public DynamicText tm;
		public bool shorthand;

		private void Update() {
			string text = MultiTranslate("Energy", "Énergie");

			tm.SetText(text + ": " + (shorthand?"Lvl ":"Level ") + (Mathf.Floor(Globals.energyxp / 10).ToString()));
		}

		string MultiTranslate(string english, string french) {
			if (G.language == G.Languages.English) {return english;}
			if (G.language == G.Languages.French) {return french;}
			return english;
		}
	}
}
