/*
 * Spawns a buoyant coin at each marker, parented here, then destroys the markers' parent; destroys
 * itself once the camera is over 150 units past it on z.
 */
using System;
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

namespace SwimmingBeginnerTraining
{
public class CoinSpawner : MonoBehaviour
{
	public Transform[] coinPositions;

	public void SpawnCoins()
	{
		coinPositions.ForEach(delegate(Transform x)
		{
			TrainingCoin.CreateBuoyantCoin(x.position, base.transform, -1f);
		});
		UnityEngine.Object.Destroy(coinPositions[0].parent.gameObject);
	}

	private void Update()
	{
		if (CameraFinder.main.transform.position.z - base.transform.position.z > 150f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
}
