/*
 * Each frame, keeps this object's x position matched to the camera.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class GUIFollowCam : MonoBehaviour {
		public Transform cam;

		private void Start() {
		}

		private void Update() {
			transform.SetPosX(cam.position.x);
		}
	}
}
