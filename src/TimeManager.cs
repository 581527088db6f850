/*
 * Runs a looping day clock: each Update adds scaled frame time to time, divides it by
 * fullDayLength into a 0–1 normalizedTime, and maps that to a DayPart and a quarter of the day. A
 * change of quarter rerolls the weather. A change of day part fires onDayPartChange and
 * AdjustCycle, which notify AddOnTimeChanged listeners, fade the colour swatch and show or hide
 * the spawned clock. Clock time and play time are written into SaveData.profile every frame, and
 * ReloadSave reads the clock back. Scene names decide when time stops and where the weather is
 * always sunny, and pauseVisuals holds the daytime look while the clock keeps running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using static Mivoza.SFX;
using UnityEngine.Events;
using Mivoza;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Set by each Awake, so the most recently awoken TimeManager is the one reached through it.
    /// </summary>
    public static TimeManager instance;

    public GameObject clockPrefab;

    public float fullDayLength;
    public float cycleChangeSpeed;
    public float clockShowTime;
    public Volume volume;

    /// <summary>
    /// Quarter last seen by Update; any difference from GetDayQuadrant triggers a weather reroll,
    /// and TestWeather sets Undefined to force one on the next frame.
    /// </summary>
    DayQuadrant dayQuadrant;

    public AudioClip dayBreakSound;
    public AudioClip nightSound;

    [System.Serializable]
    public class Weather
    {
        public enum Type {Sun, LightRain, Thunder, Wind}

        public Type type;

        public float maxStrength;
        public float rainStrength;
    }

    public List<Weather> weathers;

    bool _pauseVisuals;

    /// <summary>
    /// Setting true swaps in the daytime swatch without touching the clock, and setting false
    /// restores the swatch for currentTime. While true, Update still advances time but skips
    /// day-part events, rain particles and thunder flashes.
    /// </summary>
    public bool pauseVisuals
    {
        get => _pauseVisuals;
        set
        {
            _pauseVisuals = value;
            if(_pauseVisuals)
            {
                ForceTime(DayPart.Day, false);
                return;
            }
            ForceTime(currentTime, false);
        }
    }

    [SerializeField]
    internal float normalizedTime;
    public float time;
    internal DayPart currentTime;
    /// <summary>
    /// Day part computed this frame; Update compares it with currentTime to detect a change.
    /// </summary>
    private DayPart newTime;

    internal ClockManager clockManager;

    UnityEvent<DayPart> onTimeChange;

    /// <summary>
    /// Returns the first configured entry of that type, or null when weathers holds none. The list
    /// therefore needs an entry for Sun and for every type the drop table can roll, and Update
    /// reads the Thunder entry each frame.
    /// </summary>
    Weather GetWeather(Weather.Type type)
    {
        return weathers.Find(c => c.type == type);
    }

    public Weather currentWeather { get; private set; }

    private void Awake()
    {
        instance = this;

        // Runs before ReloadSave, so the swatch applied here is the one for the default
        // currentTime, Day.
        pauseVisuals = false;
        
        ReloadSave();

        // The clock is spawned inactive, switched on five frames later, and kept across scene
        // loads.
        var spawnedClock = Instantiate(clockPrefab);
        spawnedClock.SetActive(false);
        clockManager = spawnedClock.GetComponentInChildren<ClockManager>();

        Mivoza.Co.WaitForFrames(5).Then(() => spawnedClock.SetActive(true));

        DontDestroyOnLoad(spawnedClock);

        // Created here, so AddOnTimeChanged and RemoveOnTimeChanged can only be used once Awake
        // has run.
        onTimeChange = new UnityEvent<DayPart>();

        // Taken from the Volume on this GameObject rather than from the volume field; thunder
        // flashes write its postExposure.
        colorAdjustments = (ColorAdjustments)GetComponent<Volume>().profile.components.Find(c => c is ColorAdjustments);

        currentWeather = RandomWeather();
        print("Setting weather to " + currentWeather.type);
    }

    /// <summary>
    /// Night spans 0.9–1.0 and 0.0–0.1, which is 0.2 of the day. Before midnight the progress is
    /// normalizedTime minus 0.9, and after it normalizedTime plus 0.1. For example, 0.95 gives 0.05
    /// / 0.2 = 0.25, and 0.05 gives 0.15 / 0.2 = 0.75. Outside Night it returns 0.
    /// </summary>
    public float GetPercentageNightDone()
    {
        if(currentTime != DayPart.Night) return 0f;
        float nightLength = 0.2f;
        float safeOffset = 0.1f;
        float popTime;

        if(normalizedTime > safeOffset)
        {
            popTime = safeOffset - (1f - normalizedTime);
        }
        else
        {
            popTime = normalizedTime + safeOffset;
        }

        return popTime / nightLength;
    }

    public void ReloadSave()
    {
        #region Time

        // Restores the clock from the save and derives normalizedTime and currentTime from it. It
        // fires no events and leaves the swatch unchanged.
        time = SaveData.profile.clockTime;
        normalizedTime = time / fullDayLength;
        currentTime = CheckDayNightCycle();

        #endregion
    }

    public void AddOnTimeChanged(UnityAction<DayPart> timeChangeEvent) => onTimeChange.AddListener(timeChangeEvent);
    public void RemoveOnTimeChanged(UnityAction<DayPart> timeChangeEvent) => onTimeChange.RemoveListener(timeChangeEvent);

    public void ForceRain()
    {
        currentWeather = new TimeManager.Weather()
        {
            maxStrength = 1f,
            rainStrength = 1f,
            type = Weather.Type.LightRain
        };
    }

    public void TestWeather()
    {
        dayQuadrant = DayQuadrant.Undefined;
    }

    /// <summary>
    /// With setTime, jumps the clock to a point just inside the requested part (Day 0.21, Night
    /// 0.91, Sunrise 0.11, Sunset 0.81 of the day) and applies that part's swatch at once. Without
    /// setTime, only the swatch changes and the clock keeps running.
    /// </summary>
    public void ForceTime(DayPart newCycle, bool setTime)
    {
        if(setTime)
        {
            time = newCycle switch
            {
                DayPart.Day => 0.21f * fullDayLength,
                DayPart.Night => 0.91f * fullDayLength,
                DayPart.Sunrise => 0.11f * fullDayLength,
                DayPart.Sunset => 0.81f * fullDayLength,
                _ => time
            };

            normalizedTime = time / fullDayLength;
            currentTime = CheckDayNightCycle();
            
            // currentTime already holds the new part, so the next Update sees no change of day
            // part and fires no events and counts no day for the jump.
            newTime = currentTime;
            
            ColourController.SetSwatch(GetSwatchName());
            
            return;
        }
        
        ColourController.SetSwatch(GetSwatchName(newCycle));
    }

    public bool timeDisable { get; set; }

    /// <summary>
    /// Clears timeDisable and reapplies the swatch for currentTime. Update still resets timeDisable
    /// whenever the scene name changes.
    /// </summary>
    public void ReturnTime()
    {
        timeDisable = false;
        ForceTime(currentTime, false);
    }

    /// <summary>
    /// Boundaries are inclusive: 0.1 is Night, 0.15 Sunrise, 0.5 Day, 0.85 Sunset and 0.95 Night.
    /// Past 1 the day has ended, so time is reset to 0, and normalizedTime follows on the next
    /// Update.
    /// </summary>
    public DayPart CheckDayNightCycle()
    {
        if (normalizedTime <= 0.1f) return DayPart.Night;
        if (normalizedTime <= 0.2f) return DayPart.Sunrise;
        if (normalizedTime <= 0.8) return DayPart.Day;
        if (normalizedTime <= 0.9f) return DayPart.Sunset;
        if (normalizedTime <= 1f) return DayPart.Night;

        time = 0;
        return DayPart.Night;
    }

    /// <summary>
    /// Quarters split at 0.25, 0.5 and 0.75, inclusive at the upper end, so 0.3 falls in Q2.
    /// </summary>
    DayQuadrant GetDayQuadrant()
    {
        return normalizedTime switch
        {
            <= 0.25f => DayQuadrant.Q1,
            <= 0.5f => DayQuadrant.Q2,
            <= 0.75f => DayQuadrant.Q3,
            _ => DayQuadrant.Q4
        };
    }

    public enum DayPart { Day, Night, Sunrise, Sunset }
    public enum DayQuadrant { Q1, Q2, Q3, Q4, Undefined }

    /// <summary>
    /// The listed scenes, and any scene whose name contains Crystal, always get Sun. Elsewhere the
    /// paired numbers total 10: Sun holds 5, LightRain and Wind 2 each, and Thunder 1.
    /// </summary>
    Weather RandomWeather()
    {
        if(Game.sceneName.Contains("Crystal") || Game.sceneName == "RunningPro" || Game.sceneName == "SwimmingPro" || Game.sceneName == "Cloud Kingdom" || Game.sceneName == "Volcano Town" ||
            Game.sceneName == "Volcano Centre" || Game.sceneName == "Final Race" || Game.sceneName == "Credits" || Game.sceneName == "School")
        {
            return GetWeather(Weather.Type.Sun);
        }

        DropTable<Weather.Type> dt = new(new (Weather.Type, float)[]
        {
            (Weather.Type.Sun, 5f),
            (Weather.Type.Thunder, 1f),
            (Weather.Type.LightRain, 2f),
            (Weather.Type.Wind, 2f)
        });
        
        return GetWeather(dt.Roll());
    }

    int inventorySize = 0;

    void Update()
    {
        // Logs when the inventory shrinks by more than two items between frames: going from 10 to
        // 7 logs, going from 10 to 8 does not.
        if(inventorySize > Inventory.GetItems().Count + 2)
        {
            Debug.LogError("ERROR - inventory just went from " + inventorySize + " items to " + Inventory.GetItems().Count + " items");
        }
        inventorySize = Inventory.GetItems().Count;


        // Only a change of scene sets timeDisable here, so a value set elsewhere lasts until the
        // next scene change.
        if(sceneName != Game.sceneName)
        {
            sceneName = Game.sceneName;
            switch (sceneName)
            {
                case "Intro Egg Selection":
                case "Intro Flyover":
                case "Intro News Studio":
                case "Splash":
                case "Splash Mad":
                case "Title Screen":
                case "Pre-Race Screen":
                    timeDisable = true;
                    break;
                case "The Flock":
                    timeDisable = Tutorial.showTutorial;
                    break;
                default:
                    timeDisable = false;
                break;
            }
        }

        float rainLevel = currentWeather.rainStrength;
        var emission = rainParticles.emission;

        // With time disabled, nothing below runs: the clock, save fields, school countdowns and
        // weather all freeze, and rain is stopped.
        if(timeDisable)
        {
            emission.rateOverTime = 0f;
            return;
        }

        // Scaled delta time drives the clock, while gameTime below uses unscaled time.
        time += Time.deltaTime;
        
        normalizedTime = time / fullDayLength;
        
        newTime = CheckDayNightCycle();

        if(dayQuadrant != GetDayQuadrant())
        {
            dayQuadrant = GetDayQuadrant();
            var prevWeather = currentWeather;
            currentWeather = RandomWeather();

            var nextWeatherType = currentWeather.type;
            var prevWeatherType = prevWeather.type;
        }

        SaveData.profile.gameTime += Time.unscaledDeltaTime;
        SaveData.profile.clockTime = time;

        clockManager.UpdateTime(normalizedTime);

        // currentTime updates even while visuals are paused, but listeners, the swatch fade and
        // the clock only react when visuals are not paused. A day is counted on each entry into
        // Sunrise.
        if(newTime != currentTime)
        {
            if(newTime == DayPart.Sunrise)
            {
                SaveData.profile.daysPassed++;
            }
            currentTime = newTime;

            if(!pauseVisuals)
            {
                onDayPartChange.Invoke(newTime);
                AdjustCycle();
            }
        }

        // School entries count down in unscaled time and only while time is enabled, also
        // while visuals are paused.
        for (int i = 0; i < SaveData.profile.schoolDucks.Count; i++)
        {
            SaveData.Profile.SchoolDuck entry = SaveData.profile.schoolDucks[i];
            if (entry != null)
            {
                entry.timeLeft -= Time.unscaledDeltaTime;
            }
        }

        // Paused visuals also stop thunder flashes and the periodic asset unload.
        if(pauseVisuals)
        {
            emission.rateOverTime = 0f;
            return;
        }

        // rainStrength is used directly as the particle emission rate per second.
        emission.rateOverTime = rainLevel;

        // Rain at or above the Thunder entry's strength gives each frame a 0.25% chance of a flash
        // that sets postExposure to a value between 0.5 and 1.
        if(rainLevel >= GetWeather(Weather.Type.Thunder).rainStrength)
        {
            if(Random.value < .0025f)
            {
                colorAdjustments.postExposure.value = Random.Range(0.5f, 1.0f);
            }
        }

        Limiter.DoEveryXFrames(500, () => Resources.UnloadUnusedAssets());
    }
    
    /// <summary>
    /// Sunrise and Sunset share one swatch; Day and any other value use Default.
    /// </summary>
    SwatchName GetSwatchName()
    {
        return currentTime switch
        {
            DayPart.Night => SwatchName.TestNight,
            DayPart.Sunrise => SwatchName.SpringMeadowsSunset,
            DayPart.Sunset => SwatchName.SpringMeadowsSunset,
            _ => SwatchName.Default,
        };
    }

    /// <summary>
    /// Same mapping as the parameterless overload, but for a given part, so the swatch can differ
    /// from the clock.
    /// </summary>
    SwatchName GetSwatchName(DayPart part)
    {
        return part switch
        {
            DayPart.Night => SwatchName.TestNight,
            DayPart.Sunrise => SwatchName.SpringMeadowsSunset,
            DayPart.Sunset => SwatchName.SpringMeadowsSunset,
            _ => SwatchName.Default,
        };
    }

    /// <summary>
    /// Notifies onTimeChange listeners, then stops any running swatch fade before starting a new
    /// one, so two fades never overlap. It then shows the clock at Night and hides it at Sunrise,
    /// with a sound in The Flock. The listed scenes and any active TrainingGame skip the clock and
    /// sound but keep the fade.
    /// </summary>
    public void AdjustCycle()
    {
        onTimeChange.Invoke(currentTime);

        cycleChangeCoroutine?.Stop();

        cycleChangeCoroutine = ColourController.ChangeSwatchSmooth(GetSwatchName(), 20f); 
        print("Time manager - switching from " + currentTime + " to " + GetSwatchName());

        switch(Game.sceneName)
        {
            case "Race":
            case "Archery Cave":
            case "Hot Air Balloon":
            case "Race Results":
            case "School":
                return;
        }

        if(TrainingGame.instance)
        {
            return;
        }

        if (currentTime == DayPart.Night)
        {
            clockManager.Show(true);
            if(Game.sceneName == "The Flock") Mivoza.SFX.PlayClip(nightSound).volume = 0.4f;
        }
        else if(currentTime == DayPart.Sunrise)
        {
            clockManager.Show(false);
            if(Game.sceneName == "The Flock") Mivoza.SFX.PlayClip(dayBreakSound).volume = 0.5f;
        }
    }

    /// <summary>
    /// Handle to the running swatch fade, kept so AdjustCycle can stop it.
    /// </summary>
    Co.Routine cycleChangeCoroutine;

    ColorAdjustments colorAdjustments;

    /// <summary>
    /// Last scene name that Update acted on.
    /// </summary>
    string sceneName;

    /// <summary>
    /// Matches the 0.2 of the day that CheckDayNightCycle maps to Night.
    /// </summary>
    public float GetNightLength() => fullDayLength * 0.2f;
    public bool hideClock;

    public UnityEvent<DayPart> onDayPartChange;

    public ParticleSystem rainParticles;
}
