/*
 * Scrolls left at the running duck's speed, normalized to 60 fps. Once past x -30, it jumps 9.6
 * units right to loop.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class GrassCode : MonoBehaviour {
		public RunningDuck dc;
		private void Start() {
        }

		private void Update() {
			transform.MoveX(-dc.xspeed * Time.deltaTime * 60);
			if (transform.position.x < -30) {
				transform.MoveX(9.6f);
			}
		}
	}
}
