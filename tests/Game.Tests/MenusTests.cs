/*
 * Exercises the title screen's save slots, the beta gate, popup queueing, the settings menu,
 * gamepad remapping, the hatching and news studio intro, loading tips, the speedrun and developer
 * codes. The constructor resets settings and profile, gives the profile one random duck as its
 * main duck, makes a fresh popup manager and clears Transition's static flag and callbacks. Prefab
 * writes into ResourcesCache's private gameObjects dictionary by reflection, so a later load by
 * that name returns the object built here. The scene builders fill components while their objects
 * are inactive, and the tests then wait on frames through Engine.RunUntil with a frame limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Introducktion;
using Mivoza;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameInputManager;

public class MenusTests
{
    /// <summary>
    /// Reaches both private static and private instance members, for the reflection below.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    public MenusTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "menus-" + Path.GetRandomFileName()));
        SaveData.settings = new SaveData.Settings();
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        SaveData.profile.flockDucks = new List<Duck> { Duck.RandomDuck(0) };
        SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
        Transition.transitioning = false;
        // Handlers left over from an earlier test would otherwise fire on this test's scene
        // changes.
        Transition.OnTransitionMidpoint = Transition.OnTransitionFinish = null;
    }

    static T Ui<T>(Transform parent = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // worldPositionStays false keeps the child's local layout as created.
        if (parent) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Replaces any object already cached under that name.
    /// </summary>
    internal static void Prefab(string name, GameObject prefab) =>
        ((Dictionary<string, GameObject>)typeof(ResourcesCache).GetField("gameObjects", Hidden).GetValue(null))[name] = prefab;

    /// <summary>
    /// A slot with one duck of id 0; the tests set it beside a bare new Profile to get both filled
    /// and empty slots.
    /// </summary>
    static SaveData.Profile Saved()
    {
        var first = Duck.RandomDuck(0);
        first.id = 0;
        return new SaveData.Profile { flockDucks = new List<Duck> { first } };
    }

    // The popup prefabs the title's questions and the gate's answers open in.
    internal static void PopupPrefabs()
    {
        GameObject Window(string name, params (string child, bool button)[] parts)
        {
            var window = new GameObject(name);
            foreach (var (child, button) in parts)
            {
                var part = new GameObject(child);
                part.transform.SetParent(window.transform, false);
                if (!button) { part.AddComponent<TextMeshProUGUI>(); continue; }
                part.AddComponent<Button>();
                Ui<TextMeshProUGUI>(part.transform);
            }
            Prefab(name, window);
            return window;
        }
        Window("TwoButtonTitle", ("Message", false), ("Title", false), ("Left", true), ("Right", true));
        Window("SingleButtonNoTitle", ("Label", false), ("Button", true));
        // The gate's window has no named parts, only a button and an input field.
        var gate = Window("BetaTest");
        Ui<ButtonMivoza>(gate.transform);
        Ui<TMP_InputField>(gate.transform);
    }

    // The shown popup's button, once its window is open.
    internal static Button PopupButton(int index)
    {
        // Waits up to 120 frames for an open window that is not closing, then picks the button by
        // its order in the hierarchy.
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window && !PopupManager.instance.IsClosing(), 120));
        return PopupManager.instance.window.GetComponentsInChildren<Button>()[index];
    }

    // The title scene as the player starts it, with the clock and notifications that a loaded profile restarts.
    static TitleScreen TitleScene()
    {
        Engine.Boot(typeof(TitleScreen).Assembly, "Title Screen");
        PopupPrefabs();
        // The notifications manager comes from another test class's builder.
        FlockServicesTests.MakeNotificationsManager();
        Ui<UnityEngine.EventSystems.EventSystem>();
        var title = Ui<TitleScreen>();
        title.binSound = Resources.Load<AudioClip>("Bin");
        title.newGame = Ui<ButtonMivoza>().gameObject;
        title.play = Ui<CanvasGroup>(); title.settings = Ui<CanvasGroup>(); title.discord = Ui<CanvasGroup>(); title.profiles = Ui<CanvasGroup>();
        // Three cards, one per save slot, each parented under the profiles group.
        title.saveProfiles = Enumerable.Range(0, 3).Select(_ => new TitleScreen.SaveProfile
        {
            gameObject = Ui<RectTransform>(title.profiles.transform).gameObject, button = Ui<ButtonMivoza>(), binButton = Ui<ButtonMivoza>(),
            name = Ui<TextMeshProUGUI>(), progress = Ui<TextMeshProUGUI>(), avatar = Ui<RawImage>(),
            avatarBg = Ui<Image>(), bottomBg = Ui<Image>()
        }).ToArray();
        title.profileContainer = new GameObject("Profiles").transform;
        title.backToTitleButton = Ui<ButtonMivoza>();
        title.backToTitleButton.gameObject.AddComponent<CanvasGroup>();
        title.settings.gameObject.AddComponent<ButtonMivoza>(); title.play.gameObject.AddComponent<ButtonMivoza>();
        title.whiteCover = Ui<Image>(); title.starburst = Ui<Image>(); title.rainbow = Ui<Image>(); title.logo = Ui<Image>(); title.blackCover = Ui<Image>();
        // One frame lets the title's start-up run with every field filled.
        Engine.Frame();
        return title;
    }

    /// <summary>
    /// 600 frames allow time for a full transition.
    /// </summary>
    static bool Reaches(string scene) => Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene, 600);

    [Fact]
    public void ANewGameTakesTheLowestFreeSlotAndStartsTheIntro()
    {
        SaveData.profile0 = Saved(); SaveData.profile1 = new SaveData.Profile(); SaveData.profile2 = Saved();
        var title = TitleScene();
        // New game is offered while a slot is free.
        Assert.True(title.newGame.activeSelf);
        // The two filled slots use the first two cards, so the third stays hidden.
        Assert.False(title.saveProfiles[2].gameObject.activeSelf);

        title.newGame.GetComponent<Button>().onClick.Invoke();
        PopupButton(1).onClick.Invoke();
        // The new game takes slot 1, the lowest free one, which lies between the two filled slots.
        Assert.Same(SaveData.profile1, SaveData.profile);
        Assert.True(Reaches("Intro Egg Selection"));
    }

    [Fact]
    public void AChosenCardLoadsItsProfileIntoTheFlock()
    {
        SaveData.profile0 = Saved(); SaveData.profile1 = new SaveData.Profile(); SaveData.profile2 = Saved();
        var title = TitleScene();
        // Cards are packed from the left, so the second card holds the third slot.
        title.saveProfiles[1].button.onClick.Invoke();
        Assert.Same(SaveData.profile2, SaveData.profile);
        Assert.True(Reaches("The Flock"));
    }

    [Fact]
    public void ASaveSlotIsDeletedOnlyAfterBothQuestionsAndTheTitleStartsAgain()
    {
        SaveData.profile0 = Saved(); SaveData.profile1 = Saved(); SaveData.profile2 = new SaveData.Profile();
        var title = TitleScene();

        // Card 1 is slot 1 here, since slots 0 and 1 are the filled ones.
        title.saveProfiles[1].binButton.onClick.Invoke();
        PopupButton(1).onClick.Invoke(); // "No"
        Assert.True(Engine.RunUntil(() => !PopupManager.popupShowing, 120));
        // Answering no leaves slot 1 as it was.
        Assert.True(SaveData.profile1.isInitialised);

        title.saveProfiles[1].binButton.onClick.Invoke();
        PopupButton(0).onClick.Invoke(); // "Yes"
        PopupButton(0).onClick.Invoke(); // "Delete"
        // Only the chosen slot is cleared; slot 0 keeps its data.
        Assert.False(SaveData.profile1.isInitialised);
        Assert.True(SaveData.profile0.isInitialised);
        // The title object is destroyed as the title scene loads again.
        Assert.True(Engine.RunUntil(() => !title, 600));
        Assert.Equal("Title Screen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheBetaGateStaysShutForAnyWrongEntry()
    {
        Engine.Boot(typeof(BetaScene).Assembly, "Beta");
        PopupPrefabs();
        Ui<BetaScene>();
        // An empty, a wrong and an all-digit entry each get the error and a retry.
        foreach (var entry in new[] { "", "wrong", "0123456789" })
        {
            // Waits for the window that has an input field, so the text goes into the gate and not
            // into the error popup.
            Assert.True(Engine.RunUntil(() => PopupManager.instance.window && PopupManager.instance.window.GetComponentInChildren<TMP_InputField>(), 120));
            PopupManager.instance.window.GetComponentInChildren<TMP_InputField>().text = entry;
            PopupButton(0).onClick.Invoke();
            Assert.Equal("Incorrect password!", PopupText());
            PopupButton(0).onClick.Invoke(); // "Retry"
        }
        // Two more seconds pass without leaving the gate scene.
        Engine.Frames(120);
        Assert.Equal("Beta", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SelectHeldWhileTheNewThingPopupClosesLeavesTheNextPopupFreeToOpenAndClose()
    {
        Engine.Boot(typeof(NewThingManager).Assembly, "Title Screen");
        PopupPrefabs();
        var prefabs = new GameObject("Prefabs"); // inactive, so only the prefab's copy runs
        prefabs.SetActive(false);
        var newThing = new GameObject("NewThing");
        newThing.transform.SetParent(prefabs.transform);
        Ui<ButtonMivoza>(newThing.transform);
        // The manager sits on the prefab object, with its fields filled below.
        var shown = Ui<NewThingManager>(newThing.transform);
        (shown.titleIcon, shown.titleIconShadow, shown.sunbeam, shown.icon) = (Ui<Image>(), Ui<Image>(), Ui<Image>(), Ui<RawImage>());
        (shown.titleLabel, shown.itemName, shown.description) = (Ui<TextMeshProUGUI>(), Ui<TextMeshProUGUI>(), Ui<TextMeshProUGUI>());
        // A sprite with no texture fills the vines field.
        shown.vinesUnlock = Sprite.Create(null, default, default);
        Prefab("NewThing", newThing);
        // Queues a flock unlock, which opens the NewThing window.
        PopupManager.AddToQueue(new NewThing().InitFlockUnlock(true));
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window, 60));

        // Return is pressed on every frame until the popup has closed, so the key is still held
        // while it closes.
        Assert.True(Engine.RunUntil(() => { Keyboard.Press(KeyCode.Return); return !PopupManager.popupShowing; }, 120));
        // A second popup then has to open and close as usual.
        PopupManager.AddToQueue(new SingleButtonNoTitle { message = "Next", buttonLabel = "Okay" });
        PopupButton(0).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => !PopupManager.popupShowing, 120));
    }

    internal static string PopupText()
    {
        // Waits for the window first; the first TextMeshPro text in it is the message or the
        // label.
        PopupButton(0);
        return PopupManager.instance.window.GetComponentInChildren<TextMeshProUGUI>().text;
    }

    internal static DropdownMivoza Dropdown()
    {
        var d = Ui<DropdownMivoza>();
        d.buttonLabel = Ui<TextMeshProUGUI>(d.transform);
        // The label's object also serves as the dropdown's button.
        d.button = d.buttonLabel.gameObject;
        d.menuContainer = Ui<RectTransform>(d.transform);
        d.openMenu = d.menuContainer.gameObject;
        var option = Ui<DropdownOption>();
        option.gameObject.AddComponent<RectTransform>();
        option.label = option.gameObject.AddComponent<TextMeshProUGUI>();
        option.button = option.gameObject.AddComponent<ButtonMivoza>();
        // The option template carries its label and its button on one object.
        d.optionPrefab = option.gameObject;
        d.separatorLinePrefab = Ui<RectTransform>().gameObject;
        return d;
    }

    // The settings menu as its prefab holds it: a dropdown or slider for each setting, and its two buttons.
    static SettingsManager SettingsMenu()
    {
        var menu = Ui<SettingsManager>();
        menu.resolutionDropdown = Dropdown(); menu.modeDropdown = Dropdown(); menu.antiAliasingDropdown = Dropdown();
        menu.vSyncDropdown = Dropdown(); menu.textSpeedDropdown = Dropdown();
        menu.musicSlider = Ui<Slider>(); menu.sfxSlider = Ui<Slider>(); menu.voicesSlider = Ui<Slider>();
        menu.exitToTitle = Ui<ButtonMivoza>(); menu.closeButton = Ui<ButtonMivoza>();
        return menu;
    }

    [Fact]
    public void SettingsResetToTheirDefaultsAndAreSavedOnClose()
    {
        // All six settings start away from their defaults.
        SaveData.settings.textSpeed = 3; SaveData.settings.musicVolume = 0.2f; SaveData.settings.sfxVolume = 0.1f;
        SaveData.settings.voiceVolume = 0; SaveData.settings.rumble = false; SaveData.settings.antiAliasing = false;
        var menu = SettingsMenu();

        menu.Init(true);
        // Init shows the saved text speed of 3 as Fast.
        Assert.Equal("Fast", menu.textSpeedDropdown.buttonLabel.text);
        menu.ResetSettings();
        // Closing writes the settings as JSON under the Settings key in PlayerPrefs.
        menu.CloseButton();

        var saved = JsonUtility.FromJson<SaveData.Settings>(PlayerPrefs.GetString("Settings"));
        // Defaults: text speed 2, music 0.7, sound effects and voices 1, rumble and anti-aliasing
        // on.
        Assert.Equal((2, 0.7f, 1f, 1f, true, true),
            (saved.textSpeed, saved.musicVolume, saved.sfxVolume, saved.voiceVolume, saved.rumble, saved.antiAliasing));
        Assert.Equal("Normal", menu.textSpeedDropdown.buttonLabel.text);

        // A dropdown choice applies its setting and shows its label; a slider writes its volume.
        menu.textSpeedDropdown.menuContainer.GetComponentsInChildren<DropdownOption>()[0].button.onClick.Invoke();
        // The slider writes its volume straight into the settings.
        menu.musicSlider.value = 0.4f;
        Assert.Equal((1, 0.4f), (SaveData.settings.textSpeed, SaveData.settings.musicVolume));
        Assert.Equal("Slow", menu.textSpeedDropdown.buttonLabel.text);
    }

    [Fact]
    public void TheResolutionDropdownWithTheScreensOneModeOpensAndPicksIt()
    {
        var menu = SettingsMenu();
        menu.Init(true);
        // The dropdown's button opens it, as the prefab wires it; the stand-in screen has one mode.
        var open = menu.resolutionDropdown.button.AddComponent<Button>();
        open.onClick.AddListener(menu.resolutionDropdown.Open);

        open.onClick.Invoke();
        Assert.True(menu.resolutionDropdown.openMenu.activeSelf);
        // Choosing an option closes the menu and sets the label to width x height.
        menu.resolutionDropdown.menuContainer.GetComponentsInChildren<DropdownOption>()[0].button.onClick.Invoke();
        Assert.False(menu.resolutionDropdown.openMenu.activeSelf);
        Assert.Equal($"{Screen.currentResolution.width}x{Screen.currentResolution.height}", menu.resolutionDropdown.buttonLabel.text);
    }

    /// <summary>
    /// Reads the private static keyActionMapping for one control: each entry is a key or null,
    /// paired with a condition.
    /// </summary>
    static List<(KeyCode?, Func<bool>)> Mapping(Control control) =>
        ((Dictionary<Control, List<(KeyCode?, Func<bool>)>>)typeof(GameInputManager).GetField("keyActionMapping", Hidden).GetValue(null))[control];

    [Fact]
    public void ARemappedGamepadButtonIsKeptInTheSettingsAndMappedToItsControl()
    {
        ResetControllerMapping();
        // Select's gamepad key moves to button 5.
        SaveData.settings.gamepadSettings.Find(s => s.control == Control.Select).key = KeyCode.JoystickButton5;
        SaveData.SaveSettings();
        // Read back from PlayerPrefs, so the mapping below is built from the saved copy.
        SaveData.settings = JsonUtility.FromJson<SaveData.Settings>(PlayerPrefs.GetString("Settings"));
        RefreshControlMapping();

        Assert.Contains(Mapping(Control.Select), m => m.Item1 == KeyCode.JoystickButton5);
        // Button 1 no longer maps to Select, Jump keeps button 5, so one button serves two
        // controls, and Space stays on Select.
        Assert.DoesNotContain(Mapping(Control.Select), m => m.Item1 == KeyCode.JoystickButton1);
        Assert.Contains(Mapping(Control.Jump), m => m.Item1 == KeyCode.JoystickButton5);
        Assert.Contains(Mapping(Control.Select), m => m.Item1 == KeyCode.Space);

        // A saved list that is not the full twelve entries is wiped back to the defaults.
        SaveData.settings.gamepadSettings.RemoveAt(11);
        RefreshControlMapping();
        // The list is rebuilt to its twelve defaults, which gives button 1 back to Select.
        Assert.Equal(12, SaveData.settings.gamepadSettings.Count);
        Assert.Contains(Mapping(Control.Select), m => m.Item1 == KeyCode.JoystickButton1);
    }

    // A duck's look with every renderer its rig holds, and its animation.
    internal static Avatar Rig(GameObject go)
    {
        Avatar.RendererGroup Group()
        {
            var container = new GameObject("Group");
            container.transform.SetParent(go.transform, false);
            return new Avatar.RendererGroup
            {
                container = container, torso = Ui<MeshRenderer>(container.transform), wingFront = Ui<MeshRenderer>(container.transform),
                wingBack = Ui<MeshRenderer>(container.transform), head = Ui<MeshRenderer>(container.transform),
                footFront = Ui<MeshRenderer>(container.transform), footBack = Ui<MeshRenderer>(container.transform)
            };
        }
        // The object's own active state is restored after building, so the Avatar wakes with its
        // six groups filled.
        bool active = go.activeSelf;
        go.SetActive(false);
        go.AddComponent<Animator>();
        var avatar = go.AddComponent<Avatar>();
        (avatar.front, avatar.back, avatar.forwards, avatar.backwards, avatar.frontSilhouette, avatar.backSilhouette) = (Group(), Group(), Group(), Group(), Group(), Group());
        avatar.waterSettings = new Avatar.WaterSettings();
        avatar.appearance = Duck.Appearance.RandomAppearance();
        go.AddComponent<DuckAnimation>();
        go.SetActive(active);
        return avatar;
    }

    [Fact]
    public void TheHatchedDuckIsNamedAcceptedWithTheChosenEggsGradesAndTheNewsStudioFollows()
    {
        // The starter egg data comes from its JSON text asset, and egg 1's grades are set before
        // the scene starts.
        var eggs = JsonUtility.FromJson<IntroEggSelectionManager.StarterEggInfos>(
            ResourcesCache.LoadTextAsset("Introducktion/StarterEggInfos").text);
        IntroEggSelectionManager.duckGrades = eggs.GetGradesForEgg(1);
        // The flock starts empty, so the accepted duck is its only member.
        SaveData.profile.flockDucks.Clear();
        Engine.Boot(typeof(HatchAnimationManager).Assembly, "Intro Egg Selection");
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // An inactive holder, so the registered transition template does not start by itself.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var transition = new GameObject("DNN Transition");
        transition.transform.SetParent(prefabs.transform);
        var dnn = transition.AddComponent<DnnTransition>();
        (dnn.bg, dnn.logo, dnn.soundEffect) = (Ui<Image>(transition.transform), Ui<Image>(transition.transform), Resources.Load<AudioClip>("DNN"));
        Prefab("DNN Transition", transition);

        var scene = new GameObject("Hatch");
        scene.SetActive(false);
        var hatch = scene.AddComponent<HatchAnimationManager>();
        hatch.controls = Ui<CanvasGroup>();
        var nickname = Ui<TMP_InputField>(hatch.controls.transform);
        // The third of the three buttons is the accept button.
        var accept = new[] { Ui<Button>(hatch.controls.transform), Ui<Button>(hatch.controls.transform), Ui<Button>(hatch.controls.transform) }[2];
        hatch.duckAvatarWithAttachedCamera = new GameObject("Avatar");
        Rig(hatch.duckAvatarWithAttachedCamera);
        Ui<Camera>(hatch.duckAvatarWithAttachedCamera.transform);
        (hatch.fadeInPanel, hatch.titleText, hatch.duckSilhouette) = (Ui<Image>(), Ui<TextMeshProUGUI>(), Ui<RawImage>());
        (hatch.animationAssets, hatch.layer1Effect, hatch.layer2Effect, hatch.layer3Effect, hatch.layer4Effect) =
            (new GameObject(), new GameObject(), new GameObject(), new GameObject(), new GameObject());
        hatch.eggPieces = new List<GameObject>();
        hatch.unbrokenEggAnimator = Ui<Animator>();
        scene.SetActive(true);
        Engine.Frame();

        // A name of only spaces is refused: a second of frames later the flock is still empty.
        nickname.text = "   ";
        accept.onClick.Invoke();
        Engine.Frames(60);
        Assert.Empty(SaveData.profile.flockDucks);

        nickname.text = "Puddles";
        accept.onClick.Invoke();
        // The accepted duck joins the flock and becomes the main duck.
        var duck = Assert.Single(SaveData.profile.flockDucks);
        Assert.Same(duck, SaveData.profile.mainDuck);
        Assert.Equal("Puddles", duck.name);
        // Egg 1's grades, in the order running, swimming, flying, climbing, jumping, balancing,
        // energy.
        Assert.Equal(new[] { Duck.Stats.Grade.D, Duck.Stats.Grade.B, Duck.Stats.Grade.D, Duck.Stats.Grade.E,
                             Duck.Stats.Grade.E, Duck.Stats.Grade.C, Duck.Stats.Grade.C },
            new[] { duck.stats.running.grade, duck.stats.swimming.grade, duck.stats.flying.grade, duck.stats.climbing.grade,
                    duck.stats.jumping.grade, duck.stats.balancing.grade, duck.stats.energy.grade });
        // Accepting the duck leads on to the news studio.
        Assert.True(Reaches("Intro News Studio"));
        // The news transition plays its reveal half and clears its own block.
        Assert.True(Engine.RunUntil(() => !UnityEngine.Object.FindObjectOfType<DnnTransition>(), 120));
    }

    // The news studio as its scene holds it: the two anchors, the TV and its screens, a voice clip for every spoken line,
    // the skip button, the main camera and the dialogue prefabs.
    static IntroCutscene NewsStudio()
    {
        // The dialogue prefabs come from OverworldTests.
        OverworldTests.DialoguePrefabs();
        NewsCutscene.Anchor Anchor(string name) => new NewsCutscene.Anchor
        {
            name = name, mouth = Ui<Image>(), eyelids = Ui<Image>(), eyesForward = Ui<Image>(),
            mouthOptions = new[] { new Sprite() }, inside = new GameObject("inside").transform
        };
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var go = new GameObject("News Studio");
        go.SetActive(false);
        var studio = go.AddComponent<IntroCutscene>();
        (studio.fruitflop, studio.rosebud) = (Anchor("Fruitflop"), Anchor("Rosebud"));
        studio.tv = new GameObject("TV").transform;
        // Six raw images under the TV serve as its screens.
        for (int i = 0; i < 6; i++) Ui<RawImage>(studio.tv);
        studio.spotlights = new Transform[0];
        // Each VoiceClip holds the same loaded clip; there are nine voice clips and six ending
        // ones.
        VoiceClip[] Clips(int n) => Enumerable.Range(0, n).Select(_ => new VoiceClip { clip = Resources.Load<AudioClip>("DNN") }).ToArray();
        (studio.voiceClips, studio.endingVoiceClips) = (Clips(9), Clips(6));
        studio.skipButton = Ui<ButtonMivoza>();
        studio.skipButton.gameObject.AddComponent<CanvasGroup>();
        // Activated last, so the cutscene starts with everything set.
        go.SetActive(true);
        return studio;
    }

    [Fact]
    public void ASecondNewGameInOneRunOpensTheNewsStudioWithTheIntroAgain()
    {
        Engine.Boot(typeof(IntroCutscene).Assembly, "Intro News Studio");
        var transition = new GameObject("DNN Transition");
        transition.transform.SetParent(new GameObject("Prefabs").transform);
        transition.transform.parent.gameObject.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(transition.transform.parent.gameObject);   // an asset outlives the scenes
        var dnn = transition.AddComponent<DnnTransition>();
        (dnn.bg, dnn.logo) = (Ui<Image>(transition.transform), Ui<Image>(transition.transform));
        Prefab("DNN Transition", transition);

        // A scene counts as shown once it is active and no DnnTransition is left, within 6000
        // frames.
        bool Shows(string scene) => Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene
            && !UnityEngine.Object.FindObjectOfType<DnnTransition>(), 6000);
        NewsStudio();
        // The first visit plays the intro and ends in the race.
        Assert.True(Shows("Race"));
        DnnTransition.ToScene("Intro News Studio");             // the intro race's finish line
        Assert.True(Reaches("Intro News Studio"));
        NewsStudio();
        // The second visit goes on to the flyover.
        Assert.True(Shows("Intro Flyover"));

        // A second profile's hatched duck comes to the studio in the same run: the intro plays again, not the outro.
        DnnTransition.ToScene("Intro News Studio");
        Assert.True(Reaches("Intro News Studio"));
        NewsStudio();
        // A third visit in the same run leads to the race again.
        Assert.True(Shows("Race"));
    }

    [Fact]
    public void AGradeTheEggInfoDoesNotNameIsE()
    {
        // Running's grade string "a" comes back as grade E.
        Assert.Equal(Duck.Stats.Grade.E, new IntroEggSelectionManager.StarterEggInfos
        {
            eggInfos = new[] { new IntroEggSelectionManager.StarterEggInfo { running = "a" } }
        }.GetGradesForEgg(0)[0]);
    }

    // The "Loading Tutorial" prefab: Doug's container and his normal face. Prefabs outlive the scenes.
    static void LoadingTutorialPrefab()
    {
        // Inactive, so the templates under it never start by themselves.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        var prefab = new GameObject("Loading Tutorial");
        prefab.transform.SetParent(prefabs.transform);
        var tutorial = prefab.AddComponent<LoadingTutorial>();
        tutorial.dougContainer = Ui<RectTransform>(prefab.transform);
        // Only the Normal expression, with two empty mouth sprites.
        tutorial.expressions = new[] { new Tutorial.Expression { type = Tutorial.Expression.Type.Normal, container = Ui<RectTransform>(prefab.transform),
            mouth = Ui<Image>(prefab.transform), eyelids = Ui<Image>(prefab.transform), mouthOptions = new Sprite[2] } };
        Prefab("Loading Tutorial", prefab);
        var speech = new GameObject("Dialogue Canvas");
        speech.transform.SetParent(prefabs.transform);
        speech.AddComponent<Canvas>();
        // The speech canvas is registered from the same holder.
        Prefab("Dialogue Canvas", speech);
    }

    [Fact]
    public void ASceneChangeShowsDougWithALoadingTipThenLandsInTheScene()
    {
        Engine.Boot(typeof(LoadingTutorial).Assembly, "Title Screen");
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        LoadingTutorialPrefab();
        SaveData.profile.tutorialComplete = true;
        // The very first change of a run never shows a tip; from the second on, one shows.
        Transition.ToScene("The Flock");
        Assert.True(Reaches("The Flock"));
        Assert.True(Engine.RunUntil(() => !Transition.transitioning, 600));
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>(); // the flock's camera

        Transition.ToScene("Spring Meadows");
        // The tip is marked seen while The Flock is still the active scene, so it shows before the
        // next scene loads.
        Assert.True(Engine.RunUntil(() => SaveData.profile.seenTutorials.Contains("o1"), 120));
        Assert.True(LoadingTutorial.instance);
        Assert.Equal("The Flock", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Reaches("Spring Meadows"));
        Assert.True(Engine.RunUntil(() => !Transition.transitioning, 600));
    }

    [Fact]
    public void TheFirstFlockTutorialRunsOnlyWhenAskedAndDougOpensItAfterEating()
    {
        Engine.Boot(typeof(Tutorial).Assembly, "The Flock");
        LoadingTutorialPrefab(); // holds the speech canvas too
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // The flock's clock, built as in FlockTests.
        FlockTests.MakeTimeManager(50);
        var hud = new GameObject("HUD");
        hud.SetActive(false);
        FlockHUD.instance = hud.AddComponent<FlockHUD>();
        // One RopeAnimationUI serves as both the menu panel and the main panel.
        FlockHUD.instance.menuPanelAnimation = FlockHUD.instance.mainPanelAnimation = hud.AddComponent<RopeAnimationUI>();
        FlockHUD.instance.mainPanelAnimation.mainPanel = Ui<RectTransform>(hud.transform);
        FlockHUD.instance.coinCounter = hud.AddComponent<CoinCounter>();
        var coinPanel = Ui<RopeAnimationUI>(hud.transform);
        coinPanel.mainPanel = coinPanel.transform;
        FlockHUD.instance.coinCounter.coinPanel = coinPanel.gameObject;
        // No panel buttons.
        FlockHUD.instance.panelButtons = new HUD.PanelButton[0];
        FlockHUD.instance.menuAlertIcon = Ui<RectTransform>(hud.transform).gameObject;
        FlockHUD.instance.coinCounter.coinCountText = Ui<TextMeshProUGUI>(hud.transform);
        FlockHUD.instance.bgBlur = hud.AddComponent<CanvasGroup>();
        hud.SetActive(true);
        var cameraRig = new GameObject("Flock Camera");
        cameraRig.SetActive(false);
        FlockCamera.instance = cameraRig.AddComponent<FlockCamera>();
        Tutorial Doug()
        {
            var go = new GameObject("Tutorial");
            go.SetActive(false);
            go.AddComponent<Canvas>();
            var tutorial = go.AddComponent<Tutorial>();
            tutorial.dougContainer = Ui<RectTransform>(go.transform);
            var faces = Ui<RectTransform>(tutorial.dougContainer);
            // One expression per Type value, all under one faces container.
            tutorial.expressions = Enum.GetValues(typeof(Tutorial.Expression.Type)).Cast<Tutorial.Expression.Type>().Select(type => new Tutorial.Expression
            {
                type = type, container = Ui<RectTransform>(faces), mouth = Ui<Image>(faces), eyelids = Ui<Image>(faces), mouthOptions = new Sprite[2]
            }).ToArray();
            // 21 voice clips, loaded by the names Doug 0 to Doug 20.
            tutorial.voiceClips = Enumerable.Range(0, 21).Select(i => new VoiceClip { clip = Resources.Load<AudioClip>("Doug " + i) }).ToArray();
            (tutorial.continueButtonContainer, tutorial.continueButton, tutorial.darkGradient) = (Ui<RectTransform>(go.transform), Ui<ButtonMivoza>(go.transform), Ui<Image>(go.transform));
            tutorial.arrow = new Tutorial.Arrow { gameObject = Ui<RectTransform>(go.transform).gameObject };
            new GameObject("Tip").transform.SetParent(tutorial.arrow.gameObject.transform);
            go.SetActive(true);
            return tutorial;
        }

        Tutorial.showTutorial = false;
        var unasked = Doug();
        Engine.Frame();
        // When not asked for, the tutorial object turns itself off within a frame.
        Assert.False(unasked.gameObject.activeSelf);

        Tutorial.showTutorial = true;
        var tutorial = Doug();
        Engine.Frames(60);
        // Within a second the camera's controls are disabled.
        Assert.True(FlockCamera.instance.disableControls);
        // Waits up to 180 frames for the script's last instruction to begin with the greeting
        // line.
        Assert.True(Engine.RunUntil(() => Dialogue.script?.instructions.LastOrDefault()?.message?.StartsWith("What?! You're here already?!") == true, 180));

        // Leaving the flock ends the request, so a later visit does not replay it.
        UnityEngine.SceneManagement.SceneManager.LoadScene("World Map");
        Engine.Frames(2);
        // Two frames after the world map loads, the request flag is off.
        Assert.False(Tutorial.showTutorial);
    }

    [Fact]
    public void ALoadingTipIsPickedByTheKindOfSceneAndASeenSetStartsAgain()
    {
        LoadingTutorialPrefab();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        string Tip(string scene)
        {
            // Shows the tip for that scene name, then reads the last entry of the seen list.
            LoadingTutorial.Show(scene, null);
            Engine.Frame();
            return SaveData.profile.seenTutorials.Last();
        }
        Assert.Equal("f1", Tip("The Flock"));
        // Each scene name draws from its own letter-prefixed set of tips.
        Assert.Equal("p1", Tip("RunningBeginner"));
        Assert.Equal("r1", Tip("Race"));
        Assert.Equal("o1", Tip("Spring Meadows"));
        // With a second duck in the flock, SwimmingPro gives n1.
        SaveData.profile.flockDucks.Add(Duck.RandomDuck(0));
        Assert.Equal("n1", Tip("SwimmingPro"));

        Assert.Equal("f2", Tip("The Flock"));
        // With f1 and f2 both seen, the flock set starts again: its entries leave the seen list
        // and f1 is picked anew.
        Assert.Equal("f1", Tip("The Flock"));
        // The other sets' entries stay, followed only by the new f1.
        Assert.Equal(new[] { "p1", "r1", "o1", "n1", "f1" }, SaveData.profile.seenTutorials);
    }

    [Fact]
    public void TheSpeedrunStartsOnAFreshOneDuckProfile()
    {
        SaveData.profile0 = SaveData.profile;
        // SetUp swaps in a new profile whose one duck is also its main duck.
        SpeedrunEvent.SetUp();
        var duck = Assert.Single(SaveData.profile.flockDucks);
        Assert.Same(duck, SaveData.profile.mainDuck);
        Assert.NotSame(SaveData.profile0, SaveData.profile);
        Assert.True(SpeedrunEvent.speedrunning);
        // The static flag is cleared so later tests do not run as a speedrun.
        SpeedrunEvent.speedrunning = false;
    }

    [Fact]
    public void RetryingAFinishedSpeedrunStartsTheGameClockAgain()
    {
        PopupPrefabs();
        var canvas = new GameObject("Speedrun Canvas");
        Ui<TextMeshProUGUI>(canvas.transform);
        // The speedrun's canvas prefab, with one text.
        Prefab("Speedrun Canvas", canvas);
        SpeedrunEvent.SetUp();
        // Begin and one frame start the run.
        SpeedrunEvent.Begin();
        Engine.Frame();
        SaveData.profile.flockDucks[0].stats.running.level = 35;   // the run's goal
        Engine.Frame();
        Assert.Equal(0, Time.timeScale);   // frozen while the results show
        PopupButton(1).onClick.Invoke(); // "Retry"
        // Retry sets time back to normal speed.
        Assert.Equal(1, Time.timeScale);
        SpeedrunEvent.speedrunning = false;
    }

    [Fact]
    public void ADeveloperCodeTypedOnTheKeyboardChangesTheProfile()
    {
        Engine.Boot(typeof(DevDaemon).Assembly, "Title Screen");
        SaveData.profile.flockDucks = new List<Duck> { Duck.RandomDuck(0) };
        var duck = SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
        // Typed as one string and read on the next frame.
        Keyboard.Type("wixdevrun");
        Engine.Frame();
        Assert.Equal(50, duck.stats.running.level);

        // A code may be typed over several frames; one pushed out of the last 20 characters is lost.
        Keyboard.Type("xxwix"); Engine.Frame();
        // xxwix and then devgradea join into wixdevgradea across the two frames, and every duck's
        // energy grade becomes A.
        Keyboard.Type("devgradea"); Engine.Frame();
        Assert.All(SaveData.profile.flockDucks, d => Assert.Equal(Duck.Stats.Grade.A, d.stats.energy.grade));
        // wixdev, the 15 letters and swim make 25 characters; keeping the last 20 drops the first
        // five, wixde, so the code is never completed.
        Keyboard.Type("wixdev"); Engine.Frame();
        Keyboard.Type("abcdefghijklmno"); Engine.Frame();
        Keyboard.Type("swim"); Engine.Frame();
        // Swimming does not reach 50.
        Assert.NotEqual(50, duck.stats.swimming.level);
    }
}
