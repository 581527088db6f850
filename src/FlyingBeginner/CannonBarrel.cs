/*
 * Aims a cannon barrel at the duck and ends the level when the player touches it. Awake publishes
 * the component as a static instance. Start stores the barrel's starting world rotation and
 * reports its position to the arrow. Update runs only while the training game is playing and turns
 * the barrel toward FlyingBeginnerMovement's transform within a limited arc. Entering the trigger
 * hands the barrel transform, that stored rotation and the fire particles to the level's
 * CompleteLevel.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    public class CannonBarrel : MonoBehaviour
    {
        public static CannonBarrel instance;
        private void Awake() => instance = this;
        
        public          PrizeChest prizeChest;
        public          InGameTrainer inGameTrainer;
        /// <summary>
        /// Largest tilt either way, in degrees, allowed relative to the parent's rotation.
        /// </summary>
        public float maxRotationOffsetDegrees = 60f;
    
        public Transform parentTransform;
        Transform duckTransform => FlyingBeginnerMovement.instance.transform;
        
        static bool playing => TrainingGame.instance.playing;
    
        public ParticleSystem[] cannonFireParticles;
        Quaternion initialBarrelRotation;

        void Start()
        {
            initialBarrelRotation = transform.rotation;
            FlyingBeginnerArrow.instance.SetCannonLocation( transform.position );
        }

        void Update()
        {
            if ( !playing ) return;
        
            UpdateCannonBarrelRotation();
        }

        void OnTriggerEnter2D( Collider2D other )
        {
            if ( other.gameObject.CompareTag( "Player" ) && playing )
            {
                FlyingBeginnerTrainingGame.childInstance.CompleteLevel( transform,
                    initialBarrelRotation,
                    cannonFireParticles );
            }
        }

        void UpdateCannonBarrelRotation()
        {
            Vector3 distance = duckTransform.position - transform.position;
            // Atan gives the slope angle in radians, converted here to degrees; the ±90 below
            // turns it into the z rotation that points the +y axis at the duck. Example: duck at
            // (+1, +1) gives 45, then -45.
            float   angle    = Mathf.Atan( distance.y / distance.x ) * 360f / ( 2 * Mathf.PI );
            if ( distance.x > 0 )
            {
                angle -= 90f;
            }
            else if ( distance.x < 0 )
            {
                angle += 90f;
            }


            float parentRotationOffsetDegrees = parentTransform.rotation.eulerAngles.z;

            if ( parentRotationOffsetDegrees < -180 )
            {
                parentRotationOffsetDegrees += 360f;
            }

            // eulerAngles.z comes back in 0..360, so values above 180 are wrapped to negative: 350
            // becomes -10.
            if ( parentRotationOffsetDegrees > 180 )
            {
                parentRotationOffsetDegrees -= 360f;
            }

            // Subtracting the parent's tilt makes the angle local, to match the localRotation set
            // below, before the ±maxRotationOffsetDegrees clamp.
            angle -= parentRotationOffsetDegrees;

            angle = Mathf.Clamp( angle,
                -maxRotationOffsetDegrees,
                maxRotationOffsetDegrees );
            
            transform.localRotation = Quaternion.Euler( 0,
                0,
                angle );
        }
    }
}
