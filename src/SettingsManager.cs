/*
 * Drives the settings popup. Each dropdown gets label-and-action pairs plus the index that matches
 * the current value, and each slider writes straight into SaveData.settings as it moves. Init must
 * run before ResetSettings, because the reset reuses the option arrays and the filtered resolution
 * list built there. Changes take effect at once, and CloseButton persists them with
 * SaveData.SaveSettings before closing. A static helper object created at startup keeps the
 * camera's anti-aliasing mode in step with the saved flag across scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

public class SettingsManager : MonoBehaviour
{
    public DropdownMivoza resolutionDropdown;
    public DropdownMivoza modeDropdown;
    public DropdownMivoza antiAliasingDropdown;
    public DropdownMivoza vSyncDropdown;
    public DropdownMivoza textSpeedDropdown;
    [Space]
    public Slider musicSlider;
    public Slider sfxSlider;
    public Slider voicesSlider;
    [Space]
    public Image musicSliderHighlight;
    public Image sfxSliderHighlight;
    public Image voicesSliderHighlight;
    [Space]
    public ButtonMivoza exitToTitle;
    public ButtonMivoza closeButton;

    /// <summary>
    /// Holds the filtered, de-duplicated display modes built by Init. Entries in resolutionOptions
    /// index into this list, so both must keep the same order.
    /// </summary>
    List<Resolution> resolutions;

    (string, Action)[] resolutionOptions;
    (string, Action)[] modeOptions;
    (string, Action)[] antiAliasingOptions;
    (string, Action)[] vSyncOptions;
    (string, Action)[] textSpeedOptions;

    void Update()
    {
        // Each highlight shows only while its slider holds UI selection. It is moved onto the
        // slider's handle every frame so it follows dragging.
        musicSliderHighlight.enabled = EventSystem.current.currentSelectedGameObject == musicSlider.gameObject;
        sfxSliderHighlight.enabled = EventSystem.current.currentSelectedGameObject == sfxSlider.gameObject;
        voicesSliderHighlight.enabled = EventSystem.current.currentSelectedGameObject == voicesSlider.gameObject;

        musicSliderHighlight.transform.position = musicSlider.handleRect.transform.position;
        sfxSliderHighlight.transform.position = sfxSlider.handleRect.transform.position;
        voicesSliderHighlight.transform.position = voicesSlider.handleRect.transform.position;
    }

    public void Init(bool onTitleScreen)
    {
        modeOptions = new[]
        {
            ("Full Screen", new Action(() => Screen.fullScreen = true)),
            ("Windowed", new Action(() => Screen.fullScreen = false)),
        };
        // The second argument is the starting index into the options, so fullscreen selects 0 and
        // windowed selects 1.
        modeDropdown.Init(modeOptions, Screen.fullScreen ? 0 : 1);

        antiAliasingOptions = new[]
        {
            ("Disabled", new Action(() => SetAntiAliasing(false))),
            ("Enabled", new Action(() => SetAntiAliasing(true))),
        };
        antiAliasingDropdown.Init(antiAliasingOptions, SaveData.settings.antiAliasing ? 1 : 0);

        vSyncOptions = new[]
        {
            ("Disabled", new Action(() => QualitySettings.vSyncCount = 0)),
            ("Enabled", new Action(() => QualitySettings.vSyncCount = 1)),
        };
        // vSyncCount is used directly as the index. Disabled sets 0 and Enabled sets 1, matching
        // their positions.
        vSyncDropdown.Init(vSyncOptions, QualitySettings.vSyncCount);

        textSpeedOptions = new[]
        {
            ("Slow", new Action(() => SaveData.settings.textSpeed = 1)),
            ("Normal", new Action(() => SaveData.settings.textSpeed = 2)),
            ("Fast", new Action(() => SaveData.settings.textSpeed = 3)),
        };
        // Stored speeds 1 to 3 map to indices 0 to 2. For example, Normal (2) selects index 1.
        textSpeedDropdown.Init(textSpeedOptions, SaveData.settings.textSpeed - 1);

        musicSlider.value = SaveData.settings.musicVolume;
        sfxSlider.value = SaveData.settings.sfxVolume;
        voicesSlider.value = SaveData.settings.voiceVolume;
        
        musicSlider.onValueChanged.AddListener(newValue => SaveData.settings.musicVolume = newValue);
        sfxSlider.onValueChanged.AddListener(newValue => SaveData.settings.sfxVolume = newValue);
        voicesSlider.onValueChanged.AddListener(newValue => SaveData.settings.voiceVolume = newValue);

        // Exit to title is hidden when the popup is opened from the title screen.
        exitToTitle.gameObject.SetActive(!onTitleScreen);
        closeButton.enabled = true;

        // Keeps modes whose width-to-height ratio lies in the accepted range, sorted widest first.
        // 1920x1080 (about 1.78) passes, but 1280x1024 (1.25) does not. If no mode passes, every
        // mode is used instead.
        resolutions = Screen.resolutions.Where(r => (r.width / r.height.ToFloat()).IsBetween(1.4545455f, 2f)).OrderByDescending(r => r.width).ToList();
        if(resolutions.Count == 0)
            resolutions = Screen.resolutions.OrderByDescending(r => r.width).ToList();

        // Iterates a copy, because removing from the list being enumerated would throw.
        var toRemove = new List<Resolution>();
        toRemove.AddRange(resolutions);

        foreach (var resolution in toRemove)
        {
            // Drops a mode when the same size exists at a higher refresh rate, leaving the fastest
            // entry for each size. For example, of 1920x1080 at 60 and at 144, only 144 remains.
            var any = resolutions.Any(r => r.height == resolution.height && r.width == resolution.width && r.refreshRateRatio.value > resolution.refreshRateRatio.value);
            if (any)
            {
                resolutions.Remove(resolution);
            }
        }
        
        // Matches the current screen by width and height only, since each size now has one entry.
        var currentResolution = resolutions.FirstOrDefault(r => r.height == Screen.currentResolution.height && r.width == Screen.currentResolution.width);
        var index = resolutions.IndexOf(currentResolution.Equals(null) ? resolutions[0] : currentResolution);

        resolutionOptions = new(string, Action)[resolutions.Count];
        for(int i = 0; i < resolutions.Count; i++)
        {
            // Copies the loop counter so each closure keeps its own index. The shared counter
            // would equal resolutions.Count by the time an option runs.
            var indexRef = i;
            resolutionOptions[i] = (
                resolutions[i].width.ToString() + "x" + resolutions[i].height.ToString(),
                new Action(() => Screen.SetResolution(resolutions[indexRef].width, resolutions[indexRef].height, Screen.fullScreen))
            );
        }

        resolutionDropdown.Init(resolutionOptions, index.Max(0));
    }

    void SetAntiAliasing(bool value)
    {
        SaveData.settings.antiAliasing = value;
        // In Unity's quality settings, 2 means 2x MSAA and 0 turns MSAA off. The saved flag also
        // drives the camera mode applied by the static Init.
        QualitySettings.antiAliasing = value ? 2 : 0;
    }

    public void CloseButton()
    {
        // Within this class, settings are written to storage only here.
        SaveData.SaveSettings();
        PopupManager.Close(false);
    }

    public void ResetSettings()
    {
        Screen.fullScreen = true;
        SaveData.settings.antiAliasing = true;
        QualitySettings.antiAliasing = 2;
        QualitySettings.vSyncCount = 1;
        SaveData.settings.textSpeed = 2;

        SaveData.settings.musicVolume = 0.7f;
        SaveData.settings.sfxVolume = 1f;
        SaveData.settings.voiceVolume = 1f;

        SaveData.settings.rumble = true;

        var index = 0;
        for(int i = 0; i < resolutionOptions.Length; i++)
        {
            // Selects the last mode 2560 wide in the dropdown, or the first entry if none; the
            // same mode is applied below.
            if(resolutions[i].width == 2560)
                index = i;
        }

        // Applies the chosen mode in fullscreen. The dropdown indices below mirror the values set
        // above: fullscreen 0, enabled 1, Normal 1.
        Screen.SetResolution(resolutions[index].width, resolutions[index].height, true);
        resolutionDropdown.Init(resolutionOptions, index);
        modeDropdown.Init(modeOptions, 0);
        antiAliasingDropdown.Init(antiAliasingOptions, 1);
        vSyncDropdown.Init(vSyncOptions, 1);
        textSpeedDropdown.Init(textSpeedOptions, 1);

        // If a slider value changes, the listeners added in Init write it back, which matches the
        // defaults already stored above.
        musicSlider.value = 0.7f;
        sfxSlider.value = 1f;
        voicesSlider.value = 1f;
    }

    // UTILITY
    public void ExitButton()
    {
        Transition.ToScene("Title Screen");
    }

    public void EditControlsButton()
    {
        // The controls menu is queued before this popup closes.
        PopupManager.AddToQueue(new GamePadMenu());
        PopupManager.Close(false);
    }

    /// <summary>
    /// Unity calls this once at startup. It creates a helper object that DontDestroyOnLoad keeps
    /// alive across scene loads.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        var settingsWatcher = new GameObject("Settings Helper");
        settingsWatcher.Update(() =>
        {
            // Reapplied from the Update callback so whichever camera is found as main gets FXAA or
            // none from the saved flag, separately from the MSAA level.
            var aaMode = SaveData.settings.antiAliasing ? UnityEngine.Rendering.Universal.AntialiasingMode.FastApproximateAntialiasing : UnityEngine.Rendering.Universal.AntialiasingMode.None;
            CameraFinder.main.GetUniversalAdditionalCameraData().antialiasing = aaMode;
        });

        DontDestroyOnLoad(settingsWatcher);
    }
}
