/*
 * Runs the climbing training round. Each frame it tracks the duck's best height, grants xp and
 * records a best score as that height rises, and follows the duck with the camera. It also streams
 * background chunks 40 units apart above the duck and destroys those far below. Every second chunk
 * carries a prize chest that opens as the duck nears it.
 */
using ClimbingPro;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mivoza;
using static Mivoza.RandomExtended;
using static Mivoza.ExtensionMethods;
using static Mivoza.Co;
using static Mivoza.CameraFinder;
using static Mivoza.CollisionHelper;
using static Mivoza.ResourcesCache;
using static Mivoza.SFX;
using static ClimbingPro.DuckControl;
using static SaveData;


public class ClimbingProTraining : TrainingGame
{
    public float difficulty;

    ObstacleSpawner obstacleSpawner;
    public GameObject[] backgrounds;
    public GameObject backgroundParent;
    public DuckControl duckControl;
    float startY;
    float maxDuckHeight;
    List<GameObject> spawnedBackgrounds = new List<GameObject>();
    List<GameObject> removeList = new List<GameObject>();

    float heightSinceXp;
    float percentageXpGain;
    public float xpHeightGain;
    [Range(0, 1)]public float baseXpLevelPercentageGain;

    int backgroundLoadCount;

    bool chestRound;
    PrizeChest prizeChest;
    public PrizeChestUI prizeChestUI;

    Vector3 cameraSmooth;
    Vector3 cameraOffset;
    public bool useTestDifficulty;
    [Range(0, 1)] public float testDifficulty;
    
    protected override void Awake()
    {
        base.Awake();

        skill = Duck.Skill.Climbing;
        pro = true;
        
        // Remap maps running level 50 to 0 and level 100 to 0.2, so level 75 gives 0.1. The
        // inspector test value can override it.
        difficulty = duck.stats.running.level.Remap(50, 100, 0f, 0.2f);

        if (useTestDifficulty) difficulty = testDifficulty;
        
        cameraOffset = CameraFinder.main.transform.position - duckControl.rigidbody.position;
        
        TrainingGame.instance = this;
        obstacleSpawner = GetComponent<ObstacleSpawner>();
    }

    protected override void Update()
    {
        base.Update();
        
        maxDuckHeight = ExtensionMethods.Max(duckControl.rigidbody.position.y, maxDuckHeight);

        // The xp share sits within ±20% of the base, set by difficulty. A base of 0.1 gives 0.08
        // at difficulty 0 and 0.12 at difficulty 1.
        percentageXpGain = difficulty.Lerp(baseXpLevelPercentageGain - baseXpLevelPercentageGain * 0.2f, baseXpLevelPercentageGain + baseXpLevelPercentageGain * 0.2f);
        
        profile.climbingProBestScore = ExtensionMethods.Max(profile.climbingProBestScore, Mathf.RoundToInt(maxDuckHeight));
        
        // Each time the best height passes the last rewarded height by more than xpHeightGain,
        // that fraction of the climbing level's xp gap is awarded.
        if (maxDuckHeight - heightSinceXp > xpHeightGain)
        {
            heightSinceXp = maxDuckHeight;
            
            AddXp(percentageXpGain * duck.stats.GetXPGapAtLevel(Duck.Skill.Climbing), duckControl.rigidbody.position, false, 3, 2);
        }

        if (!duckControl.dead)
        {
            transform.position = Vector3.SmoothDamp(transform.position, duckControl.focusPosition + cameraOffset, ref cameraSmooth, 0.2f);

            // The camera height never drops below 2.33, nor more than 10 below the best height, so
            // a fall does not pull it all the way down.
            transform.position = transform.position.WithY(ExtensionMethods.Max(ExtensionMethods.Max(transform.position.y, 2.33f), maxDuckHeight - 10f));
        }

        // Adds one chunk per frame while the next spawn point is less than 40 units above the
        // duck.
        if (startY - duckControl.rigidbody.position.y < 40)
        {
            SpawnBackground();
        }

        foreach (GameObject bg in spawnedBackgrounds)
        {
            if (duckControl.rigidbody.position.y - bg.transform.position.y > 50)
            {
                Destroy(bg);
                // Entries are collected and removed after the loop, because the list cannot change
                // during foreach.
                removeList.Add(bg);
            }
        }

        removeList.ForEach(x => spawnedBackgrounds.Remove(x));
        
        // The chest opens once the duck is within 3 units below its position.
        if (chestRound && duckControl.rigidbody.position.y + 3 > prizeChest.transform.position.y)
        {
            Debug.Log("OPEN");
            prizeChest.Open();
            chestRound = false;
        }
    }

    public void SpawnBackground()
    {
        GameObject obj = Instantiate(backgrounds.Random(), backgroundParent.transform);
        
        obj.GetComponentInChildren<PrizeChest>().SetUIValues(prizeChestUI);
        
        obj.transform.localPosition = new Vector3(0f, startY, 0f);
        backgroundLoadCount++;

        // Even-numbered chunks (2nd, 4th, and so on) get a rolled prize and become the chest to
        // watch, and odd ones hide theirs. The chest is the first entry of the chunk's
        // GameObjectStorage.
        if (backgroundLoadCount % 2 == 0)
        {
            prizeChest = obj.GetComponent<GameObjectStorage>().gameObjects[0].GetComponent<PrizeChest>();
            chestRound = true;
            prizeChest.Init(prizeChest.ProDropTable().Roll());
        }
        else
        {
            obj.GetComponent<GameObjectStorage>().gameObjects[0].GetComponent<PrizeChest>().gameObject.SetActive(false);
        }

        spawnedBackgrounds.Add(obj);
        startY += 40;
    }
}
