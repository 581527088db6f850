/*
 * Shows the current coin total with a localized label, refreshed every frame. Unknown languages
 * fall back to English.
 */
using UnityEngine;

namespace DuckLife1 {
    public class HowManyCoins : MonoBehaviour {
		public TextMesh tm;

		private void Update() {
			tm.text = MultiTranslate("Coins", "Pièces") + ": " + Globals.coins.ToString();
		}

		private string MultiTranslate(string english, string french) {
			if (G.language == G.Languages.English) {return english;}
			if (G.language == G.Languages.French) {return french;}
			return english;
		}
	}
}
