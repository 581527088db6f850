/*
 * Keeps a fixed pool of maxCoins coin objects, created in Awake and parked at (-100, -100, -100),
 * and hands them out in turn through the static instance; collecting a coin parks its Coin
 * component's transform again through DestroyCoin.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    public static CoinManager instance;
    public GameObject coinPrefab;

    public int maxCoins;
    private int currentCoin;
    private List<GameObject> coins;

    private void Awake()
    {
        instance = this;
        currentCoin = 0;
        coins = new List<GameObject>();
        for (int i = 0; i < maxCoins; i++)
        {
            GameObject coin = Instantiate(coinPrefab, Vector3.one * -100, Quaternion.identity, transform);
            Coin coinComponent = coin.GetComponentInChildren<Coin>();
            
            coinComponent.onCollectAction = () => DestroyCoin(coinComponent);
            
            coins.Add(coin);
        }
    }

    public GameObject SpawnCoin(Vector3 position)
    {
        // Wraps the index: with maxCoins 3, successive spawns use 0, 1, 2, 0, so the oldest coin
        // is moved even while still in play.
        if(currentCoin > coins.Count - 1) //loops coin count
        {
            currentCoin = 0;
        }
        GameObject availableCoin = coins[currentCoin];
        availableCoin.transform.position = position;
        currentCoin++;
        return availableCoin;
    }

    public void DestroyCoin(Coin coin)
    {
        coin.transform.position = Vector3.one * -100;
        coin.ResetCoin();
    }
}
