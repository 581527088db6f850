/*
 * Scene singleton that works out a shop's level from save data. It finds the shop config for the
 * type, keeps saved flock objects in that shop's menu category, and returns the level of the first
 * saved object whose id matches a level prefab, scanning the levels in order.
 */
using System;
using System.Linq;
using UnityEngine;

public class FlockBuildingDataFinder : MonoBehaviour {
	[Serializable]
	public enum Shop {
		Costume,
		Food,
		Hats,
		Paint,
		Salon,
		Shoes,
		Tattoo,
		Museum,
		TrainingCenter,
		CookingPot,
	}
	
	public static FlockBuildingDataFinder instance;
	public FlockShopsScriptable shops;
	public AllFlockObjectsScriptable allFlockObjectsScriptables;
	

	void Awake() {
		instance = this;
	}

	public int FindShopLevel(Shop shopType) {
		// Single throws unless exactly one config entry has this shop type.
		var selectedShop = shops.shops.Single(x => x.shopType == shopType).shop;
		var placedFlockObjects = SaveData.profile.theFlock.serialisedFlockObjects.Where(x => x.category == selectedShop.menuCategory).ToList();
		foreach (var itemLevel in selectedShop.itemLevels) {
			foreach (var placedObject in placedFlockObjects) {
				var flockObject = itemLevel.flockObjectPrefab.GetComponent<FlockObject>();
				if (placedObject.id == flockObject.id) {
					// A building still under construction counts one lower, so level 3 being built
					// gives 2. With no match the result is 0.
					if (placedObject.isUnderConstruction) {
						return placedObject.level - 1;
					}
					return placedObject.level;
				}
			}
		}
		return 0;
	}
}
