/*
 * Tests that drive the game's code through the Engine helpers. Most tests reset the engine with a
 * fresh temp data folder, boot an assembly into a named scene, add components, step frames, then
 * check the active scene or static state. The first test instead calls the Player assembly's
 * non-public static Main with command-line arguments. The last two tests check drop-table
 * weighting with a fixed random seed and the MD5 helper's output format.
 */
using System.IO;
using Mivoza;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheBootstrapRunsTheGamesInitMethodsThenTheFrames()
    {
        // The stand-in player's own start: reset, boot Game.dll into the first scene, run the frames.
        var main = System.Reflection.Assembly.Load("Player").GetType("Program").GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The random file name gives each run its own data folder, so saved state from earlier
        // runs cannot leak into this one.
        var data = Path.Combine(Path.GetTempPath(), "start-" + Path.GetRandomFileName());
        // Main must return 0, after being asked for 30 frames with the given data folder.
        Assert.Equal(0, main.Invoke(null, new object[] { new[] { "--frames", "30", "--data", data } }));

        Assert.Equal("Title Screen", SceneManager.GetActiveScene().name);
        // The init methods' objects: AFK, Music, the settings helper, the gamepad checker, the popup manager.
        Assert.True(AFK.instance);
        Assert.True(Music.instance);
        Assert.True(PopupManager.instance);
        Assert.True(Object.FindObjectOfType<GameInputManager.GamePadChecker>());
    }

    [Fact]
    public void TheSplashGoesToTheTitleWhenItsVideoEnds()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "splash-" + Path.GetRandomFileName()));
        Engine.Boot(typeof(SplashMad).Assembly, "Splash");
        var video = new GameObject("Video").AddComponent<UnityEngine.Video.VideoPlayer>();
        new GameObject("Splash").AddComponent<SplashMad>();
        Engine.Frames(60);
        // Sixty frames without the clip ending must leave the splash scene in place.
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);

        // The stand-in plays no video: the end of the clip is raised here as the engine raises it.
        var ended = (System.MulticastDelegate)typeof(UnityEngine.Video.VideoPlayer)
            .GetField("loopPointReached", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(video);
        // DynamicInvoke calls each handler subscribed to the event, passing the player as its
        // argument.
        ended.DynamicInvoke(video);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Title Screen", 60));
        // The video's camera alpha is expected to end at 0.
        Assert.Equal(0, video.targetCameraAlpha);
    }

    [Fact]
    public void ADemoBuildMarksItselfAndGoesOnToTheNextScene()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "demo-" + Path.GetRandomFileName()));
        Engine.Boot(typeof(Demo).Assembly, "Demo");
        // This is read before Demo runs, so the assertion below checks a move of exactly one build
        // index.
        int next = SceneManager.GetActiveScene().buildIndex + 1;
        new GameObject("Demo").AddComponent<Demo>();
        Engine.Frames(2);
        Assert.True(Demo.isDemo);
        Assert.Equal(next, SceneManager.GetActiveScene().buildIndex);
        // isDemo is static, so it is cleared here to keep later tests from seeing a demo build.
        Demo.isDemo = false;
    }

    [Fact]
    public void DropTableRollsByNormalisedWeight()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "drop-" + Path.GetRandomFileName()));
        // The fixed seed makes the 4000 rolls repeat from run to run.
        Random.InitState(7);
        var table = new DropTable<string>(("common", 3f), ("rare", 1f));
        int rare = 0;
        for (int i = 0; i < 4000; i++)
            if (table.Roll() == "rare") rare++;
        // Weights 3 and 1 normalise to 0.75 and 0.25, so about 1000 of 4000 rolls should be rare;
        // the range allows 150 either way.
        Assert.InRange(rare, 850, 1150);
        // A lone entry normalises to a weight of 1, so it is returned even though its raw weight
        // is 0.5.
        Assert.Equal("only", new DropTable<string>(("only", 0.5f)).Roll());
    }

    [Fact]
    public void Md5IsTheLowercaseHexDigest()
    {
        // The expected value is a 32-character lowercase hex string.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Mivoza.MD5.Encrypt("abc"));
    }
}
