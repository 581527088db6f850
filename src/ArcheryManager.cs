/*
 * Runs the timed archery mini game as a chain of zones. Zones are placed one step apart at
 * startSpawn and end, and each time the current zone reports all its targets hit, NewLevel makes
 * the next zone current, spawns another one step further on and scrolls gameZone forward by that
 * step. Timed routines move the camera, walls and duck controls during the scroll. Update drains a
 * shared countdown that colours and shrinks the slider and calls GameOver once at zero, which
 * reloads the scene. Completing doorsToWin zones calls Win, and the zone reached on that call is
 * keyZone, whose prize chest is opened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Mivoza;


public class ArcheryManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; zones reach back through it to call NewLevel.
    /// </summary>
    public static ArcheryManager instance;

    public int doorsToWin;

    public GameObject[] zones;
    public GameObject keyZone;

    public Transform startSpawn, end;

    public RectTransform slider;
    public float timeToFinish;

    public GameObject frontWall,backWall;

    public GameObject mainCameraLocation, transportCameraLocation;

    /// <summary>
    /// Static, so it survives the scene reload done by GameOver; each loss adds ten seconds to the
    /// next attempt's time limit.
    /// </summary>
    private static int lossCount;
    private int completedCount;
    private float timeRemaining;

    private float nearClippingPlane;
    private bool gameOver;

    private GameObject currentLevel, previousLevel, nextLevel;

    /// <summary>
    /// Offset from startSpawn to end: the spacing between consecutive zones and the distance
    /// gameZone scrolls per level.
    /// </summary>
    private Vector3 distance;
    private Vector3 frontWallPosition,backWallPosition;

    /// <summary>
    /// Zones not yet drawn in the current cycle; GetRandomZone refills it when it runs out.
    /// </summary>
    private List<GameObject> zonesNotUsed;

    public GameObject gameZone, sliderGameObject;

    private void Awake()
    {
        instance = this;
        // timeToFinish starts from its serialized value on every scene load, so after two losses a
        // 60 second limit becomes 80.
        timeToFinish += lossCount * 10;
        timeRemaining = timeToFinish;
        distance = end.position - startSpawn.position;
        zonesNotUsed = zones.ToList();
        frontWallPosition = frontWall.transform.localPosition;
        backWallPosition = backWall.transform.localPosition;
        nearClippingPlane = CameraFinder.main.nearClipPlane;
    }

    void Start()
    {
        DuckBow.instance.shootDisabled = false;

        currentLevel = Instantiate(GetRandomZone(), startSpawn.position, Quaternion.identity);
        nextLevel = Instantiate(GetRandomZone(), end.position, Quaternion.identity);

        // Difficulty is completed doors plus three, so the first zone keeps three targets, the
        // next four, and so on.
        currentLevel.GetComponent<ArcheryZone>().ZoneStarted(completedCount + 3);

        PopupManager.AddToQueue(new MiniGameIntro { showCountDown = true, title = "Archery cave", controls = "Use <sprite=0> to move and aim\nPress <sprite=1> to shoot", instructions = "Hit all the targets!" });
        
        Vector3 startPos = sliderGameObject.transform.position;
        Vector3 endPos = sliderGameObject.transform.position + Vector3.down * 300;

        sliderGameObject.transform.position = endPos;

        Co.Animate(0.5f, (f) => {
            sliderGameObject.transform.position = f.Lerp(endPos, startPos);
        }, Co.Ease.OutElastic);

        // Camera target read every frame by Update; NewLevel swaps it for lerps between the two
        // camera locations during a transition.
        targetPosition = () =>
        {
            return mainCameraLocation.transform.position;
        };
    }

    Vector3 smoothSpeed;
    System.Func<Vector3> targetPosition;

    void Update()
    {
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition(),ref smoothSpeed,0.2f);

        timeRemaining -= Time.deltaTime;
        float percentLeft = timeRemaining / timeToFinish;

        // Above half time the bar blends yellow to green, below it red to yellow: at 75% left the
        // colour is halfway between yellow and green, at 25% halfway between red and yellow.
        if(percentLeft > 0.5f)
        {
            slider.GetComponent<Image>().color = Color.Lerp(Color.yellow, Color.green,percentLeft * 2 - 1);
        }
        else
        {
            slider.GetComponent<Image>().color = Color.Lerp(Color.red, Color.yellow, percentLeft * 2);
        }
        // Width scales with the fraction of time left, 1435 when full.
        slider.sizeDelta = new Vector2(percentLeft.Lerp(0, 1435), slider.sizeDelta.y);

        // gameOver stops GameOver from firing on every frame once the timer is out, and also after
        // a win.
        if (!gameOver && timeRemaining <= 0)
            GameOver();

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            PauseMenu.Open("Would you like to exit the mini game?","Crystal Desert");
        }
    }

    private GameObject GetRandomZone()
    {
        // Draws without repeats until every zone has been used once, then refills the pool and
        // starts a new cycle.
        if(zonesNotUsed.Count == 0)
        zonesNotUsed = zones.ToList();

        GameObject zone = zonesNotUsed.Random();
        zonesNotUsed.Remove(zone);

        return zone;
    }

    public void GameOver()
    {
        gameOver = true;
        // Counted before the reload so the next Awake extends the time limit.
        lossCount++;
        Debug.Log("Game Over");
        Debug.Log($"You have completed {completedCount} level");
        Transition.ToScene("Archery Cave");
    }

    public void Win()
    {
        gameOver = true;
        Debug.Log("GAME WON");
        // The scene change waits eight seconds, longer than the five second chest opening
        // scheduled in NewLevel.
        Co.Wait(8).Then(() => {
            Transition.ToScene("Crystal Desert");
        });
    }

    public void NewLevel()
    {
        completedCount++;

        if(completedCount >= doorsToWin)
        {
            Win();
        }

        Debug.Log($"completed count{completedCount}");

        previousLevel = currentLevel;
        currentLevel = nextLevel;

        // The zone spawned after the second-to-last completion is keyZone, so it becomes current
        // on the winning call: with doorsToWin 5, completion 4 spawns it and completion 5 makes it
        // current and calls Win.
        nextLevel = Instantiate(completedCount == doorsToWin-1 ? keyZone : GetRandomZone(), end.position + distance , Quaternion.identity);


        // Skipped after the win, so the key zone is never started.
        if (!gameOver)
        {
            currentLevel.GetComponent<ArcheryZone>().ZoneStarted(completedCount + 3);
        }

        if(gameOver && currentLevel.GetComponentInChildren<PrizeChest>())
        {
            PrizeChest prizeChest = currentLevel.GetComponentInChildren<PrizeChest>();
            prizeChest.Init(new SpecialItem(19));
            Co.Wait(5).Then(() => {
                prizeChest.Open(1);
            });
        }

        // Timeline from this call: at 1 s the near plane drops and the camera moves to the
        // transport location, at 1.5 s the walls slide out and the duck is forced to run while
        // gameZone scrolls, and at 4.1 s the near plane, walls and camera return.
        Co.Wait(4.1f).Then(() => {
            CameraFinder.main.nearClipPlane = nearClippingPlane;
        }).Animate(0.5f, (f) => {
            frontWall.transform.localPosition = f.Lerp(frontWallPosition + new Vector3(0,0,1.5f), frontWallPosition);
            backWall.transform.localPosition = f.Lerp(backWallPosition - new Vector3(0, 0, 1.5f), backWallPosition);
            targetPosition = () =>
            {
                return f.Lerp(transportCameraLocation.transform.position , mainCameraLocation.transform.position);
            };
        });

        // These locals are captured by the routine below; the DoUntil step rewrites
        // currentPosition each frame and stops once it is within 0.01 of newPosition.
        Vector3 currentPosition = gameZone.transform.position;
        Vector3 newPosition = currentPosition + distance;

        Co.Wait(1).Then(() => {
            CameraFinder.main.nearClipPlane = 2.77f;
        }).Animate(0.5f, (f) => { 

            targetPosition = () =>
            {
                return f.Lerp(mainCameraLocation.transform.position, transportCameraLocation.transform.position);
            };

        }, Co.Ease.Out);

        

        Co.Wait(1.5f).Then(() => {
            Co.Animate(0.5f, (f) => {
                frontWall.transform.localPosition = f.Lerp(frontWallPosition, frontWallPosition + new Vector3(0, 0, 1.5f));
                backWall.transform.localPosition = f.Lerp(backWallPosition, backWallPosition - new Vector3(0, 0, 1.5f));
            });
            DuckControlArchery.instance.disableControls = true;
            // Taken before forceRun is set, so the bow keeps its current gap to the finger tip
            // while the duck runs.
            DuckBow.instance.ResetOffset();
            DuckMovementArchery.instance.forceRun = true;
        }).DoUntil(() => Vector3.Distance(currentPosition, newPosition) < 0.01f, () => {
            // Scroll speed is 13 units per second times the run animation's speed multiplier.
            gameZone.transform.position = Vector3.MoveTowards(currentPosition, newPosition, Time.deltaTime * DuckMovementArchery.instance.GetComponentInChildren<Avatar>().duckAnimation.GetRunSpeedMultiplier() * 13);
            currentPosition = gameZone.transform.position;
            }).Then(() => {
            // The previous zone is destroyed only after the scroll finishes, and shooting and
            // controls come back only if the game has not ended.
            Destroy(previousLevel);
            if (!gameOver)
            {
                DuckBow.instance.shootDisabled = false;
            }
            if (!gameOver)
            {
                DuckControlArchery.instance.disableControls = false;
            }
        }).Wait(0.05f).Then(() => {
            // forceRun is cleared 0.05 s after controls return.
            DuckMovementArchery.instance.forceRun = false;
        });

        

    }
}
