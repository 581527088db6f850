/*
 * Lets the player buy hat id for 100 coins once its unlocking race is completed. Ids 1 to 5 need
 * races 0, 4, 8, 12 and 13, and slot 0 is forced true, so hat 1 is always open. Locked hats show
 * the unknown sprite, and every click charges again, even for the hat already worn.
 */
using UnityEngine;

namespace DuckLife1 {
    public class HatBtn : MonoBehaviour {
		public int id;
		public SpriteRenderer sr;
		public Sprite unknown;
		public bool locked;
		public int level;

		private void Start() {
			Globals.completed[0] = true;
			if (id == 1) {
				level = 0;
			}
			if (id == 2) {
				level = 4;
			}
			if (id == 3) {
				level = 8;
			}
			if (id == 4) {
				level = 12;
			}
			if (id == 5) {
				level = 13;
			}
			if (!Globals.completed[level]) {
				sr.sprite = unknown;
				locked = true;
			}
		}

		private void Update() {
		}

		private void OnMouseDown() {
			if (Globals.coins >= 100 && !locked) {
				Globals.coins -= 100;
				Globals.hat = id;
			}
		}
	}
}
