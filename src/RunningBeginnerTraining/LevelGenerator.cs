/*
 * Builds an endless course ahead of the generator's transform. Whenever the transform comes within
 * 40 units of endZ, an obstacle is spawned there, followed by a 7-unit numbered connector, and an
 * XP checkpoint is queued on DuckControl. Difficulty starts from the duck's running level and
 * grows with the length spawned, up to 1. Obstacle types cycle without repeats, every fifth
 * obstacle adds a prize chest, and pieces are destroyed once they fall behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Mivoza;

namespace RunningBeginnerTraining
{
	public class LevelGenerator : MonoBehaviour
	{
		public enum ObstacleType
		{
			Bridge,
			Fans,
			Hammers,
			LogDrift,
			Roller,
			RotatingDonuts,
			Rotating,
			ShiftingFloor,
			SwingingBall,
			Trampoline,
			Trapdoors
		}

		[Serializable]
		public class Obstacle
		{
			public ObstacleType obstacleType;
			public GameObject prefab;
			public float GetXp(float difficulty) => TrainingGame.duck.stats.GetXPGapAtLevel(Duck.Skill.Running) / (baseXp + extraDifficultyXp * difficulty);

			public int minLevel;
			public float baseXp,
				extraDifficultyXp;
			
			/// <summary>
			/// Example: with a rate of 10 and length 20, levels = 20 / 10 = 2 and seconds = 60 / 2
			/// = 30. With a gap of 300, XP = 300 / 30 × 2 = 20.
			/// </summary>
			public float GetXp(float difficulty, float length)
			{
				var levelsPerSecond = baseXp + extraDifficultyXp * difficulty;
				var levels = length / levelsPerSecond;
				var gap = TrainingGame.duck.stats.GetXPGapAtLevel(Duck.Skill.Running);
				float seconds = 60 / levels;
				return gap / seconds * 2;
			}
			
		}

		List<ObstacleType> usedObstacleTypes = new List<ObstacleType>();

		public bool testMode;
		public bool useTestDifficulty;
		public ObstacleType obstacleToTest;
		[Range(0, 1)] public float testDifficulty;
        public Obstacle[] obstacles;

        public GameObject connectorPrefab;
        float endZ = 7;

        int obstacleCount;
        
		float totalObstacleLength;
		void Start()
		{
			// A running level of 0 to 50 maps to a starting difficulty of 0 to 0.2.
			difficulty = TrainingGame.duck.stats.running.level.Remap(0, 50, 0, 0.2f);
			obstacleCount = 1;
			NextObstacle(useTestDifficulty ? testDifficulty :difficulty);
		}

		void NextObstacle(float difficulty)
		{
			obstacleCount++;
			var obstacle = GetNextObstacle();
			if (testMode)
				obstacle = obstacles.First(o => o.obstacleType == obstacleToTest);
			var go = Instantiate(obstacle.prefab);
			go.transform.position = Vector3.forward * endZ;
			// Init reports the piece's length, and endZ advances by it before the connector is
			// placed.
			go.GetComponent<RunningBeginnerTraining.Obstacle>().Init(difficulty, out var obstacleLength);
			endZ += obstacleLength;
			
			var connector = Instantiate(connectorPrefab);

			// The checkpoint sits at the obstacle's end, and its XP includes the 7-unit connector.
			// The callback records the average difficulty and the distance covered per second.
			DuckControl.instance.xpCheckpoints.Add((endZ, obstacle.GetXp(difficulty, obstacleLength + 7), () =>
			{
				totalObstacleLength += obstacleLength;
				difficulties.Add(difficulty);
				var speed = totalObstacleLength / Time.timeSinceLevelLoad;
				data.Add((difficulties.Average(), speed, Time.timeSinceLevelLoad, totalObstacleLength));
				totalObstacleLength += 7;

			}, connector, Mathf.RoundToInt(obstacleLength)));
			connector.GetComponentInChildren<TextMeshPro>().text = obstacleCount.ToString();
			connector.transform.position = Vector3.forward * endZ;

			// Every fifth obstacle places a prize chest 4 units past its end.
			if (obstacleCount > 0 && obstacleCount % 5 == 0)
			{
				TrainingGame.GetInstance<RunningBeginner>().InitPrizeChest(endZ + 4);
			}

			endZ += 7;
			
			// With a best score below 25, the record message is never shown.
			if (SaveData.profile.runningBeginnerBestScore < 25) beatenScore = true;
			
			// When the count exceeds the best score by more than 1, the trainer moves 4 units
			// before the new end to announce the record; beatenScore limits this to once.
			if (InGameTrainer.instance.readyToMove && obstacleCount > SaveData.profile.runningBeginnerBestScore + 1 && !beatenScore)
			{
				beatenScore = true;
				InGameTrainer.instance.transform.SetPosZ(endZ - 4);
				InGameTrainer.instance.animator.Play("IdleArmSwing");
				InGameTrainer.instance.bubbleText.text = "Wow! You just beat your record!";
			}
			
			DestroyWhenOffScreen(go, obstacleLength);
			DestroyWhenOffScreen(connector, 7);
			
			// Each unit of length adds 0.0025 difficulty, so a 40-unit piece adds 0.1, capped at
			// 1.
			this.difficulty += obstacleLength * 0.0025f;
			this.difficulty = this.difficulty.Min(1);
		}

		List<(float, float, float, float)> data = new List<(float, float, float, float)>();

		bool beatenScore;
		
		List<float> difficulties = new List<float>();

		/// <summary>
		/// Waits until the object is gone or lies more than its length behind the generator, then
		/// destroys it if it still exists.
		/// </summary>
		void DestroyWhenOffScreen(GameObject obstacleObject, float obstacleLength)
		{
			Co.WaitUntil(() => !obstacleObject || obstacleObject.transform.position.z < transform.position.z - obstacleLength)
				.Then(() =>
				{
					if (obstacleObject) Destroy(obstacleObject);
				});
		}
		
		public static LevelGenerator instance;

        void Awake()
        {
	        instance = this;
        }

        Obstacle GetNextObstacle()
		{
			// Only obstacles whose minLevel is at or below the game level are eligible.
			var availableObstacles = obstacles.Where(o => o.minLevel <= TrainingGame.instance.gameLevel).ToList();
			
			// Each type is used once per cycle; on exhaustion the cycle restarts keeping only the
			// last type when other types are available, so the same type is not chosen twice in a row.
			foreach (var obstacle in availableObstacles.Shuffle())
			{
				if (!usedObstacleTypes.Contains(obstacle.obstacleType))
				{
					usedObstacleTypes.Add(obstacle.obstacleType);
					return obstacle;
				}
			}
			if (usedObstacleTypes.Count > 0 && availableObstacles.Select(o => o.obstacleType).Distinct().Count() > 1)
			{
				var last = usedObstacleTypes.Last();
				usedObstacleTypes = new List<ObstacleType>() { last };
			}
			else usedObstacleTypes = new List<ObstacleType>();
			// After the reset, the retry finds an unused eligible type.
			return GetNextObstacle();
		}

        void Update()
        {
	        // At most one obstacle is added per frame.
	        if (transform.position.z > endZ - 40)
		        NextObstacle(useTestDifficulty ? testDifficulty : difficulty);
		        
        }
        
        public float difficulty;
	}
}
