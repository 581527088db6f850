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
    public ShopsTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "shops-" + Path.GetRandomFileName()));
        SaveData.profile = SaveData.profile0 = new SaveData.Profile();
        Inventory.ForceLoad();
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
        var clock = new GameObject("TimeManager");
        clock.SetActive(false);
        TimeManager.instance = clock.AddComponent<TimeManager>();
        Ui<EventSystem>();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The dialogue's prefabs: a canvas with its exit button, and a message bubble with its text and four images.
        var canvas = Ui<Canvas>();
        Ui<Button>(canvas.transform);
        var bubble = new GameObject("Message Bubble");
        Ui<TextMeshProUGUI>(bubble.transform);
        for (int i = 0; i < 4; i++) Ui<Image>(bubble.transform);
        Prefab("Dialogue Canvas", canvas.gameObject);
        Prefab("Message Bubble", bubble);
    }

    static T Ui<T>(Transform parent = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        if (parent) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A button with its image and label, as the shops' buttons are laid out.
    static T Btn<T>(Transform parent = null) where T : Button
    {
        var b = Ui<T>(parent);
        b.gameObject.AddComponent<Image>();
        Ui<TextMeshProUGUI>(b.transform);
        return b;
    }

    static void Prefab(string name, GameObject prefab) =>
        ((Dictionary<string, GameObject>)typeof(ResourcesCache).GetField("gameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[name] = prefab;

    // A duck avatar with every view's renderers, as the shops' preview ducks are built.
    static Avatar Duck(Transform parent = null)
    {
        var a = Ui<Avatar>(parent);
        a.gameObject.SetActive(false);
        a.gameObject.AddComponent<Animator>();
        a.gameObject.AddComponent<DuckAnimation>();
        Avatar.RendererGroup Group() => new Avatar.RendererGroup
        {
            container = Ui<Transform>(a.transform).gameObject, torso = Ui<MeshRenderer>(a.transform), wingFront = Ui<MeshRenderer>(a.transform),
            wingBack = Ui<MeshRenderer>(a.transform), head = Ui<MeshRenderer>(a.transform), footFront = Ui<MeshRenderer>(a.transform), footBack = Ui<MeshRenderer>(a.transform)
        };
        (a.front, a.back, a.forwards, a.backwards, a.frontSilhouette, a.backSilhouette, a.waterSettings) = (Group(), Group(), Group(), Group(), Group(), Group(), new());
        a.gameObject.SetActive(true);
        return a;
    }

    // The profile as the shop's exit saves it to its slot, with its inventory.
    static IEnumerable<InventoryItem> Saved()
    {
        SaveData.Save();
        SaveData.profile = SaveLoadFile.Load("SaveData0");
        Inventory.ForceLoad();
        return Inventory.GetItems();
    }

    static ClothesShopManager ClothesShop(ClothesShopManager.ClothesShopType type, int coins)
    {
        SaveData.profile.coins = coins;
        ClothesShopManager.SetShopType(type);
        var root = new GameObject("ClothesShop");
        root.SetActive(false);
        var finder = root.AddComponent<FlockBuildingDataFinder>();
        finder.shops = ScriptableObject.CreateInstance<The_Flock.FlockShopsScriptable>();
        finder.shops.shops = new[] { new The_Flock.ShopContainer { shopType = FlockBuildingDataFinder.Shop.Hats, shop = ScriptableObject.CreateInstance<The_Flock.FlockObjectScriptable>() } };
        finder.shops.shops[0].shop.itemLevels = new The_Flock.ItemLevel[0];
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
        Ui<Transform>(s.itemDetailsWindow.transform);
        (s.itemDetailsTitle, s.itemDetailsDescription) = (Ui<TextMeshProUGUI>(t), Ui<TextMeshProUGUI>(t));
        s.itemDetailsBuyButton = Btn<Button>(s.itemDetailsWindow.transform);
        s.itemDetailsBuyButtonCanvasGroup = s.itemDetailsBuyButton.gameObject.AddComponent<CanvasGroup>();
        GameObject Stat() { var g = Ui<Transform>(t).gameObject; Ui<TextMeshProUGUI>(g.transform); Ui<TextMeshProUGUI>(g.transform); return g; }
        (s.itemDetailsRunningStat, s.itemDetailsSwimmingStat, s.itemDetailsFlyingStat) = (Stat(), Stat(), Stat());
        (s.itemDetailsClimbingStat, s.itemDetailsJumpingStat, s.itemDetailsBalancingStat) = (Stat(), Stat(), Stat());
        (s.hatShopKeeper, s.costumeShopKeeper, s.shoeShopKeeper) = (Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject, Ui<Transform>(t).gameObject);
        (s.hatShopkeeperBlinkingEyes, s.hatShopkeeperOpenMouth) = (Ui<Image>(t), Ui<Image>(t));
        (s.hatShopBackgroundDay, s.hatShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.costumeShopBackgroundDay, s.costumeShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.shoeShopBackgroundDay, s.shoeShopBackgroundNight) = (Ui<SpriteRenderer>(t), Ui<SpriteRenderer>(t));
        (s.hatShopName, s.hatVoiceClips) = ("Hat Shop", Enumerable.Range(0, 4).Select(_ => new VoiceClip { clip = Resources.Load<AudioClip>("Voice") }).ToArray());
        s.hatTierOneItemIds = Enumerable.Range(0, 6).ToList();
        (s.hatTierTwoItemIds, s.hatTierThreeItemIds, s.hatTierFourItemIds) = (new List<int>(), new List<int>(), new List<int>());
        for (int i = 0; i < 6; i++)
        {
            var icon = Ui<MeshRenderer>(s.shelfParent.transform).gameObject.AddComponent<EquippableShopItemIcon>();
            icon.selectable = Ui<Button>(icon.transform);
        }
        s.mannequinAvatar = Duck(t);
        root.SetActive(true);
        Engine.Frames(2);
        return s;
    }

    [Fact]
    public void TheHatShopSellsAHatAtItsPriceIntoTheSavedBag()
    {
        var shop = ClothesShop(ClothesShopManager.ClothesShopType.Hat, 500);
        var icons = shop.GetComponentsInChildren<EquippableShopItemIcon>();
        icons[2].selectable.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => shop.itemDetailsWindow.activeSelf, 60));
        Engine.Frames(20); // the window slides in
        Assert.True(shop.itemDetailsBuyButton.interactable);
        shop.itemDetailsBuyButton.onClick.Invoke();

        var price = new Hat(2).GetPrice();
        Assert.Equal(500 - price, SaveData.profile.coins);
        var hat = Assert.Single(Saved().OfType<Hat>());
        Assert.Equal(2, hat.id);
        Assert.Equal(500 - price, SaveData.profile.coins);
    }
}
