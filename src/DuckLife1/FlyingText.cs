/*
 * Each frame, shows the flying level: Globals.flyxp divided by 10 and rounded down, so 1500 gives
 * 150. The label is localized, and a shorter "Lvl" form is used when shorthand is set.
 */
using UnityEngine;

namespace DuckLife1 {
    public class FlyingText : MonoBehaviour {

		public DynamicText tm;
		public bool shorthand;

		private void Update() {
			string text = MultiTranslate("Flying", "Voler");

			tm.SetText(text + ": " + (shorthand?"Lvl ":"Level ") + (Mathf.Floor(Globals.flyxp / 10).ToString()));
		}

		string MultiTranslate(string english, string french) {
			if (G.language == G.Languages.English) {return english;}
			if (G.language == G.Languages.French) {return french;}
			return english;
		}
	}
}
