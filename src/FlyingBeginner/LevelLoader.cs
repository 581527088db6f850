/*
 * Runs a flying minigame as an endless run of level prefabs, with exactly one spawned level at a
 * time. Start builds the difficulty pools, growing them with extra level lists at higher training
 * game levels, and records the player's starting transform. It then computes gravity, difficulty
 * bias and obstacle probability, and chooses and spawns the first level. ResetAndSpawnNewLevel
 * repeats this after each completion: it bumps the count, puts the player back, replaces the level
 * and reactivates the starting platform. Spawning also sets up the prize chest, the trainer bubble
 * and personal-best tracking.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using TMPro;
using System;
using UnityEngine.UI;

namespace FlyingBeginner
{
    public class LevelLoader : MonoBehaviour
    {
        public enum LevelDifficulty
        {
            Beginner,
            Easy,
            Medium,
            Hard
        }
        /// <summary>
        /// Written only in ChooseNextLevel(difficulty); GetCurrentLevelList reads it, so a level
        /// must be chosen before it is spawned.
        /// </summary>
        public LevelDifficulty currentLevelDifficulty { get; private set; }

        public GameObject debugLevel;
        public GameObject player;
        public Rigidbody2D playerRb;
        public float gravityScalingRate = 0.2f;
        public float initialLevelSelectionDifficultyBias = -1.0f;
        public float difficultyScalingRate = 0.1f;
        public float initialObstacleActivationProbability = 0.3f;
        public float obstacleScalingRate = 0.1f;
        /// <summary>
        /// Game level 4 gives a base gravity of 2.5; every other game level gives 1.5.
        /// </summary>
        public float initialGravityScale { get { return TrainingGame.instance.gameLevel == 4 ? 2.5f : 1.5f; } }
        public FlyingBeginnerMovement flyingBeginnerMovement;

        public List<GameObject> beginnerLevels;
        public List<GameObject> easyLevels;
        public List<GameObject> mediumLevels;
        public List<GameObject> hardLevels;

        // level loading orders
        public List<GameObject> easyVerticalLevels;
        public List<GameObject> mediumVerticalLevels;
        public List<GameObject> hardVerticalLevels;

        public List<GameObject> easyFanLevels;
        public List<GameObject> mediumFanLevels;
        public List<GameObject> hardFanLevels;

        public List<GameObject> easyMovingObstacleLevels;
        public List<GameObject> mediumMovingObstacleLevels;
        public List<GameObject> hardMovingObstacleLevels;

        public List<GameObject> easyRocketBootsLevels;
        public List<GameObject> mediumRocketBootsLevels;
        public List<GameObject> hardRocketBootsLevels;

        private float playerFlyingLevelProgress => TrainingGame.instance.gameLevelProgress;

        public static LevelLoader instance;
        /// <summary>
        /// Beginner levels still to hand out before random difficulty picks begin: 3 at game level
        /// 0, 1 at game level 1, and 0 from game level 2 on.
        /// </summary>
        private int beginnerLevelsAtStart;
        private int currentLevelIndex;
        private GameObject currentLevel;
        private float levelSelectionDifficultyBias;
        private float obstacleActivationProbability;

        private Vector3 initialPlayerPosition;
        private Quaternion initialPlayerRotation;
        private Vector3 initialPlayerScale;
        private int levelsCompleted;
        /// <summary>
        /// These lists hold indices already used at each difficulty. An index in a list is not
        /// picked again until that list is cleared, which happens once it covers the whole pool.
        /// </summary>
        private List<int> beginnerLevelsCompleted;
        private List<int> easyLevelsCompleted;
        private List<int> mediumLevelsCompleted;
        private List<int> hardLevelsCompleted;
        private int previousBest;

        public TextMeshProUGUI itemName;
        public TextMeshProUGUI quantity;
        public RectTransform bubbleContainer;
        public TextMeshProUGUI bubbleText;
        public Transform prizeBubbleContainer;
        public RawImage icon;
        bool beatenBest;

        private void Start()
        {
            if(instance == null)
            {
                instance = this;
            }

             // Destroy is applied at the end of the frame, so the rest of Start still runs on a
             // duplicate component.
             if(instance != this) 
            {
                Destroy(this);
            }

            previousBest = SaveData.profile.flyingBeginnerBestScore;

            initialPlayerPosition = player.transform.position;
            initialPlayerRotation = player.transform.rotation;
            initialPlayerScale = player.transform.localScale;
            
            levelsCompleted = 0;
            flyingBeginnerMovement.ResetXFlipping();

            beginnerLevelsAtStart = 3;

            // The checks add up: at game level 3, for example, the vertical, fan and
            // moving-obstacle lists are all appended to the easy, medium and hard pools.
            if (TrainingGame.instance.gameLevel >= 1)
            {
                beginnerLevelsAtStart = 1;
                easyLevels.AddRange(easyVerticalLevels);
                mediumLevels.AddRange(mediumVerticalLevels);
                hardLevels.AddRange(hardVerticalLevels);
            }
            if (TrainingGame.instance.gameLevel >= 2)
            {
                beginnerLevelsAtStart = 0;
                easyLevels.AddRange(easyFanLevels);
                mediumLevels.AddRange(mediumFanLevels);
                hardLevels.AddRange(hardFanLevels);
            }
            if (TrainingGame.instance.gameLevel >= 3)
            {
                easyLevels.AddRange(easyMovingObstacleLevels);
                mediumLevels.AddRange(mediumMovingObstacleLevels);
                hardLevels.AddRange(hardMovingObstacleLevels);
            }
            if (TrainingGame.instance.gameLevel >= 4)
            {
                easyLevels.AddRange(easyRocketBootsLevels);
                mediumLevels.AddRange(mediumRocketBootsLevels);
                hardLevels.AddRange(hardRocketBootsLevels);
            }

            beginnerLevelsCompleted = new();
            easyLevelsCompleted = new();
            mediumLevelsCompleted = new();
            hardLevelsCompleted = new();

            // The values are computed before choosing and spawning, because the choice reads the
            // bias and spawning reads the obstacle probability.
            RecalculateGravityScale();
            RecalculateLevelSelectionDifficultyBias();
            RecalculateObstacleActivationProbability();
            ChooseNextLevel();
            SpawnCurrentLevel();


        }

        public void ResetAndSpawnNewLevel()
        {
            // The count goes up first, so all three recalculations below use the new number of
            // completed levels.
            levelsCompleted++;

            RecalculateGravityScale();
            RecalculateLevelSelectionDifficultyBias();
            RecalculateObstacleActivationProbability();

            player.transform.position = initialPlayerPosition;
            player.transform.rotation = initialPlayerRotation;
            player.transform.localScale = initialPlayerScale;
            playerRb.velocity = Vector3.zero;
            playerRb.angularVelocity = 0;

            flyingBeginnerMovement.ResetXFlipping();

            // At this point currentLevel holds the spawned copy, because SpawnCurrentLevel
            // overwrote the prefab reference that ChooseNextLevel stored.
            ResetCurrentLevelObjects();

            Destroy(currentLevel.gameObject);

            ChooseNextLevel();
            SpawnCurrentLevel();
            StartingPlatform.instance.Activate();
        }

        private void ResetCurrentLevelObjects()
        {
            Obstacle[] children = currentLevel.GetComponentsInChildren<Obstacle>(true);
            foreach (Obstacle child in children)
            {
                child.Activate();
            }
        }

        private void ChooseNextLevel(LevelDifficulty difficulty)
        {
            currentLevelDifficulty = difficulty;
            List<int> completedLevels = GetCompletedLevelsList(difficulty);

            // Integer Random.Range excludes its upper bound, so a pool of 4 yields 0 to 3. Indices
            // are added only when unused, and the no-argument ChooseNextLevel clears a full list,
            // so a pool with levels always has a free index for this loop to find.
            currentLevelIndex = (int)Mathf.Floor(UnityEngine.Random.Range(0, GetCurrentLevelList().Count));
            while (completedLevels.Contains(currentLevelIndex))
            {
                currentLevelIndex = (int)Mathf.Floor(UnityEngine.Random.Range(0, GetCurrentLevelList().Count));
            }

            switch (currentLevelDifficulty)
            {
                case LevelDifficulty.Beginner:
                    beginnerLevelsCompleted.Add(currentLevelIndex);
                    break;

                case LevelDifficulty.Easy:
                    easyLevelsCompleted.Add(currentLevelIndex);
                    break;

                case LevelDifficulty.Medium:
                    mediumLevelsCompleted.Add(currentLevelIndex);
                    break;

                case LevelDifficulty.Hard:
                    hardLevelsCompleted.Add(currentLevelIndex);
                    break;
            }

            // This stores the prefab; SpawnCurrentLevel then replaces it with the instantiated
            // copy.
            currentLevel = GetCurrentLevelList()[currentLevelIndex];
        }

        private void ChooseNextLevel()
        {
            // clear any lists that are full
            if (beginnerLevelsCompleted.Count >= beginnerLevels.Count)
            {
                beginnerLevelsCompleted.Clear();
            }
            if (easyLevelsCompleted.Count >= easyLevels.Count)
            {
                easyLevelsCompleted.Clear();
            }
            if (mediumLevelsCompleted.Count >= mediumLevels.Count)
            {
                mediumLevelsCompleted.Clear();
            }
            if (hardLevelsCompleted.Count >= hardLevels.Count)
            {
                hardLevelsCompleted.Clear();
            }

            if (beginnerLevelsAtStart > 0)
            {
                beginnerLevelsAtStart--;
                ChooseNextLevel(LevelDifficulty.Beginner);
            }
            else
            {
                // Integer Range(1, 4) gives 1, 2 or 3. With a bias of -1 these become 0, 1 or 2,
                // clamp to 1, 1 or 2, and cast to Easy, Easy or Medium. With a bias of 0.5 they
                // become 1.5, 2.5 or 3.5, which give Easy, Medium or Hard. Beginner is never
                // chosen on this path.
                float difficultyProbabiltyWeighting = UnityEngine.Random.Range(1, 4);
                difficultyProbabiltyWeighting += levelSelectionDifficultyBias;

                ChooseNextLevel((LevelDifficulty)(int)Mathf.Clamp(difficultyProbabiltyWeighting, 1, 3.999f));
            }
        }

        private void SpawnCurrentLevel()
        {
            List<GameObject> levelList = GetCurrentLevelList();
            // A debug level, when assigned, replaces the chosen prefab, but the chosen index is
            // still marked as used.
            GameObject level = debugLevel ? debugLevel : levelList[currentLevelIndex];
            currentLevel = Instantiate(level);

            TerrainAlongCurve[] children = currentLevel.GetComponentsInChildren<TerrainAlongCurve>();
            foreach (TerrainAlongCurve child in children)
            {
                // Each curve terrain in the copy has its 2D collider rebuilt with zero offset.
                child.collider2DOffset = 0;
                child.GenerateCollider2D();
            }

            // The activation pass reads obstacles from the spawned copy, not from the pool entry.
            Obstacle[] obstacles = currentLevel.GetComponentsInChildren<Obstacle>(true);
            foreach (Obstacle obstacle in obstacles)
            {
                // An obstacle that is not always active is switched off when its roll is at or
                // above the probability or its minimum game level is above the current one. With a
                // probability of 0.3, a roll of 0.5 switches it off.
                if (!obstacle.alwaysActive && (UnityEngine.Random.Range(0f, 1f) >= obstacleActivationProbability || obstacle.minimumGameLevel > TrainingGame.instance.gameLevel))
                {
                    obstacle.Deactivate();
                }
                else
                {
                    obstacle.Activate();
                }
            }


            var prizeChest = CannonBarrel.instance.prizeChest;
            prizeChest.itemName = itemName;
            prizeChest.quantity = quantity;
            prizeChest.prizeBubbleContainer = prizeBubbleContainer;
            prizeChest.icon = icon;
            prizeChest.Init(prizeChest.BeginnerDropTable().Roll());
            print("levels completed: " + levelsCompleted);
            print("levels completed%3: " + (levelsCompleted % 3));
            // The chest appears when levelsCompleted is 2, 5, 8 and so on, which is every third
            // spawned level.
            if (levelsCompleted > 0 && (levelsCompleted + 1) % 3 == 0)
            {
                prizeChest.gameObject.Activate();
            }
            else
            {
                prizeChest.gameObject.Deactivate();
            }

            // Both bubbles start each level at zero scale.
            prizeBubbleContainer.transform.SetScaleXYZ(0);
            bubbleContainer.SetScaleXYZ(0);
            var trainer = CannonBarrel.instance.inGameTrainer;
            trainer.bubbleText = bubbleText;
            trainer.bubbleContainer = bubbleContainer;
            trainer.gameObject.Deactivate();
            // The trainer is shown on the first spawn, or later only through the personal-best
            // branch below.
            if (levelsCompleted == 0) { trainer.gameObject.Activate(); }

            SaveData.profile.flyingBeginnerBestScore = (SaveData.profile.flyingBeginnerBestScore).Max(levelsCompleted);
            print("Save data best: " + SaveData.profile.flyingBeginnerBestScore);
            // beatenBest only ever turns true, so the message shows at most once per run. If the
            // saved best is 2 or lower at the first spawn, it is latched without showing anything.
            if (SaveData.profile.flyingBeginnerBestScore > 2) 
            {
                if (levelsCompleted > previousBest && !beatenBest) {
                    print("SHOULD SHOW BIRD");
                    beatenBest = true;
                    trainer.gameObject.Activate();
                    Co.WaitOneFrame().Then(() => {
                        trainer.bubbleText.text = "A new personal best, not bad...";
                    });
                }
            }
            else {
                beatenBest = true;
            }
        }

        private List<GameObject> GetCurrentLevelList()
        {
            switch (currentLevelDifficulty)
            {
                case LevelDifficulty.Beginner:
                    return beginnerLevels;

                case LevelDifficulty.Easy:
                    return easyLevels;

                case LevelDifficulty.Medium:
                    return mediumLevels;

                case LevelDifficulty.Hard:
                    return hardLevels;

                // This default is not reached for any declared difficulty.
                default:
                    return new List<GameObject>();
            }
        }

        private List<int> GetCompletedLevelsList(LevelDifficulty difficulty)
        {
            switch (difficulty)
            {
                case LevelDifficulty.Beginner:
                    return beginnerLevelsCompleted;

                case LevelDifficulty.Easy:
                    return easyLevelsCompleted;

                case LevelDifficulty.Medium:
                    return mediumLevelsCompleted;

                case LevelDifficulty.Hard:
                    return hardLevelsCompleted;

                default:
                    return beginnerLevelsCompleted;
            }
        }

        private void RecalculateGravityScale()
        {
            // For example, a base of 1.5, 3 completed levels at rate 0.2 and progress 1 give 1.5 +
            // 0.6 + 0.5 = 2.6.
            playerRb.gravityScale = initialGravityScale + (levelsCompleted * gravityScalingRate) + (playerFlyingLevelProgress / 2f);
        }

        private void RecalculateLevelSelectionDifficultyBias()
        {
            // At the start, with no completions and progress 0, the bias is -1, so random picks
            // favour Easy; each completion adds 0.1 and progress adds at full weight.
            levelSelectionDifficultyBias = initialLevelSelectionDifficultyBias + (levelsCompleted * difficultyScalingRate) + playerFlyingLevelProgress;
        }

        private void RecalculateObstacleActivationProbability()
        {
            obstacleActivationProbability = initialObstacleActivationProbability + (levelsCompleted * obstacleScalingRate) + (playerFlyingLevelProgress / 5f);
            // The cap of 0.9 leaves every obstacle that is not always active a chance of about 10%
            // to be switched off. For example, 0.3 + 4 × 0.1 + 0.5 / 5 = 0.8 stays under the cap.
            obstacleActivationProbability = Mathf.Min(obstacleActivationProbability, 0.9f);
        }
    }
}
