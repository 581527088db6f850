/*
 * Steers a flying duck toward the pointer or arrow keys, lets its forward speed decay each frame,
 * and ends the run when it drops too low. Start derives speed from Globals.flyxp. Update sets the
 * target height, climb rate and tilt. Kill fills the game-over texts and adds the coins and flying
 * experience earned back into Globals.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class DuckControl : MonoBehaviour {
		public float xspeed;
		public float yspeed;
		public int coins;
		public KeepScore scoretext;
		public GameObject speedText;
		public bool dead;
		public GameObject gameoverbg;
		public TextMesh distancetext;
		public TextMesh coinstext;
		public TextMesh totalcoinstext;
		public TextMesh xptext;
		public Vector3 mousepos = new Vector3(-2.5f, 0, 4.1f);
		public bool start;
		public bool ducklife2;
		public bool ducklife3;
        public bool onscreen;

		/// <summary>
		/// Distance per frame. The factor Time.deltaTime * 60 is 1 at 60 fps, so at that rate speed
		/// equals xspeed.
		/// </summary>
		public float speed {
			get {
				return xspeed * Time.deltaTime * 60;
			}
		}

		private void Start() {
			// Kill caps flyxp at 1500, so xspeed starts between 40 and 190. For example, flyxp 200
			// gives 60.
			xspeed = 40 + Globals.flyxp / 10;
		}

		private void Update() {
			if (Input.GetMouseButton(0)) {
				start = true;
				mousepos = CameraFinder.worldMousePosition;
				mousepos.z = 4.1f;
			}

			float keyboardMult = xspeed.InverseLerp(0, 6);
			print(keyboardMult);
			if (Input.GetKey(KeyCode.UpArrow) || (Input.GetKey(KeyCode.LeftArrow))) {
				start = true;
				mousepos.y += (Time.deltaTime) * 10 * keyboardMult;
			}
			if (Input.GetKey(KeyCode.DownArrow) || (Input.GetKey(KeyCode.RightArrow))) {
				start = true;
				mousepos.y -= (Time.deltaTime) * 10 * keyboardMult;
			}

			mousepos.y = mousepos.y.Clamp(-10, 5);
			if (transform.position.y > 5) {
				transform.SetPosY(5);
			}

			// Below speed 6, or after death, the duck falls, and it accelerates faster the slower
			// it is.
			if (xspeed < 6 || dead) {
				yspeed -= ((6 - xspeed) / 200) * (Time.deltaTime) * 60;
			} else {
				if (start) {
					// The climb rate is a tenth of the gap to the target, capped at plus or minus
					// 10. For example, target 5 from height -5 gives 1.
					yspeed = ((mousepos.y - transform.position.y) / 10);
					if (yspeed > 10) {
						yspeed = 10;
					}
					if (yspeed < -10 && xspeed > 3) {
						yspeed = -10;
					}
				}
			}

			transform.MoveY(yspeed * Time.deltaTime * 60);
			transform.SetRotation(Mathf.Atan2(yspeed * 100, (xspeed)) / Mathf.PI * 90 - 90);
			if (!onscreen) {
				transform.MoveX((-4.25f - transform.position.x) / 20 * Time.deltaTime * 60);
				if (transform.position.x > -4.5f) {
					onscreen = true;
				}
			}

			// Loses 0.25% per 60 fps frame, about 14% per second.
			xspeed *= 1 - 0.0025f * Time.deltaTime * 60;

			// The !dead check means Kill runs once. Capping xspeed at 6 keeps (6 - xspeed)
			// non-negative, so the fall branch keeps pulling downward.
			if (transform.position.y < -4 && !dead) {
				if (xspeed > 6) {
					xspeed = 6;
				}

				Kill();
			}
		}

		public void Kill() {
			Haptics.Heavy();
			dead = true;
			scoretext.gameObject.Deactivate();
			if (speedText) {
				speedText.Deactivate();
			}
			gameoverbg.SetActive(true);
			distancetext.text = Mathf.Round(scoretext.score) + "";
			coinstext.text = coins + "";
			// One experience point per 50 score, so a score of 5000 earns 100.
			xptext.text = Mathf.Round(scoretext.score / 50) + "";
			Globals.coins += coins;
			totalcoinstext.text = Globals.coins + "";
			Globals.flyxp += Mathf.Round(scoretext.score / 50);
			if (Globals.flyxp > 1500) {
				Globals.flyxp = 1500;
			}
		}
	}
}
