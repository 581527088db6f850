/*
 * Shows the flying duck's xspeed divided by 4 and rounded, as mph, so 60 reads 15mph.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class KeepSpeed : MonoBehaviour {
		public TextMesh tm;
		public DuckControl duckcode;

		private void Start() {
		}

		private void Update() {
			tm.text = Mathf.Round(duckcode.xspeed / 4) + "mph";
		}
	}
}
