/*
 * Turns ducks that touch the ground from flying or swimming back to running. The collider's tag
 * picks the player or one of the three enemies, and ducks in stand mode are ignored.
 */
using UnityEngine;

namespace DuckLife1 {
    public class GroundCode : MonoBehaviour {
		public RaceDuckCode dc;
		public EnemyDuckCode e1;
        public EnemyDuckCode e2;
        public EnemyDuckCode e3;

        private void Start() {
		}

		private void Update() {
		}

		private void OnCollisionEnter2D(Collision2D coll) {
			CollisionCode(coll);
		}

		private void CollisionCode(Collision2D coll) {
			GameObject go = coll.gameObject;
			if (go.CompareTag("Duck") && dc.mode != "stand") {
				// A flying duck switches only when eulerAngles.z is 280 degrees or less, while a
				// swimming duck always switches.
				if (dc.mode == "fly" && dc.transform.eulerAngles.z <= 280) {
					dc.delay = 20;
					dc.mode = "run";
				} else if (dc.mode == "swim") {
					dc.delay = 0;
					dc.mode = "run";
				}
			} else if (go.CompareTag("Enemy1") && e1.mode != "stand") {
				DoCodeForEnemy(e1);
			} else if (go.CompareTag("Enemy2") && e2.mode != "stand") {
				DoCodeForEnemy(e2);
			} else if (go.CompareTag("Enemy3") && e3.mode != "stand") {
				DoCodeForEnemy(e3);
			}
		}

		private void DoCodeForEnemy(EnemyDuckCode dc) {
			// For an EnemyDuckCode, delay 20 holds back the first hop for 20 physics steps. Delay
			// 0 lets a former swimmer hop on its next step, provided it is not falling.
			if (dc.mode == "fly" && dc.transform.eulerAngles.z <= 280) {
				dc.delay = 20;
				dc.mode = "run";
			} else if (dc.mode == "swim") {
				dc.delay = 0;
				dc.mode = "run";
			}
		}
	}
}
