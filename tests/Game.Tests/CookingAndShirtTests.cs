using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;
using Cooking;
using Mivoza;
using StandIn;
using The_Flock;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CookingAndShirtTests
{
    /// <summary>
    /// Holder for the templates built below: the dropdown option, the separator line, the duck
    /// preview and CookingUI itself.
    /// </summary>
    readonly GameObject prefabs;

    public CookingAndShirtTests()
    {
        // Each test gets a new, randomly named folder under the system temp path, so files one
        // test writes cannot be found by another.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "cookingshirt-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
        Music.Init();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // Prefabs wait in an inactive holder, as assets do: nothing of theirs runs until they are instantiated.
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
    }

    /// <summary>
    /// Makes an object named after T unless a name is given, with a RectTransform, parents it
    /// keeping its local values, and adds T; for T of RectTransform the one already there is
    /// returned instead. A null parent leaves it at the scene root, as TShirtScene does for its
    /// canvas.
    /// </summary>
    static T Ui<T>(Transform parent, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    /// <summary>
    /// Adds T to the object c already sits on, not to a new child; for example
    /// With&lt;ButtonMivoza&gt;(tile) makes the tile itself the button the tests click.
    /// </summary>
    static T With<T>(Component c) where T : Component => c.gameObject.AddComponent<T>();

    // The pot's level comes from the placed cooking pot; with none placed it is the lowest.
    static void DataFinder(GameObject go)
    {
        var pot = ScriptableObject.CreateInstance<FlockObjectScriptable>();
        pot.itemLevels = new ItemLevel[0];
        var shops = ScriptableObject.CreateInstance<FlockShopsScriptable>();
        shops.shops = new[] { new ShopContainer { shop = pot, shopType = FlockBuildingDataFinder.Shop.CookingPot } };
        go.AddComponent<FlockBuildingDataFinder>().shops = shops;
    }

    /// <summary>
    /// Builds the duck chooser: its content and scroll viewport, the sorting dropdown with option
    /// and separator templates kept under prefabs, and a duck preview template carrying its own
    /// data finder.
    /// </summary>
    DuckChooser MakeDuckChooser(Transform parent)
    {
        var chooser = Ui<DuckChooser>(parent);
        chooser.content = Ui<RectTransform>(chooser.transform, "Content");
        Ui<ScrollRect>(chooser.transform).viewport = Ui<RectTransform>(chooser.transform);
        chooser.bottomGradient = Ui<Image>(chooser.transform);
        chooser.closeButton = Ui<ButtonMivoza>(chooser.transform);
        var sort = chooser.sortingDropdown = Ui<DropdownMivoza>(chooser.transform);
        sort.button = Ui<ButtonMivoza>(sort.transform).gameObject;
        sort.buttonLabel = Ui<TextMeshProUGUI>(sort.transform);
        sort.menuContainer = Ui<RectTransform>(sort.transform);
        sort.openMenu = sort.menuContainer.gameObject;
        var option = Ui<DropdownOption>(prefabs.transform);
        option.label = Ui<TextMeshProUGUI>(option.transform);
        option.button = With<ButtonMivoza>(option);
        option.button.image = With<Image>(option);
        sort.optionPrefab = option.gameObject;
        sort.separatorLinePrefab = Ui<RectTransform>(prefabs.transform).gameObject;

        var preview = Ui<DuckPreviewCooking>(prefabs.transform, "Duck Preview");
        With<ButtonMivoza>(preview);
        DataFinder(preview.gameObject);
        preview.nameLabel = Ui<TextMeshProUGUI>(preview.transform);
        preview.avatar = Ui<RawImage>(preview.transform);
        // A material of its own: left unset, the stub Graphic's getter hands back the one static
        // default material shared by every graphic.
        preview.avatar.material = new Material();
        preview.title = Ui<Image>(preview.transform);
        preview.avatarBg = Ui<Image>(preview.transform);
        Ui<Image>(preview.avatarBg.transform);
        preview.avatarGradient = Ui<Image>(preview.transform);
        preview.container = Ui<RectTransform>(preview.transform);
        Ui<Image>(preview.container); Ui<Image>(preview.container);
        preview.schoolCover = Ui<RectTransform>(preview.transform).gameObject;
        preview.energyBar = Ui<Image>(preview.transform); preview.energyEffectPreview = Ui<Image>(preview.transform);
        preview.hungerBar = Ui<Image>(preview.transform); preview.hungerEffectPreview = Ui<Image>(preview.transform);
        preview.energyLevel = Ui<TextMeshProUGUI>(preview.transform); preview.energyText = Ui<TextMeshProUGUI>(preview.transform);
        preview.hungerText = Ui<TextMeshProUGUI>(preview.transform); preview.levelGain = Ui<TextMeshProUGUI>(preview.transform);
        preview.chompContainer = Ui<RectTransform>(preview.transform).gameObject;
        preview.chompTop = preview.chompBottom = preview.yum = preview.heart = Ui<RectTransform>(preview.transform);
        chooser.previewPrefabs = new[] { null, null, preview.gameObject };
        return chooser;
    }

    // The "CookingUI" prefab: the tabs and their sections, ten ingredient tiles, four pot slots, the pot section's
    // own children (found by name), the cooked meal's parts and the duck chooser.
    void CookingPrefab()
    {
        var ui = Ui<CookingUIManager>(prefabs.transform, "CookingUI");
        var t = ui.transform;
        DataFinder(ui.gameObject);
        // Makes a named RectTransform child with a CanvasGroup and returns its GameObject;
        // leftSection and middleSection take the RectTransform back from it.
        GameObject Group(string name) => With<CanvasGroup>(Ui<RectTransform>(t, name)).gameObject;
        TextMeshProUGUI Text(string name = null) => Ui<TextMeshProUGUI>(t, name);

        ui.container = Ui<RectTransform>(t);
        ui.leftSection = Group("Left").GetComponent<RectTransform>();
        ui.middleSection = Group("Middle").GetComponent<RectTransform>();
        ui.leftPanel = Ui<CanvasGroup>(t); ui.middlePanel = Ui<CanvasGroup>(t); ui.rightPanel = Ui<CanvasGroup>(t);
        ui.closeButton = Ui<ButtonMivoza>(t);
        ui.recipesTabButton = Ui<ButtonMivoza>(t); ui.makeTabButton = Ui<ButtonMivoza>(t); ui.cookbookTabButton = Ui<ButtonMivoza>(t);
        ui.makeText = Text().gameObject; ui.recipeText = Text().gameObject; ui.cookbookText = Text().gameObject;
        ui.makeSection = Group("Make"); ui.recipesSection = Group("Recipes"); ui.cookbookSection = Group("Cookbook");
        ui.recipesScrollView = Group("Scroll"); ui.recipesScrollViewHighlight = Group("Highlight");
        ui.recipeSectionRecipesContainer = Group("Recipes Container");
        ui.makeAMealButton = Ui<ButtonMivoza>(t);
        ui.upgradeNeededText = Text();
        ui.addIngredientButton = ui.bagButton = Ui<ButtonMivoza>(t);

        // The Counts container carries an Image itself; the loop then gives it ten Image and text
        // children in alternating order, as many pairs as there are ingredient tiles below.
        ui.ingredientCountsContainer = With<Image>(Ui<RectTransform>(t, "Counts")).gameObject;
        for (int i = 0; i < 10; i++)
        {
            Ui<Image>(ui.ingredientCountsContainer.transform);
            Ui<TextMeshProUGUI>(ui.ingredientCountsContainer.transform);
        }
        ui.makeSectionIngredientsContainer = Group("Ingredients");
        // Ten ingredient tiles, each with a button and a CanvasGroup on the tile's own object and
        // flagged as cooking items; the tests click tile 0 and tile 1 by index.
        ui.itemDisplays = Enumerable.Range(0, 10).Select(i =>
        {
            var tile = Ui<ItemDisplay>(ui.makeSectionIngredientsContainer.transform, "Tile " + i);
            With<ButtonMivoza>(tile); With<CanvasGroup>(tile);
            tile.isCookingItem = true;
            tile.image = Ui<Image>(tile.transform); tile.largeBackgroundImage = Ui<Image>(tile.transform);
            tile.alert = Ui<Image>(tile.transform); tile.quantityText = Ui<TextMeshProUGUI>(tile.transform);
            tile.inventoryItemAvatar = Ui<InventoryItemAvatar>(tile.transform);
            return tile;
        }).ToArray();

        ui.makeMode = Group("Make Mode"); ui.recipeMode = Group("Recipe Mode"); ui.recipeMakeShared = Group("Shared");
        ui.cookedMode = Group("Cooked Mode");
        // Four pot slots, each an Image with an Image child named Icon and a text child named
        // Count; the second test reads the count from slot 0.
        ui.ingredientSlots = Enumerable.Range(0, 4).Select(i =>
        {
            var slot = With<Image>(Ui<RectTransform>(t, "Slot " + i));
            Ui<Image>(slot.transform, "Icon");
            Ui<TextMeshProUGUI>(slot.transform, "Count");
            return slot.gameObject;
        }).ToList();
        ui.cookButton = Group("Cook").AddComponent<ButtonMivoza>();
        ui.cookAllButton = Group("Cook All").GetComponent<CanvasGroup>();
        With<ButtonMivoza>(ui.cookAllButton);
        ui.cookAllLabel = Text();
        ui.rightBox = Ui<RectTransform>(t);
        ui.recipeBackingCircle = Ui<Image>(t);
        ui.cookedModeMealSmallIcon = Ui<Image>(t);

        // Exact names matter here: Child in the tests finds plusIngredientButton by this name, and
        // Single throws if it is missing or doubled.
        Ui<Image>(ui.recipeMode.transform, "recipeIcon");
        foreach (var name in new[] { "recipeTitle", "recipeDescription", "recipeXpGained" }) Ui<TextMeshProUGUI>(ui.recipeMode.transform, name);
        Ui<Image>(ui.makeMode.transform, "ingredientIcon");
        Ui<TextMeshProUGUI>(ui.makeMode.transform, "ingredientTitle");
        // The plus and minus buttons carry an Image on the same object, which is where the second
        // test reads the dimmed alpha.
        With<Image>(Ui<ButtonMivoza>(ui.makeMode.transform, "plusIngredientButton"));
        With<Image>(Ui<ButtonMivoza>(ui.makeMode.transform, "minusIngredientButton"));
        Ui<TextMeshProUGUI>(ui.cookedMode.transform, "addedToInventoryText");

        var cooked = ui.cookedModeUI = new CookingUIManager.CookedModeUI();
        var cookedParent = ui.cookedMode.transform;
        cooked.backingCircle = Ui<Image>(cookedParent); cooked.descriptionBg = Ui<Image>(cookedParent);
        cooked.mealIcon = Ui<Image>(cookedParent); cooked.energyIcon = Ui<Image>(cookedParent);
        cooked.hungerIcon = Ui<Image>(cookedParent); cooked.cookingPot = Ui<Image>(cookedParent);
        cooked.mealName = Ui<TextMeshProUGUI>(cookedParent); cooked.mealDescription = Ui<TextMeshProUGUI>(cookedParent);
        cooked.mealQuantity = Ui<TextMeshProUGUI>(cookedParent); cooked.energyText = Ui<TextMeshProUGUI>(cookedParent);
        cooked.hungerText = Ui<TextMeshProUGUI>(cookedParent);
        cooked.cookingPotAnimator = With<Animator>(cooked.cookingPot);
        cooked.addToInventoryButton = Ui<ButtonMivoza>(cookedParent);
        With<CanvasGroup>(cooked.addToInventoryButton);
        cooked.newRecipe = Ui<CanvasGroup>(cookedParent);

        ui.chooseDuckPanel = Ui<RopeAnimationUI>(ui.rightPanel.transform);
        ui.duckChooser = MakeDuckChooser(ui.chooseDuckPanel.transform);

        MenusTests.Prefab("CookingUI", ui.gameObject);
    }

    CookingUIManager OpenCooking()
    {
        CookingPrefab();
        PopupManager.AddToQueue(new CookingUI()); // the pot's "Cook"
        Engine.Frames(2);
        return PopupManager.instance.window.GetComponent<CookingUIManager>();
    }

    /// <summary>
    /// Searches inactive children too, so buttons under hidden sections are found; Single throws
    /// when no button, or more than one, has the name.
    /// </summary>
    static ButtonMivoza Child(CookingUIManager ui, string name) =>
        ui.GetComponentsInChildren<ButtonMivoza>(true).Single(b => b.name == name);

    [Fact]
    public void ThreeOfACropAddedToThePotCookItsRecipeTakingThemFromTheBag()
    {
        Inventory.AddItem(new Crop(0, 5));
        Inventory.AddItem(new Fish(1, 2));
        var ui = OpenCooking();

        // Clicking tile 0 picks that ingredient; the three presses of plus then put three of it in
        // the pot.
        ui.itemDisplays[0].GetComponent<ButtonMivoza>().onClick.Invoke();
        var add = Child(ui, "plusIngredientButton");
        for (int i = 0; i < 3; i++) add.onClick.Invoke();
        Engine.Frames(30);
        ui.cookButton.onClick.Invoke();

        // Five crops less the three cooked leaves 2; the two fish are untouched, as the recipe
        // takes none.
        Assert.Equal(2, Inventory.GetCount(new Crop(0)));
        Assert.Equal(2, Inventory.GetCount(new Fish(1)));
        Assert.Contains(0, SaveData.profile.unlockedRecipes); // recipe 0: three of crop 0
        Engine.Frames(60 * 8);
        ui.cookedModeUI.addToInventoryButton.onClick.Invoke();
        Assert.Equal(1, Inventory.GetCount(new Meal(0)));
    }

    [Fact]
    public void AddRefusesMoreOfAnIngredientThanTheBagHolds()
    {
        Inventory.AddItem(new Crop(1, 2));
        var ui = OpenCooking();

        ui.itemDisplays[1].GetComponent<ButtonMivoza>().onClick.Invoke();
        var add = Child(ui, "plusIngredientButton");
        for (int i = 0; i < 3; i++) add.onClick.Invoke();

        // GetComponentInChildren looks at the slot itself first, which holds only an Image, then
        // at Icon, also an Image, so the first text it finds is Count: 2, not 3, since the bag
        // holds two of crop 1.
        Assert.Equal("2", ui.ingredientSlots[0].GetComponentInChildren<TextMeshProUGUI>().text); // the third was refused
        Assert.Equal(0.5f, add.GetComponent<Image>().color.a); // and add is dimmed
    }

    // The T-shirt machine's scene: a main camera, a full-screen 1920x1080 canvas with the 500-unit shirt canvas at its
    // centre, the gamepad cursor, the modes' containers, three stamps of 5x5 white with their size buttons' backgrounds,
    // the colours black and red with their buttons, and the colour marker.
    static TShirtMachine TShirtScene()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.orthographic = true;
        var canvas = Ui<Canvas>(null, "Canvas");
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        var cursor = Ui<GamepadCursor>(canvas.transform);
        Ui<Image>(cursor.transform);
        // Switched off while its fields are filled and back on at the end, followed by one
        // Engine.Frame, so the machine is enabled again only with every field below set.
        var machine = Ui<TShirtMachine>(canvas.transform);
        machine.gameObject.SetActive(false);
        machine.canvas = canvas;
        machine.tShirtCanvas = Ui<RawImage>(canvas.transform, "Shirt");
        machine.tShirtCanvas.rectTransform.sizeDelta = new Vector2(500, 500);
        machine.menuContainer = new GameObject("Menu");
        machine.drawContainer = new GameObject("Draw");
        machine.uploadContainer = new GameObject("Upload");
        machine.colourPickerContainer = new GameObject("Colour Picker");
        machine.colourPickerContainer.SetActive(false);
        machine.cursor = Ui<RectTransform>(canvas.transform, "Brush");
        machine.eyeDropper = Ui<RectTransform>(canvas.transform, "Eye Dropper");
        machine.views = new[] { new TShirtMachine.View { direction = DuckAnimation.Direction.South, mannequinBody = new GameObject("Body"), mannequinWing = new GameObject("Wing") } };
        machine.shoulders = new Image[0];
        // One 5 by 5 all-white stamp (25 pixels) serves all three sizes; the stroke test's red
        // comes from the chosen colour, not the stamp.
        var stamp = new Texture2D(5, 5);
        stamp.SetPixels(Enumerable.Repeat(Color.white, 25).ToArray());
        machine.stamps = new[] { stamp, stamp, stamp };
        // Each size button calls SetStampID with its own index, since the Select lambda's i is a
        // fresh parameter per item and each closure keeps 0, 1 or 2. The machine gets the
        // Background child; the test climbs back to the Button with GetComponentInParent.
        machine.sizeButtonBgs = Enumerable.Range(0, 3).Select(i =>
        {
            var button = Ui<Button>(canvas.transform, "Size " + i);
            button.onClick.AddListener(() => machine.SetStampID(i));
            return Ui<Image>(button.transform, "Background");
        }).ToArray();
        // Black at index 0 and red at index 1, their images placed at (0, -400) and (100, -400);
        // the stroke test checks the marker lands on red's position.
        machine.colourSelectors = new[] { Color.black, Color.red }.Select((colour, i) =>
        {
            var image = Ui<Image>(canvas.transform, "Colour " + i);
            image.transform.position = new Vector3(100 * i, -400);
            With<Button>(image).onClick.AddListener(() => machine.SetColourID(i));
            return new TShirtMachine.ColourSelector { image = image, colour = colour };
        }).ToArray();
        machine.colourSelection = Ui<RectTransform>(canvas.transform, "Colour Selection");
        machine.spraySound = Resources.Load<AudioClip>("Spray");
        machine.gameObject.SetActive(true);
        Engine.Frame();
        return machine;
    }

    [Fact]
    public void AStrokeHeldOnTheShirtIsStampedAlongItsWaySavedAsAPngAndUndoneAsOne()
    {
        var machine = TShirtScene();
        machine.DrawButton();
        machine.colourSelectors[1].image.GetComponent<Button>().onClick.Invoke(); // red
        machine.sizeButtonBgs[1].GetComponentInParent<Button>().onClick.Invoke();

        // From the shirt canvas's centre (pixel 102, 0.8 of the way to its middle) 50 units right (pixel 123).
        Mouse.Hold(new Vector2(960, 540));
        // The stroke is spread over several frames, held at the start, moved, then released, so
        // the single Undo below must take back every frame's stamps at once.
        Engine.Frames(2);
        Mouse.Hold(new Vector2(1010, 540));
        Engine.Frames(2);
        Mouse.Release();
        Engine.Frames(2);
        Assert.Equal(machine.colourSelectors[1].image.transform.position, machine.colourSelection.position);
        Assert.Equal(new[] { false, true, false }, machine.sizeButtonBgs.Select(bg => bg.enabled));
        machine.SaveTShirt();

        // BigGustave counts rows from the top and the texture from the bottom, so texture row 102
        // is PNG row 255 - 102 = 153 in this 256-row image.
        var png = Png.Open(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "TShirtFront0.png")));
        // Red is checked at 100, 102, 112, 123 and 125: the stroke from 102 to 123 plus at least
        // two pixels of stamp reach on either side.
        foreach (var x in new[] { 100, 102, 112, 123, 125 })
            Assert.Equal(new Pixel(255, 0, 0, 255, false), png.GetPixel(x, 255 - 102));
        Assert.Equal(new Pixel(255, 255, 255, 255, false), png.GetPixel(112, 255 - 110)); // beyond the stamp's reach
        Assert.Equal(new Pixel(255, 255, 255, 255, false), png.GetPixel(130, 255 - 102));
        // Exactly one Costume with id 33 must be in the inventory, and it must point at custom
        // texture 0.
        Assert.Equal(0, Assert.Single(Inventory.GetItems<Costume>(), c => c.id == 33).customTextureId);

        // One Undo takes back the whole stroke: pixel 112, in its middle, is white again in the
        // live texture, read here with the texture's own bottom-up row 102.
        machine.Undo();
        Assert.Equal(Color.white, ((Texture2D)machine.tShirtCanvas.texture).GetPixel(112, 102));
    }

    [Fact]
    public void AnUploadedPngIsCopiedOntoTheShirtOverItsColour()
    {
        // Top half blue, bottom half see-through.
        var image = PngBuilder.Create(256, 256, true);
        for (int y = 0; y < 128; y++)
            for (int x = 0; x < 256; x++)
                image.SetPixel(new Pixel(0, 0, 255, 255, false), x, y);
        var path = Path.Combine(Application.persistentDataPath, "upload.png");
        File.WriteAllBytes(path, image.Save());
        var machine = TShirtScene();

        FileDialog.Choose(path);
        machine.UploadButton();
        Engine.Frame();

        var canvas = (Texture2D)machine.tShirtCanvas.texture;
        // Texture row 200 from the bottom is PNG row 55, in the blue half; row 50 is PNG row 205,
        // in the see-through half, where the shirt's white stays.
        Assert.Equal(Color.blue, canvas.GetPixel(10, 200));
        Assert.Equal(Color.white, canvas.GetPixel(10, 50));
        Assert.True(machine.uploadContainer.activeSelf);
    }
}
