/*
 * Asset listing shops. Each entry pairs a flock object asset with a FlockBuildingDataFinder.Shop
 * value, and the asset holds data only.
 */
using System;
using UnityEngine;

namespace The_Flock
{
    [CreateAssetMenu(fileName = "FlockShopsScriptable", menuName = "ScriptableObjects/TheFlock/FlockShopsScriptable")]
    public class FlockShopsScriptable : ScriptableObject
    {
        public ShopContainer[] shops;
    }

    [Serializable]
    public class ShopContainer
    {
        public FlockObjectScriptable shop;
        public FlockBuildingDataFinder.Shop shopType;
    }
}
