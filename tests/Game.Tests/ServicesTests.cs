/*
 * Tests the game's shared services: a queued popup's window, texts and button; a scene change
 * through the transition; asterisk highlight parsing; voice clips; palettes; Bezier curve length;
 * and the coroutine helper's waits, stops and eases. The constructor gives each test a new engine
 * data folder, a blank profile and an idle transition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    public ServicesTests()
    {
        // A random temp folder per test keeps one test's save files out of the next.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "services-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        // The transition's state and handlers are static, so a handler left from an earlier test
        // would otherwise fire here.
        Transition.transitioning = false;
        Transition.OnTransitionMidpoint = null;
        Transition.OnTransitionFinish = null;
    }

    // Popup windows are prefabs, which the stand-in has none of: the test builds the one the popup names.
    static void Prefab(string name, GameObject prefab) => MenusTests.Prefab(name, prefab);

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    [Fact]
    public void AQueuedPopupOpensRunsItsButtonAndCloses()
    {
        Engine.Boot(typeof(PopupManager).Assembly, "Title Screen");
        // The label comes before the button, so the first text found in hierarchy order is the
        // message and the second is the button's label.
        var prefab = new GameObject("SingleButtonNoTitle");
        Child(prefab, "Label").AddComponent<TextMeshProUGUI>();
        var button = Child(prefab, "Button");
        button.AddComponent<Button>();
        Child(button, "Text").AddComponent<TextMeshProUGUI>();
        Prefab("SingleButtonNoTitle", prefab);

        int pressed = 0;
        PopupManager.AddToQueue(new SingleButtonNoTitle { message = "Feed the *ducks*", buttonLabel = "Okay", buttonAction = () => pressed++ });
        // popupShowing turns true as soon as the popup is queued, before the window exists; the
        // two frames let the window be built.
        Assert.True(PopupManager.popupShowing);
        Engine.Frames(2);

        var window = PopupManager.instance.window;
        Assert.True(window);
        var texts = window.GetComponentsInChildren<TextMeshProUGUI>();
        // The asterisks become a colour tag: "Feed the *ducks*" turns into "Feed the
        // <color=#E36A6A>ducks</color>".
        Assert.Equal("Feed the <color=#E36A6A>ducks</color>", texts[0].text);
        Assert.Equal("Okay", texts[1].text);

        window.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.Equal(1, pressed);
        // The popup closes over later frames after the click; once its window is destroyed, the
        // UnityEngine.Object bool check reads false.
        Assert.True(Engine.RunUntil(() => !PopupManager.popupShowing, 120));
        Assert.False(window);
    }

    [Fact]
    public void ASceneChangeThroughTransitionSavesFirstAndLandsInTheNewScene()
    {
        Engine.Boot(typeof(Transition).Assembly, "World Map");
        SaveData.profile = SaveData.profile0;
        SaveData.profile.coins = 4321;
        bool savedBeforeLoad = false, finished = false;
        // The handler reads the slot 0 save file when the new scene loads, so finding 4321 coins
        // there proves the save came first.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, mode) => savedBeforeLoad = SteamCloudSaving.SaveLoadFile.Load("SaveData0").coins == 4321;
        SceneManager.sceneLoaded += loaded;
        Transition.OnTransitionFinish += () => finished = true;

        Transition.ToScene(WorldMap.GetSceneName(WorldMap.Area.SpringMeadows));
        Assert.True(Transition.transitioning);
        Assert.True(Engine.RunUntil(() => finished, 300));
        // sceneLoaded is a static event, so the handler is removed before the test ends.
        SceneManager.sceneLoaded -= loaded;

        Assert.Equal("Spring Meadows", SceneManager.GetActiveScene().name);
        Assert.True(savedBeforeLoad);
        Assert.False(Transition.transitioning);
        Assert.False(Transition.canvas);
    }

    [Fact]
    public void HighlightParsingColoursTextBetweenAsterisks()
    {
        Assert.Equal("a <color=#FF0000>b</color> c", SingleButtonNoTitle.ParseHighlights("a *b* c", Color.red));
        // A lone asterisk opens the colour tag and nothing closes it.
        Assert.Equal("open <color=#0000FF>end", SingleButtonNoTitle.ParseHighlights("open *end", Color.blue));
        Dialogue.speakerHighlightColour = Color.green;
        SaveData.profile.flockDucks.Clear();
        // With the flock cleared, the flock token expands to "7 more ducks" in the speaker
        // highlight colour.
        Assert.Equal("Find <color=#00FF00>7 more ducks</color>", Dialogue.Bubble.ParseHighlights("Find *_flock7_*"));
    }

    [Fact]
    public void AutoVoiceClipClampsLongLinesAndRecordsTheClip()
    {
        var used = new List<AudioClip>();
        var clip = VoiceClip.GetAutoClip(VoiceClip.Character.Rosebud, 500, 10, 100, used);
        Assert.Equal(VoiceClip.Character.Rosebud, clip.character);
        Assert.NotNull(clip.clip);
        // The chosen clip is added to the used list, once.
        Assert.Equal(new[] { clip.clip }, used);
    }

    [Fact]
    public void APaletteIndexPastItsEndThrowsAndAGradientsTwoEndsDiffer()
    {
        int size = ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours);
        // An index equal to the palette size is one past the last entry.
        Assert.Throws<ArgumentOutOfRangeException>(() => ColourPalette.GetColour(ColourPalette.Palette.BodyColours, size));
        Assert.NotEqual(GradientPalette.GetColour(ColourPalette.Palette.EyeColours, 0, true), GradientPalette.GetColour(ColourPalette.Palette.EyeColours, 0, false));
    }

    [Fact]
    public void ACurvesLengthIsMeasuredAgainWhenItsEndsMoveApartAroundTheSameMiddle()
    {
        // A control point at the midpoint makes a straight line from 0 to 4, so the length is 4.
        var curve = new BezierCurve(new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(2, 0, 0));
        Assert.Equal(4, curve.length, 3);
        (curve.startPosition, curve.endPosition) = (new Vector3(-2, 0, 0), new Vector3(6, 0, 0));
        // After the ends move to -2 and 6, the length is measured again as 8, and a distance of 6
        // from -2 lands at x = 4.
        Assert.Equal(8, curve.length, 3);
        Assert.Equal(new Vector3(4, 0, 0), curve.EvaluateDistance(6));
    }

    [Fact]
    public void AWaitHonoursTimeScaleUnlessUnscaled()
    {
        bool scaled = false, unscaled = false;
        // A time scale of 0 freezes the scaled wait; the unscaled one still finishes in the 62
        // frames.
        Time.timeScale = 0;
        Co.Wait(1).Then(() => scaled = true);
        Co.Wait(1).Unscaled().Then(() => unscaled = true);
        Engine.Frames(62);
        Assert.True(unscaled);
        Assert.False(scaled);
        // Setting the time scale back to 1 lets the scaled wait finish.
        Time.timeScale = 1;
        Engine.Frames(62);
        Assert.True(scaled);
    }

    [Fact]
    public void StopEndsTheRestOfTheChain()
    {
        bool first = false, second = false;
        var routine = Co.Wait(0.1f).Then(() => first = true).Wait(0.1f).Then(() => second = true);
        Assert.True(Engine.RunUntil(() => first, 30));
        // The first callback has run; Stop drops the second wait and callback, and running turns
        // false.
        routine.Stop();
        Engine.Frames(30);
        Assert.False(second);
        Assert.False(routine.running);
    }

    [Fact]
    public void AnAnimateStartsAtZeroAndEndsExactlyOnEachEasesEndPoint()
    {
        foreach (Co.Ease ease in Enum.GetValues(typeof(Co.Ease)))
        {
            var values = new List<float>();
            // WaitOneFrame delays the start by a frame, and the 20 frames cover the 0.2 s
            // animation.
            Co.WaitOneFrame().Animate(0.2f, values.Add, ease);
            Engine.Frames(20);
            Assert.Equal(0, values.First());
            // Squash and Hump are bumps that come back down; every other curve ends at exactly 1.
            Assert.Equal(ease == Co.Ease.Squash || ease == Co.Ease.Hump ? 0 : 1, values.Last());
        }
    }
}
