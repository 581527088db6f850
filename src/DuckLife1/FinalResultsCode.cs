/*
 * Shows the outcome of the final two-duck race, using the finishing order in Globals.results,
 * where 1 is the player and 2 the first enemy. Start places each duck on the first or second row,
 * then picks the message and buttons. A first-time win marks the race completed and adds 200,000
 * coins.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class FinalResultsCode : MonoBehaviour {
		public Transform duck;
		public Transform enemy1;
		public int playerposition;
		public TextMesh resulttxt;
		public GameObject nextbtn;
		public GameObject menubtn;

		private void Start() {
			string firsttext = MultiTranslate("You came first!\n\nYou win 200,000 coins\nand have saved the\nfarm! You are now\nchampion of the world\nof racing ducks!",
            "Vous êtes arrivé en\npremier!\n\nVous gagnez 200000 \npièces et vous avez\nsauvé la ferme! Vous\nêtes maintenant le\nchampion de tous les\ncanards de course au\nmonde entier!");
			string oldtext = MultiTranslate("You came first!\n\nYou have already\nwon the prizes for\nthis race",
			"Vous êtes arrivé en\npremier!\n\nVous avez déjà reçu le\nprix pour cette course");
			string secondtext = MultiTranslate("You came last!\n\nSo close yet so far.", "Vous êtes arrivé en\ndernière! Mince!");
			string trytext = MultiTranslate("Train up your duck\nthen come back\nand try again",
			"Entraînez votre canard\net venez essayer\nencore");

			SetUpPosition(0, 0.76f);
			SetUpPosition(1, -2.44f);

			// playerposition stays 0 unless SetUpPosition found the player in slot 0 or 1. A value
			// of 0 matches neither branch and leaves resulttxt unchanged.
			if (playerposition == 1) {
				menubtn.SetActive(false);
				nextbtn.SetActive(true);
				
				// completed is indexed by the race number itself, so race 13 uses slot 13 of 15.
				if (!Globals.completed[Globals.currentrace]) {
					Globals.completed[Globals.currentrace] = true;
					Globals.coins += 200000;
					resulttxt.text = firsttext;
				} else {
					resulttxt.text = oldtext;
				}
			} else {
				if (playerposition == 2) {
					resulttxt.text = secondtext + "\n\n" + trytext;
				}
			}
		}

		private void Update() {
			
		}

        /// <summary>
        /// Slot input holds the duck that finished in place input + 1, and that duck moves to ypos.
        /// </summary>
        private void SetUpPosition(int input, float ypos) {
			if (Globals.results[input] == 1) {
				playerposition = input + 1;
				duck.SetPosY(ypos);
			} else if (Globals.results[input] == 2) {
				enemy1.SetPosY(ypos);
			}
		}

		string MultiTranslate(string english, string french) {
			if (G.language == G.Languages.English) {return english;}
			if (G.language == G.Languages.French) {return french;}
			return english;
		}
	}
}
