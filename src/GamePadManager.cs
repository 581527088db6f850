/*
 * Runs the gamepad settings popup. It binds a two-entry rumble dropdown to
 * SaveData.settings.rumble, gathers the GamepadUIControl children for focus and reset, and each
 * frame widens the dropdown's option rows once they exist.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using System.Linq;

public class GamePadManager : MonoBehaviour
{
    public DropdownMivoza rumbleDropdown;

    (string, System.Action)[] rumbleOptions;

    void Start()
    {
        gamepadUIControls = GetComponentsInChildren<GamepadUIControl>().ToList();

        // On is index 0 and Off is index 1, matching the starting index passed to Init.
        rumbleOptions = new (string, System.Action)[]
        {
            new("On", () =>
            {
                SaveData.settings.rumble = true;
            }),

            new("Off", () =>
            {
                SaveData.settings.rumble = false;
            }),
        };

        rumbleDropdown.Init(rumbleOptions, SaveData.settings.rumble ? 0 : 1);

        gamepadUIControls[0].GetComponentInChildren<ButtonMivoza>().SelectWithoutSound();
    }

    List<GamepadUIControl> gamepadUIControls;
    List<DropdownOption> rumbleDropdownOptions;

    void Update()
    {
        // Searches for options every frame until at least one exists, then sets all found options
        // to 190 wide every frame.
        if (rumbleDropdownOptions == null || !rumbleDropdownOptions.Any())
        {
            rumbleDropdownOptions = rumbleDropdown.GetComponentsInChildren<DropdownOption>().ToList();
        }
        else
        {
            rumbleDropdownOptions.ForEach(option => option.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 190));
        }
    }

    public void Close()
    {
        // Queues the settings menu before closing, so that menu opens next.
        PopupManager.AddToQueue(new SettingsMenu());
        PopupManager.Close();
    }

    /// <summary>
    /// After the mapping is reset and refreshed, each control relinks and redraws its text, and
    /// rumble is turned back on.
    /// </summary>
    public void ResetControllerMapping()
    {
        GameInputManager.ResetControllerMapping();
        GameInputManager.RefreshControlMapping();

        gamepadUIControls.ForEach(x => {
            x.LinkSetting();
            x.RefreshText();
        });

        SaveData.settings.rumble = true;
    }
}
