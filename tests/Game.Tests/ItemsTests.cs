/*
 * Covers buying in the smuggler shop, saving and reloading the inventory, equipment bonuses, the
 * level curve, the inventory integrity check and item ids past the catalogue. The constructor
 * points both SaveData.profile and profile0 at one new profile, reloads the inventory from it and
 * empties the static set of completed mallard tasks, so nothing carries over between tests. Child
 * and Section create parented UI pieces. SmugglerLargeDisplay assembles the shop's item view while
 * inactive, wires its buy button and then activates it, and the shop test builds the item list
 * around that view.
 */
using System.IO;
using SteamCloudSaving;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Skill = Duck.Skill;

public class ItemsTests
{
    public ItemsTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "items-" + Path.GetRandomFileName()));
        // Both names refer to the same new profile, so anything that works through slot 0 sees
        // this test's data.
        SaveData.profile = SaveData.profile0 = new SaveData.Profile();
        Inventory.ForceLoad();
        // The set is static, so tasks completed in one test would otherwise count in the next.
        MallardTasks.completedMallardTaskIds.Clear();
    }

    static T Child<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // The child is named after its component type.
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static ItemLargeDisplay.DescriptionSection Section(GameObject parent)
    {
        var go = new GameObject("Section");
        go.transform.SetParent(parent.transform);
        // Each section is its own object, with a CanvasGroup and a description text beneath it.
        return new ItemLargeDisplay.DescriptionSection { gameObject = go, canvasGroup = go.AddComponent<CanvasGroup>(), description = Child<TextMeshProUGUI>(go) };
    }

    // The smuggler shop's large view of one item, with its buy button wired as the scene wires it.
    static ItemLargeDisplay SmugglerLargeDisplay()
    {
        var root = new GameObject("Smuggler Shop");
        // Kept inactive until every field is set, so the display wakes with them filled.
        root.SetActive(false);
        var shop = root.AddComponent<ItemLargeDisplay>();
        shop.isSmugglerShop = true;
        shop.image = Child<Image>(root);
        shop.iconBackground = new GameObject("Icon Background");
        shop.itemName = Child<TextMeshProUGUI>(root);
        shop.inBagText = Child<TextMeshProUGUI>(root);
        shop.equippedByText = Child<TextMeshProUGUI>(root);
        shop.useButton = Child<Button>(root);
        shop.useButton.gameObject.AddComponent<CanvasGroup>();
        // Clicking the use button calls BuyButton; the buy test depends on this wiring.
        shop.useButton.onClick.AddListener(shop.BuyButton);
        shop.useButtonBlueText = Child<TextMeshProUGUI>(shop.useButton.gameObject);
        shop.useButtonRedText = Child<TextMeshProUGUI>(shop.useButton.gameObject);
        shop.normal = Section(root);
        shop.food = Section(root);
        shop.equippable = Section(root);
        shop.otherObjectsToHide = new GameObject[0];
        root.SetActive(true);
        return shop;
    }

    [Fact]
    public void TheSmugglerSellsAnItemPickedFromTheListForItsPriceAndRefusesOneTheCoinsCannotPayIntoTheSave()
    {
        // Tasks 0 to 4 are marked done before the shop builds its list.
        for (int id = 0; id < 5; id++) MallardTasks.completedMallardTaskIds.Add(id);
        var (seed, ability) = (new Seed(0), new AbilityItem(1));
        // These coins cover the seed and leave ability price − 1, one coin short of the ability.
        SaveData.profile.coins = seed.GetPrice() + ability.GetPrice() - 1;
        var item = new GameObject("Item");
        // Kept inactive as a template, with its fields filled before the shop copies it.
        item.SetActive(false);
        var display = item.AddComponent<ItemDisplay>();
        display.image = Child<Image>(item);
        display.largeBackgroundImage = Child<Image>(item);
        display.shine = Child<Image>(item);
        display.alert = Child<Image>(item);
        display.quantityText = Child<TextMeshProUGUI>(item);
        display.inventoryItemAvatar = Child<InventoryItemAvatar>(item);
        item.AddComponent<ButtonMivoza>();
        var manager = new GameObject("Smuggler Shop Manager");
        manager.SetActive(false);
        var shop = manager.AddComponent<SmugglerShopManager>();
        new GameObject("Panel").transform.SetParent(manager.transform);
        shop.tasksLeft = Child<TextMeshProUGUI>(manager);
        shop.coinCount = Child<TextMeshProUGUI>(manager);
        shop.rightPanel = Child<CanvasGroup>(manager);
        shop.disabledScrollBar = new GameObject("Scroll Bar");
        shop.scrollContents = Child<RectTransform>(manager);
        shop.itemPrefab = item;
        shop.itemLargeDisplay = SmugglerLargeDisplay();
        manager.SetActive(true);
        // Five frames let the shop fill scrollContents from the item template.
        Engine.Frames(5);

        void Buy(int index, InventoryItem wanted)
        {
            // Clicks the list entry at the given index, then waits up to 120 frames for the large
            // display to name the wanted item before pressing buy.
            shop.scrollContents.GetChild(index).GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => shop.itemLargeDisplay.itemName.text == wanted.name, 120));
            shop.itemLargeDisplay.useButton.onClick.Invoke();
        }
        Buy(2, seed); // the first seed
        Assert.Equal("1 in bag", shop.itemLargeDisplay.inBagText.text);
        Buy(0, ability); // the first ability, a coin short
        Engine.Frame();
        // After the refused purchase, the coin counter still matches the saved coin count.
        Assert.Equal(SaveData.profile.coins.ToString(), shop.coinCount.text);

        ShopsTests.Saved();
        // Only the seed's price was taken: (seed + ability − 1) − seed = ability − 1.
        Assert.Equal(ability.GetPrice() - 1, SaveData.profile.coins);
        Assert.Equal(1, Inventory.GetCount(seed));
        Assert.Equal(0, Inventory.GetCount(ability));
    }

    [Fact]
    public void TheInventoryComesBackFromTheSavedProfile()
    {
        // Two hardwood stacks of 4 and 3 merge into one entry of 7, so together with the hat and
        // the trophy the inventory holds three entries.
        Inventory.AddItem(new MaterialItem(MaterialItem.MaterialType.Hardwood, 4));
        Inventory.AddItem(new MaterialItem(MaterialItem.MaterialType.Hardwood, 3));
        Inventory.AddItem(new Hat(3) { colourId = 2 });
        Inventory.AddItem(TrophyItem.CreateTrophy(TrophyItem.Trophy.Fishing));
        Inventory.Save();

        // A round trip through JSON gives a new profile object, so the reload below reads only
        // what was saved.
        SaveData.profile = SaveLoadFile.GetProfileFromJson(SaveLoadFile.SendProfileToJson(SaveData.profile));
        Inventory.ForceLoad();

        Assert.Equal(3, Inventory.GetItems().Count);
        Assert.Equal(7, Inventory.GetCount(new MaterialItem(MaterialItem.MaterialType.Hardwood)));
        var hat = Inventory.GetItem<Hat>(3);
        Assert.Equal(2, hat.colourId);
        // The hat keeps its colour but comes back unequipped.
        Assert.False(hat.isEquipped);
        Assert.True(Inventory.ContainsItem(new TrophyItem((int)TrophyItem.Trophy.Fishing, 1)));
    }

    [Fact]
    public void WearingAnItemAddsItsLevelsAtTheDucksOwnGrade()
    {
        var duck = new Duck();
        // Running is at level 20, grade B; the other skills keep their defaults.
        duck.stats.running = new Duck.Stat(20, Duck.Stats.Grade.B);
        Assert.Equal(0f, duck.GetEquipmentSkillPointsBonus(Skill.Running));

        // Hat 0 gives +1 running and +1 swimming.
        duck.appearance.hat = new Hat(0);
        Assert.Equal(1, duck.GetEquipmentLevelBonus(Skill.Running));
        // The same +1 level is worth 16 points for running and 10 for swimming, because the points
        // follow each skill's own grade.
        Assert.Equal(16f, duck.GetEquipmentSkillPointsBonus(Skill.Running));
        Assert.Equal(10f, duck.GetEquipmentSkillPointsBonus(Skill.Swimming));
        Assert.Equal(0f, duck.GetEquipmentSkillPointsBonus(Skill.Flying));

        // A hat built without an id gives no bonus.
        duck.appearance.hat = new Hat();
        Assert.Equal(0f, duck.GetEquipmentSkillPointsBonus(Skill.Running));
    }

    [Fact]
    public void TheLevelCurveRoundsDownAndStopsAtOneHundred()
    {
        var stats = new Duck.Stats();
        Assert.Equal(0, stats.GetLevel(0f));
        // Level 0 still needs 0.01 xp.
        Assert.Equal(0.01f, stats.GetXp(0), 3);
        Assert.Equal(10, stats.GetLevel(stats.GetXp(10)));
        // 0.02 short of level 10's xp rounds down to 9.
        Assert.Equal(9, stats.GetLevel(stats.GetXp(10) - 0.02f));
        Assert.Equal(100, stats.GetLevel(stats.GetXp(100)));

        var stat = new Duck.Stat { level = 150 };
        // Setting 150 stores 100, whose xp is 5225.01.
        Assert.Equal(100, stat.level);
        Assert.Equal(5225.01f, stat.xp, 2);
        stat.AddLevel(-200);
        // Lowering by 200 stops at 0.
        Assert.Equal(0, stat.level);
    }

    [Fact]
    public void TheIntegrityCheckGivesBackOwedItemsAndCapsTheWellTickets()
    {
        SaveData.profile.loversSpringChestOpened = true;
        SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion = true;
        // With the chest opened and one champion beaten, the check adds special item 7 and one of
        // item 0, but not item 8.
        Inventory.IntegrityCheck();
        Assert.True(Inventory.ContainsItem(new SpecialItem(7)));
        Assert.Equal(1, Inventory.GetCount(new SpecialItem(0)));
        Assert.False(Inventory.ContainsItem(new SpecialItem(8)));

        // One champion beaten and no well (level 1) allows 1 - (1 - 2) = 2 well tickets.
        Inventory.AddItem(new SpecialItem(0, 4));
        Inventory.IntegrityCheck();
        Assert.Equal(2, Inventory.GetCount(new SpecialItem(0)));
    }

    [Fact]
    public void AnIdPastTheCatalogueGivesThePlaceholderItem()
    {
        // An id equal to the catalogue's count is one past its last entry.
        var hat = new Hat(new Hat(0).GetCount());
        Assert.Equal("N/A", hat.name);
        Assert.Equal("Item ID doesnt exist", hat.description);
        // The placeholder item costs nothing.
        Assert.Equal(0, hat.GetPrice());
        // An id with a named constant resolves to its catalogue entry.
        Assert.Equal("Sunflower Crowns", new SpecialItem(SpecialItemID.SunflowerCrowns).name);
    }
}
