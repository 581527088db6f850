using System.Collections.Generic;

namespace Shops
{
    [System.Serializable]
    public class ShopData<T> where T : ShopItem
    {
        [System.Serializable]
        // Sorry for the bad naming... it just makes sense to define a variant of ShopData that only references one item for the frontend stuff.
        public class ShopDataItem<TU> where TU : ShopItem
        {
            public TU item;
            public bool inStock;
            public float gameTimeToRestock;

            public static ShopDataItem<TU> FromItem(TU item)
            {
                // A new item starts in stock, with no restock time pending.
                return new ShopDataItem<TU> { item = item, inStock = true, gameTimeToRestock = 0f };
            }

            public void EmptyStock()
            {
                inStock = false;
                // The restock time is 600 game-time units after the current profile game time.
                gameTimeToRestock = SaveData.profile.gameTime + 600f;
            }

        }

        /// <summary>
        /// There are four tiers, matching the four id lists in ShopManager and the order of
        /// tiersByIndex.
        /// </summary>
        public List<ShopDataItem<T>> tierOneItems;
        public List<ShopDataItem<T>> tierTwoItems;
        public List<ShopDataItem<T>> tierThreeItems;
        public List<ShopDataItem<T>> tierFourItems;
    }
}
