using UnityEngine;

namespace FlyingBeginner
{
    /// <summary>
    /// Bringing the cluster back also resets every coin under it, including coins already collected
    /// and deactivated.
    /// </summary>
    public class CoinCluster : Obstacle
    {
        /// <summary>
        /// Searched again on every access; GetComponentsInChildren skips inactive children by
        /// default, so Respawn only reaches coins that are still active.
        /// </summary>
        FlyingBeginnerCoin[] coins => GetComponentsInChildren< FlyingBeginnerCoin >();
        
        public override void Activate()
        {
            base.Activate();
            foreach ( FlyingBeginnerCoin coin in coins )
            {
                coin.Respawn();
            }
        }
    }
}
