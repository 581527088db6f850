/*
 * Static helpers that place coins from resources at random. Each call succeeds with chance
 * overrideProbability, or, when no override is given (any value of -1 or less), with a chance from
 * 0.25 to 0.5 that rises with the training game's progress. Group creation rolls once for the
 * whole group and then passes probability 1 to each coin, so either all of them appear or none do.
 */
using Mivoza;
using UnityEngine;

public class TrainingCoin : MonoBehaviour
{
    public static void Create(Vector3 localPosition, Transform parent = null, float overrideProbability = -1, float magnetRadius = 1)
    {
        // A Random.value above the probability skips the coin; at progress 0.5 the chance is
        // 0.375.
        var probability = overrideProbability > -1 ? overrideProbability : TrainingGame.instance.progress.Lerp(0.25f, 0.5f);
        if (Random.value > probability) return;

        var coin = ResourcesCache.Instantiate("Coin");
        coin.transform.SetParent(parent);
        // Set after parenting, so the position is relative to the parent, or to the world when
        // there is none.
        coin.transform.localPosition = localPosition;
        coin.GetComponent<Coin>().magnetRadius = magnetRadius;
    }
    
    public static void CreateGroup(Vector3[] localPositions, Transform parent = null, float overrideProbability = -1)
    {
        var probability = overrideProbability > -1 ? overrideProbability : TrainingGame.instance.progress.Lerp(0.25f, 0.5f);
        if (Random.value > probability) return;
        
        foreach (Vector3 localPosition in localPositions) 
            Create(localPosition, parent, 1, 1);
    }
    
    public static void CreateBuoyantCoin(Vector3 globalPosition, Transform parent = null, float overrideProbability = -1)
    {
        var probability = overrideProbability > -1 ? overrideProbability : TrainingGame.instance.progress.Lerp(0.25f, 0.5f);
        if (Random.value > probability) return;

        var buoyantCoin = ResourcesCache.Instantiate("BuoyantCoin");
        buoyantCoin.transform.SetParent(parent);
        buoyantCoin.transform.position = globalPosition;
    }
}
