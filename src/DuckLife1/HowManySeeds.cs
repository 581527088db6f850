/*
 * Displays and sells seeds. With blue set, it handles blue seeds at 10 coins each; otherwise it
 * handles plain seeds at 1 coin. Start raises negative counts to 0, Update refreshes the owned
 * amount, and each click buys one seed when the player can afford it.
 */
using UnityEngine;

namespace DuckLife1 {
    public class HowManySeeds : MonoBehaviour {
		public TextMesh tm;
		public bool blue;
		private void Start() {
			if (Globals.seed < 0) {
				Globals.seed = 0;
			}
			if (Globals.blueseed < 0) {
				Globals.blueseed = 0;
			}
		}

		private void Update() {
			if (blue) {
				tm.text = MultiTranslate("Amount Owned", "Quantité déjà possédée") + ": " + Globals.blueseed.ToString();
			} else {
				tm.text = MultiTranslate("Amount Owned", "Quantité déjà possédée") + ": " + Globals.seed.ToString();
			}
		}

		private void OnMouseDown() {
			print("CLICK - coins:" + Globals.coins + ", seed: " + Globals.seed);
			if (!blue) {
				if (Globals.coins >= 1) {
					Globals.coins -= 1;
					Globals.seed += 1;
				}
			} else {
				if (Globals.coins >= 10) {
					Globals.coins -= 10;
					Globals.blueseed += 1;
				}
			}
			// The haptic pulse fires on every click, including clicks that buy nothing.
			Haptics.Light();
		}

		private string MultiTranslate(string english, string french) {
			if (G.language == G.Languages.English) {return english;}
			if (G.language == G.Languages.French) {return french;}
			return english;
		}
	}
}
