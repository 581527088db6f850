/*
 * Places one pooled coin here at start, using CoinManager.instance set in Awake.
 */
using UnityEngine;

public class CoinSpawner : MonoBehaviour
{
    private void Start()
    {
        CoinManager.instance.SpawnCoin(transform.position);
    }
}
