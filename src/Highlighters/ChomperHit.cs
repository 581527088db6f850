/*
 * Adds an animation to SimpleHit: it caches the Animator in Start and sets its "Hit" trigger after
 * the base hit handling.
 */
using UnityEngine;

namespace Highlighters
{
    public class ChomperHit : SimpleHit
    {
        Animator animator;

        protected override void Start()
        {
            base.Start();
            animator = GetComponent<Animator>();
        }

        protected override void HitTrigger()
        {
            base.HitTrigger();
            animator.SetTrigger("Hit");
        }
    }
}
