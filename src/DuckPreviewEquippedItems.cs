/*
 * Duck card showing total level and the equipped hat, costume and shoe. An empty slot shows a
 * placeholder. Init sets a fixed 210 height and fills all three slots. Refresh re-renders the
 * full-body avatar and updates only the named slot with a supplied material.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class DuckPreviewEquippedItems : DuckPreview
{
    public TextMeshProUGUI levelLabel;
    public RawImage hatIcon;
    public RawImage costumeIcon;
    public RawImage shoeIcon;
    public RawImage hatPlaceholder;
    public RawImage costumePlaceholder;
    public RawImage shoePlaceholder;

    public void Init(Duck duck, int sortOrder)
    {
        base.Init(duck, sortOrder);
        
        levelLabel.text = "Level " + duck.stats.GetTotalLevel();
        
        var size = 210;
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        // The highlighter moves down half the card height, -105 here.
        GetComponent<ButtonMivoza>().highlighterPositionOffset = new Vector2(0, -size / 2);

        UpdateIcon<Hat>(hatIcon, hatPlaceholder, duck.appearance.hat, null);
        UpdateIcon<Costume>(costumeIcon, costumePlaceholder, duck.appearance.costume, null);
        UpdateIcon<Shoe>(shoeIcon, shoePlaceholder, duck.appearance.shoe, null);
    }

    /// <summary>
    /// An id of 0 or more means the slot is filled. A negative id shows the placeholder. With a
    /// null material, the icon keeps its previous state until the created material arrives in the
    /// callback.
    /// </summary>
    static void UpdateIcon<T>(RawImage icon, RawImage placeholder, T appearanceItem, Material material) where T : InventoryItem
    {
        if(appearanceItem.id >= 0)
        {
            if (material == null)
            {
                InventoryUIManager.TryCreateInventoryItemMaterial(appearanceItem, newMaterial =>
                {
                    icon.enabled = true;
                    placeholder.enabled = false;
                    icon.material = newMaterial;
                });
                return;
            }
            
            icon.enabled = true;
            placeholder.enabled = false;
            icon.material = material;
            return;
        }
        
        icon.enabled = false;
        placeholder.enabled = true;
    }
    
    public enum Equipable { Hat, Shoe, Costume }
    
    public void Refresh(Equipable equipable, Material material)
    {
        Debug.Log("Refresh");
        
        // The avatar texture is requested at 256 and applied asynchronously, with full alpha set
        // only when it arrives.
        AvatarImage.GetDuckFullBody(duck.appearance, texture =>
            {
                avatar.texture = texture;
                avatar.SetAlpha(1);
            }, 256);

        // Only the slot matching equipable changes. A null material falls back to creating one
        // asynchronously.
        if(equipable == Equipable.Hat) UpdateIcon<Hat>(hatIcon, hatPlaceholder, duck.appearance.hat, material);
        if(equipable == Equipable.Costume) UpdateIcon<Costume>(costumeIcon, costumePlaceholder, duck.appearance.costume, material);
        if(equipable == Equipable.Shoe) UpdateIcon<Shoe>(shoeIcon, shoePlaceholder, duck.appearance.shoe, material);
    }

    public void Click()
    {
        GetComponentInParent<DuckChooser>().Select(duck, this);
    }
}
