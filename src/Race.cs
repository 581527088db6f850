/*
 * Runs one duck race scene from loading to exit. Awake picks a track and loads it through
 * Addressables, and OnRaceLoad then sets up the ducks, the start and finish lines, the referee,
 * fog and colour grading before calling Init. Init plays a camera pan, then the referee countdown,
 * then StartRace, and only after that do the ability and energy UI appear. Every frame Update
 * ranks the ducks, drives the zone-based camera, ticks each duck through ManualUpdate, handles the
 * give-up popup and updates the nested UI. Static fields hold setup values that outside code sets
 * before the scene loads, and the static instance is how the UI classes reach the race.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using System.Linq;
using TMPro;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class Race : MonoBehaviour
{
    public bool recordMode;
    // No one will care about having a static because race is a really old script
    public static Duck overworldDuckOpponent;
    public static int areaRaceId = 0;
    public static bool recruitAfterRace = false;
    internal RaceSettings raceSettings;
    public static string raceName = "";
    public int raceId;
    /// <summary>
    /// Race index copied into raceId when predetermined enemies are supplied; -1 means unset.
    /// </summary>
    public static int id = -1;
    public static int overworldDuckRaceId = -1;
    /// <summary>
    /// When this list is non-empty, the race uses these ducks as opponents instead of random ones,
    /// and any spare NPC slots are removed.
    /// </summary>
    public static List<Duck> enemyDucks = new List<Duck>();
    public StartLine startLine;
    public FinishLine finishLine;
    public RaceFireDuck fireDuck;
    public RectTransform positionIndicator;
    public AnimationCurve positionIndicatorAnimationCurve;
    Routine positionIndicatorRoutine;
    int previousPosition;
    public GameObject raceStatsPrefab;
    /// <summary>
    /// Singleton set in Awake. The UI, ContextMenu and AbilityButton classes read the player duck
    /// and the finished flag through it.
    /// </summary>
    public static Race instance;
    bool started;
    internal bool finished;
    bool hasLoadedGiveUpPopup;

    void Awake()
    {
        instance = this;
        // A profile may have no main duck yet, so a default one is created to give the player slot
        // a duck to race.
        if (SaveData.profile.mainDuck == null)
            SaveData.profile.mainDuck = new Duck()
            {
                name = "Player",
                id = 0,
            };

        playerDuck.duck = SaveData.profile.mainDuck;
        referee.GetComponentInChildren<Avatar>().SetWaterLine(-999);
        positionIndicator.gameObject.Deactivate();
        // Predetermined enemies bring their own track and race index, which replace the serialized
        // raceToLoad.
        if (enemyDucks.Count > 0)
        {
            raceId = id;
            raceToLoad = raceName;
        }
        print("Loading track: " + raceToLoad);
        // Loading is asynchronous. OnRaceLoad does the rest of the setup, and Update does nothing
        // until it sets loadedRace.
        Addressables.InstantiateAsync(raceToLoad, Vector3.zero, Quaternion.identity).Completed += OnRaceLoad;
    }

    public Referee referee;
    public bool loadedRace;

    public AudioClip raceMusic;
    public AudioClip qualifierMusic;
    public AudioClip championMusic;

    void Start()
    {
        OutlineHelper.RenderBehindTransparents();
        ui.Start();
    }

    public ButtonMivoza cheerButton;

    public void Finish()
    {
        finished = true;
        positionIndicator.gameObject.SetActive(false);
    }

    void SetUpIntroRace()
    {
        // The intro race uses fixed stats so its outcome does not depend on the profile. It writes
        // to npcDucks[0..2], so raceDucks must hold at least four ducks.
        playerDuck.duck.stats = new()
        {
            running = new(4, Duck.Stats.Grade.C),
            swimming = new(0, Duck.Stats.Grade.C),
            flying = new(0, Duck.Stats.Grade.C),
            climbing = new(0, Duck.Stats.Grade.C),
            jumping = new(0, Duck.Stats.Grade.C),
            balancing = new(0, Duck.Stats.Grade.C),
            energy = new(0, Duck.Stats.Grade.C)
        };

        // npc 1

        npcDucks[0].duck.name = "Pogo";
        npcDucks[0].duck.appearance = new()
        {
            bodyColourId = 7,
            eyeColourId = 8,
            eyeId = 3,
            hairId = 9,
            tattooId = 8,
            tattooColour = new Color(1f, .66f, 1f),
        };

        npcDucks[0].duck.stats = new()
        {
            running = new(5, Duck.Stats.Grade.C),
            swimming = new(0, Duck.Stats.Grade.C),
            flying = new(0, Duck.Stats.Grade.C),
            climbing = new(0, Duck.Stats.Grade.C),
            jumping = new(10, Duck.Stats.Grade.C),
            balancing = new(0, Duck.Stats.Grade.C),
            energy = new(0, Duck.Stats.Grade.C)
        };

        // npc 2

        npcDucks[1].duck.name = "Amelia";
        npcDucks[1].duck.appearance = new()
        {
            bodyColourId = 15,
            eyeColourId = 0,
            eyeId = 2,
            hairId = 12,
            tattooId = 0,
            tattooColour = Color.clear,
        };

        npcDucks[1].duck.stats = new()
        {
            running = new(7, Duck.Stats.Grade.C),
            swimming = new(0, Duck.Stats.Grade.C),
            flying = new(10, Duck.Stats.Grade.C),
            climbing = new(0, Duck.Stats.Grade.C),
            jumping = new(0, Duck.Stats.Grade.C),
            balancing = new(0, Duck.Stats.Grade.C),
            energy = new(0, Duck.Stats.Grade.C)
        };

        // npc 3

        npcDucks[2].duck.name = "Marina";
        npcDucks[2].duck.appearance = new()
        {
            bodyColourId = 11,
            eyeColourId = 5,
            eyeId = 5,
            hairId = 16,
            tattooId = 0,
            tattooColour = Color.clear,
        };

        npcDucks[2].duck.stats = new()
        {
            running = new(5, Duck.Stats.Grade.C),
            swimming = new(10, Duck.Stats.Grade.C),
            flying = new(0, Duck.Stats.Grade.C),
            climbing = new(0, Duck.Stats.Grade.C),
            jumping = new(0, Duck.Stats.Grade.C),
            balancing = new(0, Duck.Stats.Grade.C),
            energy = new(0, Duck.Stats.Grade.C)
        };
    }

    /// <summary>
    /// Chooses where the ducks come from, in three cases: the intro presets, random ducks whose
    /// stat levels are read from PlayerPrefs, or the supplied enemyDucks. It then places the track
    /// objects and lanes and starts Init.
    /// </summary>
    public void OnRaceLoad(AsyncOperationHandle<GameObject> handle)
    {
        raceSettings = handle.Result.GetComponent<RaceSettings>();

        if (raceSettings.introRace)
        {
            SetUpIntroRace();
            raceId = 0;
        }
        else if (enemyDucks.Count == 0)
        {
            // On first use, both test levels default to 30 and are saved, so the reads below
            // always find a key.
            if (!PlayerPrefs.HasKey("RacePlayerLevelTest"))
            {
                PlayerPrefs.SetInt("RacePlayerLevelTest", 30);
                PlayerPrefs.SetInt("RaceNPCLevelTest", 30);
                PlayerPrefs.Save();
            }
            int targetPlayerStatsLevel = PlayerPrefs.GetInt("RacePlayerLevelTest");
            int targetNPCStatsLevel = PlayerPrefs.GetInt("RaceNPCLevelTest");
            playerDuck.duck.stats = Duck.Stats.RandomStats(targetPlayerStatsLevel, 5f);
            foreach (var d in npcDucks)
                d.duck = new()
                {
                    appearance = Duck.Appearance.RandomAppearance(),
                    stats = Duck.Stats.RandomStats(targetNPCStatsLevel, 5f)
                };
        }
        else
        {
            // spawn ducks here if there are pre-determined ducks for the race
            for (int i = 0; i < npcDucks.Count; i++)
            {
                if (i < enemyDucks.Count)
                    npcDucks[i].duck = enemyDucks[i];
                else
                    Destroy(npcDucks[i].gameObject);
            }

            raceDucks = raceDucks.GetRange(0, enemyDucks.Count + 1);
        }

        PositionLine(startLine.transform, raceSettings.raceSettings[raceId].startLine);
        PositionLine(finishLine.transform, raceSettings.raceSettings[raceId].finishLine);
        // The start line is stored as a normalised value, so it is scaled by the curve length to
        // get a distance. The referee stands 3 units past that distance and half a unit up.
        var pos = raceSettings.raceSettings[raceId].startLine * raceSettings.mainRaceCurve.length;
        referee.transform.position = raceSettings.mainRaceCurve.EvaluateDistance(pos + 3) + Vector3.up * .5f;

        RenderSettings.fog = raceSettings.useFog;
        RenderSettings.fogStartDistance = raceSettings.fogStart;
        RenderSettings.fogEndDistance = raceSettings.fogEnd;
        RenderSettings.fogColor = raceSettings.fogColour;

        ColourController.SetSwatch(raceSettings.colourGradingSwatch);

        int count = raceDucks.Count;
        // Lane offsets spread the ducks across the track. With 4 ducks they sit at -1.5, -0.5, 0.5
        // and 1.5. With 3 ducks the first three entries are used. With 2 ducks they sit at -1 and
        // 1, so the pair is centred. Only four lanes exist.
        var offsets = new float[] { -1.5f, -.5f, .5f, 1.5f };

        if (count == 2)
            offsets = new[] { -1.0f, 1.0f };

        for (int i = 0; i < raceDucks.Count; i++)
        {
            var d = raceDucks[i];
            d.offset = offsets[i];
            d.Init(raceSettings.mainRaceCurve, raceSettings.raceSettings[raceId].startLine);
        }

        Init();
        loadedRace = true;
    }

    /// <summary>
    /// Evaluate takes a normalised position, but the rotation lookup takes a distance, so the same
    /// value is multiplied by the curve length for the rotation.
    /// </summary>
    public void PositionLine(Transform lineTransform, float normalisedPosition)
    {
        lineTransform.position = raceSettings.mainRaceCurve.Evaluate(normalisedPosition);
        lineTransform.rotation = raceSettings.mainRaceCurve.EvaluateRotationAtDistance(normalisedPosition * raceSettings.mainRaceCurve.length);
    }

    public List<RaceDuck> raceDucks = new List<RaceDuck>();
    List<GameObject> allRaceStats = new List<GameObject>();
    /// <summary>
    /// Index 0 of raceDucks is always the player. Every other place that refers to the player
    /// relies on this order.
    /// </summary>
    public RaceDuck playerDuck => raceDucks[0];

    /// <summary>
    /// Returns a new list each time it is read. Changing items in it changes the shared RaceDuck
    /// objects, but adding or removing items does not affect raceDucks.
    /// </summary>
    public List<RaceDuck> npcDucks => raceDucks.GetRange(1, raceDucks.Count - 1);

    /// <summary>
    /// Sets up the intro sequence. A pan from the first duck to the last over 3.8 s, then the
    /// countdown, then the race starting 3.2 s later, then the UI 0.5 s after that in normal races.
    /// The calls here only schedule routines and return at once.
    /// </summary>
    void Init()
    {
        Routine.WaitOneFrame().Then(() =>
        {
            // Qualifier music takes priority over champion music, and normal race music is the
            // fallback.
            AudioClip music = Tournament.inQualifiers ? qualifierMusic : Tournament.inChampionRace ? championMusic : raceMusic;
            musicAudioSource = SFX.PlayClip(music, true);
            musicAudioSource.volume = SaveData.settings.musicVolume;
        });

        transform.eulerAngles = new Vector3(30f, -90f, 0f);
        // The pan keeps the camera 5 units to the side of the start line and 2.5 units up, moving
        // along the row of ducks.
        var offset = startLine.transform.right * 5f + Vector3.up * 2.5f;
        var startPanPosition = raceDucks[0].transform.position + offset;
        var endPanPosition = raceDucks.Last().transform.position + offset;

        transform.position = startPanPosition;
        transform.LookAt(raceDucks[0].transform.position);

        ui.energyContainer.Deactivate();
        ui.abilityContainer.Deactivate();

        // Stat cards appear only during the pan in normal races. They are destroyed when the
        // countdown begins.
        if (!raceSettings.introRace)
        {
            foreach (var duck in raceDucks)
            {
                var instance = Instantiate(raceStatsPrefab, ui.canvas.transform, false);
                instance.GetComponent<RaceStats>().Init(duck);
                allRaceStats.Add(instance);
            }
        }

        if (Application.isEditor)
        {
            // Editor-only shortcut. Pressing skip during the pan jumps straight to the running
            // state and leaves out the countdown and the delayed UI animation.
            Routine.WaitUntil(() => GameInputManager.GetKeyDown(GameInputManager.Control.Skip)).Then(() =>
            {
                if (introAnimation.running)
                {
                    cameraMovementActive = true;
                    CutCamera();
                    MoveCamera(cameraFocusDuck);
                    started = true;
                    positionIndicator.gameObject.Activate();
                    ui.energyContainer.Activate();
                    introAnimation.Stop();
                    StartRace();
                }
            });
        }

        introAnimation = Routine.Animate(3.8f, f =>
        {
            transform.position = Lerp(f, startPanPosition, endPanPosition);
            transform.rotation = startLine.transform.rotation;
            transform.eulerAngles += new Vector3(20f, -90f, 0f);
        }, Ease.InOut)
            .Then(() =>
            {
                // cameraMovementActive lets Update start following the duck. CutCamera first snaps
                // the look point to the player so the smoothing does not sweep across from the
                // pan.
                cameraMovementActive = true;
                CutCamera();
                MoveCamera(cameraFocusDuck);

                referee.BeginCountdown();

                foreach (var o in allRaceStats)
                    Destroy(o);

                Routine.Wait(3.2f).Then(() =>
                {
                    StartRace();
                    started = true;
                    if (!raceSettings.introRace)
                    {
                        Routine.Wait(.5f).Then(() =>
                        {
                            positionIndicator.gameObject.Activate();
                            ui.energyContainer.Activate();
                            ui.energyContainer.GetComponent<RopeAnimationUI>().AnimateIn(1, 5);

                            ui.abilityContainer.SetActive(true);
                            // The ability bar starts 200 units below and springs up to 30 below
                            // over 1 s. That end point matches abilityContainerStartPosition, so
                            // the idle drift in UI.Update carries on from where the animation
                            // stops.
                            ui.abilityContainer.GetComponent<RectTransform>().anchoredPosition = Vector2.down * 200;
                            Animate(1f, f => ui.abilityContainer.GetComponent<RectTransform>().anchoredPosition = Vector2.down * LerpUnclamped(f, 200, 30), Ease.OutElastic)
                                .Then(() => ui.abilityContainerShowing = true);
                        });
                    }
                });
            });
        // This runs before any routine above fires, so the ability bar stays hidden until the
        // delayed animation turns it on.
        ui.abilityContainer.SetActive(false);
        // Invoked when Init returns, which is while the pan is still starting, not after the race
        // begins.
        onInit?.Invoke();
    }

    public Action onInit;

    Vector3 lookPosition;
    Vector3 lookVelocity;
    bool playerTired;

    [Obsolete]
    public void CutCamera()
    {
        // Moves the smoothed look point straight to one unit above the player, which removes any
        // lag carried over from earlier.
        lookPosition = playerDuck.rigidbody.position + Vector3.up;
    }

    public Canvas raceCanvas;

    RaceCameraZones.Zone oldZone;

    void Update()
    {
        if (!loadedRace)
            return;

        // Waits for the track to load. Before that, raceSettings and the ducks' tracks are not set
        // up.
        positionIndicator.GetChild(0).Float(Vector3.zero, 20f, 5f, -1, true);

        // Ranking sorts every duck, so it runs every twenty frames instead of every frame. The
        // position is 0-based, with 0 meaning first, and it indexes the "1st" to "4th" labels.
        Limiter.DoEveryTwentyFrames(() =>
        {
            int position = Array.IndexOf(raceDucks.OrderByDescending(r => r.GetCurrentProgress()).ToArray(), playerDuck);
            // The indicator pulses only when the rank changes, and the previous pulse is stopped
            // so two scale animations never run at once.
            if(previousPosition != position)
            {
                previousPosition = position;
                positionIndicatorRoutine?.Stop();
                positionIndicatorRoutine = Animate(.3f, f => positionIndicator.SetScaleXYZ(Lerp(f, 1, 1.25f)), positionIndicatorAnimationCurve);
            }

            foreach (var text in positionIndicator.GetComponentsInChildren<TextMeshProUGUI>())
                text.text = new string[] {"1st", "2nd", "3rd", "4th" }[position];
        });

        if (cameraMovementActive && !finished)
            MoveCamera(cameraFocusDuck);

        // After the finish, the camera is parented to the finish line at a fixed local pose. This
        // overrides any following, which stops at the same moment.
        if (finished)
        {
            transform.SetParent(finishLine.transform);
            transform.localPosition = new Vector3(10, 4, 0);
            transform.localEulerAngles = new Vector3(20, 270, 0);
        }

        foreach (var duck in raceDucks)
            duck.ManualUpdate();

        // Before the start, ducks still get ManualUpdate above, but the give-up input and the UI
        // are skipped.
        if (!started)
            return;

        if (!raceSettings.introRace && !hasLoadedGiveUpPopup && GameInputManager.GetKeyDown(GameInputManager.Control.GiveUp))
        {
            // Time is frozen while the popup is up. The flag stops a second popup from being
            // queued when the key is pressed again.
            Time.timeScale = 0;
            hasLoadedGiveUpPopup = true;
            PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Give up",
                message = "Really exit this race?",
                rightButtonLabel = "Okay",
                leftButtonLabel = "Cancel",
                rightButtonAction = () =>
                {
                    // Confirming unfreezes time and puts back the duck that was saved before the
                    // tournament if this is a qualifier. It records a loss against an overworld
                    // opponent, once, by clearing the race id, then fades the music over 0.2 s and
                    // returns to the current area's map scene.
                    Time.timeScale = 1;
                    if (Tournament.inQualifiers)
                        SaveData.profile.mainDuck = Tournament.mainDuckBeforeTournament;
                    Tournament.inQualifiers = false;
                    if (overworldDuckOpponent != null && overworldDuckRaceId != -1)
                    {
                        SaveData.LoseRaceAgainstDuck(overworldDuckOpponent, overworldDuckRaceId);
                        overworldDuckRaceId = -1;
                    }
                    Dialogue.EndImmediately();
                    Mivoza.Transition.ToScene(WorldMap.GetSceneName(SaveData.profile.currentArea));
                    Mivoza.Co.Animate(.2f, f => musicAudioSource.volume = f, Mivoza.Co.Ease.Linear).Then(() => Destroy(musicAudioSource));
                    Tournament.inChampionRace = false;
                    Tournament.inQualifiers = false;
                },
                leftButtonAction = () =>
                {
                    cheerButton.SelectWithoutSound();
                    Time.timeScale = 1;
                    // Cancelling waits 1 s before the give-up key is allowed to open the popup
                    // again.
                    Routine.Wait(1f).Then(() =>
                    {
                        hasLoadedGiveUpPopup = false;
                    });
                }
            });
        }

        ui.Update();
    }

    void LateUpdate()
    {
        // Done in LateUpdate so the indicator follows the head after this frame's movement, 0.75
        // units above it.
        positionIndicator.localPosition = raceCanvas.WorldToCanvasPosition(playerDuck.head.transform.position + Vector3.up * .75f);
    }

    /// <summary>
    /// The intro race follows whichever duck is leading. All other races follow the player.
    /// </summary>
    RaceDuck cameraFocusDuck => raceSettings.introRace ? GetLeadingDuck() : playerDuck;

    RaceDuck GetLeadingDuck() => raceDucks.OrderByDescending(r => r.GetCurrentProgress()).First();

    /// <summary>
    /// Finds the camera zone for the focus duck's distance along its track, smooths a look point
    /// toward a target, and asks the zone for the camera position and rotation.
    /// </summary>
    void MoveCamera(RaceDuck focusDuck)
    {
        /*
        *  This method moves the camera as the races goes on,
        *  it's best to not dig too deep into this as there are quite a lot of
        *  mini calculations going on. 
        */

        float distance = focusDuck.raceTrackCurve.GetClosestNormalisedDistance(focusDuck.rigidbody.position) * focusDuck.raceTrackCurve.length;
        RaceCameraZones zones = focusDuck.raceTrackCurve.GetComponent<RaceCameraZones>();
        RaceCameraZones.Zone currentZone = zones.GetZone(distance);

        Vector3 targetPosition = focusDuck.rigidbody.position + Vector3.up * .5f;

        if (raceSettings.introRace)
        {
            // get the n leading ducks  then average their position
            var leadingDucks = raceDucks.OrderByDescending(r => r.GetCurrentProgress() * r.cameraWeight).ToArray();
            float leadingProgress = leadingDucks[0].GetCurrentProgress();

            float sum = 0;

            targetPosition = Vector3.zero;
            foreach (var duck in leadingDucks)
            {
                float weight = introRaceCameraSmoothingValue - (leadingProgress - duck.GetCurrentProgress()).Abs().Min(introRaceCameraSmoothingValue);

                weight *= duck.cameraWeight;

                sum += weight;
                targetPosition += duck.rigidbody.position * weight;
            }

            targetPosition /= sum;
        }

        // The look point eases toward the target with a 0.2 s smoothing time, and lookVelocity
        // carries over between frames.
        lookPosition = Vector3.SmoothDamp(lookPosition, targetPosition, ref lookVelocity, .2f);

        // Dynamic zones frame the moving look point. Other zone types frame a fixed point on the
        // track at the end distance of the zone.
        Vector3 evaluationPoint = currentZone.cameraType == RaceCameraZones.Zone.CameraType.Dynamic ?
            lookPosition : focusDuck.raceTrackCurve.EvaluateDistance(currentZone.GetDistances().end);

        Vector3 position;
        Quaternion rotation;

        // Transition zones blend by how far through the zone the duck is. For example, 6 units
        // into a 12-unit zone gives 0.5.
        if (currentZone.type == RaceCameraZones.Zone.Type.Transition)
            (position, rotation) = currentZone.GetTransitionData(evaluationPoint, zones.GetDistanceIntoZone(distance) / currentZone.length);
        else
            (position, rotation) = currentZone.GetCameraData(evaluationPoint);

        transform.position = position;
        transform.rotation = rotation;

        // Fixed cameras keep their place but still turn to face the look point.
        if (currentZone.cameraType == RaceCameraZones.Zone.CameraType.Fixed)
            transform.LookAt(lookPosition);

        // When the zone changes, each duck gets an extra ManualUpdate so it reacts to the new
        // camera in the same frame.
        if (currentZone != oldZone)
            foreach (var d in raceDucks)
                d.ManualUpdate();

        oldZone = currentZone;
    }

    public void StartRace()
    {
        print("Start race called");

        // Every duck, the player included, switches to Running at the same moment.
        foreach (var r in raceDucks)
            r.ChangeState(RaceDuck.State.Running);

        startLine.ShootConfetti();

        // The cheer button gets focus so that keyboard or pad input works at once. The intro race
        // has no ability UI.
        if(!raceSettings.introRace)
            ui.abilityButtons[0].button.Select();
    }

    public AudioClip cheerSound;
    public AudioClip appleSound;
    [FormerlySerializedAs("diveSound")]
    public AudioClip coffeeSound;
    public AudioClip groundSmashSound;

    /// <summary>
    /// Cheer takes no item but costs energy. It is refused while it is cooling down, when the
    /// player's energy is below the cost, after the finish, or while the player duck is caffeinated
    /// or crashing.
    /// </summary>
    public void Cheer()
    {
        var ability = ui.abilityButtons[0];

        if (!ability.ready || playerDuck.energy < playerDuck.cheerEnergyCost || finished || playerDuck.caffeinated || playerDuck.crashing)
            return;

        // Resetting the timer starts the cooldown, which AbilityButton.Update counts down. The
        // button is not ready again until it reaches 0.
        ability.timeUntilCharged = ability.cooldown;
        ability.Flash();
        playerDuck.Cheer();
        SFX.PlayClip(cheerSound, false);
        SFX.PlayClip(GlobalSFX.selectSuccess, false);
    }

    /// <summary>
    /// Apple, Coffee and GroundSmash each use one item whose AbilityItem id equals the button's
    /// index. The ready check has already confirmed that at least one is held.
    /// </summary>
    public void Apple()
    {
        var ability = ui.abilityButtons[1];

        if (!ability.ready || finished)
            return;

        ability.timeUntilCharged = ability.cooldown;

        ability.Flash();
        Inventory.RemoveItems(new AbilityItem(1), 1);
        playerDuck.Apple();
        SFX.PlayClip(appleSound, false);

    }

    public void Coffee()
    {
        var ability = ui.abilityButtons[2];

        if (!ability.ready || finished)
            return;

        ability.timeUntilCharged = ability.cooldown;

        ability.Flash();
        Inventory.RemoveItems(new AbilityItem(2), 1);
        SFX.PlayClip(coffeeSound, false);

        playerDuck.Coffee();
    }

    public void GroundSmash()
    {
        var ability = ui.abilityButtons[3];

        if (!ability.ready || finished)
            return;

        // Ground smash works only while the player is running, and no cooldown starts or item is
        // used otherwise.
        if (playerDuck.state != RaceDuck.State.Running)
            return;

        ability.timeUntilCharged = ability.cooldown;

        ability.Flash();
        Inventory.RemoveItems(new AbilityItem(3), 1);
        SFX.PlayClip(groundSmashSound, false);

        // The rumble is timed 1 s after the slam begins.
        Routine.Wait(1f).Then(RumbleManager.Regular);
        playerDuck.GroundSlam();
    }

    /// <summary>
    /// Largest progress gap that still adds to the intro race camera average, as used in
    /// MoveCamera.
    /// </summary>
    float introRaceCameraSmoothingValue = .1f;
    AudioSource musicAudioSource;
    Routine introAnimation;
    bool cameraMovementActive;

    public string raceToLoad = "RaceSM1";

    /// <summary>
    /// Fades from whatever the current volume is down to 0 over 1 s. The audio source stays in
    /// place.
    /// </summary>
    public void FadeOutMusic()
    {
        float startVolume = musicAudioSource.volume;
        Animate(1, f => musicAudioSource.volume = Lerp(f, startVolume, 0), Ease.Linear);
    }

    /// <summary>
    /// Race HUD, made up of the energy bar, the ability buttons with their cooldowns and item
    /// counts, and a tooltip-style context menu. Race.Start calls Start on it and Race.Update calls
    /// Update once the race has begun.
    /// </summary>
    [Serializable]
    public class UI
    {
        public Canvas canvas;

        public RectTransform energyBar;
        public Gradient energyBarGradient;
        public TextMeshProUGUI energyText;

        public GameObject energyWarning;

        public GameObject energyContainer;
        public GameObject abilityContainer;

        public Image energyBarBg;

        public Color barBgGreen;

        public Color barBgRed;

        public AbilityButton[] abilityButtons;

        public ContextMenu contextMenu;

        /// <summary>
        /// The centre that the ability bar drifts around once it is showing, and also where its
        /// entry animation ends.
        /// </summary>
        Vector3 abilityContainerStartPosition = new Vector3(0, -30);

        /// <summary>
        /// Set when the entry animation finishes. Until then, the drift code in Update leaves the
        /// bar alone.
        /// </summary>
        internal bool abilityContainerShowing;
        bool showContextMenu; 
        float contextVisibility;
        float contextVisibilityVelocity;

        [Serializable]
        public class ContextMenu
        {
            public CanvasGroup canvasGroup;
            public TextMeshProUGUI name;
            public TextMeshProUGUI description;

            public class Selection
            {
                public string name;
                public Func<string> description;
                public int xOffset;
            }

            /// <summary>
            /// Entries are in the same order as abilityButtons, and each xOffset places the tooltip
            /// over its button. Entries with no description show the name only.
            /// </summary>
            Selection[] selections = new Selection[]
            {
                new()
                {
                    name = "Cheer",
                    description = () => $"(-{(Race.instance.playerDuck.cheerEnergyCost).RoundToInt(1)} energy)",
                    xOffset = -185
                },
                new()
                {
                    name = "Apple",
                    description = () => $"<color=#11dd22>(+{(Race.instance.playerDuck.cheerEnergyCost).RoundToInt(1)} energy)",
                    xOffset = -60,
                },
                new()
                {
                    name = "Coffee",
                    xOffset = 60
                },
                new()
                {
                    name = "Smash",
                    xOffset = 185
                }
            };

            Selection selection;

            float autoUnselectTime = float.MaxValue;

            /// <summary>
            /// Set once the menu has almost faded out, so the next Select snaps to the new x
            /// position instead of sliding across from the old one.
            /// </summary>
            bool reset;

            float visibility;
            float visibilityVelocity;
            float targetX;
            float xVelocity;

            /// <summary>
            /// A positive unselectDelay hides the menu after that many seconds. Pointer hover
            /// passes -1, which keeps it open until the pointer leaves, and focus passes 2.
            /// </summary>
            public void Select(int id, float unselectDelay = -1f)
            {
                selection = selections[id];
                targetX = selection.xOffset;

                if(reset)
                {
                    reset = false;
                    canvasGroup.transform.SetLocalPosX(targetX);
                }

                if (unselectDelay > 0)
                    autoUnselectTime = Time.timeSinceLevelLoad + unselectDelay;
            }

            public void Unselect()
            {
                selection = null;
                autoUnselectTime = float.MaxValue;
            }

            public void Update()
            {
                // Visibility eases toward 1 or 0 over 0.1 s. It drives both alpha and scale, so
                // the menu grows as it fades in.
                var targetVisibility = selection == null ? 0 : 1;

                visibility = Mathf.SmoothDamp(visibility, targetVisibility, ref visibilityVelocity, .1f);
                canvasGroup.alpha = visibility;
                canvasGroup.transform.SetScaleXYZ(visibility);

                canvasGroup.transform.SetLocalPosX(Mathf.SmoothDamp(canvasGroup.transform.localPosition.x, targetX, ref xVelocity, .1f));

                if(visibility < .1f)
                {
                    reset = true;
                }

                if (selection == null)
                    return;

                // The name moves up 15 units to leave room when a description line exists.
                name.transform.SetLocalPosY(selection.description == null ? 0 : 15);
                name.text = selection.name;
                description.text = selection.description == null ? "" : selection.description();

                if (Time.timeSinceLevelLoad > autoUnselectTime)
                {
                    Unselect();
                }
            }
        }

        /// <summary>
        /// Hooks each button's hover, focus and exit events to the context menu. The loop index is
        /// copied to id so that each handler keeps its own index.
        /// </summary>
        public void Start()
        {
            for (int i = 0; i < abilityButtons.Length; i++)
            {
                int id = i;
                var button = abilityButtons[i];
                button.button.onPointerEnter += () => contextMenu.Select(id, -1);
                button.button.onSelect += () => contextMenu.Select(id, 2);
                button.button.onPointerExit += () => contextMenu.Unselect();
            }
        }

        public void Update()
        {
            contextMenu.Update();

            energyText.text = Race.instance.playerDuck.energy.ToString("0");
            energyBar.transform.SetLocalPosX(0);

            // The bar width is 250 times the energy fraction. For example, 40 of 100 energy gives
            // 100 units.
            energyBar.sizeDelta = new Vector2(250 * Race.instance.playerDuck.energy / Race.instance.playerDuck.totalEnergy, energyBar.sizeDelta.y);

            // The bar never gets narrower than 35. The extra width is pushed left instead. For
            // example, a width of 10 becomes 35 and the bar moves 25 units left, so its right edge
            // stays where a width of 10 would have put it.
            if (energyBar.sizeDelta.x < 35)
            {
                var offset = 35 - energyBar.sizeDelta.x;
                energyBar.sizeDelta = new Vector2(35, energyBar.sizeDelta.y);
                energyBar.transform.localPosition += Vector3.left * offset;
            }

            // The hue shift follows the energy fraction between 0.2 and 0.5. For example, a
            // fraction of 0.35 maps to halfway, so the shift is 0.175.
            var hue = Lerp(InverseLerp(Race.instance.playerDuck.energy / Race.instance.playerDuck.totalEnergy, 0.2f, 0.5f), 0f, .35f);

            energyBar.GetComponent<Image>().materialForRendering.SetFloat("_HueDiff", hue);

            energyWarning.SetActive(Race.instance.playerDuck.energy <= 0);

            // The warning pulses in scale between 0.8 and 1, following a sine of time times 6.
            energyWarning.transform.SetScaleXYZ(Lerp(InverseLerp(Mathf.Sin(Time.time * 6), -1, 1), .8f, 1));

            energyText.gameObject.SetActive(Race.instance.playerDuck.energy > 0);

            energyBarBg.color = Race.instance.playerDuck.energy > 0 ? barBgGreen : barBgRed;

            foreach (var b in abilityButtons)
                b.Update();

            if (!abilityContainerShowing)
                return;

            // Each channel reads Perlin noise at a different offset built from the seed, so x, y
            // and rotation wander separately, within ±5 units around the start position and ±2
            // degrees.
            int seed = 99;
            float x = Lerp(Mathf.PerlinNoise(Time.time + seed, Time.time + seed * 2), abilityContainerStartPosition.x - 5, abilityContainerStartPosition.x + 5);
            float y = Lerp(Mathf.PerlinNoise(Time.time + seed * 3, Time.time + seed * 4), abilityContainerStartPosition.y - 5, abilityContainerStartPosition.y + 5);
            float rotation = Lerp(Mathf.PerlinNoise(Time.time + seed * 5, Time.time + seed * 6), -2, 2);
            abilityContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
            abilityContainer.transform.SetRotation(rotation);
        }

        [Serializable]
        public class AbilityButton
        {
            internal float timeUntilCharged;
            public ButtonMivoza button;
            public Image icon;
            public Image countBg;
            public Image flash;
            public TextMeshProUGUI countText;
            public float cooldown;

            int id => Array.IndexOf(Race.instance.ui.abilityButtons, this);
            public bool charged => timeUntilCharged <= 0;
            public bool ready => charged && (id == 0 || Inventory.GetCount(new AbilityItem(id)) > 0);

            public void Update()
            {
                // After the finish, cooldowns freeze and the icons stop updating.
                if (Race.instance.finished)
                    return;

                // The cooldown counts down and stops at 0. The icon fill shows progress. For
                // example, with a cooldown of 4 and 1 s left, the fill is 0.75.
                timeUntilCharged -= Time.deltaTime;

                if (timeUntilCharged < 0)
                    timeUntilCharged = 0;

                icon.fillAmount = 1 - timeUntilCharged / cooldown;

                if(id > 0)
                {
                    int amount = Inventory.GetCount(new AbilityItem(id));
                    countText.text = amount.ToString();
                    // With no items left, the slot shows a red count and an empty icon.
                    if(amount <= 0)
                    {
                        countBg.color = "D24A51".HexToColor();
                        icon.fillAmount = 0;
                    }
                }
                else
                {
                    // The cheer icon shows as empty at 25 energy or less. Whether Cheer can be
                    // used is still decided by cheerEnergyCost in Race.Cheer.
                    if(Race.instance.playerDuck.energy <= 25)
                    {
                        icon.fillAmount = 0;
                    }
                }
            }

            /// <summary>
            /// The flash overlay jumps to full alpha and fades to 0 over 0.3 s.
            /// </summary>
            public void Flash()
            {
                flash.SetAlpha(1);
                Animate(.3f, f => flash.SetAlpha(1 - f), Ease.Linear);
            }
        }
    }

    public UI ui;
}
