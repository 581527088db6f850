/*
 * Drives an AI racing duck through run, climb, fly and swim modes by rewriting its Rigidbody2D
 * velocity each physics step. Start rolls skill values around Globals.enelvl and places the duck
 * at the start point of the current race. FixedUpdate applies each mode's speed, gravity, rotation
 * and foot or wing visibility. HopRight arms a short forward burst that FixedUpdate then plays
 * out, and GroundCode switches the mode on landing.
 */
using Mivoza;
using UnityEngine;

namespace DuckLife1 {
    public class EnemyDuckCode : MonoBehaviour {
		public string mode = "stand";
		public float runxp;
		public float flyxp;
		public float swimxp;
		public float climbxp;
		public float[] startposx;
		public float[] startposy;
		public Animator anim;
		public int wheretomove = 0;

		public float jumpsize;

		public GameObject swimfoot;
		public GameObject normalfoot;
		public GameObject wing;
		public bool ducklife2;
		public bool ducklife3;
		/// <summary>
		/// Physics steps left before the next hop while running.
		/// </summary>
		public double delay = 50;

		private void Start() {
			// Integer Random.Range excludes its upper bound, so each skill lands between enelvl -
			// 50 and enelvl + 49.
			runxp = Globals.enelvl + Random.Range(-50, 50);
			flyxp = Globals.enelvl + Random.Range(-50, 50);
			swimxp = Globals.enelvl + Random.Range(-50, 50);
			climbxp = Globals.enelvl + Random.Range(-50, 50);
			// Races are numbered from 1, so race n reads slot n - 1 of the start arrays.
			var z = startposx[Globals.currentrace-1];
			var y = startposy[Globals.currentrace - 1];
			transform.position = new Vector3(z, y);
			// Race 13 fixes run, swim and fly at 1450, while climbxp keeps its roll. With runxp
			// 1450, jumpsize becomes 5.9.
			if (Globals.currentrace == 13) {
				runxp = 1450;
				swimxp = 1450;
				flyxp = 1450;
			}
			jumpsize = 3 + (runxp / 500);
		}

		private void FixedUpdate() {
			var z = GetComponent<Rigidbody2D>().velocity;
			// After HopRight sets 19, the duck moves forward at jumpsize for 19 steps. One more
			// step zeroes x, and the counter then rests at -1.
			if (wheretomove > 0) {
				wheretomove--;
				z.x = jumpsize;
			} else if (wheretomove == 0) {
				wheretomove--;
				z.x = 0;
			}
			if (anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Roll")) {
				z.x = 2;
			}
			swimfoot.GetComponent<Animator>().SetBool("swim", mode == "swim");
            if (mode == "run") {
				if (transform.eulerAngles.z > -10 && transform.eulerAngles.z < 10) {
					transform.SetRotation(0);
				}
				if (ducklife2 || ducklife3) {
					swimfoot.SetActive(false);
					normalfoot.SetActive(true);
				}
				if (transform.eulerAngles.z > 10) {
					transform.Rotate(10);
				}
				GetComponent<Rigidbody2D>().gravityScale = 2;
				delay -= 1;
				// Hops only when the duck is not falling faster than 1.
				if (delay <= 0 && z.y > -1) {
					HopRight();
					// With runxp 500, the next hop waits (1500 - 500) / 50 + 24 = 44 steps.
					delay = (1500 - runxp) / 50 + 24;
				}
			}
			if (mode == "climb") {
				if (ducklife2 || ducklife3) {
					swimfoot.SetActive(true);
					normalfoot.SetActive(false);
				}
				z.x = 1;
				// With climbxp 500, the duck climbs at 3.
				z.y = 1 + climbxp / 250;
				anim.SetBool("climbmode", true);
				if (transform.eulerAngles.z > 10) {
					transform.Rotate(10);
                    z.x = 5;
					anim.SetBool("climbmode", false);
				}
			} else {
				anim.SetBool("climbmode", false);
			}
			if (mode == "fly") {
				anim.SetBool("flymode", true);
                // Clearing delay means the check below always passes.
                delay = 0;
				if (delay <= 0) {
                    wing.SetActive(true);
					z.x = 1 + flyxp / 300;
					GetComponent<Rigidbody2D>().gravityScale = 0;
					// In the band above 280 or at most 10 degrees, the duck rises at 2 with
					// forward speed at least 5. Elsewhere it sinks at 1.
					if (transform.eulerAngles.z > 280 || transform.eulerAngles.z <= 10) {
						transform.Rotate(-10);
						z.y = 2;
						if (z.x < 5) {
							z.x = 5;
						}
					} else {
						z.y = -1;
					}
				}
			} else {
                wing.SetActive(false);
				anim.SetBool("flymode", false);
			}
			if (mode == "swim") {
				if (ducklife2 || ducklife3) {
					swimfoot.SetActive(true);
					normalfoot.SetActive(false);
				}
				wing.SetActive(false);
				if (transform.eulerAngles.z > 350 || transform.eulerAngles.z == 0) {
					transform.Rotate(-5);
				}
				if (transform.eulerAngles.z < 345 && transform.eulerAngles.z > 100) {
					transform.Rotate(10);
				}
				z.y = 0;
				// With swimxp 500, the speed is 3, with no vertical motion or gravity.
				z.x = 2 + swimxp / 500;
				GetComponent<Rigidbody2D>().gravityScale = 0;
			}
			// Velocity is read once at the top and written back here, so every branch above only
			// edits the copy z.
			GetComponent<Rigidbody2D>().velocity = z;
		}

		private void HopRight() {
			anim.SetTrigger("hop");
			wheretomove = 19;
		}
	}
}
