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
        var data = Path.Combine(Path.GetTempPath(), "start-" + Path.GetRandomFileName());
        Assert.Equal(0, main.Invoke(null, new object[] { new[] { "--frames", "30", "--data", data } }));

        Assert.Equal("Title Screen", SceneManager.GetActiveScene().name);
        // The init methods' objects: AFK, Music, the settings helper, the gamepad checker, the popup manager.
        Assert.True(AFK.instance);
        Assert.True(Music.instance);
        Assert.True(PopupManager.instance);
        Assert.True(Object.FindObjectOfType<GameInputManager.GamePadChecker>());
    }

    [Fact]
    public void DropTableRollsByNormalisedWeight()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "drop-" + Path.GetRandomFileName()));
        Random.InitState(7);
        var table = new DropTable<string>(("common", 3f), ("rare", 1f));
        int rare = 0;
        for (int i = 0; i < 4000; i++)
            if (table.Roll() == "rare") rare++;
        Assert.InRange(rare, 850, 1150);
        Assert.Equal("only", new DropTable<string>(("only", 0.5f)).Roll());
    }

    [Fact]
    public void Md5IsTheLowercaseHexDigest()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Mivoza.MD5.Encrypt("abc"));
    }
}
