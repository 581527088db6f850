/*
 * Adds xspeed × 20 per 60 fps frame to the running score and shows the score rounded.
 */
using UnityEngine;

namespace DuckLife1 {
    public class KeepRunningScore : MonoBehaviour {
		public float score;
		public TextMesh tm;
		public RunningDuck duckcode;

		private void Start() {
		}

		private void Update() {
			score += duckcode.xspeed * 20 * Time.deltaTime * 60;
			tm.text = Mathf.RoundToInt(score) + "";
		}
	}
}
