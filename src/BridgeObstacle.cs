/*
 * Builds three bridge pieces end to end along z. Each piece's start lane matches the previous
 * piece's end lane, and its difficulty tier comes from a jittered difficulty. Each piece also gets
 * a connector and a coin, and Init reports the total z length used.
 */
using System.Linq;
using UnityEngine;
using Mivoza;
using RunningBeginnerTraining;

public class BridgeObstacle : Obstacle
{
	[System.Serializable]
	public class Bridge
	{
		public GameObject prefab;
		[Range(1, 3)]
		public int start = 1;
		[Range(1, 3)]
		public int end = 1;
		[Range(1, 3)]
		public int difficulty = 1;
		public float length = 4;

	}
	public Bridge[] bridges;
	public GameObject connectorPiecePrefab;
	float zPosition;

	public override void Init(float difficulty, out float length)
	{
		length = 0;
		zPosition = transform.position.z;
		// This seed piece is never spawned; only its end lane constrains the first real bridge's
		// start.
		var previousBridge = bridges.Where(bridge => bridge.end < 3).Random();
        for (int i = 0; i < 3; i++)
        {
			var currentDifficulty = (difficulty + Random.Range(-0.2f, 0.2f)).Clamp(0, 1);
			// Example: difficulty 0.5 jittered by +0.1 gives 0.6, which is tier 2; anything at or
			// above 0.88 gives tier 3.
			var difficultyInt = currentDifficulty < 0.33f ? 1 : currentDifficulty < 0.88f ? 2 : 3;
			var options = bridges.Where(bridge => previousBridge.end == bridge.start && bridge.difficulty == difficultyInt).ToList();
			var currentBridge = options[0];
			if (options.Count > 1)
			{
				currentBridge = options.Random();
			}

			var spawnedBridge = Instantiate(currentBridge.prefab, transform, false);
			spawnedBridge.transform.position = transform.position.WithZ(zPosition);
			zPosition += currentBridge.length;
			length += currentBridge.length;
			
			var spawnedConnector = Instantiate(connectorPiecePrefab, transform, false);
			// Lanes 1, 2 and 3 map to x -3, 0 and 3. The connector sits on the end lane just past
			// the bridge and adds 1 to length.
			var lastX = currentBridge.end == 3 ? 3 : currentBridge.end == 2 ? 0 : -3;

			TrainingCoin.Create(new Vector3(currentBridge.start == 3 ? 3 : currentBridge.start == 2 ? 0 : -3, 0.5f, 0), spawnedBridge.transform);
			
			spawnedConnector.transform.position = transform.position.WithZ(zPosition).WithX(lastX);
			zPosition += 1;
			length += 1;
			previousBridge = currentBridge;
        }
	}
}
