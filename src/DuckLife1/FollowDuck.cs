/*
 * Makes the camera trail the duck horizontally within limits set for the current race, and drags
 * the GUI along with it. Start picks the extents whose race number matches Globals.currentrace,
 * keeping the serialized values for any other race, and begins at the left limit.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class FollowDuck : MonoBehaviour {
		public float extentLeft;
		public float extentRight;
		public Transform duck;
		public Transform gui;

		private void Start() {
			SetUpRange(1, -1, 7);
			SetUpRange(2, 19, 30);
			SetUpRange(3, 40, 58);
			SetUpRange(4, -1, 58);
			SetUpRange(5, 60, 64);
			SetUpRange(6, 40, 50);
			SetUpRange(7, 9.5f, 30);
			SetUpRange(8, -1f, 98f);
			SetUpRange(9, -0.55f, 10.2f);
			SetUpRange(10, 19.67f, 30);
			SetUpRange(11, 48.35f, 77.5f);
			SetUpRange(12, -0.55f, 82.3f);
			SetUpRange(13, -1.26f, 146f);
			transform.SetPosX(extentLeft);
		}

		private void FixedUpdate() {
			// Closes a twentieth of the gap each physics step, so a duck 10 units ahead moves the
			// camera 0.5.
			transform.MoveX((duck.position.x - transform.position.x) / 20);
			if (transform.position.x < extentLeft) {
				transform.SetPosX(extentLeft);
			}
			if (transform.position.x > extentRight) {
				transform.SetPosX(extentRight);
			}
			gui.SetPosX(transform.position.x);
		}

		private void SetUpRange(int currentrace, float left, float right) {
			if (Globals.currentrace == currentrace) {
				extentLeft = left;
				extentRight = right;
			}
		}
	}
}
