/*
 * Ice obstacle that fades out while melting and deactivates once it is used up. ToggleMelting
 * starts or stops melting. Update lowers normalizedAmountLeft from 1 toward 0 and drives two
 * material properties from it. Activate restores a full, opaque block.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    public class IceBlock : Obstacle
    {
        public float timeToMelt = 0.3f;

        [HideInInspector]
        public float meltRate;

        const float defaultMeltRate = 1f;
        /// <summary>
        /// Renderer.material gives this renderer its own material instance, so the shader changes
        /// below affect only this block.
        /// </summary>
        private Material material => GetComponent< MeshRenderer >().material;

        private bool isMelting;
        private float normalizedAmountLeft;

        void Start()
        {
            isMelting           = false;
            normalizedAmountLeft = 1;
            meltRate            = defaultMeltRate;
        }

        void Update()
        {
            if ( normalizedAmountLeft <= 0 )
            {
                isMelting = false;
                Deactivate();
            }

            if ( isMelting )
            {
                // Each second the amount falls by 10 × meltRate / timeToMelt. With the defaults
                // 0.3 and 1 that is about 33 per second, so a full block melts in about 0.03 s;
                // alpha goes from 1 to 0.1 and the fresnel from 0 to 3 as it does.
                normalizedAmountLeft -= Time.deltaTime / timeToMelt * meltRate * 10;
                material.SetFloat( "_AlphaMultiply",
                    Mathf.Lerp( 1,
                        0.1f,
                        1 - normalizedAmountLeft ) );
                material.SetFloat( "_SubSurfaceFresnel",
                    Mathf.Lerp( 0,
                        3,
                        1 - normalizedAmountLeft ) );
            }
        }

        public void ToggleMelting( bool on, float meltRate = 1 )
        {
            isMelting     = on && normalizedAmountLeft > 0;
            // Melting can't restart on an empty block, and the rate is held within 0.25..2.
            this.meltRate = Mathf.Clamp( meltRate,
                0.25f,
                2 );
        }

        public override void Activate()
        {
            base.Activate();
            normalizedAmountLeft = 1;
            meltRate = 1f;
            material.SetFloat( "_AlphaMultiply", 1 );
            material.SetFloat( "_SubSurfaceFresnel", 0 );
        }
    }
}
