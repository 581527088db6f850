/*
 * Computes the screen width-to-height ratio once at startup.
 */
using UnityEngine;

namespace DuckLife1 {
    public class GUIRatioFixer : MonoBehaviour {
		private void Start() {
			var ratio = ((float)Screen.width) / ((float)Screen.height);
		}
	}
}
