/*
 * Exercises the save system's slots through its static profiles: saving the current profile into
 * its slot file, moving an older PlayerPrefs save into a file, deleting a slot, cleansing a
 * profile's duck lists, and reading back an unreadable file. The constructor resets the engine
 * into a fresh temporary folder, replaces all four profile fields with new profiles, and reloads
 * the inventory from the new current one, so no test sees another's slots, coins or items.
 * SlotFile searches the save folder for a slot's file by name pattern, which lets tests check on
 * disk which slots were written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SteamCloudSaving;
using StandIn;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
    /// <summary>
    /// A random name per instance; xUnit makes a new instance for each test, so every test saves
    /// into its own empty folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "savedata-" + Path.GetRandomFileName());

    public SaveDataTests()
    {
        Engine.Reset(folder);
        SaveData.profile = new SaveData.Profile();
        SaveData.profile0 = new SaveData.Profile();
        SaveData.profile1 = new SaveData.Profile();
        SaveData.profile2 = new SaveData.Profile();
        // Runs after the profiles are replaced, so the inventory is loaded from the new current
        // profile and not from one an earlier test changed.
        Inventory.ForceLoad();
    }

    // The file a slot is saved in, if any, found in the save folder.
    static string SlotFile(int slot) => Directory.GetFiles(Application.persistentDataPath, "*SaveData" + slot + ".*").SingleOrDefault();

    [Fact]
    public void ASavedProfileComesBackFromItsSlot()
    {
        // Making profile1 current is what sends Save to slot 1; the later check that no slot 0
        // file exists shows the slot comes from the current profile.
        SaveData.profile = SaveData.profile1;
        SaveData.AddCoins(250);
        // A negative amount subtracts, so 250 then -50 leaves the 200 that is checked after the
        // reload.
        SaveData.AddCoins(-50);
        SaveData.profile.flockDucks.Add(new Duck { id = 3, name = "Quill" });
        // The jelly coins are added through the inventory, yet the reload below expects them on
        // profile.jellyCoins, so the test expects the save to carry them into the profile.
        Inventory.AddItem(CurrencyItem.JellyCoins(6));
        SaveData.Save();

        var loaded = SaveLoadFile.Load("SaveData1");
        Assert.True(loaded.isInitialised);
        Assert.Equal("Quill", loaded.flockDucks[0].name);
        Assert.Null(SlotFile(0));

        SaveData.profile = loaded;
        // The loaded profile becomes current and the inventory is reloaded from it before coins
        // and jelly coins are read.
        Inventory.ForceLoad();
        Assert.Equal(200, SaveData.profile.coins);
        Assert.Equal(6, SaveData.profile.jellyCoins);
    }

    [Fact]
    public void CleansingDropsEmptyDucksAndJoinsTheMainDuckToItsFlockDuck()
    {
        var flockDuck = new Duck { id = 4, name = "Pip" };
        // Three cases in one profile: the main duck shares id 4 with a flock duck, the flock list
        // holds a null, and the retired list is null.
        var profile = new SaveData.Profile { mainDuck = new Duck { id = 4 }, flockDucks = new List<Duck> { null, flockDuck }, retiredDucks = null };

        var cleansed = SaveData.CleanseProfile(profile);
        Assert.Same(flockDuck, cleansed.mainDuck);
        Assert.Equal(new[] { flockDuck }, cleansed.flockDucks);
        Assert.Empty(cleansed.retiredDucks);
        // A null profile still cleanses into a non-null result.
        Assert.NotNull(SaveData.CleanseProfile(null));
    }

    [Fact]
    public void AnOldPlayerPrefsSaveMovesIntoAFileOnce()
    {
        // Writes the save the older way, as raw JSON under a PlayerPrefs key named like the slot.
        PlayerPrefs.SetString("SaveData2", JsonUtility.ToJson(new SaveData.Profile { daysPassed = 77 }));

        Assert.Equal(77, SaveLoadFile.Load("SaveData2").daysPassed);
        // After the first load the key is gone and a slot 2 file exists; the second load still
        // reads 77, now from that file, so the move happens only once.
        Assert.False(PlayerPrefs.HasKey("SaveData2"));
        Assert.NotNull(SlotFile(2));
        Assert.Equal(77, SaveLoadFile.Load("SaveData2").daysPassed);
    }

    [Fact]
    public void ADeletedSlotReadsBackAsANewProfile()
    {
        SaveData.profile = SaveData.profile0;
        SaveData.profile.daysPassed = 30;
        SaveData.Save();
        // Kept so the check below can show that DeleteProfile replaces slot 0's profile object
        // instead of resetting it in place.
        var old = SaveData.profile;

        SaveData.DeleteProfile(0);
        Assert.NotSame(old, SaveData.profile0);
        Assert.Same(SaveData.profile0, SaveData.profile);
        Assert.Equal(0, SaveData.profile0.daysPassed);
        // The slot's stored data also reads back as fresh, with daysPassed 0 rather than the saved
        // 30.
        Assert.Equal(0, SaveLoadFile.Load("SaveData0").daysPassed);
    }

    [Fact]
    public void ACorruptSaveFileLoadsAsANewProfile()
    {
        SaveData.profile = SaveData.profile1;
        SaveData.Save();
        // Replaces the slot file with Base64 of JSON cut off inside an array, so the text decodes
        // but is not complete JSON; the load is expected to give a new profile.
        File.WriteAllText(SlotFile(1), SaveLoadFile.Base64Encode("{\"daysPassed\": 12, \"flockDucks\": ["));
        var loaded = SaveLoadFile.Load("SaveData1");
        Assert.Equal(0, loaded.daysPassed);
        Assert.Empty(loaded.flockDucks);
    }
}
