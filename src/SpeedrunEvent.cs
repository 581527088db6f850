/*
 * Runs a speedrun timer: SetUp starts a fresh profile, Begin creates a persistent daemon whose
 * canvas shows elapsed real time as mm:ss, and the run completes when the first flock duck's
 * running level reaches 35.
 */
using TMPro;
using UnityEngine;

public class SpeedrunEvent : MonoBehaviour
{
    /// <summary>
    /// Shared across scenes; when it becomes false, Update destroys the daemon and its canvas.
    /// </summary>
    public static bool speedrunning;
    public static bool started;
    public static float startTime;

    public static SpeedrunEvent instance;

    TextMeshProUGUI timerText;
    GameObject canvas;
    private bool finished;

    public static void Begin()
    {
        started = true;
        // Real time since startup keeps counting while timeScale is 0 and across scene loads.
        startTime = Time.realtimeSinceStartup;
        instance = new GameObject("Speedrun Daemon").AddComponent<SpeedrunEvent>();
        DontDestroyOnLoad(instance.gameObject);
    }

    void Start()
    {
        canvas = Mivoza.ResourcesCache.Instantiate("Speedrun Canvas");
        DontDestroyOnLoad(canvas);
        timerText = canvas.GetComponentInChildren<TextMeshProUGUI>();
    }

    void Update()
    {
        // Checked every frame; because speedrunning is cleared here, the check below destroys the
        // daemon in the same frame while the queued popup stays.
        if (SaveData.profile.flockDucks[0].stats.running.level >= 35)
        {
            print("finished!");
            finished = true;
            speedrunning = false;
            // Freezes game time while the results popup is shown; Retry and Exit set it back to 1.
            Time.timeScale = 0;
            
            Mivoza.PopupManager.AddToQueue(new TwoButtonTitle
            {
                title = "Run Complete!",
                message = "Your final time was " + timerText.text,
                rightButtonLabel = "Retry",
                leftButtonLabel = "Exit",
                rightButtonAction = () =>
                {
                    Time.timeScale = 1;
                    // Retry starts a new profile and reloads the current game scene.
                    SetUp();
                    Mivoza.Transition.ToScene(Mivoza.Game.sceneName);
                },
                leftButtonAction = () =>
                {
                    Time.timeScale = 1;
                    Mivoza.Transition.ToScene("Title Screen");
                    speedrunning = false;
                }
            });
        }
        
        if (!speedrunning)
        {
            started = false;
            Destroy(gameObject);
            Destroy(canvas);
        }

        if (finished)
            return;
        // E.g. 125 seconds elapsed shows "02:05".
        var timeDuration = System.TimeSpan.FromSeconds(Time.realtimeSinceStartup - startTime);
        timerText.text = string.Format("{0:D2}:{1:D2}",
            timeDuration.Minutes,
            timeDuration.Seconds);
    }

    /// <summary>
    /// Replaces the whole save profile with one random duck that is both the only flock member and
    /// the main duck.
    /// </summary>
    public static void SetUp()
    {
        SaveData.profile = new SaveData.Profile();
        SaveData.profile.flockDucks = new() { Duck.RandomDuck(-99) };
        SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
        speedrunning = true;
    }
}
