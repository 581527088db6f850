/*
 * Runs a crane-collecting mini game against a rising tide. Awake turns each child of craneObjects
 * into a tracked Crane and lengthens the round for each earlier failed attempt. Start queues an
 * intro popup and plays a camera pan; after five seconds a transition hands the camera to the
 * player, queues a countdown, and calls StartGame once no popup is showing. StartGame raises the
 * water over totalGameTime. From then on Update follows the duck with the camera and checks each
 * crane against the water. The shared gameOver flag stops water movement, crane checks and camera
 * following, and it is set by either winning (the last crane collected) or losing (the first crane
 * lost).
 */
using static Mivoza.Co;
using static Mivoza.Co.Ease;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;
using SunflowerTT;
using TMPro;
using Mivoza;

public class CraneManager : MonoBehaviour
{
    public static CraneManager instance;
    public GameObject water;
    public float startWaterLevel;
    public float endWaterLevel;
    internal float waterLevel => water.transform.position.y;
    /// <summary>
    /// Preview of the water height at simulatedTime, used only by the gizmo drawing so the level
    /// can be inspected in the editor.
    /// </summary>
    private float simulatedWaterLevel => Lerp(simulatedTime.InverseLerp(0, totalGameTime), startWaterLevel, endWaterLevel);
    public DuckControl duckControl;
    Avatar avatar;
    public GameObject craneObjects;
    List<Crane> cranes;
    public TextMeshProUGUI countdown;
    public TextMeshProUGUI counter;
    public ParticleSystem smoke;
    public float totalGameTime = 30;
    public float simulatedTime;
    private bool playingIntro = true;
    /// <summary>
    /// Height above the water at which a crane first shows its warning marker.
    /// </summary>
    private float warningDistance = 0.3f;
    public enum DebugState { None, Select, Always }
    public DebugState debugState;
    Animator animator;
    public AudioClip[] collectSounds;
    public AudioClip loseSound, winSound, timerSound, goSound;
    public ParticleSystem splash;

    void Awake()
    {
        avatar = duckControl.GetComponentInChildren<Avatar>();

        instance = this;
        cranes = new List<Crane>();
        foreach (Transform child in craneObjects.transform)
        {
            cranes.Add(new Crane() { gameObject = child.gameObject });
        }
        maxCranes = cranes.Count;
        animator = GetComponent<Animator>();
        counter.gameObject.SetActive(false);
        // Each failed attempt adds 0.85 seconds: with a base of 30 and four failures the round
        // lasts 33.4 seconds.
        totalGameTime += SaveData.profile.sunflowerAttempts * 0.85f;
    }

    void Start()
    {
        PopupManager.AddToQueue(new MiniGameIntro()
        {
            showCountDown = false,
            title = "Beach clean up",
            controls = "Use <sprite=0> to move",
            instructions = "Pick up all the paper cranes!"
        });

        countdown.gameObject.SetActive(false);
        duckControl.avatar.gameObject.Deactivate();
        animator.Play("CameraPan");

        Co.Wait(5).Then(() =>
        {
            Mivoza.Transition.ToAction(() =>
            {
                animator.enabled = false;
                playingIntro = false;
                transform.position = duckControl.rigidbody.position + cameraOffset;
                transform.LookAt(duckControl.rigidbody.position);
                duckControl.avatar.gameObject.Activate();
                PopupManager.AddToQueue(new Countdown());
                // StartGame waits for the countdown popup to close so the water does not start
                // rising during it.
                Co.WaitUntil(() => !PopupManager.popupShowing).Then(StartGame);
            });
            Co.Wait(3.5f).Then(() =>
            {
                counter.gameObject.SetActive(true);
                // The counter pops in from zero scale with an elastic ease, on unscaled time so it
                // animates even while the game is paused or slowed.
                counter.transform.SetScaleXYZ(0f);
            }).Animate(0.3f, f => counter.transform.SetScaleXYZ(f), OutElastic).Unscaled();
        });
    }

    void Update()
    {
        counter.text = $"{craneCounter }/{maxCranes}";

        if (!playingIntro)
        {
            if (!gameOver)
            {
                // After game over the camera target stays where CraneLost put it, on the fallen
                // crane.
                cameraTarget = duckControl.rigidbody.position;
            }

            Vector3 position = cameraTarget + cameraTargetOffset + cameraOffset;
            // When time is almost stopped the smoothing uses unscaled delta time, so the camera
            // still moves during paused popups.
            transform.position = Vector3.SmoothDamp(transform.position, position, ref cameraVelocity, 0.3f, 9999, Time.timeScale < 0.1f ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        if (gameOver) return;

        avatar.SetWaterLine(waterLevel);

        foreach (var item in cranes)
        {
            if (item.gameObject.activeInHierarchy)
            {
                // The shownWarning flag limits each crane to a single warning marker.
                if (item.gameObject.transform.position.y <= waterLevel + warningDistance && !item.shownWarning)
                {
                    item.shownWarning = true;
                    Instantiate(warningPrefab, canvas.transform).GetComponent<CraneWarning>().target = item.gameObject.transform;
                }
                // A crane at or below the water ends the round through CraneLost, which ignores
                // every call after the first.
                if (item.gameObject.transform.position.y <= waterLevel) CraneLost(item.gameObject);
            }
        }

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            PauseMenu.Open("Would you like to exit the mini game?", "Sunflower Ravine");
        }
    }

    public void StartGame()
    {
        print("Start");
        duckControl.canMove = true;
        Co.Animate(totalGameTime, f =>
        {
            if (gameOver) return;
            // The gameOver check freezes the water at its current height once the round ends.
            water.transform.SetPosY(Lerp(f, startWaterLevel, endWaterLevel));
        }, Linear);
    }

    int craneCounter;
    int maxCranes;
    public class Crane
    {
        public GameObject gameObject;
        public bool shownWarning;
    }
    internal bool gameOver;
    internal bool won;
    public void CraneCollected(GameObject crane)
    {
        Co.Animate(0.3f, f => counter.transform.SetScaleXYZ(Lerp(f, 1f, 1.1f)), Squash);
        // Removes the tracked entry so Update stops checking it; the crane counts as won only when
        // the list is empty.
        cranes.Remove(cranes.Find(c => c.gameObject == crane));
        crane.SetActive(false);
        craneCounter++;
        SFX.PlayClip(collectSounds.Random()).pitch = Random.Range(0.9f, 1.1f);
        ItemGained.Create(1, ItemGained.ItemType.Crane, crane.transform.position + Vector3.up);
        smoke.transform.position = crane.transform.position;
        smoke.Play();

        if (cranes.Count <= 0)
        {
            gameOver = true;
            won = true;
            // The win path places the overworld duck, marks the mini game as beaten, and sets
            // SunflowerCutscene.play so the cutscene runs when the ravine scene loads.
            Wait(0.5f).Then(() => // Back to sunflower ravine;
            {
                Overworld.OverworldMainDuck.cachedPosition = new Vector3(15, -8.04f, -24.1f);
                Overworld.OverworldMainDuck.cachedPositionSceneName = "Sunflower Ravine";

                Mivoza.Transition.ToScene("Sunflower Ravine");
                SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenMiniGame = true;
                SunflowerCutscene.play = true;
            });

        }
    }

    public Vector3 cameraOffset;
    Vector3 cameraTarget;
    Vector3 cameraTargetOffset;
    Vector3 cameraVelocity;
    public void CraneLost(GameObject crane)
    {
        if (gameOver) return;
        // Incrementing the attempt count makes the next round longer through the bonus time added
        // in Awake.
        SaveData.profile.sunflowerAttempts++;
        gameOver = true;
        cameraTarget = crane.transform.position;
        cameraTargetOffset = Vector3.zero;

        // Shrinking the offset to 70 percent moves the camera closer to the fallen crane.
        cameraOffset *= 0.7f;

        print(1);
        // The splash plays after one second and the popup after one and a half, so the camera
        // settles before the crane vanishes.
        Wait(1).Then(() =>
        {
            splash.transform.position = crane.transform.position;
            splash.Play();
            crane.Deactivate();
            SFX.PlayClip(splashSound);
        });
        Wait(1.5f).Then(() =>
        {
            SFX.PlayClip(loseSound);
            PopupManager.AddToQueue(new TwoButtonTitle()
            {
                title = "Crane lost!",
                message = "Oh no, a crane fell in the ocean! Try again?",
                rightButtonLabel = "Okay",
                leftButtonLabel = "Give up",
                leftButtonAction = GiveUp,
                rightButtonAction = () => { Mivoza.Transition.ToScene(Mivoza.Game.sceneName); }
            });
        });
    }
    static void GiveUp()
    {
        Overworld.OverworldMainDuck.cachedPosition = new Vector3(10, -0.56f, -8.63f);
        Overworld.OverworldMainDuck.cachedPositionSceneName = "Sunflower Ravine";
        SaveData.LoseTournamentTicket("Pat");

        Mivoza.Transition.ToScene("Sunflower Ravine");
    }

    public GameObject warningPrefab;
    public Canvas canvas;

    private void OnDrawGizmosSelected()
    {
        if (debugState != DebugState.Select) return;
        DrawDebug();
    }
    private void OnDrawGizmos()
    {
        if (debugState != DebugState.Always) return;
        DrawDebug();
    }
    void DrawDebug()
    {
        // Draws a wide thin slab at the simulated water level, then red bars above every crane
        // that would be at or under the water at simulatedTime.
        Gizmos.DrawCube(new Vector3(0, simulatedWaterLevel - 0.1f, 0), new Vector3(999, 0.1f, 999));

        Gizmos.color = Color.red;

        foreach (Transform child in craneObjects.transform)
        {
            if (child.transform.position.y <= simulatedWaterLevel)
            {
                Gizmos.DrawCube(child.transform.position + Vector3.up * 3f, new Vector3(0.1f, 5, 0.1f));
            }
        }
    }

    public AudioClip splashSound;
}
