/*
 * Runs a group of category tabs so that only one shows as pressed. Each instance adds itself to a
 * shared static list in Awake. When the event system selects a tab, that tab's Update marks it
 * pressed, fires its button click and unpresses every other registered tab. Each frame it also
 * swaps the button and icon sprites to match the pressed state and pulses the alert icon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

[System.Serializable]
public class UpgradeSelection : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives any one menu. Entries whose objects were destroyed compare equal to
    /// null in Unity, and Awake uses that to spot a stale list.
    /// </summary>
    static List<UpgradeSelection> allUpgradeSelections = new List<UpgradeSelection>();
    public GameObject alertIcon;
    public bool isPressed;
    public Image buttonImage;
    public Image icon;
    public Sprite pressed;
    public Sprite unpressed;
    public Sprite iconSprite;
    public Sprite iconSpriteSelected;
    public UpgradeManager.UpgradeUICategory uiCategory;
    [HideInInspector]
    internal ButtonMivoza buttonMivoza;

    /// <summary>
    /// Tracks whether this tab was selected on an earlier frame, so the press logic runs once per
    /// selection instead of every frame.
    /// </summary>
    private bool isSelected = false;

    void Awake()
    {
        buttonMivoza = GetComponent<ButtonMivoza>();

        // If any entry belongs to a destroyed object, for example from a menu that was closed and
        // rebuilt, the whole list is cleared before this instance adds itself.
        if (allUpgradeSelections.Any(us => !us))
        {
            allUpgradeSelections.Clear();
        }

        allUpgradeSelections.Add(this);
        // Press only flips the state and sprite; it does not unpress the other tabs.
        buttonMivoza.onSelect += Press;
    }

    void Update()
    {
        if (EventSystem.current.currentSelectedGameObject == buttonMivoza.gameObject && !isSelected && !isPressed)
        {
            isSelected = true;
            isPressed = true;
            
            buttonMivoza.onClick.Invoke();

            // Every other tab is unpressed, which leaves only this one pressed.
            foreach (UpgradeSelection u in allUpgradeSelections)
            {
                if (u != this)
                {
                    u.Unpress();
                }
            }
        }

        // Clearing the flag lets the same tab trigger again the next time it is selected.
        if (EventSystem.current.currentSelectedGameObject != buttonMivoza.gameObject)
        {
            isSelected = false;
        }

        buttonImage.sprite = isPressed ? pressed : unpressed;

        icon.sprite = isPressed ? iconSpriteSelected : iconSprite;

        // Scale swings between 0.9 and 1.1 with a period of about 1.26 seconds. The phase is
        // shifted by the category's enum value, so tabs pulse out of step.
        alertIcon.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5 - (int)uiCategory) * 0.1f);
    }

    public void Unpress()
    {
        isPressed = false;
        buttonImage.sprite = unpressed;
    }

    public void Press()
    {
        isPressed = true;
        buttonImage.sprite = pressed;
    }
}
