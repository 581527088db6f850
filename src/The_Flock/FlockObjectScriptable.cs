/*
 * Describes a buyable flock object as an asset, along with the serialized data nested inside it.
 * The object has an ordered array of levels. Each level has build times, a well-level unlock
 * value, a prefab, item prices and an optional price paid in another object at a given level.
 * UpdatedItemLevelIDs numbers the levels, and GetLabel reads that number back.
 */
using System;
using UnityEngine;

namespace The_Flock
{
    [CreateAssetMenu(fileName = "FlockObject", menuName = "ScriptableObjects/TheFlock/FlockObject")]
    public class FlockObjectScriptable : ScriptableObject
    {
        public int id;
        public UpgradeManager.UpgradeUICategory menuCategory;
        public bool canPurchaseMany;
        public ItemLevel[] itemLevels;
        public AbstractUpgrade abstractUpgrade;

        /// <summary>
        /// Numbers the levels in array order from start. With the default of 1, three levels get
        /// ids 1, 2 and 3. Unity does not serialize the internal id field, so it stays 0 and labels
        /// read "Level-0" until this method runs.
        /// </summary>
        public void UpdatedItemLevelIDs(int start = 1)
        {
            var counter = start;

            foreach (var level in itemLevels)
            {
                level.id = counter;
                counter++;
            }
        }
    }

    [Serializable]
    public class ItemLevel
    {
        internal int id;
        [SerializeField] private float buildTimeLengthPC;
        [SerializeField] private float buildTimeLengthMobile;
        [Space(10)] public int wellLevelUnlock;
        public GameObject flockObjectPrefab;
        public ItemPrice[] itemPrices;
        public ObjectPrice objectPrice;

        public string GetLabel()
        {
            return $"Level-{id}";
        }

        /// <summary>
        /// Returns only buildTimeLengthPC. The mobile field is not read by this method.
        /// </summary>
        public float GetBuildTime()
        {
            return buildTimeLengthPC;
        }
    }

    [Serializable]
    public class ItemPrice
    {
        /// <summary>
        /// SerializeReference lets the field hold any InventoryItem subclass instance, not only the
        /// base type.
        /// </summary>
        [SerializeField, SerializeReference] public InventoryItem item;
        /// <summary>
        /// A stackable item contributes its stackCount. Any other item, or a null item, counts as
        /// 1.
        /// </summary>
        private int quantity => (item as StackableItem)?.stackCount ?? 1;

        /// <summary>
        /// Scales the per-item quantity, so a stack of 5 with multiplier 3 gives 15.
        /// </summary>
        public int GetQuantity(int multiplier)
        {
            return quantity * multiplier;
        }

        private string GetLabel()
        {
            return $"{item.name} {quantity}";
        }
    }

    [Serializable]
    public class ObjectPrice
    {
        public FlockObjectScriptable scriptableObject;
        public int level;

        /// <summary>
        /// The price applies only when an asset is referenced. The level field is meaningless
        /// without one.
        /// </summary>
        public bool InUse()
        {
            return scriptableObject != null;
        }
    }
}
