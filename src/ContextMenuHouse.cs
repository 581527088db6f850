/*
 * Shows a popup for a house: its duck's name, head shot, sleeping or awake state, and buttons to
 * find, wake or edit the duck. Init stores the house and requests the head shot. Each frame,
 * Update runs the base positioning and then Refresh. Refresh re-tints the panel from the duck's
 * body colour and swaps the wake and edit buttons when the duck enters or leaves the house. It
 * also requests a new head shot whenever that state changes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;
using Random = UnityEngine.Random;

public class ContextMenuHouse : ContextMenuBase
{
    private HouseFlockObject houseFlockObject;
    public TextMeshProUGUI duckNameText;
    public TextMeshProUGUI duckStateText;
    public ButtonMivoza wakeUpButton;
    public ButtonMivoza findDuckButton;
    public ButtonMivoza editButton;
    public RawImage duckImage;
    public Image duckBg;
    public Image statusBg;
    public Image[] tintedImages;
    /// <summary>
    /// isDuckInHouse as it was when the icon was last drawn; Refresh compares against it so the
    /// icon is redrawn only on change.
    /// </summary>
    bool duckSleeping;

    public static void Show(Vector3 worldPosition, HouseFlockObject houseFlockObject)
    {
        if (instance)
        {
            return;
        }

        instance = ResourcesCache.Instantiate("Context Menu House").GetComponent<ContextMenuHouse>();
        instance.Init(worldPosition, houseFlockObject);
    }
    
    internal override void Init(Vector3 worldPosition, HouseFlockObject houseFlockObject)
    {
        this.houseFlockObject = houseFlockObject;
        this.worldPosition = worldPosition;

        inside.SetLocalPosY(bg.sizeDelta.y / 2);
        seed = Random.value * 999;

        // Transparent until the head-shot callback supplies a texture.
        duckImage.color = new Color(1, 1, 1, 0);
        duckSleeping = houseFlockObject.isDuckInHouse;

        // Leaves focus on the find button if it already has it; otherwise the wake button takes
        // it.
        if (EventSystem.current.currentSelectedGameObject != findDuckButton.gameObject)
        {
            wakeUpButton.SelectWithoutSound();
        }

        UpdateDuckIcon(() =>
        {
            Color color = houseFlockObject.assignedDuck.duck.appearance.bodyColour;
            duckNameText.color = color * 0.75f;
            statusBg.color = (color * 0.75f).WithAlpha(1);

            foreach (Image tintedImage in tintedImages)
            {
                tintedImage.color = color;
            }
        });
    }

    public override void Start()
    {
        // Start runs after Init, which Show calls straight after instantiating, so the container
        // begins at zero scale.
        container.transform.SetScaleXYZ(0);
    }

    private void UpdateDuckIcon(System.Action then)
    {
        if (houseFlockObject.assignedDuck)
        {
            // The asleep flag selects the sleeping head shot; when the callback arrives it makes
            // the image opaque, sets the texture and runs then.
            AvatarImage.GetDuckHeadShot(houseFlockObject.assignedDuck.avatar.appearance, (tex) =>
            {
                duckImage.color = new Color(1, 1, 1, 1);
                duckImage.texture = tex;

                then?.Invoke();
            }, size: 256, asleep: houseFlockObject.isDuckInHouse);

            // Background is the body colour halfway to black; the outline is the body colour
            // halfway to white.
            duckBg.color = 0.5f.Lerp(houseFlockObject.assignedDuck.duck.appearance.bodyColour, Color.black);
            // Copies the material so setting _OutlineColor does not change other images sharing
            // it.
            duckImage.material = new Material(duckImage.material);
            duckImage.material.SetColor("_OutlineColor", 0.5f.Lerp(houseFlockObject.assignedDuck.duck.appearance.bodyColour, Color.white));
        }
    }

    protected override void Update()
    {
        base.Update();
        Refresh();
    }

    public void FindDuck()
    {
        houseFlockObject.FindDuck();
        Close();
    }

    public void WakeUpDuck()
    {
        houseFlockObject.WakeUpDuck();
        Close();
    }

    public void OpenContextMenu()
    {
        Close();

        houseFlockObject.OpenEditMenu(Vector3.zero, true, "");
    }

    public void Refresh()
    {
        // With no duck assigned, both action buttons are hidden and nothing else updates.
        if (!houseFlockObject.assignedDuck)
        {
            wakeUpButton.gameObject.SetActive(false);
            editButton.gameObject.SetActive(false);
            duckStateText.text = "NO DUCK";
            return;
        }

        duckNameText.text = $"{houseFlockObject.assignedDuck.GetDuck().name}'s House";

        var duckColour = houseFlockObject.assignedDuck.GetDuck().appearance.bodyColour;
        // Near-white colours (every channel above 0.95) become 0.9 grey and near-black ones (every
        // channel below 0.3) become 0.5 grey; (0.1, 0.2, 0.25) becomes 0.5 grey.
        if (new[] { duckColour.r, duckColour.g, duckColour.b }.Min() > 0.95f)
        {
            duckColour = new Color(0.9f, 0.9f, 0.9f);
        }

        if (new[] {duckColour.r, duckColour.g, duckColour.b}.Max() < 0.3f)
        {
            duckColour = new Color(0.5f, 0.5f, 0.5f);
        }

        //Reset colours
        duckNameText.color = (duckColour * 0.75f).WithAlpha(1);
        // Both use 75% of the colour with alpha forced to 1, so 0.9 grey becomes 0.675.
        statusBg.color = (duckColour * 0.75f).WithAlpha(1);

        foreach (Image tintedImage in tintedImages)
        {
            tintedImage.color = duckColour;
        }

        // Redraws the head shot only when the in-house state flips.
        if (houseFlockObject.isDuckInHouse != duckSleeping)
        {
            UpdateDuckIcon(null);
            duckSleeping = houseFlockObject.isDuckInHouse;
        }

        // Each branch runs once per change, because it only fires while the button it hides is
        // still active; it also points the find button's left and right navigation at the button
        // now shown.
        if (houseFlockObject.isDuckInHouse && editButton.gameObject.activeInHierarchy)
        {
            wakeUpButton.gameObject.SetActive(true);
            editButton.gameObject.SetActive(false);
            duckStateText.text = "SLEEPING";
            findDuckButton.SetSelectOnLeft(wakeUpButton);
            findDuckButton.SetSelectOnRight(wakeUpButton);
            if (EventSystem.current.currentSelectedGameObject != findDuckButton.gameObject)
            {
                wakeUpButton.SelectWithoutSound();
            }
        }
        else if (!houseFlockObject.isDuckInHouse && wakeUpButton.gameObject.activeInHierarchy)
        {
            wakeUpButton.gameObject.SetActive(false);
            editButton.gameObject.SetActive(true);
            duckStateText.text = "AWAKE";
            findDuckButton.SetSelectOnLeft(editButton);
            findDuckButton.SetSelectOnRight(editButton);
            if (EventSystem.current.currentSelectedGameObject != findDuckButton.gameObject)
            {
                editButton.SelectWithoutSound();
            }
        }
    }
}
