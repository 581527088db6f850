/*
 * Each frame, adds a tenth of the flying duck's per-frame distance to the score, so xspeed 60 adds
 * 6 at 60 fps.
 */
using UnityEngine;

namespace DuckLife1 {
    public class KeepScore : MonoBehaviour {
		public float score;
		public TextMesh tm;
		public DuckControl duckcode;

		private void Start() {
		}

		private void Update() {
			score += duckcode.speed / 10;
			tm.text = Mathf.RoundToInt(score) + "";
		}
	}
}
