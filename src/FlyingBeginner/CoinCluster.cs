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
        /// Searched again on every access; inactive children are included, so Respawn reaches
        /// every coin under the cluster.
        /// </summary>
        FlyingBeginnerCoin[] coins => GetComponentsInChildren< FlyingBeginnerCoin >( true );
        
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
