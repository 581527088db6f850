/*
 * Each frame, casts a ray of length 5 along the object's negative up axis. While the melter is
 * switched on and the ray hits an IceBlock, it tells that block to melt, with a strength that
 * rises as the hit gets closer. Changing targets or losing the hit stops the previous block.
 * Pressing and releasing thrust switch the particle jet between its maximum and minimum lifetime
 * and size.
 */
using UnityEngine;

namespace FlyingBeginner
{
    public class IceMelter : MonoBehaviour
    {
        private readonly float meltRange = 5;
        public LayerMask layerMask;
        public Vector2 minMaxJetLength; // x for min length, y for max length
        public Vector2 minMaxJetSize; // x for min size, y for max size
        private bool isMelting;
        private IceBlock currentTarget;
        private ParticleSystem particleSystem;

        private void Awake()
        {
            particleSystem = GetComponent<ParticleSystem>();
        }

        [System.Obsolete]
        void Update()
        {
            var hit = Physics2D.Raycast(transform.position, -transform.up, meltRange, layerMask);

            // Check if the raycast hits an ice block and if it's currently melting
            bool isIceBlockMelting = isMelting && hit.collider != null &&
                                    hit.collider.gameObject.GetComponent<IceBlock>() != null;

            if (isIceBlockMelting)
            {
                // The strength is range divided by distance: a hit at 2.5 gives 2, and a hit at
                // the full 5 gives 1. A hit at distance 0 gives positive infinity in float
                // division.
                float meltStrength = meltRange / hit.distance;
                var newTarget = hit.collider.gameObject.GetComponent<IceBlock>();
                // The old block is stopped before the switch, so this melter drives only one block
                // at a time.
                if (currentTarget != null && currentTarget != newTarget)
                    currentTarget.ToggleMelting(false, 1);
                currentTarget = newTarget;
                currentTarget.ToggleMelting(true, meltStrength);
            }

            // This runs when the melter is off or the ray hits no ice, and it stops whichever
            // block was last being melted.
            if(!isIceBlockMelting && currentTarget != null) 
            {
                currentTarget.ToggleMelting(false, 1);
                currentTarget = null;
            }

            // Press uses the y components, the maximum jet; release at the next check uses the x
            // components, the minimum jet.
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Thrust))
            {
                particleSystem.startLifetime = minMaxJetLength.y;
                var sizeOverLifetimeModule = particleSystem.sizeOverLifetime;
                sizeOverLifetimeModule.sizeMultiplier = minMaxJetSize.y;
            }

            if (GameInputManager.GetKeyUp(GameInputManager.Control.Thrust))
            {
                particleSystem.startLifetime = minMaxJetLength.x;
                var sizeOverLifetimeModule = particleSystem.sizeOverLifetime;
                sizeOverLifetimeModule.sizeMultiplier = minMaxJetSize.x;
            }
        }

        public void ToggleMelter(bool on)
        {
            isMelting = on;
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawLine(transform.position, transform.position - meltRange * transform.up);
        }
    }
}
