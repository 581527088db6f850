/*
 * Each frame, turns the object toward the mouse, easing a fifth of the way toward an angle clamped
 * to 110 to 270 degrees. On start, it loads saved Globals data.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class FaceCode : MonoBehaviour {
		public Vector3 mousepos;
		public float tarr = 180;

		private void Start() {
			Globals.LoadData();
		}
		private void Update() {
			mousepos = Input.mousePosition;
			mousepos.z = 1;
			mousepos = Camera.main.ScreenToWorldPoint(mousepos);
			
			// Atan2 gives -180 to 180 degrees, and adding 180 shifts that to 0 to 360 before
			// clamping.
			tarr = Mathf.Atan2(mousepos.y - transform.position.y, mousepos.x - transform.position.x) / Mathf.PI * 180 + 180;
			if (tarr < 110) {
				tarr = 110;
			}
			if (tarr > 270) {
				tarr = 270;
			}
			transform.Rotate((tarr - transform.eulerAngles.z) / 5);
		}
	}
}
