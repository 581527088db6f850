/*
 * Runs the per-area tournament menu: a main page with qualifier, champion and exit buttons, and a
 * duck-select page where the player fills three race capsules. Start reads the current area's save
 * flags to tick or padlock the buttons. The two pages swap through staggered FlyOut and FlyIn
 * animations guarded by the animating flag. Starting the qualifiers builds four static teams, the
 * player's plus three random NPC teams, and SetUpQualifierRace copies the race for currentRaceId
 * into Race's static fields before the scene changes. The champion path instead fills Race and
 * prize data for a single race against the area's champion duck, and static fields keep all of
 * this across scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UI.PreRaceScreen;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class Tournament : MonoBehaviour {
    /// <summary>
    /// One tournament entrant. teams[0] is the player's team, built from the race capsule ducks,
    /// and teams[1] to teams[3] are generated. points is not set in this class; winningTeam ranks
    /// teams by it.
    /// </summary>
    public class Team {
        public string teamName;
        public Duck[] ducks;
        public int points;
    }
    
    /// <summary>
    /// Stays null until BeginQualifiers creates four teams, so winningTeam and SetUpQualifierRace
    /// depend on BeginQualifiers having run first.
    /// </summary>
    public static Team[] teams = null;
    /// <summary>
    /// Index of the qualifier race in progress, 0 to 2. It picks both the entry in the area's races
    /// array and each team's duck for that race, and Start resets it to 0.
    /// </summary>
    public static int currentRaceId;
    /// <summary>
    /// Both mode flags are static, so they survive the scene change. Start clears both,
    /// BeginQualifiers sets inQualifiers and ChampionButton sets inChampionRace.
    /// </summary>
    public static bool inQualifiers;
    public static bool inChampionRace;
    
    public TMPro.TextMeshProUGUI title;
    public Transform titleContainer;
    public Transform qualifierButton;
    public Transform championButton;
    public Transform exitButton;

    public Transform duckSelectTitle;
    public Transform backButton;
    public Transform raceButton;
    /// <summary>
    /// Three containers are expected: the fly animations index 0 to 2 directly, and Update needs a
    /// RaceCapsule component on each one.
    /// </summary>
    public Transform[] raceContainers;
    /// <summary>
    /// Filled from the area's races in Start, so there must be no more capsules than races entries.
    /// The up and down navigation there treats index 0 and index 2 as the ends next to the race
    /// button.
    /// </summary>
    public RaceCapsule[] raceCapsules;
    
    public GameObject mainPage;
    public GameObject duckSelectPage;
    public GameObject qualifiersTick;
    public GameObject championRaceTick;
    public Sprite padlock;

    public Image darkCover;

    [System.Serializable]
    public class ChampionVoiceLine {
        public WorldMap.Area area;
        public VoiceClip voiceClip;
        [TextArea(3, 5)]
        public string taunt;
    }
    public ChampionVoiceLine[] championVoiceLines;

    /// <summary>
    /// Set in Awake to the most recently loaded instance.
    /// </summary>
    public static Tournament instance;

    /// <summary>
    /// One champion per area, found in ChampionButton by homeArea. An area with no entry here has
    /// no champion race.
    /// </summary>
    public static Duck[] champions = new Duck[]
    {
        new Duck {
            name = "Tenzing",
            homeArea = WorldMap.Area.SpringMeadows,
            appearance = new Duck.Appearance {
                hairId = 1,
                bodyColourId = 13,
                eyeId = 0,
                eyeColourId = 1,
                tattooId = 1,
                hat = new Hat(24),
                costume = new Costume(24)
            },
            stats = new Duck.Stats(
                (16, Duck.Stats.Grade.C),
                (13, Duck.Stats.Grade.D),
                (15, Duck.Stats.Grade.E),
                (0, Duck.Stats.Grade.C),
                (0, Duck.Stats.Grade.D),
                (0, Duck.Stats.Grade.E),
                (19, Duck.Stats.Grade.D)
            )
        },
        new Duck {
            name = "Igor",
            homeArea = WorldMap.Area.QuackbeardsCove,
            appearance = new Duck.Appearance {
                hairId = 1,
                bodyColourId = 2,
                eyeId = 1,
                eyeColourId = 4,
                tattooId = 9,
                tattooColour = "#734F3B".HexToColor(),
                hat = new Hat(25),
                costume = new Costume(25)
            },
            stats = new Duck.Stats(
                (26, Duck.Stats.Grade.D),
                (28, Duck.Stats.Grade.C),
                (21, Duck.Stats.Grade.D),
                (25, Duck.Stats.Grade.D),
                (22, Duck.Stats.Grade.D),
                (0, Duck.Stats.Grade.E),
                (28, Duck.Stats.Grade.C)
            )
        },
        new Duck {
            name = "Jade",
            homeArea = WorldMap.Area.ToadstoolTowers,
            appearance = new Duck.Appearance {
                hairId = 3,
                bodyColourId = 6,
                eyeId = 2,
                crystalPupils = true,
                eyeColourId = 2,
                hat = new Hat(26),
                costume = new Costume(26)
            },
            stats = new Duck.Stats(
                (41, Duck.Stats.Grade.D),
                (36, Duck.Stats.Grade.B),
                (31, Duck.Stats.Grade.C),
                (39, Duck.Stats.Grade.C),
                (38, Duck.Stats.Grade.C),
                (40, Duck.Stats.Grade.B),
                (41, Duck.Stats.Grade.D)
            )
        },
        new Duck {
            name = "Splinter",
            homeArea = WorldMap.Area.CrystalDesert,
            appearance = new Duck.Appearance {
                hairId = 1,
                bodyColourId = 1,
                eyeId = 3,
                eyeColourId = 4,
                tattooId = 1,
                hat = new Hat(27),
                costume = new Costume(27)
            },
            stats = new Duck.Stats(
                (54, Duck.Stats.Grade.C),
                (52, Duck.Stats.Grade.D),
                (53, Duck.Stats.Grade.E),
                (49, Duck.Stats.Grade.A),
                (51, Duck.Stats.Grade.B),
                (55, Duck.Stats.Grade.B),
                (55, Duck.Stats.Grade.D)
            )
        },
        new Duck {
            name = "Dale",
            homeArea = WorldMap.Area.SunflowerRavine,
            appearance = new Duck.Appearance {
                hairId = 11,
                bodyColourId = 0,
                eyeId = 7,
                eyeColourId = 0,
                hat = new Hat(28),
                costume = new Costume(28)
            },
            stats = new Duck.Stats(
                (67, Duck.Stats.Grade.B),
                (69, Duck.Stats.Grade.A),
                (65, Duck.Stats.Grade.A),
                (60, Duck.Stats.Grade.B),
                (66, Duck.Stats.Grade.C),
                (62, Duck.Stats.Grade.C),
                (69, Duck.Stats.Grade.B)
            )
        },
        new Duck {
            name = "Cynthia",
            homeArea = WorldMap.Area.CloudRepublic,
            appearance = new Duck.Appearance {
                hairId = 4,
                bodyColourId = 6,
                eyeId = 5,
                eyeColourId = 7,
                hat = new Hat(30),
                costume = new Costume(30)
            },
            stats = new Duck.Stats(
                (80, Duck.Stats.Grade.B),
                (75, Duck.Stats.Grade.D),
                (78, Duck.Stats.Grade.B),
                (83, Duck.Stats.Grade.A),
                (77, Duck.Stats.Grade.B),
                (81, Duck.Stats.Grade.C),
                (83, Duck.Stats.Grade.S)
            )
        },
        new Duck { //volcano interior
            name = "Fire Duck",
            homeArea = WorldMap.Area.VolcanoInterior,
            appearance = new Duck.Appearance {
                hairId = 5,
                bodyColourId = 3,
                eyeId = 6,
                eyeColourId = 9,
                tattooId = 18,
                tattooColour = "#FFE964".HexToColor()
            },
            stats = new Duck.Stats(
                (100, Duck.Stats.Grade.B),
                (100, Duck.Stats.Grade.S),
                (100, Duck.Stats.Grade.D),
                (100, Duck.Stats.Grade.A),
                (100, Duck.Stats.Grade.A),
                (100, Duck.Stats.Grade.S),
                (100, Duck.Stats.Grade.S)
            )
        }
    };

    public Material lockedMaterial;

    /// <summary>
    /// True while a page swap is running. QualifiersButton and BackButton ignore clicks while it is
    /// set, so a FlyIn never captures its target from an element that is still mid-FlyOut.
    /// </summary>
    private bool animating;

    /// <summary>
    /// Holds the profile's main duck from before SetUpQualifierRace overwrote profile.mainDuck with
    /// a team duck, so the original is not lost.
    /// </summary>
    public static Duck mainDuckBeforeTournament;

    /// <summary>
    /// Runs the qualifier setup with the post-tournament cutscene flags set to a win, then clears
    /// inQualifiers, which BeginQualifiers had just set to true. The teams and race data it
    /// prepared stay in place.
    /// </summary>
    public void TestPostCutscene() {
        InterimCutscene.isPostTournament = true;
        InterimCutscene.playerWonTournament = true;
        BeginQualifiers();
        inQualifiers = false;
    }

    /// <summary>
    /// Qualifier setup for one area. In each races tuple, the string is appended to the race name
    /// and the int is written to Race.id. baseNpcLevel is the level of the generated NPC ducks, and
    /// maxNpcGrade caps their skill grades.
    /// </summary>
    public class QualifierRaces {
        public WorldMap.Area area;
        public (string, int)[] races;
        public int baseNpcLevel;
        public List<PrizeRevealScene.PrizeRevealManager.Prize> prizes;
        public Duck.Stats.Grade maxNpcGrade;
    }
    
    /// <summary>
    /// GetQualifierRaces looks up this table by area, so an area without an entry, such as
    /// VolcanoInterior, makes that lookup throw. Every area lists three races, matching the three
    /// ducks per team.
    /// </summary>
    private static QualifierRaces[] qualifierRaces = new QualifierRaces[] {
        new QualifierRaces {
            area = WorldMap.Area.SpringMeadows,
            races = new []{ 
                ("A", 2),
                ("B", 2), 
                ("C", 2)
            },
            baseNpcLevel = 11,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 100)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new ()
                {
                    item = new Costume(20)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.C
        },
        new QualifierRaces {
            area = WorldMap.Area.QuackbeardsCove,
            races = new []{
                ("A", 2),
                ("B", 2), 
                ("C", 3)
            },
            baseNpcLevel = 25,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                    new()
                    {
                        item = new CurrencyItem(0, 200)
                    },
                    new()
                    {
                        item = new CurrencyItem(2, 3)
                    },
                    new()
                    {
                        item = new Hat(16)
                    }
                },
            maxNpcGrade = Duck.Stats.Grade.B
        },
        new QualifierRaces {
            area = WorldMap.Area.ToadstoolTowers,
            races = new []{ 
                ("C", 2),
                ("B", 2), 
                ("A", 2),
            },
            baseNpcLevel = 38,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 300)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new()
                {
                    item = new Hat(9)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.B
        },
        new QualifierRaces {
            area = WorldMap.Area.CrystalDesert,
            races = new []{ 
                ("B", 2),
                ("A", 2), 
                ("C", 3)
            },
            baseNpcLevel = 52,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 400)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new()
                {
                    item = new Hat(17)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.B
        },
        new QualifierRaces {
            area = WorldMap.Area.SunflowerRavine,
            races = new []{ 
                ("A", 3),
                ("B", 3), 
                ("C", 3),
            },
            baseNpcLevel = 66,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 500)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new()
                {
                    item = new Costume(2)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.A
        },
        new QualifierRaces {
            area = WorldMap.Area.CloudRepublic,
            races = new []{ 
                ("A", 2),
                ("B", 2), 
                ("C", 2),
            },
            baseNpcLevel = 80,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 750)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new()
                {
                    item = new Shoe(0)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.A
        },
        new QualifierRaces {
            area = WorldMap.Area.VolcanoTown,
            races = new []{ 
                ("A", 2),
                ("B", 1), 
                ("C", 1),
            },
            baseNpcLevel = 93,
            prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 1000)
                },
                new ()
                {
                    item = new CurrencyItem(2, 3)
                },
                new()
                {
                    item = new Hat(3)
                }
            },
            maxNpcGrade = Duck.Stats.Grade.S
        },
    };

    /// <summary>
    /// Uses First, so it throws InvalidOperationException when the current area has no entry in
    /// qualifierRaces. Awake turns a Null area into SpringMeadows, so a Null area reaches this
    /// lookup as SpringMeadows.
    /// </summary>
    public static QualifierRaces GetQualifierRaces() {
        return qualifierRaces.First(q => q.area == SaveData.profile.currentArea);
    }

    /// <summary>
    /// Returns to the overworld scene of the current area.
    /// </summary>
    public void ExitButton() {
        Transition.ToScene(WorldMap.GetSceneName(SaveData.profile.currentArea));
    }

    /// <summary>
    /// OrderByDescending is a stable sort, so tied teams keep their array order and the lowest
    /// index wins. Because the player's team is at index 0, a tie for the most points goes to the
    /// player. Throws if teams is null or empty.
    /// </summary>
    public static Team winningTeam => teams.OrderByDescending(t => t.points).First();

    /// <summary>
    /// Start builds the title and capsules from the current area's qualifier entry, so a Null area
    /// is replaced with SpringMeadows here, before Start runs.
    /// </summary>
    private void Awake() {
        instance = this;
        
        if(SaveData.profile.currentArea == WorldMap.Area.Null) {
            SaveData.profile.currentArea = WorldMap.Area.SpringMeadows;
        }
    }

    /// <summary>
    /// Undoes the pauseVisuals set in Start whenever this object is destroyed, including when its
    /// scene unloads.
    /// </summary>
    private void OnDestroy() {
        TimeManager.instance.pauseVisuals = false;
    }

    private void Start() {
        TimeManager.instance.pauseVisuals = true;
        
        // The static flags keep their values from earlier visits, so they are cleared each time
        // the menu opens.
        inQualifiers = false;
        inChampionRace = false;
        currentRaceId = 0;
        
        title.text = WorldMap.GetAreaName(SaveData.profile.currentArea) + " tournament";
        title.color = WorldMap.GetAreaColour(SaveData.profile.currentArea, true);

        QualifierRaces qr = GetQualifierRaces();
        // Each capsule takes the race letter and race id at its own index.
        for (int i = 0; i < raceCapsules.Length; i++) {
            raceCapsules[i].Init(qr.races[i].Item1, qr.races[i].Item2);
        }
        
        // The qualifiers tick shows once the qualifiers are beaten and the champion tick once the
        // champion is beaten. The Disable methods below reuse these same tick objects as padlock
        // icons.
        SaveData.OverworldArea overworld = SaveData.GetOverworldArea(SaveData.profile.currentArea);
        qualifiersTick.SetActive(overworld.beatenTournamentQualifiers);
        championRaceTick.SetActive(overworld.beatenTournamentChampion);

        // Without a ticket the qualifiers button is locked and first focus goes to Exit; with one,
        // focus starts on the qualifiers button.
        if (!overworld.collectedTournamentTicket) {
            DisableQualifiersButton();
            exitButton.GetComponent<ButtonMivoza>().Select();
        } else {
            qualifierButton.GetComponent<ButtonMivoza>().Select();
        }
        // The champion race stays locked until the qualifiers are beaten, whether or not a ticket
        // was collected.
        if (!overworld.beatenTournamentQualifiers) {
            DisableChampionButton();
        }

        // Links vertical navigation into a loop. Capsule 0 goes up to the race button, capsule 2
        // goes down to it, and the others link to their neighbours; with three capsules, capsule 1
        // goes up to 0 and down to 2.
        for (int i = 0; i < raceCapsules.Length; i++) {
            raceCapsules[i].GetComponent<ButtonMivoza>().SetSelectOnDown(i == 2 ? raceButton.GetComponent<ButtonMivoza>() : raceCapsules[i + 1].GetComponent<ButtonMivoza>());
            raceCapsules[i].GetComponent<ButtonMivoza>().SetSelectOnUp(i == 0 ? raceButton.GetComponent<ButtonMivoza>() : raceCapsules[i - 1].GetComponent<ButtonMivoza>());
        }
    }

    /// <summary>
    /// Turns the tick into a padlock. Its parent holds the button image, label, ShineWipe and
    /// ButtonMivoza: the shine and its image are turned off, the image gets lockedMaterial, the
    /// label goes grey and the button stops being interactable.
    /// </summary>
    private void DisableChampionButton() {
        championRaceTick.SetActive(true);
        championRaceTick.GetComponent<Image>().sprite = padlock;
        championRaceTick.GetComponentInParent<ShineWipe>().enabled = false;
        championRaceTick.GetComponentInParent<ShineWipe>().image.enabled = false;
        championRaceTick.transform.parent.GetComponent<Image>().material = lockedMaterial;
        championRaceTick.transform.parent.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.gray;
        championRaceTick.GetComponentInParent<ButtonMivoza>().interactable = false;
    }

    /// <summary>
    /// A lighter lock than the champion one: padlock sprite, locked material and a non-interactable
    /// button, while the label colour and any ShineWipe are left as they are.
    /// </summary>
    private void DisableQualifiersButton() {
        qualifiersTick.SetActive(true);
        qualifiersTick.GetComponent<Image>().sprite = padlock;
        qualifiersTick.transform.parent.GetComponent<Image>().material = lockedMaterial;
        qualifiersTick.GetComponentInParent<ButtonMivoza>().interactable = false;
    }

    /// <summary>
    /// Checked every frame. The race button is dimmed to 25% opacity and cannot be pressed until
    /// every race container reports a selected duck.
    /// </summary>
    private void Update() {
        bool areAllDucksSelected = raceContainers.Select(r => r.GetComponent<RaceCapsule>()).All(rc => rc.duckSelected);
        raceButton.GetComponent<CanvasGroup>().alpha = areAllDucksSelected ? 1f : 0.25f;
        raceButton.GetComponent<ButtonMivoza>().interactable = areAllDucksSelected;
    }

    public void ChampionButton() {
        // Returns at once when this area's champion is already beaten, even though the button
        // stays interactable.
        if (SaveData.GetCurrentOverworldArea().beatenTournamentChampion) return;

        // Nothing happens if no champion has the current area as its home area. The volcano town
        // qualifiers, for example, have no champion whose home area matches.
        Duck championDuck = champions.FirstOrDefault(c => c.homeArea == SaveData.profile.currentArea);
        if (championDuck == null) return;
        // A missing voice line is allowed: the taunt falls back to an empty string and the clip to
        // null.
        ChampionVoiceLine voiceLine = championVoiceLines.FirstOrDefault(clip => clip.area == championDuck.homeArea);
        PreRaceScreenManager.Populate("Tournament", SaveData.profile.mainDuck, championDuck, voiceLine?.taunt ?? "", voiceLine?.voiceClip);

        // The champion is the only opponent. The overworld opponent fields are set to null and -1,
        // so no overworld race data carries into this race.
        Race.enemyDucks = new List<Duck> {
            championDuck
        };
        (Race.overworldDuckOpponent, Race.overworldDuckRaceId) = (null, -1);
        
        // The champion race offers a single super-rare prize, set here before the scene change.
        PrizeRevealScene.PrizeRevealManager.PopulatePrizes(
            PrizeRevealScene.PrizeRevealManager.PrizeRarity.SuperRare,
            new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new SpecialItem(0)
                }
            });
        
        // The enum name plus a suffix gives the race name, for example CloudRepublic becomes
        // "CloudRepublicRaceT". The id is 0 for every champion race.
        Race.raceName = SaveData.profile.currentArea + "RaceT";
        Race.id = 0;

        inChampionRace = true;
        Transition.ToScene("Champion Reveal");
        // The analytics progression start is sent after the transition is requested, named by the
        // area's display name.
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Champion " + WorldMap.GetAreaName(SaveData.profile.currentArea));
    }
    
    /// <summary>
    /// Swaps to the duck-select page. Outgoing elements start 0.1s apart and take 0.5s each, so the
    /// last one, Exit at 0.3s, finishes at 0.8s, when the pages swap. Incoming elements start 0 to
    /// 0.5s later and also take 0.5s, so the last ends at 1.0s; only then does focus move to the
    /// first capsule and animating clear.
    /// </summary>
    public void QualifiersButton() {
        if (animating) return;

        animating = true;
        FlyOut(0, titleContainer, Vector3.up);
        FlyOut(0.1f, qualifierButton, Vector3.right, 750f);
        FlyOut(0.2f, championButton, Vector3.right, 750f);
        FlyOut(0.3f, exitButton, Vector3.down, 500f);
        Co.Wait(0.8f).Then(() => {
            mainPage.gameObject.Deactivate();
            duckSelectPage.gameObject.Activate();
            Gordon.instance.DuckSelectScreen();
            FlyIn(0, duckSelectTitle, Vector3.up);
            FlyIn(0.1f, raceContainers[0], Vector3.right, 750f);
            FlyIn(0.2f, raceContainers[1], Vector3.right, 750f);
            FlyIn(0.3f, raceContainers[2], Vector3.right, 750f);
            FlyIn(0.4f, backButton, Vector3.down, 500f);
            FlyIn(0.5f, raceButton, Vector3.down, 500f);
            Co.Wait(1f).Then(() => {
                raceCapsules[0].GetComponentInChildren<ButtonMivoza>().Select();
                animating = false;
            });
        });
    }
    /// <summary>
    /// The reverse of QualifiersButton. Six outgoing elements, the last starting at 0.5s, finish at
    /// 1.0s before the pages swap. Exit then gets focus without a sound, and the four incoming
    /// elements end by 0.3 + 0.5 = 0.8s, when animating clears.
    /// </summary>
    public void BackButton() {
        if (animating) return;

        animating = true;
        FlyOut(0, duckSelectTitle, Vector3.up);
        FlyOut(0.1f, raceContainers[0], Vector3.right, 750f);
        FlyOut(0.2f, raceContainers[1], Vector3.right, 750f);
        FlyOut(0.3f, raceContainers[2], Vector3.right, 750f);
        FlyOut(0.4f, backButton, Vector3.down, 500f);
        FlyOut(0.5f, raceButton, Vector3.down, 500f);
        Co.Wait(1f).Then(() => {
            mainPage.gameObject.Activate();
            duckSelectPage.gameObject.Deactivate();
            Gordon.instance.MainScreen();
            exitButton.GetComponent<ButtonMivoza>().SelectWithoutSound();
            FlyIn(0, titleContainer, Vector3.up);
            FlyIn(0.1f, qualifierButton, Vector3.right, 750f);
            FlyIn(0.2f, championButton, Vector3.right, 750f);
            FlyIn(0.3f, exitButton, Vector3.down, 500f);
            Co.Wait(0.8f).Then(() => {
                animating = false;
            });
        });
    }

    /// <summary>
    /// Test helper: gives the profile three random level-20 flock ducks, then unlocks the Spring
    /// Meadows qualifiers and reloads the scene.
    /// </summary>
    public void TestSpringMeadows() {
        SaveData.profile.flockDucks = new List<Duck> {
            Duck.RandomDuck(20),
            Duck.RandomDuck(20),
            Duck.RandomDuck(20)
        };
        TestTournament((int)WorldMap.Area.SpringMeadows);
    }

    /// <summary>
    /// Test helper that casts the int to WorldMap.Area, marks the ticket collected and the
    /// qualifiers beaten, then reloads the scene so Start rebuilds the menu from those flags.
    /// </summary>
    public void TestTournament(int area) {
        SaveData.profile.currentArea = (WorldMap.Area)area;
        SaveData.GetOverworldArea(SaveData.profile.currentArea).collectedTournamentTicket = true;
        SaveData.GetOverworldArea(SaveData.profile.currentArea).beatenTournamentQualifiers = true;
        Game.ReloadScene();
    }

    /// <summary>
    /// Slides an element distance units along direction over 0.5s with ease-in, after delay. It
    /// then hides the element and puts it back at its start position, so the next FlyIn reads that
    /// resting position as its target. For example, Exit at (0, -300) with distance 500 ends at (0,
    /// -800) before the reset.
    /// </summary>
    private void FlyOut(float delay, Transform transform, Vector3 direction, float distance = 500f) {
        Vector3 startPosition = transform.localPosition;
        Co.Wait(delay).Animate(0.5f, f => {
            transform.localPosition = ExtensionMethods.Lerp(f, startPosition, startPosition + direction * distance);
        }, Co.Ease.In).Then(() => {
            transform.gameObject.Deactivate();
            transform.localPosition = startPosition;
        });
    }

    /// <summary>
    /// Takes the element's current position as its resting place and hides the element during the
    /// delay. It then shows the element offset by direction times distance and moves it back with
    /// the unclamped lerp and OutElastic easing.
    /// </summary>
    private void FlyIn(float delay, Transform transform, Vector3 direction, float distance = 500f) {
        Vector3 startPosition = transform.localPosition;
        transform.gameObject.Deactivate();
        Co.Wait(delay).Then(() => {
            transform.gameObject.Activate();
            transform.localPosition = startPosition + direction * distance;
        }).Animate(0.5f, f => {
            transform.localPosition = ExtensionMethods.LerpUnclamped(f, startPosition + direction * distance, startPosition);
        }, Co.Ease.OutElastic);
    }

    /// <summary>
    /// Asks for a team name before the qualifiers start. Submitting stores the name on the profile
    /// and begins the qualifiers; closing the popup returns focus to the race button without a
    /// sound.
    /// </summary>
    public void RaceButton() {
        PopupManager.AddToQueue(new NameEntry {
            onSubmit = input => {
                SaveData.profile.tournamentTeamName = input;
                BeginQualifiers();
            },
            onClose = raceButton.GetComponent<ButtonMivoza>().SelectWithoutSound
        });
    }

    /// <summary>
    /// Builds four teams: the player's from the capsule ducks in capsule order, then three NPC
    /// teams of random ducks at the area's baseNpcLevel.
    /// </summary>
    private void BeginQualifiers() {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Qualifiers " + WorldMap.GetAreaName(SaveData.profile.currentArea));

        int level = GetQualifierRaces().baseNpcLevel;
        teams = new Team[4];
        teams[0] = new Team {
            teamName = SaveData.profile.tournamentTeamName,
            ducks = raceCapsules.Select(r => r.duck).ToArray()
        };
        for (int i = 1; i < 4; i++) {
            teams[i] = new Team {
                teamName = TeamNameGenerator.GenerateName(),
                ducks = new[] {
                    Duck.RandomDuck(level),
                    Duck.RandomDuck(level),
                    Duck.RandomDuck(level),
                }
            };
            
            // Every skill grade of each NPC duck is clamped to maxNpcGrade by comparing the enum's
            // underlying integers and keeping the smaller one.
            foreach (var duck in teams[i].ducks) {
                foreach (Duck.Skill skill in System.Enum.GetValues(typeof(Duck.Skill))) {
                    int grade = (int)duck.stats.GetStat(skill).grade;
                    int maxGrade = (int)GetQualifierRaces().maxNpcGrade;
                    duck.stats.GetStat(skill).grade = (Duck.Stats.Grade)grade.Min(maxGrade);
                }
            }
        }

        // Saved before SetUpQualifierRace replaces profile.mainDuck with the player's first team
        // duck.
        mainDuckBeforeTournament = SaveData.profile.mainDuck;
        
        inQualifiers = true;
        SetUpQualifierRace();

        // Demo builds go straight to the race; other builds go through the interim news studio
        // scene first.
        if (Demo.isDemo) {
            Transition.ToScene("Race");
        } else {
            DnnTransition.ToScene("Interim News Studio", true);
        }
    }

    /// <summary>
    /// Static, so it needs only teams and currentRaceId, not a Tournament instance. Example: Spring
    /// Meadows with currentRaceId 0 gives raceName "SpringMeadowsRaceA" and Race.id 2. The enemies
    /// are the first ducks of teams 1 to 3, and the main duck is the player's first capsule duck.
    /// </summary>
    public static void SetUpQualifierRace() {
        QualifierRaces qr = GetQualifierRaces();
        
        Race.id = qr.races[currentRaceId].Item2;
        Race.raceName = qr.area + "Race" + qr.races[currentRaceId].Item1;
        Race.enemyDucks = teams.Skip(1).Select(t => t.ducks[currentRaceId]).ToList();
        (Race.overworldDuckOpponent, Race.overworldDuckRaceId) = (null, -1);
        SaveData.profile.mainDuck = teams[0].ducks[currentRaceId];

        // Once this area's qualifiers are beaten, a repeat run pays a single currency item instead
        // of the area's prize list.
        if (SaveData.GetCurrentOverworldArea().beatenTournamentQualifiers) {
            PrizeRevealScene.PrizeRevealManager.prizes = new List<PrizeRevealScene.PrizeRevealManager.Prize> {
                new ()
                {
                    item = new CurrencyItem(0, 100)
                }
            };
        }
        else {
            // Assigns the list object held in qualifierRaces itself, not a copy, so any change
            // made through PrizeRevealManager.prizes also changes this area's table.
            PrizeRevealScene.PrizeRevealManager.prizes = GetQualifierRaces().prizes;
        }
    }
}
