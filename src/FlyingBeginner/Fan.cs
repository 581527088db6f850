/*
 * Fan obstacle that pushes the player along its own right axis while they stay inside its trigger,
 * and keeps its blades spinning. Awake caches the player's Rigidbody2D and sets minimumGameLevel
 * to 2. Update starts a new blade turn whenever the previous one has finished.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    public class Fan : Obstacle
    {
        public float fanPower = 40f;
        public Transform fanBlades;
        
        Rigidbody2D playerRb;

        bool areFansMoving;
        
        void Awake()
        {
            playerRb = FlyingBeginnerMovement.instance.gameObject.GetComponent< Rigidbody2D >();
            areFansMoving = false;
            // Set in Awake, so it overrides any Inspector value before the loader's activation pass.
            minimumGameLevel = 2;
        }

        void Update()
        {
            if ( !areFansMoving )
            {
                AnimateFanBlades();
            }
        }

        void OnTriggerStay2D( Collider2D other )
        {
            if ( other.gameObject.CompareTag( "Player" ) )
            {
                // The force is multiplied by the player's gravityScale, so the push grows with how
                // strongly that body is pulled down.
                playerRb.AddForce( transform.right * fanPower * playerRb.gravityScale );
            }
        }
        
        void AnimateFanBlades()
        {
            // The flag is cleared in the animation's Then, so only one turn runs at a time. One
            // full turn takes 25 / fanPower seconds: 0.625 s at the default 40.
            areFansMoving = true;
            
            Co.Animate( 25 / fanPower,
                f => fanBlades.localRotation = Quaternion.Euler( fanBlades.localRotation.eulerAngles.x,
                    f * 360,
                    fanBlades.localRotation.eulerAngles.z ),
                Co.Ease.Linear ).Then( () => areFansMoving = false );
        }
    }
}
