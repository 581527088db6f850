/*
 * Drives the shops end to end as a player would, by invoking button clicks and running engine
 * frames, then checks coins, saved items and profile flags after a save and reload. The
 * constructor resets the engine and makes a fresh profile both current and slot 0. It also creates
 * an inactive TimeManager, an event system, a main camera and an inactive holder for prefabs, then
 * registers the dialogue prefabs. Builders such as HatShop, FoodShop, Salon, TattooShop and
 * DyeShop assemble each shop's object tree while it is inactive and fill its fields with objects
 * from Ui and Btn. Each then activates the tree and runs two frames, so the shop starts with every
 * reference in place. Saved saves and reloads slot 0, so assertions read what a later session
 * would load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using Shops;
using StandIn;
using SteamCloudSaving;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ShopsTests
{
    // Prefabs sit under this inactive holder, so they wake only as the copies the game makes of them.
    static Transform assets;

    public ShopsTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "shops-" + Path.GetRandomFileName()));
        // The current profile and profile0 are one object, so Saved's save and reload of SaveData0
        // round-trips exactly the profile the shops change.
        SaveData.profile = SaveData.profile0 = new SaveData.Profile();
        Inventory.ForceLoad();
        var clock = new GameObject("TimeManager");
        // Deactivated before the component is added, so the TimeManager does not wake; the
        // instance is assigned directly instead.
        clock.SetActive(false);
        TimeManager.instance = clock.AddComponent<TimeManager>();
        Ui<EventSystem>();
        assets = new GameObject("Assets").transform;
        assets.gameObject.SetActive(false);
        // Tagged MainCamera so that code looking up the main camera by tag finds this one.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The dialogue's prefabs: a canvas with its exit button, and a message bubble with its text and four images.
        var canvas = Ui<Canvas>(assets);
        Ui<Button>(canvas.transform);
        var bubble = Ui<CanvasGroup>(assets).gameObject;
        Ui<TextMeshProUGUI>(bubble.transform);
        for (int i = 0; i < 4; i++) Ui<Image>(bubble.transform);
        Prefab("Dialogue Canvas", canvas.gameObject);
        Prefab("Message Bubble", bubble);
        Prefab("Highlighter RoundedRectangle", Ui<Image>(assets).gameObject);
    }

    // A canvas object (with its RectTransform) holding a T.
    static T Ui<T>(Transform parent = null) where T : Component
    {
        // The RectTransform is added before T, so every object is a UI object; when T is
        // RectTransform or Transform, GetComponent returns the existing one instead of adding a
        // second.
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<RectTransform>();
        // Unity's object-to-bool check: with no parent the object stays at the scene root. Passing
        // false keeps its local values rather than its world position.
        if (parent) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A button with its image and label, as the shops' buttons are laid out.
    static T Btn<T>(Transform parent = null) where T : Button
    {
        var b = Ui<T>(parent);
        // The Image goes on the button's own object and the label on a child, matching how the
        // shops' buttons are laid out.
        b.gameObject.AddComponent<Image>();
        Ui<TextMeshProUGUI>(b.transform);
        return b;
    }

    /// <summary>
    /// Uses MenusTests' registration, so both test classes register prefabs by name in the same
    /// way.
    /// </summary>
    static void Prefab(string name, GameObject prefab) => MenusTests.Prefab(name, prefab);

    // A duck avatar with every view's renderers, as the shops' preview ducks are built.
    static Avatar Duck(Transform parent = null)
    {
        var a = Ui<Avatar>(parent);
        // Kept inactive while the animator, appearance and renderer groups are added, so the
        // avatar wakes only once they are all set.
        a.gameObject.SetActive(false);
        a.gameObject.AddComponent<Animator>();
        a.gameObject.AddComponent<DuckAnimation>();
        a.appearance = new Duck.Appearance();
        Avatar.RendererGroup Group() => new Avatar.RendererGroup
        {
            container = Ui<Transform>(a.transform).gameObject, torso = Ui<MeshRenderer>(a.transform), wingFront = Ui<MeshRenderer>(a.transform),
            wingBack = Ui<MeshRenderer>(a.transform), head = Ui<MeshRenderer>(a.transform), footFront = Ui<MeshRenderer>(a.transform), footBack = Ui<MeshRenderer>(a.transform)
        };
        (a.front, a.back, a.forwards, a.backwards, a.frontSilhouette, a.backSilhouette, a.waterSettings) = (Group(), Group(), Group(), Group(), Group(), Group(), new());
        // Six renderer groups, each with a container and six renderers under the avatar, plus new
        // water settings, are in place before activation.
        a.gameObject.SetActive(true);
        return a;
    }

    // The flock's building data: the named shops' buildings, none placed, so each stands at level 0.
    static void Buildings(GameObject on, params FlockBuildingDataFinder.Shop[] shops)
    {
        // Adds the finder to the given object, so each shop or card that needs building data
        // carries its own.
        var finder = on.AddComponent<FlockBuildingDataFinder>();
        finder.shops = ScriptableObject.CreateInstance<The_Flock.FlockShopsScriptable>();
        // One container per shop type passed in, each holding its own new FlockObjectScriptable.
        finder.shops.shops = shops.Select(type => new The_Flock.ShopContainer { shopType = type, shop = ScriptableObject.CreateInstance<The_Flock.FlockObjectScriptable>() }).ToArray();
        // Each shop's level list is empty, which is what leaves every building at level 0.
        foreach (var c in finder.shops.shops) c.shop.itemLevels = new The_Flock.ItemLevel[0];
    }

    // The parts every shop's keeper and counter share, filled into whichever shop class holds them.
    static void Keeper<T>(ShopManager<T> s, Transform t, string name) where T : ShopItem
    {
        (s.shopkeeper, s.counter, s.dialogueBubble) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        (s.shopkeeperBlinkingEyes, s.shopkeeperOpenMouth) = (Ui<Image>(t), Ui<Image>(t));
        // The canvas group gets its own RectTransform object, apart from the shopkeeper and
        // counter objects.
        s.controlsCanvasGroup = Ui<RectTransform>(t).gameObject.AddComponent<CanvasGroup>();
        // The coin text is nested one level under a separate parent object, not placed directly
        // under the shop.
        s.coinCount = Ui<TextMeshProUGUI>(Ui<Transform>(t));
        s.exitButton = Btn<ButtonMivoza>(t);
        (s.backgroundDay, s.backgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        s.shopName = name;
        // Each shop gets a new array of four clips, all the same loaded resource.
        s.voiceClips = Voices();
    }

    static VoiceClip[] Voices() => Enumerable.Range(0, 4).Select(_ => new VoiceClip { clip = Resources.Load<AudioClip>("Voice") }).ToArray();

    // The profile as the game saves it to its slot on leaving the shop (the scene change saves first), with its bag.
    internal static IEnumerable<InventoryItem> Saved()
    {
        // Writes the current profile to its slot before the reload, as leaving the shop would.
        SaveData.Save();
        // The reload replaces the current profile, so later assertions read what was stored, not
        // the object the shop changed in memory.
        SaveData.profile = SaveLoadFile.Load("SaveData0");
        // The inventory is reloaded from the loaded profile, so GetItems lists the items that were
        // saved.
        Inventory.ForceLoad();
        return Inventory.GetItems();
    }

    static ClothesShopManager HatShop(int coins)
    {
        // Boots the engine for the ClothesShop scene before any shop object is created.
        Engine.Boot(typeof(ClothesShopManager).Assembly, "ClothesShop");
        SaveData.profile.coins = coins;
        // The shop type is set statically before the manager exists, so it already reads Hat when
        // the manager starts on activation.
        ClothesShopManager.SetShopType(ClothesShopManager.ClothesShopType.Hat);
        var root = new GameObject("ClothesShop");
        // Inactive until every field is filled; activating it at the end starts the manager with
        // all references in place.
        root.SetActive(false);
        Buildings(root, FlockBuildingDataFinder.Shop.Hats);
        var s = root.AddComponent<ClothesShopManager>();
        var t = root.transform;
        (s.counter, s.dialogueBubble) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        s.controlsCanvasGroup = Ui<CanvasGroup>(t);
        s.coinCount = Ui<TextMeshProUGUI>(Ui<Transform>(t));
        s.exitButton = Btn<ButtonMivoza>(t);
        s.shelfParent = Ui<Transform>(t).gameObject;
        (s.tierOneShelf, s.tierTwoShelf, s.tierThreeShelf, s.tierFourShelf) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        s.smokeParticlesTransform = Ui<Transform>(t);
        (s.tierUpButton, s.tierDownButton) = (Btn<Button>(t), Btn<Button>(t));
        s.itemDetailsWindow = Ui<RectTransform>(t).gameObject;
        var w = Ui<Transform>(s.itemDetailsWindow.transform); // the floating card inside the window
        (s.itemDetailsTitle, s.itemDetailsDescription) = (Ui<TextMeshProUGUI>(w), Ui<TextMeshProUGUI>(w));
        s.itemDetailsBuyButton = Btn<Button>(w);
        s.itemDetailsBuyButtonCanvasGroup = s.itemDetailsBuyButton.gameObject.AddComponent<CanvasGroup>();
        // Each stat row holds two text labels under one object inside the details card.
        GameObject Stat() { var g = Ui<Transform>(w).gameObject; Ui<TextMeshProUGUI>(g.transform); Ui<TextMeshProUGUI>(g.transform); return g; }
        (s.itemDetailsRunningStat, s.itemDetailsSwimmingStat, s.itemDetailsFlyingStat) = (Stat(), Stat(), Stat());
        (s.itemDetailsClimbingStat, s.itemDetailsJumpingStat, s.itemDetailsBalancingStat) = (Stat(), Stat(), Stat());
        (s.hatShopKeeper, s.costumeShopKeeper, s.shoeShopKeeper) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        (s.hatShopkeeperBlinkingEyes, s.hatShopkeeperOpenMouth) = (Ui<Image>(t), Ui<Image>(t));
        (s.hatShopBackgroundDay, s.hatShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.costumeShopBackgroundDay, s.costumeShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.shoeShopBackgroundDay, s.shoeShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.hatShopName, s.hatVoiceClips) = ("Hat Shop", Voices());
        // Tier one offers ids 0 to 5, one per shelf icon made below; the other three tiers are
        // given empty lists.
        s.hatTierOneItemIds = Enumerable.Range(0, 6).ToList();
        (s.hatTierTwoItemIds, s.hatTierThreeItemIds, s.hatTierFourItemIds) = (new List<int>(), new List<int>(), new List<int>());
        // Six icons match the six tier-one ids; the hat test clicks icon 2 and expects hat id 2 in
        // the bag.
        for (int i = 0; i < 6; i++)
        {
            // Icons are children of shelfParent, each with a child Button as the thing the test
            // clicks.
            var icon = Ui<MeshRenderer>(s.shelfParent.transform).gameObject.AddComponent<EquippableShopItemIcon>();
            icon.selectable = Ui<Button>(icon.transform);
        }
        // The mannequin gets a full duck avatar built the same way as the other preview ducks.
        s.mannequinAvatar = Duck(t);
        root.SetActive(true);
        // Two frames let the manager's start-up run before the test starts clicking.
        Engine.Frames(2);
        return s;
    }

    // A sort dropdown: its button, menu and label, and the option prefab it fills the menu with.
    static DropdownMivoza Dropdown(Transform parent)
    {
        var d = Ui<DropdownMivoza>(parent);
        d.buttonMivoza = Btn<ButtonMivoza>(d.transform);
        (d.button, d.openMenu, d.buttonLabel, d.menuContainer) = (d.buttonMivoza.gameObject, Ui<Transform>(d.transform).gameObject, Ui<TextMeshProUGUI>(d.transform), Ui<RectTransform>(d.transform));
        // The option prefab sits under the inactive assets holder, so it wakes only in the copies
        // the dropdown makes of it.
        var option = Ui<DropdownOption>(assets);
        (option.label, option.button) = (Ui<TextMeshProUGUI>(option.transform), Btn<ButtonMivoza>(option.transform));
        (d.optionPrefab, d.separatorLinePrefab) = (option.gameObject, Ui<RectTransform>(assets).gameObject);
        return d;
    }

    // The food shop's duck list: a scroll view, its sort dropdown, and the cooking card prefab it fills the list with.
    static DuckChooser Chooser(Transform parent)
    {
        var c = Ui<RectTransform>(parent).gameObject;
        // Inactive while DuckChooser is added and filled, so the chooser wakes only once its
        // content, dropdown and prefabs are set.
        c.SetActive(false);
        var chooser = c.AddComponent<DuckChooser>();
        var scroll = Ui<ScrollRect>(c.transform);
        scroll.viewport = Ui<RectTransform>(scroll.transform);
        // One RectTransform is both the scroll view's content and the chooser's, so the cards the
        // chooser adds are what the scroll view moves.
        chooser.content = scroll.content = Ui<RectTransform>(scroll.viewport);
        chooser.bottomGradient = Ui<Image>(c.transform);
        chooser.closeButton = Btn<ButtonMivoza>(c.transform);
        chooser.sortingDropdown = Dropdown(c.transform);
        var card = Ui<DuckPreviewCooking>(assets);
        card.gameObject.AddComponent<ButtonMivoza>();
        // The card carries its own cooking pot building data, standing at level 0 like every other
        // building here.
        Buildings(card.gameObject, FlockBuildingDataFinder.Shop.CookingPot);
        var k = card.transform;
        (card.nameLabel, card.avatar, card.title, card.avatarGradient) = (Ui<TextMeshProUGUI>(k), Ui<RawImage>(k), Ui<Image>(k), Ui<Image>(k));
        card.avatarBg = Ui<Image>(k);
        Ui<Image>(card.avatarBg.transform);
        card.container = Ui<RectTransform>(k);
        // The card's container gets two child images.
        for (int i = 0; i < 2; i++) Ui<Image>(card.container);
        card.schoolCover = Ui<Transform>(k).gameObject;
        (card.energyBar, card.energyEffectPreview, card.hungerBar, card.hungerEffectPreview) = (Ui<Image>(Ui<Transform>(k)), Ui<Image>(k), Ui<Image>(Ui<Transform>(k)), Ui<Image>(k));
        (card.energyLevel, card.energyText, card.hungerText, card.levelGain) = (Ui<TextMeshProUGUI>(k), Ui<TextMeshProUGUI>(k), Ui<TextMeshProUGUI>(k), Ui<TextMeshProUGUI>(k));
        card.chompContainer = Ui<Transform>(k).gameObject;
        (card.chompTop, card.chompBottom, card.yum, card.heart) = (Ui<Transform>(k), Ui<Transform>(k), Ui<Transform>(k), Ui<Transform>(k));
        // Only the third entry holds the cooking card; the first two are left null.
        chooser.previewPrefabs = new[] { null, null, card.gameObject };
        c.SetActive(true);
        return chooser;
    }

    static FoodShopManager FoodShop(int coins)
    {
        Engine.Boot(typeof(FoodShopManager).Assembly, "FoodShop");
        SaveData.profile.coins = coins;
        // A single random duck is the whole flock, so the card the test finds for flockDucks[0] is
        // the one that gets fed.
        SaveData.profile.flockDucks = new List<Duck> { global::Duck.RandomDuck(0) };
        var root = new GameObject("FoodShop");
        root.SetActive(false);
        var s = root.AddComponent<FoodShopManager>();
        var t = root.transform;
        Keeper(s, t, "Food Shop");
        // The big and small item windows are built the same way; each gets its own buttons, texts,
        // icon and duck chooser.
        foreach (var big in new[] { true, false })
        {
            var w = Ui<RectTransform>(t).gameObject;
            var buy = Btn<Button>(w.transform);
            var (inc, dec, bag) = (Btn<Button>(w.transform), Btn<Button>(w.transform), Btn<Button>(w.transform));
            var (icon, blur, chooser) = (Ui<Image>(w.transform), Ui<Image>(w.transform), Chooser(t));
            TextMeshProUGUI Text() => Ui<TextMeshProUGUI>(w.transform);
            if (big) (s.itemDetailsWindowBig, s.itemDetailsBuyButtonBig, s.itemDetailsIncrementButtonBig, s.itemDetailsDecrementButtonBig, s.addToBagButtonBig, s.itemDetailsItemIconBig, s.itemDetailsBlurBackgroundBig, s.duckChooserBig)
                = (w, buy, inc, dec, bag, icon, blur, chooser);
            else (s.itemDetailsWindowSmall, s.itemDetailsBuyButtonSmall, s.itemDetailsIncrementButtonSmall, s.itemDetailsDecrementButtonSmall, s.addToBagButtonSmall, s.itemDetailsItemIconSmall, s.itemDetailsBlurBackgroundSmall, s.duckChooserSmall)
                = (w, buy, inc, dec, bag, icon, blur, chooser);
            if (big) (s.itemDetailsTitleBig, s.itemDetailsDescriptionBig, s.itemDetailsCostPerItemBig, s.itemDetailsQuantityTextBig) = (Text(), Text(), Text(), Text());
            else (s.itemDetailsTitleSmall, s.itemDetailsDescriptionSmall, s.itemDetailsCostPerItemSmall, s.itemDetailsQuantityTextSmall) = (Text(), Text(), Text(), Text());
        }
        // Five item icons, each under its own parent object; the food test clicks icon 1 and then
        // expects a meal with id 20 to be bought.
        for (int i = 0; i < 5; i++)
        {
            var icon = Ui<SpriteRenderer>(Ui<Transform>(t)).gameObject.AddComponent<EquippableShopItemIcon>();
            icon.selectable = Ui<Button>(icon.transform);
        }
        root.SetActive(true);
        Engine.Frames(2);
        return s;
    }

    [Fact]
    public void TheFoodShopSellsMealsAtTheirPriceFeedsOneToADuckAndBagsTheOther()
    {
        var shop = FoodShop(100);
        var duck = SaveData.profile.flockDucks[0];
        duck.attributes.hunger = 0.5f; // a hungry duck
        // Energy XP before feeding, compared after the save to show the meal's XP gain.
        var xp = duck.stats.energy.xp;
        shop.GetComponentsInChildren<EquippableShopItemIcon>()[1].selectable.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => shop.itemDetailsWindowBig.activeSelf, 60));
        // Thirty frames let the details window finish opening before its buttons are pressed.
        Engine.Frames(30);
        // Two increments before buying; the coins are then expected to drop by twice the price of
        // meal 20.
        shop.itemDetailsIncrementButtonBig.onClick.Invoke();
        shop.itemDetailsIncrementButtonBig.onClick.Invoke();
        shop.itemDetailsBuyButtonBig.onClick.Invoke();

        var price = new Meal(20).GetPrice();
        Assert.Equal(100 - 2 * price, SaveData.profile.coins);
        // The card shown for this duck in the big window's chooser.
        var card = (DuckPreviewCooking)shop.duckChooserBig.GetDuckPreview(duck);
        card.GetComponent<Button>().onClick.AddListener(card.Click); // as the card's prefab joins them
        card.GetComponent<Button>().onClick.Invoke();
        // Two were bought and one was fed, so bagging is expected to leave a single meal with
        // stackCount 1 after the save.
        shop.addToBagButtonBig.onClick.Invoke();
        // Waits up to 240 frames for the details window to close after bagging.
        Assert.True(Engine.RunUntil(() => !shop.itemDetailsWindowBig.activeSelf, 240));
        var meal = Assert.Single(Saved().OfType<Meal>());
        Assert.Equal((20, 1), (meal.id, meal.stackCount));
        var fed = SaveData.profile.flockDucks[0];
        // Hunger rises from 0.5 by the meal's hungerRestored, compared to four decimal places; XP
        // rises by xpGained, compared to two.
        Assert.Equal(0.5f + meal.hungerRestored, fed.attributes.hunger, 4);
        Assert.Equal(xp + meal.xpGained, fed.stats.energy.xp, 2);
    }

    // A salon slot (hair, colour or eyes): its button with the price, its icon, its label, and its clear button.
    static GameObject Slot(Transform parent)
    {
        // The slot's own object is an Image, so a Button search from it lands on the first child
        // button added below.
        var slot = Ui<Image>(parent).gameObject;
        Btn<Button>(slot.transform);
        Ui<RawImage>(slot.transform);
        Ui<TextMeshProUGUI>(slot.transform);
        Btn<Button>(slot.transform);
        return slot;
    }

    static SalonManager Salon(int coins)
    {
        SaveData.profile.coins = coins;
        var duck = global::Duck.RandomDuck(0);
        (duck.appearance.hairId, duck.appearance.bodyColourId) = (0, 0);
        SaveData.profile.flockDucks = new List<Duck> { duck };
        var root = new GameObject("Salon");
        root.SetActive(false);
        Buildings(root, FlockBuildingDataFinder.Shop.Salon);
        var s = root.AddComponent<SalonManager>();
        var t = root.transform;
        Keeper(s, t, "Salon");
        // Tier one offers ids 0 to 5; the other tiers are given empty lists.
        s.tierOneItemIds = Enumerable.Range(0, 6).ToList();
        (s.tierTwoItemIds, s.tierThreeItemIds, s.tierFourItemIds) = (new List<int>(), new List<int>(), new List<int>());
        s.itemSelectionPanel = Ui<RectTransform>(t).gameObject;
        s.itemSelectionPanelContentContainer = Ui<RectTransform>(s.itemSelectionPanel.transform).gameObject;
        (s.itemSelectionPanelFade, s.itemSelectionPanelScrollbar, s.duckChooserBlur, s.eyeColourSubWindowBlur) = (Ui<Image>(t), Ui<Image>(t), Ui<Image>(t), Ui<Image>(t));
        (s.duckSelectButton, s.buyButton, s.eyeColourSubWindowCloseButton) = (Btn<Button>(t), Btn<Button>(t), Btn<ButtonMivoza>(t));
        s.selectedDuckName = Ui<TextMeshProUGUI>(t);
        (s.duckChooserParent, s.duckPreviewWindow, s.eyeColourSubWindow) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        (s.duckPreviewAvatar, s.selectedEyesPreviewAvatar) = (Duck(t), Duck(t));
        Ui<SkinnedMeshRenderer>(s.selectedEyesPreviewAvatar.transform);
        (s.hairButtonObject, s.colourButtonObject, s.eyesButtonObject) = (Slot(t), Slot(t), Slot(t));
        s.eyesButtonObject.GetComponentInChildren<RawImage>(true).texture = new RenderTexture(512, 512, 0); // the eye icon's render texture
        (s.hairButtonHighlight, s.colourButtonHighlight, s.eyesButtonHighlight) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        s.eyeColourSubWindowColourGrid = Ui<Transform>(s.eyeColourSubWindow.transform).gameObject;
        // Ten clickable colour tiles in the eye colour grid.
        for (int i = 0; i < 10; i++) Ui<Image>(s.eyeColourSubWindowColourGrid.transform).gameObject.AddComponent<ButtonMivoza>();
        // The item icon prefab: a button over a rendered duck model, with its price and the hair, colour and eyes views.
        var icon = Ui<Button>(assets).gameObject.AddComponent<SalonItemIcon>();
        // The icon prefab holds its own duck avatar, which is also built inactive and then
        // activated.
        Duck(icon.transform);
        Ui<TextMeshProUGUI>(icon.transform);
        (icon.hairIcon, icon.colourIcon, icon.eyesIcon) = (Ui<RawImage>(icon.transform).gameObject, Ui<Image>(icon.transform).gameObject, Ui<RawImage>(icon.transform).gameObject);
        (icon.modelBody, icon.modelWing, icon.modelHead) = (Ui<Transform>(icon.transform).gameObject, Ui<Transform>(icon.transform).gameObject, Ui<SkinnedMeshRenderer>(icon.transform).gameObject);
        icon.modelRenderCam = Ui<Camera>(icon.transform);
        s.itemIconPrefab = icon.gameObject;
        root.SetActive(true);
        Engine.Frames(2);
        return s;
    }

    // Opens a salon slot's panel and picks its first offer, as a player clicks them; returns the offer's price.
    static int Pick(SalonManager salon, GameObject slot)
    {
        // Slot adds its price button as the first child, so this Button search finds and clicks
        // that one.
        slot.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => salon.itemSelectionPanel.activeSelf, 60));
        // Twenty frames let the panel fill with offers before the first is taken.
        Engine.Frames(20);
        var offer = salon.itemSelectionPanelContentContainer.GetComponentsInChildren<SalonItemIcon>()[0];
        offer.GetComponent<Button>().onClick.Invoke();
        // The price is read from the offer itself, so the checks use the price the offer carries.
        return offer.itemPrice;
    }

    [Fact]
    public void TheSalonCutsHairAndDyesTheDuckForTheirPricesIntoTheSavedFlock()
    {
        Engine.Boot(typeof(SalonManager).Assembly, "Salon");
        Engine.Frame(); // the boot's own loads end (in one test process, their statics hold an earlier boot's)
        var paid = 0;
        var log = ServerTests.Printed(() =>
        {
            var salon = Salon(100); // no art of its own: the hair textures are the blank placeholders
            // Hair is picked first, then colour, each as the first offer; their sum is checked to
            // be 10 + 15 below.
            paid = Pick(salon, salon.hairButtonObject) + Pick(salon, salon.colourButtonObject);
            Engine.Frames(20);
            salon.buyButton.onClick.Invoke();
        });

        // Any exception printed while the salon ran would show in the captured log.
        Assert.DoesNotContain("Exception", log);

        Assert.Equal(10 + 15, paid);
        Assert.Equal(100 - paid, SaveData.profile.coins);
        // Called for its reload: the look, coins and haircut flag below are read from the stored
        // profile.
        Saved();
        var look = SaveData.profile.flockDucks[0].appearance;
        Assert.Equal((1, 4, 100 - paid), (look.hairId, look.bodyColourId, SaveData.profile.coins));
        Assert.True(SaveData.profile.haircutGiven);
    }

    static TattooShopManager TattooShop(int coins)
    {
        Engine.Boot(typeof(TattooShopManager).Assembly, "TattooShop");
        SaveData.profile.coins = coins;
        SaveData.profile.flockDucks = new List<Duck> { global::Duck.RandomDuck(0) };
        // The tattoo starts at 0, and tier one offers ids 1 to 6, so id 0 is not among the offers.
        SaveData.profile.flockDucks[0].appearance.tattooId = 0;
        var root = new GameObject("TattooShop");
        root.SetActive(false);
        Buildings(root, FlockBuildingDataFinder.Shop.Tattoo);
        var s = root.AddComponent<TattooShopManager>();
        var t = root.transform;
        Keeper(s, t, "Tattoo Shop");
        s.tierOneItemIds = Enumerable.Range(1, 6).ToList();
        (s.tierTwoItemIds, s.tierThreeItemIds, s.tierFourItemIds) = (new List<int>(), new List<int>(), new List<int>());
        s.itemSelectionPanel = Ui<RectTransform>(t).gameObject;
        // The content container sits inside a ScrollRect that is placed under the panel.
        s.itemSelectionPanelContentContainer = Ui<RectTransform>(Ui<ScrollRect>(s.itemSelectionPanel.transform).transform).gameObject;
        s.colourPickerComponent = Ui<RawImage>(s.itemSelectionPanel.transform).gameObject;
        Ui<Image>(s.colourPickerComponent.transform);
        (s.duckSelectButton, s.buyButton) = (Btn<Button>(t), Btn<Button>(t));
        (s.duckChooserParent, s.duckChooserBackgroundBlur, s.selectedDuckName) = (Ui<Transform>(t), Ui<Image>(t), Ui<TextMeshProUGUI>(t));
        (s.duckPreviewWindow, s.duckPreviewAvatar) = (Ui<Transform>(t).gameObject, Duck(t));
        (s.tattooButtonObject, s.colourButtonObject) = (Slot(t), Slot(t));
        (s.tattooButtonHighlight, s.colourButtonHighlight) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        // The tattoo icon prefab: a button over a rendered duck model, with its price and preview.
        var icon = Ui<Button>(assets).gameObject.AddComponent<TattooShopItemIcon>();
        Duck(icon.transform);
        Ui<TextMeshProUGUI>(icon.transform);
        icon.tattooIcon = Ui<RawImage>(icon.transform).gameObject;
        (icon.modelBody, icon.modelWing, icon.modelHead) = (Ui<Transform>(icon.transform).gameObject, Ui<Transform>(icon.transform).gameObject, Ui<SkinnedMeshRenderer>(icon.transform).gameObject);
        icon.modelRenderCam = Ui<Camera>(icon.transform);
        s.itemIconPrefab = icon.gameObject;
        root.SetActive(true);
        Engine.Frames(2);
        return s;
    }

    [Fact]
    public void TheTattooShopInksADuckForItsPriceIntoTheSavedFlock()
    {
        var shop = TattooShop(80);
        var tattoo = shop.tattooButtonObject.GetComponentInChildren<Button>();
        Assert.True(Engine.RunUntil(() => tattoo.interactable, 600)); // the keeper's welcome ends
        tattoo.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => shop.itemSelectionPanel.activeSelf, 60));
        Engine.Frames(30);
        // Index 2 is the third offer; with ids 1 to 6 offered, the test expects tattoo id 3 at a
        // price of 50.
        var offer = shop.itemSelectionPanelContentContainer.GetComponentsInChildren<TattooShopItemIcon>()[2];
        offer.GetComponent<Button>().onClick.Invoke();
        shop.buyButton.onClick.Invoke();

        // The coins are first checked against the offer's own price, then against 50 after the
        // reload.
        Assert.Equal(80 - offer.itemPrice, SaveData.profile.coins);
        Saved();
        Assert.Equal((3, 80 - 50), (SaveData.profile.flockDucks[0].appearance.tattooId, SaveData.profile.coins));
        Assert.True(SaveData.profile.givenTattoo);
    }

    static DyeShopManager DyeShop(int coins)
    {
        Engine.Boot(typeof(DyeShopManager).Assembly, "DyeShop");
        SaveData.profile.coins = coins;
        var root = new GameObject("DyeShop");
        root.SetActive(false);
        var s = root.AddComponent<DyeShopManager>();
        var t = root.transform;
        (s.shopkeeper, s.counter, s.dialogueBubble, s.noItemSelected) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        (s.shopkeeperOpenEyes, s.shopkeeperBlinkingEyes, s.shopkeeperOpenMouth) = (Ui<Image>(t), Ui<Image>(t), Ui<Image>(t));
        // Five colour buttons, each with an image nested inside another image.
        s.colourOptions = Enumerable.Range(0, 5).Select(_ => { var b = Btn<ButtonMivoza>(t); Ui<Image>(Ui<Image>(b.transform).transform); return b; }).ToArray();
        s.controlsCanvasGroup = Ui<CanvasGroup>(t);
        s.coinCount = Ui<TextMeshProUGUI>(Ui<Transform>(t));
        (s.buyButton, s.exitButton, s.selectClothesButton) = (Btn<ButtonMivoza>(t), Btn<ButtonMivoza>(t), Btn<ButtonMivoza>(t));
        (s.selectedItemName, s.selectedItemImage) = (Ui<TextMeshProUGUI>(t), Ui<RawImage>(t));
        (s.backgroundDay, s.backgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        s.chameleonRenderers = new[] { Ui<Image>(t) };
        // Four chameleon colours, with voice clip types 0 to 3 taken by casting the index.
        s.chameleonColours = Enumerable.Range(0, 4).Select(i => new DyeShopManager.ChameleonColour { voiceClipType = (DyeShopManager.ShopVoiceClipType)i }).ToArray();
        (s.shopName, s.voiceClips, s.splat) = ("Dye Shop", Voices(), Resources.Load<AudioClip>("Splat"));
        // The inventory panel the player picks the clothing from, and its grid's tile prefab.
        var panel = s.inventoryPanel = Ui<InventoryUIManager>(t);
        (panel.isDyeShop, panel.dyeShopManager) = (true, s);
        var tabs = Ui<InventoryTabsManager>(panel.transform);
        tabs.inventoryUIManager = panel;
        Ui<ScrollRect>(tabs.transform);
        Ui<Scrollbar>(tabs.transform).gameObject.AddComponent<AdditionalScroll>();
        tabs.scrollObject = Ui<GridLayoutGroup>(tabs.transform).gameObject;
        tabs.sortingDropdown = Dropdown(tabs.transform);
        tabs.inventoryItemWidth = 4;
        (tabs.useButton, tabs.firstMenu, tabs.tabTitle) = (Btn<ButtonMivoza>(tabs.transform), Btn<ButtonMivoza>(tabs.transform), Ui<TextMeshProUGUI>(tabs.transform));
        // The first menu button is also the only entry in menuButtons.
        tabs.menuButtons = new List<ButtonMivoza> { tabs.firstMenu };
        (tabs.scrollBarVertical, tabs.disabledScrollbBar) = (Ui<Transform>(tabs.transform).gameObject, Ui<Transform>(tabs.transform).gameObject);
        // A single tab, of type All, backed by its own button.
        tabs.tabs = new[] { new InventoryTabsManager.Tab { tabType = InventoryTabsManager.InventoryUITab.All, transform = Btn<ButtonMivoza>(tabs.transform).transform } };
        var tile = Ui<ItemDisplay>(assets);
        tile.gameObject.AddComponent<ButtonMivoza>();
        tile.gameObject.AddComponent<CanvasGroup>();
        (tile.image, tile.largeBackgroundImage, tile.shine, tile.alert, tile.quantityText) = (Ui<Image>(tile.transform), Ui<Image>(tile.transform), Ui<Image>(tile.transform), Ui<Image>(tile.transform), Ui<TextMeshProUGUI>(tile.transform));
        tile.inventoryItemAvatar = Ui<InventoryItemAvatar>(tile.transform);
        (tile.inventoryItemAvatar.border, tile.inventoryItemAvatar.bg, tile.inventoryItemAvatar.duckImage) = (Ui<Image>(tile.transform), Ui<Image>(tile.transform), Ui<RawImage>(tile.transform));
        // The tile prefab sits in the inactive assets holder and wakes only as the grid's copies.
        tabs.inventoryItemPrefab = tile.gameObject;
        root.SetActive(true);
        Engine.Frames(2);
        return s;
    }

    // Picks the bag's hat in the dye shop and its second colour on offer (colour 2, as colour 0 is worn), then presses buy.
    static void DyeTheHat(DyeShopManager shop)
    {
        // One hat, id 3, worn in colour 0, so the grid is expected to hold exactly one tile.
        Inventory.AddItem(new Hat(3) { colourId = 0 });
        shop.selectClothesButton.onClick.Invoke();
        var tiles = shop.inventoryPanel.inventoryTabsManager.scrollContents;
        // Waits up to 60 frames for the panel to list that single tile.
        Assert.True(Engine.RunUntil(() => tiles.Count == 1, 60));
        tiles[0].GetComponent<Button>().onClick.Invoke();
        shop.colourOptions[1].onClick.Invoke();
        Assert.True(Engine.RunUntil(() => shop.buyButton.interactable, 600)); // the keeper's welcome ends
        shop.buyButton.onClick.Invoke();
    }

    [Fact]
    public void TheDyeShopRecoloursAHatForItsPriceIntoTheSavedBag()
    {
        var shop = DyeShop(100);
        DyeTheHat(shop);

        // With 100 coins, the test expects the recolour to cost 30.
        Assert.Equal(100 - 30, SaveData.profile.coins);
        var hat = Assert.Single(Saved().OfType<Hat>());
        Assert.Equal((3, 2), (hat.id, hat.colourId));
        Assert.True(SaveData.profile.dyedItem);
    }

    [Fact]
    public void TheHatShopSellsAHatAtItsPriceIntoTheSavedBag()
    {
        var shop = HatShop(500);
        var icons = shop.GetComponentsInChildren<EquippableShopItemIcon>();
        icons[2].selectable.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => shop.itemDetailsWindow.activeSelf, 60));
        Engine.Frames(20); // the window slides in
        // With 500 coins the buy button is expected to be enabled before it is pressed.
        Assert.True(shop.itemDetailsBuyButton.interactable);
        shop.itemDetailsBuyButton.onClick.Invoke();

        // The price comes from a hat with id 2, matching the icon clicked.
        var price = new Hat(2).GetPrice();
        Assert.Equal(500 - price, SaveData.profile.coins);
        var hat = Assert.Single(Saved().OfType<Hat>());
        Assert.Equal(2, hat.id);
        // Checked again after Saved replaced the profile with the stored one, so the spent coins
        // were saved as well.
        Assert.Equal(500 - price, SaveData.profile.coins);
    }

    [Fact]
    public void APurseShortOfThePriceBuysNothing()
    {
        var shop = DyeShop(29);
        DyeTheHat(shop);

        Assert.Equal(29, SaveData.profile.coins);
        // 29 is one coin short of the 30 the dye costs above, so the coins, the hat's colour 0 and
        // the dyed flag all stay unchanged.
        Assert.Equal(0, Assert.Single(Saved().OfType<Hat>()).colourId);
        Assert.False(SaveData.profile.dyedItem);
    }
}
