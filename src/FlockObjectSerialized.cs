/*
 * Serializable save records for one placed flock object and the seeds it holds.
 * FlockObjectSerialized keeps the object's id, level, grid position, construction progress, usage
 * state, crop state and transform. Its seeds list keeps per-seed id, stack count and grow time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class FlockObjectSerialized
{
    public int id;
    public int level;
    public string name;
    public Vector3Int position;
    public UpgradeManager.UpgradeUICategory category;
    public bool isUnderConstruction;
    public float buildTimeRemaining;
    public float lastSavedGameTime;
    public int buildingSiteDuckID;
    public int housingDuckID;
    public int objectState = 0;
    public float timeSinceUsable = 0;
    public int uses = 0;
    public bool isWatered = false;
    public float cropGrowTimeRemaining = 0;

    //Transform Data
    public Quaternion rotation = Quaternion.identity;
    public Vector3 scale = new(1, 1, 1);

    //If needed
    [FormerlySerializedAs("spriteOptions")]
    public int varianceOptions;

    public List<SeedSerialized> seeds = new();
}

[Serializable]
public class SeedSerialized
{
    public int id;
    public int stackCount;
    public float growTime;


    /// <summary>
    /// Declaring the three-argument constructor removes the implicit parameterless one, so it is
    /// restated for code that creates empty instances.
    /// </summary>
    public SeedSerialized()
    {
    }

    public SeedSerialized(int newId, int newStackCount, float newGrowTime)
    {
        id = newId;
        stackCount = newStackCount;
        growTime = newGrowTime;
    }
}
