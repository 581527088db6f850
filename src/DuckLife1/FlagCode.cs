/*
 * Acts as a race's finish line. Only the flag whose forRace equals Globals.currentrace stays
 * active, though every flag clears the results when it starts. OnTriggerEnter2D maps each duck's
 * tag to a number from 1 to 4 and records each duck once. PlaceDuck writes that number into the
 * first empty slot of Globals.results, starts the countdown on the first finish, and loads the
 * results scene when the order is complete.
 */
using UnityEngine;

namespace DuckLife1 {
    public class FlagCode : MonoBehaviour {
		public int forRace;
		public RaceDuckCode dc;
		public EnemyDuckCode e1;
		public EnemyDuckCode e2;
		public EnemyDuckCode e3;
		public bool done1;
		public bool done2;
		public bool done3;
		public bool done4;

		public string levelname = "BeginnerResults";

		public CountdownCode countdown;

		private void Start() {
			Globals.results = new int[4];
			if (Globals.currentrace != forRace) {
				gameObject.SetActive(false);
			}
		}

		private void OnTriggerEnter2D(Collider2D coll) {
			GameObject go = coll.gameObject;
			if (go.tag == "Duck" && !done1) {
				done1 = true;
				PlaceDuck(1);
			}
			if (go.tag == "Enemy1" && !done2) {
				done2 = true;
				PlaceDuck(2);
			}
			if (go.tag == "Enemy2" && !done3) {
				done3 = true;
				PlaceDuck(3);
			}
			if (go.tag == "Enemy3" && !done4) {
				done4 = true;
				PlaceDuck(4);
			}
		}

		/// <summary>
		/// Zero marks an empty slot. Race 13 loads FinalResults after two finishers, and other
		/// races load levelname after four.
		/// </summary>
		private void PlaceDuck(int duck) {
			if (Globals.results[0] == 0) {
				Globals.results[0] = duck;
				if (countdown) {
					countdown.gameObject.active = true;
				}
				countdown.time = -300;
				Haptics.Soft();
			} else if (Globals.results[1] == 0) {
				Globals.results[1] = duck;
				if (Globals.currentrace == 13) {
					Application.LoadLevel("FinalResults");
				}
			} else if (Globals.results[2] == 0) {
				Globals.results[2] = duck;
			} else if (Globals.results[3] == 0) {
				Globals.results[3] = duck;
				Application.LoadLevel(levelname);
			}
		}
	}
}
