/*
 * Resets this object's rotation to 0 every frame.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class KeepStraight : MonoBehaviour {
		private void Update() {
			transform.SetRotation(0);
		}
	}
}
