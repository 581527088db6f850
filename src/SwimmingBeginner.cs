/*
 * Runs an endless swimming training game in which this object is the camera rig. The rig follows
 * the duck sideways and in height and moves forward at a speed that grows as difficulty ramps from
 * a level-based start toward 1. It spawns enemy groups thinned by difficulty, and it spawns the
 * next group once every registered WaterObject has been removed. Every third cleared group resets
 * the prize chest, and beating a stored best brings the trainer in once. DuckKilled freezes time,
 * plays an unscaled death sequence, then ends the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwimmingBeginnerTraining;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class SwimmingBeginner : TrainingGame
{
    /// <summary>
    /// Assigned in Awake; WaterObject reaches the running game through it.
    /// </summary>
    public static SwimmingBeginner instance;

    [Header("Debug")]
    public bool useTestDifficulty;
    [Range(0, 1)]
    public float testDifficulty;
    public bool spawnEnemy;
    public bool useGameSpeed;
    
    [Header("Swimming")]
    public float difficultyIncrease;
    public AnimationCurve difficultyCurve;
    /// <summary>
    /// Forward speed of the rig in units per second, kept at 0 unless useGameSpeed is on.
    /// </summary>
    internal float cameraSpeed;
    
    [Header("Enemy Spawning")]
    public Transform spawnPosition;
    public EnemyGroup[] enemyPrefabs;
    
    [Serializable]
    public class EnemyGroup
    {
        public GameObject prefab;
        [Range(1,5)]
        public int part = 1; 
    }
    
    private float difficulty;
    /// <summary>
    /// The difficulty after difficultyCurve; it sets camera speed, XP rate, river speed in
    /// WaterObject and how many spawned enemies survive thinning.
    /// </summary>
    internal float scaledDifficulty;
    private float xpGain;
    private float timeSinceXpGain;
    /// <summary>
    /// Live water objects; when the last one is removed, the next enemy group spawns.
    /// </summary>
    private HashSet<WaterObject> waterObjects;
    private GameObject spawnedEnemyParent;
    internal bool duckDead;
    public Transform followCamZ;
    private float velocity;
    public Image redCircle;
    public AudioClip recordScratch;
    private int levelCount;
    private float previousBest;
    private bool beatenBest;
    public PrizeChest prizeChest;
    private float distance;

    protected override void Awake()
    {
        base.Awake();

        skill = Duck.Skill.Swimming;
        pro = false;
        
        instance = this;

        // Running level 0 to 50 maps onto a starting difficulty of 0 to 0.2, so level 25 starts at
        // 0.1.
        difficulty = duck.stats.running.level.Remap(0, 50, 0, 0.2f);
        
        if (useTestDifficulty)
        {
            difficulty = testDifficulty;
        }
        
        scaledDifficulty = difficultyCurve.Evaluate(difficulty);

        waterObjects = new HashSet<WaterObject>();
        
        // Captured before play, because FixedUpdate overwrites the saved best during the run and
        // this value must stay the one to beat.
        previousBest = SaveData.profile.swimmingBeginnerBestScore;
    }

    protected override void Start()
    {
        base.Start();

        spawnedEnemyParent = new GameObject("Spawned Enemies");

        SpawnEnemyGroup();

        InGameTrainer.instance.GetComponentsInChildren<SkinnedMeshRenderer>().ForEach(meshRenderer =>
        {
            // Trainer meshes start with _Water_Line at -999; RemoveObject sets it to 0.31 when the
            // trainer swims in.
            meshRenderer.material.SetFloat("_Water_Line", -999);
        });

        prizeChest.clampUi = false;
        prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
    }

    protected override void Update()
    {
        base.Update();

        if (duckDead) return;
        
        // The rig tracks half the duck's x, smoothed over about half a second, so it leans toward
        // the duck without centering on it.
        var newX = DuckControl.instance.rigidbody.position.x / 2;
        transform.SetPosX(Mathf.SmoothDamp(transform.position.x, newX, ref velocity, 0.5f));

        // depth is 0 when the duck is 10 units ahead of the rig and 1 at 20 units; across that
        // range the height goes from 10 to 8.5 and the pitch from 30 to 25 degrees.
        var depth = (DuckControl.instance.rigidbody.position.z - transform.position.z).InverseLerp(10, 20);
        transform.SetPosY(depth.Lerp(10, 8.5f));
        
        transform.eulerAngles = Vector3.right * depth.Lerp(30, 25);

        scaledDifficulty = difficultyCurve.Evaluate(difficulty);
        // At a scaledDifficulty of 0.5, the rig moves 2.5 units per second.
        cameraSpeed = useGameSpeed ? scaledDifficulty.Lerp(1, 4) : 0;
        var xpMultiplier = scaledDifficulty.Lerp(0.5f, 2f);

        // At multiplier 1, XP accrues at one swimming level gap per 30 seconds, ranging from 0.5x
        // to 2x with difficulty; it is paid out in batches every 5 seconds.
        xpGain += duck.stats.GetXPGapAtLevel(Duck.Skill.Swimming) * Time.deltaTime / 30 * xpMultiplier;
        timeSinceXpGain += Time.deltaTime;

        if (timeSinceXpGain > 5)
        {
            AddXp(xpGain, DuckControl.instance.rigidbody.transform.position + Vector3.up);
            xpGain = 0;
            timeSinceXpGain = 0;
        }
        
        // Difficulty rises by difficultyIncrease per second; if it passes 1 it is snapped back to
        // 1 on the next frame.
        if (difficulty < 1)
        {
            if (!duckDead)
            {
                difficulty += Time.deltaTime * difficultyIncrease;
            }
        }
        else
        {
            difficulty = 1;
        }
    }

    private void FixedUpdate()
    {
        transform.position += Vector3.forward * (Time.fixedDeltaTime * cameraSpeed);
        distance += Time.fixedDeltaTime * cameraSpeed;

        // The saved best is raised to the rounded distance whenever that is larger; previousBest
        // still holds the value from before the run.
        SaveData.profile.swimmingBeginnerBestScore = SaveData.profile.swimmingBeginnerBestScore.Max(Mathf.RoundToInt(distance));

        // Same expression WaterObject uses for river speed, scaled by 0.2, so the chest drifts
        // back at a fifth of the river speed.
        var chestSpeed = scaledDifficulty.Lerp(-10, -50);
        prizeChest.transform.position += Vector3.forward * (chestSpeed * Time.fixedDeltaTime * 0.2f);

        // Checked each physics step, so Open is called on every step the living duck stays within
        // 10 units.
        if (Vector3.Distance(prizeChest.transform.position, DuckControl.instance.rigidbody.position) < 10 && !duckDead)
        {
            prizeChest.Open(1, false);
        }
    }

    /// <summary>
    /// Repeat calls are ignored through duckDead. Grants pending XP, marks the duck dead and sets
    /// timeScale to 0. A coroutine chain ending in Unscaled then pulls the camera 10 units behind
    /// the avatar, sweeps the red circle over the death position, restores time and music, and
    /// calls GameOver one second later.
    /// </summary>
    public void DuckKilled(Vector3 position)
    {
        if (duckDead) return;
        useGameSpeed = false;
        
        AddXp(xpGain, DuckControl.instance.rigidbody.transform.position + Vector3.up, true);
        
        DuckControl.instance.dead = true;
        duckDead = true;

        var avatar = DuckControl.instance.GetComponentInChildren<Avatar>();
        avatar.Hurt(2);

        Time.timeScale = 0;
        
        var startCamPos = transform.position;
        SFX.PlayClip(recordScratch, false);

        Co.Animate(0.1f, f =>
        {
            Music.Dip(f.Lerp(1, 0));
        }, Co.Ease.Linear).Unscaled();
        
        redCircle.transform.SetRotation(UnityEngine.Random.value * 360);
        Co.Animate(0.3f, f =>
        {
            transform.position = f.Lerp(startCamPos, avatar.transform.position + transform.forward * -10);
        }).Then(() =>
        {
            // Converted only after the camera move, so the circle lands where the death point now
            // shows on screen.
            redCircle.transform.localPosition = redCircle.GetComponentInParent<Canvas>().WorldToCanvasPosition(position);
        }).Animate(0.4f, f =>
        {
            redCircle.fillAmount = f;
        }).Wait(0.3f).Then(() =>
        {
            RumbleManager.Regular();
            Time.timeScale = 1;
            redCircle.fillAmount = 0;
            
            Co.Animate(0.1f, f =>
            {
                Music.Dip(f.Lerp(0, 1));
            }, Co.Ease.Linear);
        }).Wait(1).Then(() =>
        {
            GameOver(false);
        }).Unscaled();
    }

    public void AddObject(WaterObject waterObject)
    {
        waterObjects.Add(waterObject);
    }

    /// <summary>
    /// Ignored once the duck is dead, so no group spawns during the death sequence; a false result
    /// from Remove makes repeated or unregistered calls count nothing.
    /// </summary>
    public void RemoveObject(WaterObject waterObject)
    {
        if (duckDead) return;
        if (waterObjects == null || !waterObjects.Remove(waterObject)) return;
        if (waterObjects.Count == 0)
        {
            SpawnEnemyGroup();
            levelCount++;

            // Every third cleared group (3, 6, 9, and so on) moves the chest 40 units ahead and
            // rolls new contents.
            if (levelCount > 0 && levelCount % 3 == 0)
            {
                prizeChest.transform.position = new Vector3(-1.5f, 0, transform.position.z + 40);
                prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
            }

            // The trainer only appears for previous bests above 50; otherwise beatenBest is set at
            // once so this check never runs again in the run.
            if (previousBest > 50 && !beatenBest)
            {
                if (distance > previousBest)
                {
                    beatenBest = true;

                    InGameTrainer.instance.transform.position = new Vector3(1.5f, 0, transform.position.z + 40);

                    InGameTrainer.instance.GetComponentsInChildren<SkinnedMeshRenderer>().ForEach(meshRenderer =>
                    {
                        meshRenderer.material.SetFloat("_Water_Line", 0.31f);
                    });
                
                    var gameobject = InGameTrainer.instance.gameObject;
                    // Per-frame update on the trainer that moves it back at the same fifth of
                    // river speed used for the chest.
                    gameobject.Update(() =>
                    {
                        var keepThing = scaledDifficulty.Lerp(-10, -50);
                        InGameTrainer.instance.transform.position += Vector3.forward * (keepThing * Time.deltaTime * 0.2f);
                    });

                    InGameTrainer.instance.animator.Play("SwimBeginner");
                    InGameTrainer.instance.bubbleText.text = "Holy quack! I've never seen you swim so far!";
                    InGameTrainer.instance.swimmingTalkRange = 300;
                }
            }
            else
            {
                beatenBest = true;
            }
        }
    }

    public void SpawnEnemyGroup()
    {
        if (!spawnEnemy) return;
        
        Debug.Log(scaledDifficulty);
        // Only groups whose part equals gameLevel + 1 are candidates, so part 1 belongs to game
        // level 0.
        var enemy = Instantiate(enemyPrefabs.Where(x => x.part == gameLevel + 1).Random().prefab, spawnPosition.position, Quaternion.identity, spawnedEnemyParent.transform);
        enemy.GetComponent<SwimmingBeginnerTraining.CoinSpawner>().SpawnCoins();

        Destroy(enemy.transform.GetChild(0).gameObject);

        var tempEnemies = new HashSet<GameObject>();
        var deleted = new HashSet<GameObject>();
        
        foreach (Transform childTransform in enemy.transform)
        {
            // Coins and water objects marked vitalPosition are exempt from thinning.
            if (childTransform.TryGetComponent(out Coin _)) continue;
            if (childTransform.TryGetComponent(out WaterObject waterObject))
            {
                if (waterObject.vitalPosition) continue;
            }

            tempEnemies.Add(childTransform.gameObject);
        }
        
        // Keeps about count × scaledDifficulty removable children; 10 children at a
        // scaledDifficulty of 0.3 leave about 3 and delete the rest.
        var deleteCount = tempEnemies.Count - (tempEnemies.Count * scaledDifficulty).RoundToInt(1);

        for (int i = 0; i < deleteCount; i++)
        {
            // Each pick is removed from tempEnemies, so no child is picked twice.
            var toDelete = tempEnemies.Random();

            deleted.Add(toDelete);
            tempEnemies.Remove(toDelete);
        }
        
        deleted.ForEach(x =>
        {
            Destroy(x);
        });
    }

    private void LateUpdate()
    {
        // LateUpdate runs after this frame's Update, so followCamZ gets the rig's current z.
        followCamZ.transform.SetPosZ(transform.position.z);
    }
}
