/*
 * Keeps track of which overworld coins in an area have been collected, identifying each coin by
 * its index among the child Coin components. Coins already collected in the save are removed at
 * start. A newly collected coin has its index saved before it is destroyed.
 */
namespace Overworld;

using System.Linq;
using UnityEngine;
using Mivoza;

public class OverworldCoinGenerator : MonoBehaviour
{
    public WorldMap.Area area;
    Coin[] coins;

    void Start()
    {
        coins = GetComponentsInChildren<Coin>();
        foreach (var coin in coins)
        {
            // The coin does not destroy itself, so OnCoinCollect can record its index first.
            coin.destroyOnCollect = false;
            coin.onCollectAction = () => OnCoinCollect(coin);
        }
        for (var i = 0; i < coins.Length; ++i)
        {
            if (SaveData.GetOverworldArea(area).collectedCoinIds.Contains(i))
            {
                Destroy(coins[i].gameObject);
            }
        }
    }

    void OnCoinCollect(Coin coin)
    {
        // The array still holds every coin found at Start, so indices stay stable after others are
        // destroyed. For example, the third child coin is always id 2.
        var id = coins.ToList().IndexOf(coin);
        SaveData.GetOverworldArea(area).collectedCoinIds.Add(id);
        Destroy(coin.gameObject);
    }
}
