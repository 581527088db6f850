/*
 * Each frame, levels this object while the race duck is alive and not climbing, and is either in
 * the Still animation state or flagged as flying.
 */
using UnityEngine;
using Mivoza;

namespace DuckLife1 {
    public class KeepStraightInRace : MonoBehaviour {
		public RaceDuckCode dc;

		private void Update() {
			if (!dc.dead && dc.mode != "climb") {
				if (dc.anim.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Still") || dc.anim.GetBool("flymode")) {
					transform.SetRotation(0);
				}
			}
		}
	}
}
