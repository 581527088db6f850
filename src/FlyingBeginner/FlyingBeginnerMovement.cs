/*
 * Controls the player's duck in the flying level through its Rigidbody2D. Awake claims the static
 * instance and applies the saved duck appearance; from game level 4 up it also swaps in rocket
 * boots, doubles flapPower and prepares the boot effects. The shoe the avatar wore before is kept
 * and put back in OnDestroy. Update steers with torque from horizontal input and mirrors the model
 * when it tips past vertical. FixedUpdate applies thrust, boot effects, a speed cap and a tilt
 * clamp. All of this pauses unless the game is playing and ToggleMovement has left movement
 * enabled, and UpdateHead turns the head toward the arrow's target.
 */
using UnityEngine;
using UnityEngine.VFX;
using Mivoza;

namespace FlyingBeginner
{
    public class FlyingBeginnerMovement : MonoBehaviour
    {
        public static FlyingBeginnerMovement instance;
        
        public Avatar       duckAvatar;
        public Animator     duckAnimator;
        public GameObject   duckRig;
        public Transform    headBone;
        public VisualEffect frontFootRocketBootsParticles;
        public VisualEffect backFootRocketBootsParticles;
        public IceMelter    frontFootMelter;
        public IceMelter    backFootMelter;
        
        private Rigidbody2D duckRb;

        public float flapPower;
        public float rotationSpeed;
        public float maxSpeed;

        private float zRotationVelocity;

        public float maxRotationDegrees;

        private bool  facingRight;
        private bool  movementEnabled;
        private bool  isPlayingRocketBootsVFX;
        private float currentCameraZoomVelocity;

        /// <summary>
        /// Null means the original shoe has not been recorded yet; Awake fills it once, and
        /// OnDestroy writes it back, falling back to -1.
        /// </summary>
        internal  int? previousShoeId       = null;
        internal  int  previousShoeColourId = -1;

        private float headVelocity;
        private float headRotation;

        Vector3 velocity
        {
            get => duckRb.velocity;
            set => duckRb.velocity = value;
        }

        bool playing => TrainingGame.instance.playing &&
                        movementEnabled;

        /// <summary>
        /// Rocket boots are worn from game level 4 upward; both Awake and Update read this.
        /// </summary>
        bool usingRocketBoots => TrainingGame.instance.gameLevel >= 4;

        void OnDestroy()
        {
            // Only the live instance restores the shoes, so destroying a duplicate leaves the
            // avatar alone.
            if ( instance == this )
            {
                Debug.Log( "resetting shoes" );
                duckAvatar.appearance.shoe.id       = previousShoeId ?? -1;
                duckAvatar.appearance.shoe.colourId = previousShoeColourId;
            }
        }

        void Awake()
        {
            if ( instance == null )
            {
                instance = this;
            }

            if ( instance != this )
            {
                Destroy( this );
            }

            duckRb      = GetComponent< Rigidbody2D >();
            facingRight = true;

            // Recorded before SetAppearance below replaces the appearance, so it holds the shoe
            // the avatar had before this level changed it.
            if ( !instance.previousShoeId.HasValue )
            {
                instance.previousShoeId       = duckAvatar.appearance.shoe.id;
                instance.previousShoeColourId = duckAvatar.appearance.shoe.colourId;
            }

            Debug.Log( $"main duck costume: {SaveData.profile.mainDuck.appearance.costume.id}" );

            duckAvatar.SetAppearance( SaveData.profile.mainDuck.appearance.Copy() );

            Debug.Log( $"setting shoes to {( usingRocketBoots ? RocketBoots : duckAvatar.appearance.shoe.id )}" );

            duckAvatar.appearance.shoe.id = usingRocketBoots ? RocketBoots : duckAvatar.appearance.shoe.id;

            if ( usingRocketBoots )
            {
                duckAvatar.appearance.shoe.colourId = 0;
            }
            
            // With boots, the effects are enabled but stopped so FixedUpdate can start them on the
            // first thrust; without boots their objects are destroyed.
            if ( usingRocketBoots )
            {
                flapPower                               *= 2f;
                frontFootRocketBootsParticles.enabled =  true;
                backFootRocketBootsParticles.enabled  =  true;
                frontFootRocketBootsParticles.Stop();
                backFootRocketBootsParticles.Stop();
            }
            else
            {
                Destroy( frontFootRocketBootsParticles.gameObject );
                Destroy( backFootRocketBootsParticles.gameObject );
            }

            // The foot melters start off and are switched on only while boosting with rocket
            // boots.
            movementEnabled = true;
            frontFootMelter.ToggleMelter( false );
            backFootMelter.ToggleMelter( false );
            isPlayingRocketBootsVFX = false;
            duckAnimator.Play( "FlyBeginner" );
            Co.WaitOneFrame().Then( () => duckAvatar.SetWaterLine( -9999 ) );
        }

        const int RocketBoots = 12;

        void Update()
        {
            if ( !playing ) return;

            if ( GameInputManager.GetKey( GameInputManager.Control.Thrust ) )
            {
                Debug.Log( "THRUST" );
            }

            // The appearance is reapplied whenever the shoe id differs from what the level
            // expects, for example after something else changes it.
            int shoeId = usingRocketBoots ? RocketBoots : duckAvatar.appearance.shoe.id;

            if ( duckAvatar.appearance.shoe.id != shoeId )
            {
                duckAvatar.appearance.shoe.id = shoeId;
                duckAvatar.SetAppearance( duckAvatar.appearance );
            }

            // While steering, zero angular drag lets the torque act fully; with no input, drag 20
            // slows the spin. The torque is negated, so positive horizontal input gives a negative
            // (clockwise) z torque.
            if ( Mathf.Abs( GameInputManager.HorizontalMain() ) > 0.01f )
            {
                duckRb.angularDrag =  0;
                duckRb.AddTorque( rotationSpeed   * Time.deltaTime *
                                  -GameInputManager.HorizontalMain() );
            }
            else
            {
                duckRb.angularDrag = 20;
            }

            // The x scale is mirrored when the body's up vector crosses to the other side of
            // vertical; facingRight keeps the flip from repeating every frame.
            if ( facingRight != transform.up.x >= 0 )
            {
                transform.localScale = transform.localScale.FlipX();
                facingRight          = !facingRight;
            }
        }

        void FixedUpdate()
        {
            // While paused or while the starting platform is active, the boot effects are stopped
            // once and no forces are applied.
            if ( !playing || StartingPlatform.instance.isActive )
            {
                if ( isPlayingRocketBootsVFX )
                {
                    frontFootRocketBootsParticles.Stop();
                    backFootRocketBootsParticles.Stop();
                    isPlayingRocketBootsVFX = false;
                }

                return;
            }

            if ( GameInputManager.GetKey( GameInputManager.Control.Thrust ) )
            {
                // Thrust pushes along the duck's own up axis; the animator runs at full speed
                // during thrust and at 0.25 otherwise.
                duckRb.AddForce( transform.up * flapPower );
                duckAnimator.speed = 1;
                
                // isPlayingRocketBootsVFX makes Play and Stop run only when thrust starts or
                // stops, not on every physics step.
                if ( usingRocketBoots && !isPlayingRocketBootsVFX )
                {
                    frontFootRocketBootsParticles.Play();
                    backFootRocketBootsParticles.Play();
                    frontFootMelter.ToggleMelter(true);
                    backFootMelter.ToggleMelter(true);
                    isPlayingRocketBootsVFX = true;
                }
            }
            else
            {
                duckAnimator.speed = 0.25f;
                
                if ( usingRocketBoots && isPlayingRocketBootsVFX )
                {
                    frontFootRocketBootsParticles.Stop();
                    backFootRocketBootsParticles.Stop();
                    frontFootMelter.ToggleMelter(false);
                    backFootMelter.ToggleMelter(false);
                    isPlayingRocketBootsVFX = false;
                }
            }

            // Velocity is scaled back to exactly maxSpeed while keeping its direction: with
            // maxSpeed 10 and a speed of 15, it is multiplied by 10/15.
            if ( velocity.magnitude > maxSpeed )
            {
                velocity = velocity * ( maxSpeed / duckRb.velocity.magnitude );
            }

            ClampZRotation();
        }

        public void ResetXFlipping()
        {
            facingRight = true;
        }

        public bool CanMove()
        {
            return playing;
        }

        public void ToggleMovement( bool enable )
        {
            movementEnabled = enable;
        }

        /// <summary>
        /// Tilt is limited by clamping the rotation quaternion's z component to
        /// ±maxRotationDegrees/180. For a rotation about z alone, that component is sin(angle/2),
        /// so a value of 90 gives a limit of 0.5, which is reached at 60 degrees.
        /// </summary>
        void ClampZRotation()
        {
            Quaternion rotation = transform.rotation;
            var t = Mathf.Clamp( transform.rotation.z,
                -maxRotationDegrees / 180f,
                maxRotationDegrees  / 180f );

            // At the limit, angular velocity is zeroed so physics stops pushing the body further
            // round.
            if ( t >= maxRotationDegrees / 180f || t <= -maxRotationDegrees / 180f )
            {
                duckRb.angularVelocity = 0;
            }

            rotation.z         = t;
            transform.rotation = rotation;
        }

        public Renderer head;

        /// <summary>
        /// The head follows the target only when the duck faces it, meaning dir.x has the same sign
        /// as the x scale; otherwise, and while in the cannon, it rests at -5. The angle is wrapped
        /// into -180..180, halved and clamped to -60..30.
        /// </summary>
        public void UpdateHead()
        {
            Vector3 dir = FlyingBeginnerArrow.instance.targetPosition - headBone.position;
            Vector3 rot = headBone.localEulerAngles;
            Debug.DrawLine( FlyingBeginnerArrow.instance.targetPosition,
                headBone.position );
            float targetAngle = 0;

            if ( dir.x > 0 && transform.localScale.x > 0 )
            {
                targetAngle = -dir.ToAngle() + transform.localEulerAngles.z - 10;
                if ( targetAngle > 180 )
                {
                    targetAngle -= 360;
                }

                targetAngle /= 2;
                targetAngle =  targetAngle.Clamp( -60, 30 );
                headBone.SetLocalRotation( targetAngle );
            }
            else if ( dir.x < 0 && transform.localScale.x < 0 )
            {
                targetAngle = -dir.ToAngle() + transform.localEulerAngles.z + 10;
                // The angle is mirrored for the left-facing, x-flipped model.
                targetAngle = -targetAngle    + 180;
                if ( targetAngle > 180 )
                {
                    targetAngle -= 360;
                }

                if ( targetAngle < -180 )
                {
                    targetAngle += 360;
                }

                targetAngle /= 2;
                targetAngle =  targetAngle.Clamp( -60, 30 );
            }
            else
            {
                targetAngle = -5;
            }

            if ( TrainingGame.GetInstance< FlyingBeginnerTrainingGame >().inCannon )
            {
                targetAngle = -5;
            }

            // The eyes shift with the head: angle/300 is clamped to ±0.1 along down. For example,
            // -60 gives -0.2, clamped to -0.1, which moves the eyes 0.1 up.
            duckAvatar.eyeOffset = Vector2.down * Mathf.Clamp( targetAngle / 300,
                -0.1f,
                0.1f );
            headBone.SetLocalRotation( targetAngle );
        }
    }
}
