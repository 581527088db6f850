/*
 * Each frame, levels this object while the enemy duck's animator is in the Still state, unless the
 * duck is climbing.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class EnemyKeepStraightInRace : MonoBehaviour {
		public EnemyDuckCode dc;

		private void Update() {
			if (dc.mode != "climb") {
				if (dc.anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still")) {
					transform.SetRotation(0);
				}
			}
		}
	}
}
