/*
 * From training level 4 upward, spawns 2 to 5 fish at random points inside a sphere of the given
 * radius around this object.
 */
using UnityEngine;
using Mivoza;

public class FishSpawn : MonoBehaviour
{
    public GameObject fishPrefab;

    [Range(1, 5)]
    public float radius = 5;
    void Start()
    {
        if(TrainingGame.instance.gameLevel < 4)
            return;
        
        int fishCount = Random.Range(2, 6);
        for (int i = 0; i < fishCount; i++)
        {
            var fish = Instantiate(fishPrefab);

            fish.transform.position = transform.position + Random.insideUnitSphere * radius;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
