/*
 * Shows one context menu for a trophy. Show builds it from a cached prefab unless a menu already
 * exists, and Init fills in the name, description and achievement date from the trophy item when
 * the trophy's sprite is active in the hierarchy, or shows "Unknown" otherwise. The name is tinted
 * with a fixed colour chosen by trophy id.
 */
using System;
using Mivoza;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

//This is the context menu for the Recepie Book Trophy
public class ContextMenuTrophy : ContextMenuBase
{
    private TrophyUI trophyUI;

    public TextMeshProUGUI name, description,achievedOn;

    public ButtonMivoza closeButton;

    public static void Show(Vector3 worldPosition, TrophyUI trophyUI)
    {
        // While instance is set, further calls do nothing.
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu Trophy").GetComponent<ContextMenuTrophy>();
        instance.Init(worldPosition, trophyUI);
    }

    internal override void Init(Vector3 worldPosition, TrophyUI trophyUI)
    {
        this.trophyUI = trophyUI;
        this.worldPosition = worldPosition;

        inside.SetLocalPosY(bg.sizeDelta.y / 2f);

        seed = UnityEngine.Random.value * 999;

        startPosition = new Vector2(448, 0);

        if (trophyUI.spriteRenderer.gameObject.activeInHierarchy)
        {
            description.text = trophyUI.trophyItem.GetDescription();
            name.text = trophyUI.trophyItem.GetName();

            // A trophy shown as achieved with no stored date has its date updated before the label
            // is built.
            if(string.IsNullOrEmpty(this.trophyUI.trophyItem.dateAchieved))
            {
                this.trophyUI.trophyItem.UpdateTimeAchieved();
            }
            achievedOn.text = "Achieved on\n" + this.trophyUI.trophyItem.dateAchieved;
        }
        else
        {
            description.text = "Unknown" ;
            name.text = "Unknown";
        }

        // The tint is applied in both branches, so an unknown trophy's name still takes its id's
        // colour.
        name.color = GetColour();
        closeButton.SelectWithoutSound();
    }

    /// <summary>
    /// Ids 0 to 24 each map to a hex colour, several ids sharing one; any other id gets the default
    /// case, and a missing trophy or item gets a separate fallback.
    /// </summary>
    private Color GetColour()
    {
        if(trophyUI != null && trophyUI.trophyItem != null)
        {
            switch (trophyUI.trophyItem.id)
            {
                case 0:
                    return "CF57AF".HexToColor();
                case 1:
                return "CF57AF".HexToColor();
                case 2:
                    return "C36524".HexToColor();
                case 3:
                return "929292".HexToColor();
                case 4:
                return "929292".HexToColor();
                case 5:
                return "0088E6".HexToColor();
                case 6:
                return "6C6DAB".HexToColor();
                case 7:
                return "C36524".HexToColor();
                case 8:
                return "FD5981".HexToColor();
                case 9:
                return "C36524".HexToColor();
                case 10:
                return "C36524".HexToColor();
               case 11:
                return "6C56E3".HexToColor();
                case 12:
                return "6C56E3".HexToColor();
                case 13:
                return "EABA47".HexToColor();
                case 14:
                return "EABA47".HexToColor();
                case 15:
                return "00C5C8".HexToColor();
                case 16:
                return "EF6937".HexToColor();
                case 17:
                return "EF6937".HexToColor();
                case 18:
                return "CC60C6".HexToColor();
                case 19:
                return "BA7622".HexToColor();
                case 20:
                return "5598F0".HexToColor();
                case 21:
                return "5598F0".HexToColor();
                case 22:
                    return "31C76B".HexToColor();
                case 23:
                    return "FD7B00".HexToColor();
                case 24:
                    return "CCFF99".HexToColor();
                default:
                    return "FFFFFF".HexToColor();
            }
        }
        return "0000FF".HexToColor();
    }
}
