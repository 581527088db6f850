/*
 * Holds the player's items in one static list, filled lazily from
 * SaveData.profile.serialisedInventoryItems and written back by Save. A stackable item lives as a
 * single entry whose stackCount grows and shrinks, while other items take one entry per copy; most
 * lookups match on exact runtime type plus id. Load runs once per loaded flag, rebuilding each
 * entry from its type name, then calls IntegrityCheck. That check grants items whose
 * itemConditions hold and trims special item 0. Save only replaces the serialised list on the
 * profile, and skips it when the result looks wiped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Shared by every caller. GetItems and ContainsItem load before reading, while TryFindItem
    /// searches the list as it stands.
    /// </summary>
    private static List<InventoryItem> items = new List<InventoryItem>();
    internal static bool loaded;
    /// <summary>
    /// Flat save form of one item. Fields that don't apply to the item's type keep the defaults
    /// Save writes, such as -1 ids and a stackCount of 1.
    /// </summary>
    [Serializable]
    public class SerialisedItem
    {
        public int id;
        public int equippedDuckId = -1;
        public int customTextureId = -1;
        public Color customTextureColour;
        public int colourId;
        public int stackCount;
        public string dateAchieved;
        /// <summary>
        /// Holds the name from GetType().ToString(); Load turns it back into a class.
        /// </summary>
        public string type;
    }

    public class ItemCondition
    {
        public InventoryItem item;
        public Func<bool> condition;
    }

    /// <summary>
    /// Each condition is checked on every load, and its item is added if the condition holds but
    /// the item is missing. For item 3, the number of true cloud achievements must exceed the
    /// number of elevators unlocked: key and gem collected with one elevator gives 2 &gt; 1, so a
    /// gem is owed. Item 0 needs 1 to 7 champions beaten and more than well level minus 2: 3
    /// champions at well level 3 gives 3 &gt; 1.
    /// </summary>
    static ItemCondition[] itemConditions = new ItemCondition[]
    {
        new(){item = new SpecialItem(7), condition = () => SaveData.profile.loversSpringChestOpened },
        new(){item = new SpecialItem(8), condition = () => SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 6 },
        new(){item = new SpecialItem(9), condition = () => SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenMiniGame },
        new(){item = new SpecialItem(10), condition = () => SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenMiniGame },
        new(){item = new SpecialItem(11), condition = () => SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenMiniGame },
        new(){item = new SpecialItem(12), condition = () => SaveData.GetOverworldArea(WorldMap.Area.CloudRepublic).beatenMiniGame },
        new(){item = new SpecialItem(13), condition = () => SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown).beatenMiniGame },
        new(){item = new SpecialItem(15), condition = () => SaveData.HasDefeatedDuck(WorldMap.Area.QuackbeardsCove, 7) },
        new(){item = new SpecialItem(16), condition = () => SaveData.HasDefeatedDuck(WorldMap.Area.QuackbeardsCove, 6) },
        new(){item = new SpecialItem(17), condition = () => SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 2 },
        new(){item = new SpecialItem(14), condition = () => SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4 },
        new(){item = new SpecialItem(19), condition = () => SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Archery) },
        new(){item = new SpecialItem(21), condition = () => SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.HotAirBalloon) },
        new(){item = new SpecialItem(20), condition = () => SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Valley) },
        new(){item = new SpecialItem(3), condition = () => (new []{SaveData.profile.collectedStormCloudKey, SaveData.profile.collectedCloudPrincessGem, SaveData.profile.cloudKingdomSkillDucksDefeated.Count >= 3}).Count(x => x) > SaveData.profile.cloudElevatorsUnlocked.Count},
        new(){item = new SpecialItem(22), condition = () => SaveData.profile.collectedStormCloudKey && SaveData.profile.collectedCloudPrincessGem && SaveData.profile.cloudKingdomSkillDucksDefeated.Count >= 3 },
        new(){item = new SpecialItem(4), condition = () => SaveData.HasDefeatedDuck(WorldMap.Area.VolcanoTown, 0) },
        new(){item = new SpecialItem(0), condition = () => SaveData.ChampionsBeatenCount() > 0 && SaveData.ChampionsBeatenCount() > SaveData.GetWellLevel()-2 && SaveData.ChampionsBeatenCount() <= 7 },
        new(){item = new SpecialItem(1), condition = () => SaveData.profile.fishCaught.Contains(0) },
        new(){item = new SpecialItem(18), condition = () => SaveData.profile.fishCaught.Contains(0) },
        
        new(){item = new AnimalItem(0), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.CostumeShopkeeper) },
        new(){item = new AnimalItem(1), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.SalonShopkeeper) },
        new(){item = new AnimalItem(2), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.FoodShopkeeper) },
        new(){item = new AnimalItem(3), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.TattooShopkeeper) },
        new(){item = new AnimalItem(4), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.ShoeShopkeeper) },
        new(){item = new AnimalItem(5), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.JellyCoinDuck) },
        new(){item = new AnimalItem(6), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.SchoolHeadmaster) },
        new(){item = new AnimalItem(7), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.DyeShopkeeper) },
        new(){item = new AnimalItem(8), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.ClimbingTrainer) },
        new(){item = new AnimalItem(9), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.JumpingTrainer) },
        new(){item = new AnimalItem(10), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.BalancingTrainer) },
        new(){item = new AnimalItem(11), condition = () => SaveData.CharacterUnlocked(SaveData.OverworldCharacter.HatShopkeeper) },

    };

    /// <summary>
    /// Matches on exact runtime type and id, so a subclass instance with the same id does not
    /// count.
    /// </summary>
    public static bool ContainsItem(InventoryItem item)
    {
        Load();
        return items.Any(i => i.GetType() == item.GetType() && i.id == item.id);
    }

    // Callers that write new(id) mean a special item (the cloud lift gems).
    public static bool ContainsItem(SpecialItem item) => ContainsItem((InventoryItem)item);
    public static int RemoveItems(SpecialItem item, int count = 1) => RemoveItems((InventoryItem)item, count);

    //replacement for ContainsItem with out var
    public static bool TryFindItem(InventoryItem item, out InventoryItem matchingItem)
    {
        // Returns the first entry of the same exact type and id, or null, without calling Load
        // first.
        matchingItem = items.Find(i => i.GetType() == item.GetType() && i.id == item.id);
        return matchingItem != null;
    }

    /// <summary>
    /// Gives item 22 once three or more cloud elevators are unlocked, otherwise item 3.
    /// </summary>
    public static void AddCloudElevatorGem()
    {
        if (SaveData.profile.cloudElevatorsUnlocked.Count >= 3)
        {
            AddItem(new SpecialItem(22, 1));
        }
        else
        {
            AddItem(new SpecialItem(3, 1));
        }
    }

    /// <summary>
    /// Special item 5 is swapped for one currency item 2. The bag alert fires when a non-currency
    /// item had a count of zero beforehand. A stackable item already held only raises the existing
    /// stackCount: by manualCount when given, else by the item's own stackCount. A stack of 3 plus
    /// an item of 2 makes 5, or 7 with manualCount 4. Otherwise the passed object itself is
    /// appended and manualCount is not used.
    /// </summary>
    public static void AddItem(InventoryItem item, int manualCount = -1)
    {
        if (item is SpecialItem && item.id == 5){AddItem(new CurrencyItem(2, 1));return;}
        
        
        if (GetCount(item) == 0 && item is not CurrencyItem) HUD.AddAlertToButton(HUD.ButtonType.Bag);
        
        if (item is StackableItem item1 && ContainsItem(item))
        {
            if (TryFindItem(item1, out var matchingItem))
            {
                var matchingItemStack = (StackableItem)matchingItem;
                var amount = manualCount == -1 ? item1.stackCount : manualCount;
                matchingItemStack.stackCount+=amount;
            }
        }
        else
        {
            items.Add(item);
        }
    }

    [Obsolete]
    public static void AddItems(InventoryItem item, int count)
    {
        count.Times(() => { items.Add(item); });
    }

    /// <summary>
    /// Appends the entries as given, without merging them into existing stacks; the alert fires if
    /// any non-currency item was absent.
    /// </summary>
    public static void AddItems(List<InventoryItem> items)
    {
        if(items.Any(item => GetCount(item) == 0 && item is not CurrencyItem))HUD.AddAlertToButton(HUD.ButtonType.Bag);
        Inventory.items.AddRange(items);
    }

    public static List<InventoryItem> GetItems()
    {
        Load();
        return items;
    }

    /// <summary>
    /// Uses 'is', so unlike ContainsItem a subclass of T also matches; returns the first hit, or
    /// null.
    /// </summary>
    public static T GetItem<T>(int id) where T : InventoryItem
    {
        foreach (var item in GetItems())
        {
            if(item is T _typedItem)
            {
                if (item.id == id)
                {
                    return _typedItem;
                }
            }
        }
        return null;
    }

    public static List<T> GetItems<T>() where T : InventoryItem
    {
        var list = new List<T>();
        foreach (var item in GetItems())
        {
            if (item is T _typedItem)
            {
                list.Add(_typedItem);
            }
        }

        return list;
    }

    public static List<T> GetItems<T>(int id) where T : InventoryItem
    {
        var list = new List<T>();
        foreach (var item in GetItems())
        {
            if (item is T _typedItem)
            {
                if (item.id == id)
                {
                    list.Add(_typedItem);
                }
            }
        }

        return list;
    }

    [Obsolete("Use GetCount(InventoryItem item) instead to take account of stackable values")]
    public static int GetCount<T>(int id) where T : InventoryItem
    {
        return GetItems().Count(inventoryItem => inventoryItem is T && inventoryItem.id == id);
    }

    /// <summary>
    /// Counts entries, not stack sizes.
    /// </summary>
    public static int GetCount<T>() where T : InventoryItem
    {
        return GetItems().Count(inventoryItem => inventoryItem is T);
    }

    /// <summary>
    /// For a stackable item this is the stackCount of the held entry, or 0; for others, the number
    /// of entries with the same exact type and id.
    /// </summary>
    public static int GetCount(InventoryItem item)
    {
        if (item is StackableItem item1)
        {
            if (TryFindItem(item1, out var match))
            {
                return ((StackableItem)match).stackCount;
            }

            return 0;
        }

        return GetItems().Count(inventoryItem => inventoryItem.GetType() == item.GetType() && inventoryItem.id == item.id);
    }

    [Obsolete("Use RemoveItems(InventoryItem item, int count) instead to take account of stackable values")]
    public static void RemoveItem<T>(int id) where T : InventoryItem
    {
        items.Remove(GetItem<T>(id));
    }

    /// <summary>
    /// A stackable request at or above the held stack removes the whole entry and returns its size;
    /// a smaller one subtracts from the stack. With 5 held, removing 7 returns 5 and drops the
    /// entry, while removing 2 leaves 3 and returns 2. If no entry is found, 0 is returned. A
    /// non-stackable item goes through List.Remove once, and count is returned as given.
    /// </summary>
    public static int RemoveItems(InventoryItem item, int count = 1)
    {
        int removed = 0;
        if (item is StackableItem item2)
        {
            if (TryFindItem(item, out var number) && count >= GetCount(item))
            {
                removed = GetCount(item);
                items.Remove(number);
            }
            else if (TryFindItem(item2, out var match))
            {
                ((StackableItem)match).stackCount -= count;
                removed = count;
            }
        }
        else
        {
            Debug.Log("WARNING - you probably don't want to call this on a non-stackable item");
            items.Remove(item);
            removed = count;
        }

        return removed;
    }

    /// <summary>
    /// Turns each item into a SerialisedItem. Equippable items add duck and colour, custom costumes
    /// their texture, stackables their count and trophies their date.
    /// </summary>
    public static void Save()
    {
        var si = new List<SerialisedItem>();
        foreach (var item in items)
        {
            // A failure on one item is logged and shown in a popup; that item is left out while
            // the rest still save.
            try
            {
                if (item == null) continue;
                int id = item.id;
                var type = "";

                var equippedDuckId = -1;
                var customTextureId = -1;
                var customTextureColour = new Color();
                var colourId = -1;
                var stackCount = 1;
                var dateAchieved = "";

                if (item is EquippableItem item2)
                {
                    equippedDuckId = item2.equippedDuckId;
                    colourId = item2.colourId;

                    if (item is Costume { isCustom: true } costume)
                    {
                        customTextureId = costume.customTextureId;
                        customTextureColour = costume.customTextureColour;
                    }
                }

                if (item is StackableItem item3)
                {
                    stackCount = item3.stackCount;
                }

                if (item is TrophyItem item4)
                {
                    dateAchieved = item4.dateAchieved;
                }

                type = item.GetType().ToString();
                
                
                si.Add(new SerialisedItem()
                {
                    id = id,
                    type = type,
                    equippedDuckId = equippedDuckId,
                    customTextureId = customTextureId,
                    customTextureColour = customTextureColour,
                    colourId = colourId,
                    stackCount = stackCount,
                    dateAchieved = dateAchieved
                });
            }
            catch (Exception e)
            {
                var msg = "Error saving item: " + item.GetType() + " " + item.id + " (" + e + ")";
                Debug.Log(msg);
                PopupManager.AddToQueue(new SingleButtonNoTitle(){ message = msg, buttonLabel = "Okay" });
            }
        }

        // Guards against replacing a profile that held more than 5 entries with an empty list; in
        // that case the stored list is kept.
        if (SaveData.profile.serialisedInventoryItems.Count > 5 && si.Count < 1)
        {
            Debug.LogError("ERROR - not saving inventory because it looks like it has been wiped");
            return;
        }

        SaveData.profile.serialisedInventoryItems = si;
    }

    /// <summary>
    /// Discards the in-memory list and rebuilds it from the profile, including a fresh
    /// IntegrityCheck.
    /// </summary>
    public static void ForceLoad()
    {
        loaded = false;
        Load();
    }

    /// <summary>
    /// Besides restoring items, clears VolcanoTown's postTournamentCutsceneViewed while its
    /// qualifiers are unbeaten, and caps special item 0 at allowedTickets.
    /// </summary>
    public static void IntegrityCheck()
    {
        foreach (var itemCondition in itemConditions)
        {
            if (itemCondition.condition() && !ContainsItem(itemCondition.item))
            {
                AddItem(itemCondition.item);
                if(Application.isEditor)Debug.LogError("ERROR - integrity check found an item missing ("+itemCondition.item.GetName()+"). Adding to inventory...");
            }
        }

        if (!SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown).beatenTournamentQualifiers)
        {
            SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown).postTournamentCutsceneViewed = false;
        }

        if (SaveData.ChampionsBeatenCount() > 0 && SaveData.ChampionsBeatenCount() <= 7)
        {
            // With 3 champions beaten and well level 3, allowedTickets is 3 - 1 = 2, so a stack of
            // 4 is cut to 2.
            int allowedTickets = SaveData.ChampionsBeatenCount() - (SaveData.GetWellLevel()-2);
            if (Inventory.GetCount(new SpecialItem(0)) > allowedTickets)
            {
                GetItem<SpecialItem>(0).stackCount = allowedTickets;
            }
        }
    }

    public static void Load()
    {
        if (loaded) return;
        // Set before the loop so that Load calls made during IntegrityCheck, through ContainsItem,
        // return at once instead of clearing the list again.
        loaded = true;
        items.Clear();
        foreach (var serializedItem in SaveData.profile.serialisedInventoryItems)
        {
            if (serializedItem == null) continue;
            try
            {
                // Hat, Costume, Shoe and TrophyItem are built by hand to restore their extra
                // fields. Any other type name is resolved in Assembly-CSharp and built through a
                // constructor taking (id, stackCount).
                if (serializedItem.type == "Hat")
                {
                    items.Add(new Hat(serializedItem.id){equippedDuckId = serializedItem.equippedDuckId, colourId = serializedItem.colourId});
                    continue;
                }

                if (serializedItem.type == "Costume")
                {
                    items.Add(new Costume(serializedItem.id){equippedDuckId = serializedItem.equippedDuckId, colourId = serializedItem.colourId, customTextureId = serializedItem.customTextureId, customTextureColour = serializedItem.customTextureColour});
                    continue;
                }

                if (serializedItem.type == "Shoe")
                {
                    items.Add(new Shoe(serializedItem.id){equippedDuckId = serializedItem.equippedDuckId, colourId = serializedItem.colourId});
                    continue;
                }

                if (serializedItem.type == "TrophyItem")
                {
                    items.Add(new TrophyItem(serializedItem.id){stackCount = serializedItem.stackCount, dateAchieved = serializedItem.dateAchieved});
                    continue;
                }

                var type = Type.GetType(serializedItem.type + ", Assembly-CSharp");
                items.Add((InventoryItem)Activator.CreateInstance(type, serializedItem.id, serializedItem.stackCount));
            }
            catch (Exception e)
            {
                // An unreadable entry is reported and skipped, so the rest still load.
                var msg = "Error loading item: " + serializedItem.type + " " + serializedItem.id + " (" + e + ")";
                Debug.Log(msg);
                PopupManager.AddToQueue(new SingleButtonNoTitle(){ message = msg, buttonLabel = "Okay" });
            }
        }
        
        IntegrityCheck();
    }

    public static InventoryItem CreateItem(InventoryItem item, int count)
    {
        // Returns a new instance of the same stackable kind, with count as its size, checked in
        // the order shown; any other kind yields null.
        if (item is MaterialItem) return new MaterialItem(item.id, count);
        if (item is Crop) return new Crop(item.id, count);
        if (item is Fish) return new Fish(item.id, count);
        if (item is CurrencyItem) return new CurrencyItem(item.id, count);
        if (item is Seed) return new Seed(item.id, count);
        if (item is Meal) return new Meal(item.id, count);
        return null;
    }

    public static void LogItems()
    {
        // Logs each equippable item's name and colourId.
        foreach (var item in items.Where(i => i is EquippableItem))
        {
            var i2 = (EquippableItem)item;
            Debug.Log(item.name + " colour: " + i2.colourId);
        }
    }

    public static void ClearTrash()
    {
        // Keeps only entries with an id of 0 or more.
        items = items.Where(item => item.id >= 0).ToList();
    }
}
