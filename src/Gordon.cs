/*
 * Runs the tournament host's dialogue. It looks up the host's per-area name and lines in a table
 * keyed by the current area, then picks one line set from that area's progress: ticket collected,
 * qualifiers beaten and champion beaten. Each ShowNextMessage call shows the next line, using the
 * inherited messageId. DuckSelectScreen and MainScreen switch a mode in which one duck-select
 * prompt replaces those lines. Start also turns on the disguise child for the current area.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Mivoza;

public class Gordon : ShopCharacter
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened Gordon.
    /// </summary>
    public static Gordon instance;

    /// <summary>
    /// While true, ShowNextMessage shows only the duck-select prompt and never advances the intro
    /// lines.
    /// </summary>
    bool onDuckSelectScreen;

    public Transform disguises;

    /// <summary>
    /// Keeps the duck-select prompt to one showing per visit to the select screen. MainScreen
    /// clears it.
    /// </summary>
    bool showingDuckSelectMessage;

    private void Awake()
    {
        instance = this;
    }

    public void DuckSelectScreen()
    {
        onDuckSelectScreen = true;

        // The prompt is shown at once only when no dialogue is open. Otherwise it waits for the
        // next ShowNextMessage call.
        if (!Dialogue.instance)
        {
            ShowNextMessage();
        }
    }

    public void MainScreen()
    {
        // Both flags are cleared together, so returning to the select screen shows the prompt
        // again.
        Dialogue.Close();

        showingDuckSelectMessage = false;
        onDuckSelectScreen = false;
    }

    /// <summary>
    /// One entry per area. GetGordonDialogue takes the first entry with a matching area, so a later
    /// duplicate is never used.
    /// </summary>
    GordonDialogue[] gordonDialogues = {
        new GordonDialogue{
            area = WorldMap.Area.SpringMeadows,
            duckName = "Gordon",
            notQualified = new string[] {
                "Welcome to the *Spring Meadows Tournament!*",
                "You can enter a *team* to compete in *3 races* against the best of the best",
                "If you win the qualifers, you can race against the *Spring Meadows Champion*"
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
                "Now you can enter the *champion race*",
                "Only *1 duck* will race this time!"
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Spring Meadows Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.QuackbeardsCove,
            duckName = "Captain Gordon",
            notQualified = new string[] {
                "Arrr! Welcome to the *Quackbeard's Cove Tournament!*"
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Arrr! Welcome to the *Quackbeard's Cove Tournament!*",
                "If ye wish to race here ye be needin' a *Tournament Ticket*",
                "The mallard gang stole *Tournament Tickets* from our previous racers, try talking to them"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.ToadstoolTowers,
            duckName = "Salvagord Dali",
            notQualified = new string[] {
                "Welcome to the *Tournament!*",
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.CrystalDesert,
            duckName = "Gordo",
            notQualified = new string[] {
                "Welcome to the *Tournament!*",
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.SunflowerRavine,
            duckName = "Chef Gordon",
            notQualified = new string[] {
                "Welcome to the *Tournament!*",
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.CloudRepublic,
            duckName = "Sir Gordington",
            notQualified = new string[] {
                "Welcome to the *Tournament!*",
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
        new GordonDialogue{
            area = WorldMap.Area.VolcanoTown,
            duckName = "Gordette",
            notQualified = new string[] {
                "Welcome to the *Tournament!*",
            },
            qualified = new string[] {
                "Congratulations on winning the qualifiers!",
            },
            champion = new string[] {
                "If it isn't our *champion!*",
                "You've already won all the races here",
                "But if you want to try again, go ahead!"
            },
            noTicket = new string[] {
                "Welcome to the *Tournament!*",
                "You can race here once you get a *Tournament Ticket*"
            },
        },
    };

    /// <summary>
    /// The four line sets match the four progress stages checked in GetIntroMessages. duckName is
    /// the name passed to Dialogue.SetName.
    /// </summary>
    public class GordonDialogue
    {
        public string duckName;
        public WorldMap.Area area;
        public string[] notQualified;
        public string[] qualified;
        public string[] champion;
        public string[] noTicket;
    }

    GordonDialogue GetGordonDialogue(WorldMap.Area area)
    {
        // LINQ First throws InvalidOperationException when no entry has this area.
        return gordonDialogues.First(g => g.area == area);
    }

    public override void Start()
    {
        base.Start();

        // Spring Meadows shows no disguise. Other areas use the child at the area's enum value
        // minus 3, so an area valued 5 activates child 2. The disguises children must therefore
        // follow the enum order.
        if (SaveData.profile.currentArea != WorldMap.Area.SpringMeadows)
        {
            disguises.GetChild((int)SaveData.profile.currentArea - 3).gameObject.Activate();
        }
    }

    public override void Speak()
    {
        // The colour and speaker name are set before base.Speak runs.
        Dialogue.speakerHighlightColour = "FEA125".HexToColor();
        Dialogue.SetName(GetGordonDialogue(SaveData.profile.currentArea).duckName);

        base.Speak();
    }

    /// <summary>
    /// The stages are checked in order, so a later flag matters only once the earlier ones are set.
    /// For example, ticket collected and qualifiers beaten but champion not beaten returns the
    /// qualified lines.
    /// </summary>
    string[] GetIntroMessages(GordonDialogue gordonDialogue)
    {
        var overworldArea = SaveData.GetOverworldArea(SaveData.profile.currentArea);

        if (!overworldArea.collectedTournamentTicket)
        {
            return gordonDialogue.noTicket;
        }

        if (!overworldArea.beatenTournamentQualifiers)
        {
            return gordonDialogue.notQualified;
        }

        if (!overworldArea.beatenTournamentChampion)
        {
            return gordonDialogue.qualified;
        }

        return gordonDialogue.champion;
    }

    public override void ShowNextMessage()
    {
        // Does nothing during a scene transition or in any scene not named "Tournament".
        if (Transition.transitioning || Game.sceneName != "Tournament")
        {
            return;
        }

        if (onDuckSelectScreen)
        {
            if (!showingDuckSelectMessage)
            {
                ShowMessage("*Select a duck* for each of the 3 races");
            }
            // The flag is set after the check, so repeated calls while on the select screen show
            // the prompt only once.
            showingDuckSelectMessage = true;

            return;
        }

        var gordonDialogue = GetGordonDialogue(SaveData.profile.currentArea);
        var introMessages = GetIntroMessages(gordonDialogue);

        // Past the last line, the dialogue is closed only if the ticket is collected. Without a
        // ticket it stays open on the last line. messageId is not reset here.
        if (messageId >= introMessages.Length)
        {
            if(SaveData.GetOverworldArea(SaveData.profile.currentArea).collectedTournamentTicket)
            {
                Dialogue.Close();
            }

            return;
        }

        // Shows the line first and then increments, so messageId counts the lines already shown.
        // Spring Meadows' three notQualified lines appear on calls with messageId 0, 1 and 2. The
        // fourth call closes the dialogue.
        ShowMessage(introMessages[messageId]);
        messageId++;
    }
}
