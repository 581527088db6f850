/*
 * Coin for the flying level that spins and drifts in place, then flies to the duck once the duck
 * rig comes within magnetRadius. Collection runs a 0.1 s pull animation. After it, the coin spawns
 * the effect, is destroyed if destroyOnCollect is set, adds one coin to the save data, plays the
 * sound and runs onCollectAction. Start sets that action to deactivate the object, and Respawn
 * reactivates it and clears collected so it can be picked up again.
 */
using UnityEngine;
using Mivoza;

namespace FlyingBeginner
{
    public class FlyingBeginnerCoin : Coin
    {
        void Start()
        {
            onCollectAction = () => gameObject.SetActive( false );
        }

        protected override void Update()
        {
            // The spin runs before the collected check, so the child keeps turning during the pull
            // animation.
            transform.GetChild( 0 ).localEulerAngles = Vector3.up * ( Time.time * 360 );

            if ( collected ) return;
            if ( @float )
            {
                float time = Time.timeSinceLevelLoad * speed;
                // Each axis samples Perlin noise at a different rate (1x, 3x, 7x) and a different
                // row, so the three offsets don't move together; each result is mapped between
                // -distance and distance.
                float xP = Mathf.PerlinNoise( time,
                    0 ).Lerp( -distance,
                    distance );
                float yP = Mathf.PerlinNoise( time * 3,
                    999 ).Lerp( -distance,
                    distance );
                float zP = Mathf.PerlinNoise( time * 7,
                    99.9f ).Lerp( -distance,
                    distance );
                transform.GetChild( 0 ).localPosition = new Vector3( xP,
                    yP,
                    zP );
            }

            if ( Vector3.Distance( transform.position,
                FlyingBeginnerMovement.instance.duckRig.transform.position ) < magnetRadius )
            {
                // Set before the animation starts, so later frames skip this block and never start
                // a second pull.
                collected = true;
                Vector3 startPosition = transform.position;

                Co.Animate( 0.1f,
                    f =>
                    {
                        // Recomputed on every step because the duck keeps moving: the target sits
                        // 0.5 units from the duck, on the side the coin started from.
                        Vector3 destination =
                            FlyingBeginnerMovement.instance.duckRig.transform.position +
                            ( startPosition - FlyingBeginnerMovement.instance.duckRig.transform.position ).normalized *
                            0.5f;
                        transform.position = f.Lerp( startPosition,
                            destination );
                    },
                    Co.Ease.In ).Then( () =>
                                       {
                                           GameObject instantiatedFx = Instantiate( collectFx );
                                           instantiatedFx.transform.position = transform.position;

                                           if ( destroyOnCollect ) Destroy( gameObject );

                                           SaveData.AddCoins( 1 );
                                           SFX.PlayClip( collectSound,
                                               transform.position );
                                           onCollectAction?.Invoke();
                                       } ).LateUpdate();
            }
        }
        
        public void Respawn()
        {
            gameObject.SetActive( true );
            collected = false;
        }
    }
}
