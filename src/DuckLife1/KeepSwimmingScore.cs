/*
 * Each frame, adds ten times the swimming duck's speed to the score and shows the score rounded.
 */
using UnityEngine;

namespace DuckLife1 {
    public class KeepSwimmingScore : MonoBehaviour {
		public float score;
		public TextMesh tm;
		public SwimmingDuck duckcode;
		private void Start() {
		}

		private void Update() {
			score += duckcode.speed * 10;
			tm.text = Mathf.Round(score) + "";
		}
	}
}
