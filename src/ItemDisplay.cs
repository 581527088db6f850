/*
 * Drives one inventory slot. UpdateItem stores the item and formats its count, and UpdateSprite
 * sets the icon and then applies UpdateItemMaterial. Start then chooses between the equippable
 * avatar and the plain icon, and hides the alert for items whose hash is already in
 * viewedItemHashes; it reads item.hashCode, so UpdateItem must run before Start. Each frame,
 * Update compares the EventSystem's selected object with this slot. That comparison drives the
 * highlight, a click when the slot first becomes selected, and where the Select control sends
 * focus next.
 */
using UnityEngine;
using Mivoza;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.IO;
using System;

public class ItemDisplay : MonoBehaviour
{

    public Image image;
    public Image largeBackgroundImage;
    public TextMeshProUGUI quantityText;
    public Image shine;
    public Material highlightedMaterial;
    [Mivoza.HideInPlayMode] public InventoryItemAvatar inventoryItemAvatar;
    [HideInInspector] public InventoryItem item;
    /// <summary>
    /// True while this slot is the selected object, so onClick fires once per selection instead of
    /// every frame.
    /// </summary>
    bool hovered;
    /// <summary>
    /// Stays false until the callback chained in Start sets it; until then Update does not touch
    /// the equippable border.
    /// </summary>
    bool readyToOutline;
    public bool isWaitingForSprite { get; set; }

    public bool isCookingItem;

    public bool isSmugglerItem;

    public Image alert;

    void Start()
    {
        Mivoza.Co.Wait(1).Then(() => readyToOutline = true);
        if (item is EquippableItem eItem)
        {
            inventoryItemAvatar.Init(eItem);
        }
        else
        {
            inventoryItemAvatar.gameObject.Deactivate();
        }
        if (SaveData.profile.viewedItemHashes.Contains(item.hashCode))
        {
            HideAlert();
        }
    }

    void Update()
    {
        if (!(item is EquippableItem))
        {
            // Non-equippable items swap the whole material. Equippables keep their coloured
            // material and only toggle its _ShowBorder property on materialForRendering.
            image.material = EventSystem.current.currentSelectedGameObject == gameObject ? highlightedMaterial : null;
        }
        else if (readyToOutline)
        {
            image.materialForRendering.SetInt("_ShowBorder", EventSystem.current.currentSelectedGameObject == gameObject ? 1 : 0);
        }
        if (alert.gameObject.activeSelf)
            alert.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5) * .1f);
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            if (!hovered)
            {
                hovered = true;
                // Reaching the slot by navigation counts as a click on the frame the selection
                // arrives.
                GetComponent<ButtonMivoza>().onClick.Invoke();
            }
        }
        else
        {
            hovered = false;
        }

        if (ItemLargeDisplay.instance)
        {
            // Select only moves focus to the use button when that button is interactable.
            if (hovered && ItemLargeDisplay.instance.useButton.interactable && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                ItemLargeDisplay.instance.useButton.Select();
            }
        }
        else
        {
            // Without an ItemLargeDisplay, the slot is treated as part of a CookingUIManager.
            // Focus moves only when the middle section and cook button are shown (alpha above 0.5)
            // and this slot is not dimmed. Cooking slots with zero count sit at 0.2 and GreyOut
            // sets 0.5, and both are below 0.55.
            if (hovered && GameInputManager.GetKeyDown(GameInputManager.Control.Select) && GetComponentInParent<Cooking.CookingUIManager>().middleSection.GetComponent<CanvasGroup>().alpha > .5f && GetComponent<CanvasGroup>().alpha > .55f && GetComponentInParent<Cooking.CookingUIManager>().cookButton.GetComponent<CanvasGroup>().alpha > .5f)
            {
                GetComponentInParent<Cooking.CookingUIManager>().addIngredientButton.Select();
            }
        }

        if (isCookingItem)
        {
            // Runs after the pulse above each frame, so scale 0 wins and the alert never shows on
            // cooking slots.
            alert.transform.SetScaleXYZ(0);
        }

        if (isSmugglerItem)
        {
            alert.transform.SetScaleXYZ(0);
            // Cleared every frame, which overrides the count text that UpdateItem writes.
            quantityText.text = "";
        }
    }

    public void UpdateSprite(Sprite sprite, Material material = null)
    {
        image.sprite = sprite;
        // The material is assigned before UpdateItemMaterial, because that method writes its
        // properties into image.material.
        image.material = material;

        UpdateItemMaterial(image, item);
    }

    /// <summary>
    /// Non-equippable items are left unchanged. Equippables get their colour, and custom costumes
    /// also load their PNG from persistent data and use customTextureColour instead.
    /// </summary>
    public static void UpdateItemMaterial(Image image, InventoryItem item)
    {
        if (item is EquippableItem eItem)
        {
            image.material.SetColor("_Colour", eItem.colour);
            if (eItem is Costume c && c.isCustom)
            {
                image.material.SetFloat("_Custom_Texture_Opacity", 1);

                // LoadImage resizes this 1x1 texture to the file's size. If reading the file
                // throws, the single pixel is set to white, so the shader still receives a
                // texture.
                Texture2D texture = new Texture2D(1, 1);
                try
                {
                    texture.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/TShirtFront" + c.customTextureId + ".png"));
                }
                catch (Exception)
                {
                    texture.SetPixel(0, 0, Color.white);
                    texture.Apply();
                }
                image.material.SetTexture("_Custom_Texture", texture);
                image.material.SetColor("_Colour", c.customTextureColour);
            }
            // This is a hacky way to fix an issue where sometimes items are offset.
            image.gameObject.SetActive(false);
            Mivoza.Co.WaitForFrames(3).Then(() => image.gameObject.SetActive(true));
        }
    }

    public void UpdateItem(InventoryItem inItem)
    {
        // The count is read from the passed item before the item is stored. Equippable and special
        // items hide the count text.
        int count = Inventory.GetCount(inItem);
        quantityText.gameObject.SetActive(!(inItem is EquippableItem) && !(inItem is SpecialItem));
        quantityText.text = count.ToNiceNumber();
        Color mid = .5f.Lerp(Color.white, Color.yellow);
        Color end = .5f.Lerp(Color.white, Color.green);
        // Three tiers, for example: 9,999 shows white, 10,000 shows a half-yellow tint, and
        // 10,000,000 or more shows a half-green tint.
        quantityText.color = count >= 10000000 ? end : count >= 10000 ? mid : Color.white;
        item = inItem;
        Unselected();
        if (isCookingItem)
            GetComponent<CanvasGroup>().alpha = count > 0 ? 1 : .2f;
    }

    public void Selected()
    {
        largeBackgroundImage.color = new Color(.5f, .5f, .5f);
    }

    public void Unselected()
    {
        largeBackgroundImage.color = new Color(.33f, .33f, .33f);
    }

    public void GreyOut()
    {
        GetComponent<CanvasGroup>().alpha = .5f;
    }

    public void HideAlert()
    {
        alert.gameObject.Deactivate();
    }
}
