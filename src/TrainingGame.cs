/*
 * Runs a skill-training minigame for the profile's main duck. It turns the duck's current level in
 * the chosen skill into a game stage and records starting XP and coins as baselines. It queues the
 * intro popup, which sets `playing` to true; an optional speedrun prompt can come first. While the
 * game is playing, `AddXp` batches small XP gains, caps them at level 50 (beginner) or 100 (pro),
 * and spawns floating XP or level-up labels. `GameOver` clears `playing` and queues the outro. The
 * nested `TrainingUI` redraws the XP meter and coin counter each frame from the duck's stats and
 * those baselines.
 */
using System.Linq;
using UnityEngine;
using Mivoza;
using static Mivoza.Game;
using static Mivoza.Co;
using static Mivoza.PopupManager;
using static Mivoza.ResourcesCache;
using static Mivoza.Transition;
using static Mivoza.ExtensionMethods;
using static Mivoza.SFX;
using System;
using TMPro;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TrainingGame : MonoBehaviour
{
    public static Duck duck => SaveData.profile.mainDuck;
    public Duck.Skill skill;
    /// <summary>
    /// Maps the level onto 0 to 1 across the 50 levels this mode covers, e.g. pro at level 75 gives
    /// (75 - 50) / 50 = 0.5.
    /// </summary>
    public float progress => (duck.stats.GetLevel(skill) - (pro ? 50 : 0)) / 50f;
    /// <summary>
    /// Fraction through the current block of ten levels, e.g. level 37 gives 0.7.
    /// </summary>
    public float gameLevelProgress => (duck.stats.GetLevel(skill) % 10) / 10f;
    public bool pro;
    public int gameLevel = 0;
    public static TrainingGame instance;
    public TrainingUI trainingUI;
    float startXp;
    int startCoins;
    public float xpGained => duck.stats.GetXp(skill) - startXp;
    public float coinsGained => SaveData.profile.coins - startCoins;
    public bool playing;
    protected virtual void Awake()
    {
        // A single static reference is shared by `GetInstance`, the nested UI classes and the
        // intro popup, so only one training game is expected per scene.
        instance = this;
        if (SaveData.profile.flockDucks.Count < 1)
        {
            SaveData.profile.flockDucks.Add(duck);
            duck.appearance.RandomiseNaked();
        }

        // Game stage is the tens digit of the level, shifted down five for pro, e.g. beginner
        // level 37 gives 3 and pro level 63 gives 1; beginner 55 gives 5 and is clamped to 4.
        gameLevel = (duck.stats.GetLevel(skill) / 10f).FloorToInt() + (pro ? -5 : 0);
        gameLevel = gameLevel.Clamp(0, 4);
    }
    public static T GetInstance<T>() where T : TrainingGame
    {
        return (T)instance;
    }
    protected virtual void Start()
    {
        TimeManager.instance.pauseVisuals = Game.sceneName == "Running Pro";

        // In a speedrun that has not begun, time is frozen and a ready prompt comes before the
        // intro, so the speedrun timer starts only on the button press.
        if (SpeedrunEvent.speedrunning && !SpeedrunEvent.started)
        {
            print(111);
            Time.timeScale = 0;
            Co.WaitOneFrame().Then(() =>
            {
                PopupManager.AddToQueue(new SingleButtonNoTitle
                {
                    message = "Are you ready? The timer will begin when you press start",
                    buttonLabel = "Start",
                    buttonAction = () =>
                    {
                        // The press is ignored during a scene transition so the run cannot begin
                        // as the scene unloads.
                        if (Transition.transitioning) return;
                        PopupManager.AddToQueue(new TrainingGameIntro { trainingGame = this });
                        SpeedrunEvent.Begin();
                        PopupManager.Close(false);
                    }
                });
            });
        }
        else PopupManager.AddToQueue(new TrainingGameIntro {trainingGame = this});



        trainingUI = new TrainingUI(ResourcesCache.Instantiate("TrainingUI"));
        trainingUI.Start();
        // These baselines are what `xpGained` and `coinsGained` measure against for the rest of
        // the session.
        startXp = duck.stats.GetXp(skill);
        startCoins = SaveData.profile.coins;
        // The icon arrives through a callback, so `skillIcon` may still be null if XP is shown
        // before it loads.
        GraphicsCache.GetSkillIcon(instance.skill, texture2D => skillIcon = texture2D);
    }
    Texture2D skillIcon;
    protected virtual void Update()
    {
        trainingUI.Update();

        // Any of the four exit-style controls opens either the speedrun give-up prompt or the
        // pause menu.
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            if (SpeedrunEvent.speedrunning) PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Give up?",
                message = "Exiting will abandon your current run",
                rightButtonLabel = "Yep.",
                leftButtonLabel = "No, no!",
                leftButtonAction = () => PopupManager.Close(false),
                rightButtonAction = () =>
                {
                    Transition.ToScene("Title Screen");
                    SpeedrunEvent.speedrunning = false;
                }
            });
            else OpenPauseMenu();
        }
    }
    protected virtual void OpenPauseMenu() => PauseMenu.Open("Would you like to exit the training game?", "The Flock");
    /// <summary>
    /// XP held back between grants until enough has built up or enough time has passed.
    /// </summary>
    float pendingXp = 0;
    float timeLastXpGained;
    public void AddXp(float xp, Vector3 worldPosition, bool gameOver = false, float pendingXpSize = 1f, float timeSinceXp = .5f)
    {
        // Gains are dropped while not playing, at level 100, and while any popup is open.
        if (!playing || duck.stats.GetLevel(skill) >= 100) return;
        if (PopupManager.popupShowing) return;
        
        if (!pro)
            if (duck.stats.GetLevel(skill) >= 50) return;

        var intendedStat50 = duck.stats.GetXp(50);
        var original = duck.stats.GetXp(skill);
        // Beginner gains are trimmed to end exactly at the level-50 XP total, discarding any
        // pending XP.
        if (original + xp + pendingXp > intendedStat50 && !pro)
        {
            pendingXp = 0;
            xp = intendedStat50 - original;
        }


        // For pro, a gain that would reach level 100 is replaced with exactly the XP left to reach
        // it.
        if (duck.stats.GetLevel(duck.stats.GetStat(skill).xp + pendingXp + xp) >= 100 && pro)
        {
            pendingXp = duck.stats.GetXp(100) - duck.stats.GetStat(skill).xp;
            xp = 0;
        }

        // Gains are held in `pendingXp` if they come within `timeSinceXp` of the last grant or the
        // total is still under `pendingXpSize`. For example, three 0.4 XP gains with the default
        // size of 1 are paid together on the third call, if half a second has passed. A `gameOver`
        // call always pays out.
        if (Time.time < timeLastXpGained + timeSinceXp || pendingXp + xp < pendingXpSize)
            if (!gameOver) {pendingXp += xp; return;}

        timeLastXpGained = Time.time;


        var beforeXp = duck.stats.GetLevel(skill);
        duck.stats.GetStat(skill).xp += xp + pendingXp;
        // A level-up shows the level label and meter flash in place of the XP number.
        if (duck.stats.GetLevel(skill) > beforeXp) {CreateGainedLevelUI(worldPosition, trainingUI.gameObject.GetComponent<Canvas>(), skillIcon, skill);trainingUI.xpMeter.LevelUp();}
        else CreateGainedXpUI(xp + pendingXp, worldPosition, trainingUI.gameObject.GetComponent<Canvas>(), skillIcon, skill);

        pendingXp = 0;
    }
    /// <summary>
    /// Spawns a "+N" label at the world point's canvas position. Over one unscaled second it rises
    /// 100 units with a small sideways sway. It stays opaque for the first half, then fades, e.g.
    /// alpha is 0.5 at f = 0.75. The label is destroyed when the animation ends.
    /// </summary>
    public static void CreateGainedXpUI(float xp, Vector3 worldPosition, Canvas canvas, Texture skillIcon, Duck.Skill skill, bool followTransform = false, bool playSound = true)
    {
        if (playSound) SFX.PlayClip(GlobalSFX.xpGained, worldPosition);
        var xpObject = ResourcesCache.Instantiate("XP gained");
        xpObject.transform.SetParent(canvas.transform, false);
        xpObject.transform.localPosition = canvas.WorldToCanvasPosition(worldPosition);
        var icon = xpObject.GetComponentInChildren<RawImage>();
        var xpText = xpObject.GetComponentInChildren<TextMeshProUGUI>();
        var canvasGroup = xpObject.GetComponent<CanvasGroup>();

        icon.texture = skillIcon;
        xpText.text = "+" + xp.RoundToInt();
        xpText.color = Duck.GetSkillColour(skill);

        Vector3 startPos = xpObject.transform.localPosition;
        
        Co.Animate(1, f =>
        {
            // With `followTransform`, the anchor is projected again every frame so the label
            // tracks a moving world position.
            if (followTransform) startPos = canvas.WorldToCanvasPosition(worldPosition);
            xpObject.transform.localPosition = startPos + Vector3.up * f * 100 + Vector3.right * Mathf.Sin(f * 6) * 5;
            canvasGroup.alpha = ((1 - f) * 2).Min(1);
        }, Co.Ease.Out).Then(() =>
        {
            Destroy(xpObject);
        }).Unscaled();
    }
    /// <summary>
    /// Same floating-label pattern as `CreateGainedXpUI`, but with no number; it lasts two seconds
    /// and rises 200 units.
    /// </summary>
    public static void CreateGainedLevelUI(Vector3 worldPosition, Canvas canvas, Texture skillIcon, Duck.Skill skill, bool followTransform = false, bool playSound = true, bool worldPositionSound = false)
    {
        if (playSound) PlaySound(worldPosition, worldPositionSound);
        var levelObject = ResourcesCache.Instantiate("Level gained");
        levelObject.transform.SetParent(canvas.transform, false);
        levelObject.transform.localPosition = canvas.WorldToCanvasPosition(worldPosition);
        var icon = levelObject.GetComponentInChildren<RawImage>();
        var levelText = levelObject.GetComponentInChildren<TextMeshProUGUI>();
        var canvasGroup = levelObject.GetComponent<CanvasGroup>();

        icon.texture = skillIcon;
        levelText.color = Duck.GetSkillColour(skill);
        
        Vector3 startPos = levelObject.transform.localPosition;
        
        Co.Animate(2, f =>
        {
            if (followTransform) startPos = canvas.WorldToCanvasPosition(worldPosition);
            levelObject.transform.localPosition = startPos + Vector3.up * f * 200 + Vector3.right * Mathf.Sin(f * 6) * 5;
            canvasGroup.alpha = ((1 - f) * 2).Min(1);
        }, Co.Ease.Out).Then(() =>
        {
            Destroy(levelObject);
        }).Unscaled();
    }
    /// <summary>
    /// Positional playback uses volume from two factors when a flock manager exists. One is
    /// distance to the camera centre between 120 and 20, mapped onto 0 to 0.5. The other is
    /// horizontal distance between 45 and 5. Without positional sound the clip plays without a
    /// world position.
    /// </summary>
    static void PlaySound(Vector3 worldPosition, bool worldPositionSound)
    {
        if (worldPositionSound)
        {
            if (TheFlockManager.instance)
            {
                var vol = ExtensionMethods.Lerp(ExtensionMethods.InverseLerp(DistanceToCameraCentre(worldPosition), 120, 20), 0, .5f);
                vol *= ExtensionMethods.Lerp(ExtensionMethods.InverseLerp(DistanceWidthToCamera(worldPosition), 45, 5), 0, 1);
                SFX.PlayClip(GlobalSFX.levelGained, worldPosition).volume = vol;
            }
            else SFX.PlayClip(GlobalSFX.levelGained, worldPosition);
        }
        else SFX.PlayClip(GlobalSFX.levelGained, false);
    }

    public void AddXpLevel(float level, Vector3 worldPosition)
    {
        for (int i = 0; i < level; i++)
        {
            // The current level is read again on every pass, so each request is sized to the XP
            // span of whatever level the duck is on at that moment.
            var lvl = duck.stats.GetLevel(instance.skill);
            var start = duck.stats.GetXp(lvl + 1) - duck.stats.GetXp(lvl);
            var extra = Mathf.Min(level - i, 1f);
            // Each loop pass asks for one level, or the remaining fraction on the last pass, e.g.
            // level = 2.5 requests 1, 1 and then 0.5 levels' worth. The batching and caps
            // in AddXp still apply to each request.
            if (extra > 0) start *= extra;
            AddXp(start, worldPosition);
        }
    }
    /// <summary>
    /// `evenIfNotPlaying` forces the outro even after play has stopped; otherwise a repeat call
    /// does nothing.
    /// </summary>
    public virtual void GameOver(bool evenIfNotPlaying = false)
    {
        if (!playing && !evenIfNotPlaying) return;
        playing = false;

        PopupManager.AddToQueue(new TrainingGameOutro { trainingGame = this });
        TrackXp();
    }
    /// <summary>
    /// `playing` is cleared at once, so XP stops before the delayed outro appears.
    /// </summary>
    public virtual void GameOver(float delay)
    {
        if (!playing) return;
        playing = false;
        Co.Wait(delay).Then(() => PopupManager.AddToQueue(new TrainingGameOutro { trainingGame = this}));
        TrackXp();
    }
    /// <summary>
    /// Divides session XP per second since scene load by the XP span of the current level, then
    /// multiplies by 60, giving levels per minute. The result is checked against a target of 2
    /// within 0.25, and a log line is printed for on target, too slow or too fast.
    /// </summary>
    public void TrackXp()
    {
        var _xpGained = xpGained;
        
        var xpps = _xpGained / Time.timeSinceLevelLoad;
        var lvl = duck.stats.GetLevel(skill);
        var xp = duck.stats.GetXp(lvl + 1) - duck.stats.GetXp(lvl);
        float timeFor1 = xpps / xp * 60;
        if (ExtensionMethods.Abs(timeFor1 - 2) < .25f) print("XP gain is looking good!");
        else if (timeFor1 < 2) Debug.Log($"<color=yellow>Warning - xp gain seems to be too slow. It should be {(2f / timeFor1).Round(.01f)}x faster</color>");
        else print($"<color=yellow>Warning - xp gain seems to be too fast. It should be {(2f / timeFor1).Round(.01f)}x as fast as it currently is</color>");
        
    }
    /// <summary>
    /// Owns the instantiated training HUD. `Start` must run before `Update`, since the meter and
    /// counter find their child elements in `Start`.
    /// </summary>
    public class TrainingUI {
        public GameObject gameObject;
        bool hasTriggeredUIAnimations;
        public TrainingGame.TrainingUI.XpMeter xpMeter = new();
        public TrainingGame.TrainingUI.CoinCounter coinCounter = new();
        public TrainingUI(GameObject gameObject)
        {
            this.gameObject = gameObject;
            hasTriggeredUIAnimations = false;
        }
        public void Start()
        {
            xpMeter.Start(gameObject);
            coinCounter.Start(gameObject);
        }
        public void Update()
        {
            xpMeter.Update();
            coinCounter.Update();

            // The rope intro animations play once, on the first frame that the game is playing.
            if (instance.playing && !hasTriggeredUIAnimations)
            {
                gameObject.GetComponentsInChildren<RopeAnimationUI>().ToList().ForEach(ropeAnimation =>
                {
                    ropeAnimation.AnimateIn(1, 5);
                });
                hasTriggeredUIAnimations = true;
            }

            // Editor-only keys: H hides the meter and counter, and D gives the main duck a new
            // random look and reloads the scene.
            if (Application.isEditor)
            {
                if (Input.GetKeyDown(KeyCode.H))
                {
                    xpMeter.gameObject.Deactivate();
                    coinCounter.gameObject.Deactivate();
                }
                if (Input.GetKeyDown(KeyCode.D))
                {
                    SaveData.profile.mainDuck.appearance.RandomiseNaked();
                    ReloadScene();
                }
            }
        }
        public class XpMeter
        {
            TextMeshProUGUI xp;
            TextMeshProUGUI skillName;
            TextMeshProUGUI level;
            RawImage icon;
            Image bar;
            Image barEnd;
            public GameObject gameObject;
            public void Update()
            {
                var _level = duck.stats.GetLevel(instance.skill);
                level.text = _level.ToString();
                // XP span of the current level and progress within it, e.g. 50 of 200 gives a bar
                // 40 units wide with its end cap at -35.
                var levelXp = duck.stats.GetXp(_level + 1) - duck.stats.GetXp(_level);
                var currentXp = duck.stats.GetXp(instance.skill) - duck.stats.GetXp(_level);
                // Shown progress is floored and kept at 0 or more; the level span is rounded up.
                xp.text = currentXp.Floor().Max(0) + "/" + levelXp.Ceil();
                bar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (currentXp / levelXp) * 160);
                barEnd.transform.localPosition = Vector3.right * ((currentXp / levelXp) * 160 - 75);
            }
            public void Start(GameObject gameObject)
            {
                // Depends on the prefab's child order: the meter root is the first child. The
                // first three texts are XP, skill name and level, and the seventh and eighth
                // images are the bar and its end cap.
                this.gameObject = gameObject.GetChild(0);
                gameObject.GetComponentsInChildren<TextMeshProUGUI>().Extract(out xp, out skillName, out level);
                gameObject.GetComponentsInChildren<Image>().Extract(out _, out _, out _, out _, out _, out _, out bar, out barEnd);
                icon = gameObject.GetComponentInChildren<RawImage>();
                skillName.text = instance.skill.ToString();
                level.color = Duck.GetSkillColour(instance.skill);
                skillName.color = Duck.GetSkillColour(instance.skill);
                GraphicsCache.GetAltSkillIcon(instance.skill, (texture2D) => icon.texture = texture2D);

                // Fills in the meter at once so it is not blank before the first frame update.
                Update();
            }
            /// <summary>
            /// The last image and canvas group act as a flash overlay. It fades in 0.25 s, holds 1
            /// s, then the group fades in 0.25 s, all on unscaled time.
            /// </summary>
            public void LevelUp()
            {
                print("Level up!");
                var cover = gameObject.GetComponentsInChildren<Image>().Last();
                var canvasGroup = gameObject.GetComponentsInChildren<CanvasGroup>().Last();

                cover.SetAlpha(1);
                canvasGroup.alpha = 1;
                Co.Animate(.25f, f =>
                {
                    cover.SetAlpha(1 - f);
                }, Co.Ease.Linear).Wait(1).Animate(.25f, f =>
                {
                    canvasGroup.alpha = 1 - f;
                }, Co.Ease.Linear).Unscaled();
            }
        }

        public class CoinCounter
        {
            TextMeshProUGUI coinCount;
            int coinsGained => (int)instance.coinsGained;
            public GameObject gameObject;
            Vector3 textScale;
            public void Update()
            {
                // Counts under ten get a leading zero, e.g. 7 becomes "07", and sprite 8 is put in
                // front.
                string amount = coinsGained < 10 ? $"0{coinsGained}" : $"{coinsGained}";
                amount = "<sprite=8>" + amount;
                // The pulse to 1.2x scale and back runs only when the shown text changes, not
                // every frame.
                if (coinCount.text != amount)
                {
                    coinCount.text = amount;

                    Co.Animate(.2f, f =>
                    {
                        coinCount.rectTransform.localScale = f.Lerp(textScale, textScale * 1.2f);
                    }, Co.Ease.Hump);
                }
            }
            public void Start(GameObject gameObject)
            {
                // The fifth text in the HUD is the coin count; its grandparent is the object that
                // gets hidden.
                coinCount = gameObject.GetComponentsInChildren<TextMeshProUGUI>()[4];
                textScale = coinCount.rectTransform.localScale;
                this.gameObject = coinCount.transform.parent.parent.gameObject;
            }
        }
    }
    public enum DUCKLetter
    {
        D,
        U,
        C,
        K
    }

    /// <summary>
    /// Plain serializable field holder for a prize display's container, icon, name and quantity.
    /// </summary>
    [System.Serializable]
    public class PrizeChestUI
    {
        public Transform prizeBubbleContainer;
        public RawImage icon;
        public TextMeshProUGUI itemName;
        public TextMeshProUGUI quantity;
    }
}
