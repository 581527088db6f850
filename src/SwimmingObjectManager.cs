/*
 * Spawns enemies and coins at a random x between two marker objects, parents them under one
 * container and tracks them in spawnedObjects until a kill zone reports them. Enemies are chosen
 * by a frequency-weighted roll over a pool built up by level. GameLevelSet adds the arrays for
 * levels 0 through the given level, and GameLevelUpdated adds only the new level's array, so
 * calling both for one level adds that array twice. The pool only grows, and Awake must run first
 * so the per-level list exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.Serialization;
using Mivoza;
using Random = UnityEngine.Random;

public class SwimmingObjectManager : MonoBehaviour
{
    [SerializeField]
    private List<SwimmingPrefab> enemyPrefabs = new List<SwimmingPrefab>();
    [FormerlySerializedAs("spawnedEnemies")][HideInInspector]
    public List<GameObject> spawnedObjects = new List<GameObject>();
    public GameObject minPosition;
    public GameObject maxPosition;
    public GameObject enemySpawnObjects;

    [Header("Enemies Level 0")] public SwimmingPrefab[] enemyPrefabsLevel0;
    [Header("Enemies Level 1")] public SwimmingPrefab[] enemyPrefabsLevel1;
    [Header("Enemies Level 2")] public SwimmingPrefab[] enemyPrefabsLevel2;
    [Header("Enemies Level 3")] public SwimmingPrefab[] enemyPrefabsLevel3;
    [Header("Enemies Level 4")] public SwimmingPrefab[] enemyPrefabsLevel4;
    /// <summary>
    /// Index i holds the level-i array; only levels 0 to 4 exist, so higher levels index out of
    /// range.
    /// </summary>
    private List<SwimmingPrefab[]> allenemyPrefabs;
    public static SwimmingObjectManager instance;

    private void Awake()
    {
        instance = this;

        allenemyPrefabs = new List<SwimmingPrefab[]>()
        {
            enemyPrefabsLevel0,
            enemyPrefabsLevel1,
            enemyPrefabsLevel2,
            enemyPrefabsLevel3,
            enemyPrefabsLevel4,
        };
    }

    public void GameLevelUpdated(int newGameLevel)
    {
        // Unassigned arrays are skipped, and entries are added without a duplicate check.
        if (allenemyPrefabs[newGameLevel] == null) return;
        enemyPrefabs.AddRange(allenemyPrefabs[newGameLevel]);
    }

    public void GameLevelSet(int gameLevel)
    {
        for (int i = 0; i <= gameLevel; i++)
        {
            if (allenemyPrefabs[i] == null) continue;
            enemyPrefabs.AddRange(allenemyPrefabs[i]);
        }
    }

    private void Update()
    {
        foreach (var enemy in spawnedObjects)
        {
        }
    }

    public void SpawnEnemy()
    {
        var randomRotation = default(Vector3);
        // Random.Range with int arguments returns whole numbers from -360 to 359.
        randomRotation.y = Random.Range(-360, 360);

        SpawnObject(PickRandomEnemy(), randomRotation);
    }

    public void SpawnCoin()
    {
        var coin = CoinManager.instance.SpawnCoin(GetRandomPoint());
        coin.transform.parent = enemySpawnObjects.transform;
        coin.GetComponent<Rigidbody>().isKinematic = true;

        // The coin stays kinematic for its first frame and is handed to physics one frame later.
        Co.WaitOneFrame().Then(() => { coin.GetComponent<Rigidbody>().isKinematic = false; });

        spawnedObjects.Add(coin);
    }

    private void SpawnObject(GameObject prefab, Vector3 rotation)
    {
        var spawnPos = GetRandomPoint();

        // IsUnityNull is true when the prefab has no SwimmingObject, so hasComponent marks prefabs
        // that need one added.
        var hasComponent = prefab.GetComponent<SwimmingObject>().IsUnityNull();
        // This quaternion.Euler is the Unity.Mathematics version, whose angles are read in
        // radians.
        var newObject = Instantiate(prefab, spawnPos, quaternion.Euler(rotation), enemySpawnObjects.transform);
        
        spawnedObjects.Add(newObject);

        if (hasComponent)
        {
            newObject.AddComponent<SwimmingObject>();
        }
    }

    private GameObject PickRandomEnemy()
    {
        // Each prefab's frequency is its weight; the table is rebuilt from the current pool on
        // every call.
        var dropTable = new DropTable<GameObject>(enemyPrefabs.Select(x => (x.prefab, x.frequency)).ToArray());

        return dropTable.Roll();
    }

    private Vector3 GetRandomPoint()
    {
        // Spawn points share minPosition's y and z; only x varies between the two markers.
        var pickedPoint = minPosition.transform.position;
        pickedPoint.x = Random.Range(minPosition.transform.position.x, maxPosition.transform.position.x);

        return pickedPoint;
    }

    public void OnKillZoneEnter(Collider other)
    {
        KillSpawnedObject(other.gameObject);
    }

    public void OnKillZoneEnter(GameObject other)
    {
        KillSpawnedObject(other);
    }

    private void KillSpawnedObject(GameObject killObject)
    {
        // Objects not in the list are still destroyed; Remove just returns false for them.
        spawnedObjects.Remove(killObject);
        Destroy(killObject);
    }
}

[Serializable]
public class SwimmingPrefab
{
    public GameObject prefab;

    [Range(0, 1)]
    public float frequency;
}
