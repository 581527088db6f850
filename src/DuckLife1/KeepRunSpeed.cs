/*
 * Shows the running duck's xspeed times 100, rounded, as mph, so 0.45 reads 45mph.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class KeepRunSpeed : MonoBehaviour {
		public TextMesh tm;
		public RunningDuck duckcode;

		private void Start() {
		}

		private void Update() {
			tm.text = Mathf.Round(duckcode.xspeed * 100) + "mph";
		}
	}
}
