/*
 * Builds the flock's AI grid according to how many areas are unlocked, then destroys or hides the
 * source objects, and finally builds everything for spawned flock objects and ducks. UnlockVines
 * later reactivates the ground objects and rebuilds.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

public class FlockAIGrid : AIGrid {
	public GameObject waterGridObjects;
	public GameObject[] gridObjects;
	

	void Awake() {
		// With 0, only the first ground object is used and there is no water. With 1, the first
		// two ground objects plus water on layer 2 are used. Any other value, including negatives,
		// uses all objects.
		switch (SaveData.profile.theFlock.theFlockUnlockedAreas) {
			case 0:
				AddGrid(new [] { gridObjects.First() }, 1, GridPosition.TerrainType.Ground);
				break;
			case 1: 
				AddGrid(gridObjects.Take(2).ToArray(), 1, GridPosition.TerrainType.Ground);
				AddGrid(new []{waterGridObjects}, 2, GridPosition.TerrainType.Water);
				break;
			default: 
				AddGrid(gridObjects, 1, GridPosition.TerrainType.Ground);
				AddGrid(new []{waterGridObjects}, 2, GridPosition.TerrainType.Water);
				break;
		}
		// Destroyed when no recruits are queued or brambles are unlocked; otherwise they are only
		// hidden, so UnlockVines can show them again.
		if (RecruitQueue.Get().Count == 0 || SaveData.profile.theFlock.bramblesUnlocked) {
			gridObjects.ForEach(x => {
				if (x) {
					Destroy(x.gameObject);
				}
			});
			Destroy(waterGridObjects);
		} else {
			gridObjects.ForEach(x => {
				if (x) {
					x.gameObject.SetActive(false);
				}
			});
			waterGridObjects.SetActive(false);
		}
		CreateEverything(() => ConstructionManager.instance.spawnedFlockObjects, () => TheFlockManager.instance.GetDuckAIs());
	}
	
	/// <summary>
	/// Reactivates objects before adding them as ground, then rebuilds the grid contents.
	/// </summary>
	public void UnlockVines() {
		gridObjects.ForEach(x => {
			if (x) {
				x.gameObject.SetActive(true);
			}
		});
		AddGrid(gridObjects, 1, GridPosition.TerrainType.Ground);
		CreateEverything(() => ConstructionManager.instance.spawnedFlockObjects, () => TheFlockManager.instance.GetDuckAIs());
	}
}
