/*
 * Watches keyboard text for developer codes, each written as wixdev followed by a command word. It
 * applies the matching change to the save profile, the inventory or the current game. Typed
 * characters pile up in a rolling buffer, and Command checks that buffer for each code in turn,
 * emptying it on a match.
 */
using UnityEngine;
using Mivoza;

/// <summary>
/// Enables developer codes typed on the keyboard
/// </summary>
public class DevDaemon : Object
{
    #region Dev Daemon
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        // The stop condition never becomes true, so Update keeps being called for as long as the
        // game runs.
        Co.DoUntil(() => false, Update);
    }

    /// <summary>
    /// Rolling buffer of recent keyboard text. It starts null and becomes a string on the first
    /// typed character.
    /// </summary>
    static string inputString;

    static void Update()
    {
        // Nothing typed this frame means no code can have just completed. This return also keeps
        // the buffer from reaching Contains while it is still null.
        if (Input.inputString.Length == 0)
            return;

        inputString += Input.inputString;
        // Keeps only the last 20 characters, so after 25 typed characters the first 5 are dropped.
        // The longest code, wixdevkillbalance, is 17 characters, so it still fits.
        if (inputString.Length > 20)
            inputString = inputString.Substring(inputString.Length - 20);

        // A match empties the buffer, so the checks after it in the same frame find nothing and at
        // most one code fires per frame.
        if (Command("crystal")) Inventory.AddItem(new CurrencyItem(1, 1000));
        if (Command("coin")) Inventory.AddItem(new CurrencyItem(0, 1000));
        if (Command("wood")) Inventory.AddItem(new MaterialItem(0, 1000));
        if (Command("flower")) Inventory.AddItem(new MaterialItem(1, 1000));
        if (Command("train") && TrainingGame.instance) SaveData.profile.mainDuck.stats.GetStat(TrainingGame.instance.skill).level += 10;
        if (Command("run")) SaveData.profile.mainDuck.stats.running.level = 50;
        if (Command("swim")) SaveData.profile.mainDuck.stats.swimming.level = 50;
        if (Command("fly")) SaveData.profile.mainDuck.stats.flying.level = 50;
        if (Command("climb")) SaveData.profile.mainDuck.stats.climbing.level = 50;
        if (Command("jump")) SaveData.profile.mainDuck.stats.jumping.level = 50;
        if (Command("balance")) SaveData.profile.mainDuck.stats.balancing.level = 50;
        if (Command("energy")) SaveData.profile.mainDuck.stats.energy.level = 50;
        if (Command("grades")) SetAllDuckGrades(Duck.Stats.Grade.S);
        if (Command("gradea")) SetAllDuckGrades(Duck.Stats.Grade.A);
        if (Command("gradeb")) SetAllDuckGrades(Duck.Stats.Grade.B);
        if (Command("gradec")) SetAllDuckGrades(Duck.Stats.Grade.C);
        if (Command("statssm")) SetAllDuckStats(14);
        if (Command("statsqc")) SetAllDuckStats(28);
        if (Command("statstt")) SetAllDuckStats(41);
        if (Command("statscd")) SetAllDuckStats(55);
        if (Command("statssr")) SetAllDuckStats(69);
        if (Command("statsck")) SetAllDuckStats(83);
        if (Command("statsvt")) SetAllDuckStats(93);
        if (Command("statsvi")) SetAllDuckStats(95);
        if (Command("energylow")) SetEnergy(10);
        if (Command("killbalance")) SaveData.profile.mainDuck.stats.balancing.level = 0;
        if (Command("win"))
        {
            // Winning only applies inside the Race scene. Anywhere else, a popup explains that.
            if (Game.sceneName == "Race")
                Race.instance.finishLine.DebugWinRace();
            else
                PopupManager.AddToQueue(new SingleButtonNoTitle { message = "You can only use this cheat in races!", buttonLabel = "Okay" });
        }
        if (Command("scene"))
            PopupManager.AddToQueue(new DevSceneChange());

        if (Command("save"))
        {
            // Copies the whole profile as JSON to the clipboard, where the load code can read it
            // back.
            GUIUtility.systemCopyBuffer = JsonUtility.ToJson(SaveData.profile);
        }
        // Clipboard text of 50 characters or fewer is ignored. Longer text is loaded as the
        // profile, and the scene reloads to show it.
        if (Command("load") && GUIUtility.systemCopyBuffer.Length > 50)
        {
            SaveData.LoadProfileFromString(GUIUtility.systemCopyBuffer);
            Game.ReloadScene();
        }
        if (Command("unlock"))
        {
            foreach (var area in SaveData.profile.overworldAreas)
            {
                area.beatenTournamentChampion = true;
            }
        }
    }

    static bool Command(string command)
    {
        var yep = inputString.Contains("wixdev" + command);
        if (yep)
            inputString = "";
        return yep;
    }

    static void SetAllDuckStats(int averageLevel)
    {
        foreach (var duck in SaveData.profile.flockDucks)
        {
            foreach (var stat in duck.stats.allStats)
            {
                // The integer Random.Range excludes its upper bound, so each level lands from 5
                // below to 4 above the average; for example, 28 gives 23 to 32.
                stat.level = averageLevel + Random.Range(-5, 5);
            }
        }
    }

    static void SetAllDuckGrades(Duck.Stats.Grade grade)
    {
        Debug.Log("Set all grades");
        foreach (var duck in SaveData.profile.flockDucks)
        {
            duck.stats.running.grade = grade;
            duck.stats.flying.grade = grade;
            duck.stats.swimming.grade = grade;
            duck.stats.climbing.grade = grade;
            duck.stats.jumping.grade = grade;
            duck.stats.balancing.grade = grade;
            duck.stats.energy.grade = grade;
        }
    }

    static void SetEnergy(int level)
    {
        foreach (var duck in SaveData.profile.flockDucks)
        {
            duck.stats.energy.level = level;
        }
    }
    #endregion
}
