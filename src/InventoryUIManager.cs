/*
 * Drives the inventory screen, or its dye shop variant. A clicked item becomes currentItemSelected
 * and is shown in the large display. Outside the dye shop, the duck chooser is then set up for
 * equipping or feeding. The use button either unequips, runs the treasure hunt items, or toggles
 * pick mode, in which a picked duck receives the item through DuckPicked or DuckPickedFood. Equip
 * changes are written to the profile's ducks and to each item's equippedDuckId, then pushed to
 * avatars in the flock or overworld scene. Static helpers build hat, costume and shoe icon
 * materials from textures that load through callbacks.
 */
using Overworld;
using System;
using SimpleFileBrowser;
using System.IO;
using System.Linq;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class InventoryUIManager : MonoBehaviour
{
    public RectTransform[] mainRectTransforms;

    public TextMeshProUGUI coinsText;

    public TextMeshProUGUI featherText;

    public ButtonMivoza useButton;

    /// <summary>
    /// When true, Awake and Start skip the large display and duck chooser, leaving them null, and
    /// item clicks go to dyeShopManager instead.
    /// </summary>
    public bool isDyeShop = false;

    public DyeShopManager dyeShopManager = null;

    internal ItemLargeDisplay itemLargeDisplay;

    /// <summary>
    /// Copies of the profile totals, written only by UpdateUI.
    /// </summary>
    private int coins = 0;

    private int feathers = 0;

    /// <summary>
    /// Set in Awake, so the most recently woken manager is the one referenced.
    /// </summary>
    public static InventoryUIManager instance;

    /// <summary>
    /// Set at the end of InventoryItemClicked; the use button handler and both duck pick callbacks
    /// act on this item.
    /// </summary>
    public ItemDisplay currentItemSelected;

    private DuckChooser duckChooser;

    public InventoryTabsManager inventoryTabsManager { get; private set; }

    private bool _waitingOnUseInteration = false;
    /// <summary>
    /// True while pick mode is on, meaning the use button has opened the duck chooser and is
    /// waiting for a duck. While it is true, the unequip branch of UseButtonClicked is skipped, so
    /// the same press leaves pick mode instead.
    /// </summary>
    internal bool waitingOnUseInteraction
    {
        get { return _waitingOnUseInteration; }
        set
        {
            Debug.Log($"Interaction changed {value}");
            _waitingOnUseInteration = value;
        }
    }

    public AudioClip equipSound;
    public AudioClip unEquipSound;
    public AudioClip xpSound;
    public AudioClip levelSound;
    public AudioClip chompSound;

    /// <summary>
    /// Slid 680 units left while pick mode is on, and back to x = 0 when it ends.
    /// </summary>
    public Transform container;

    private void Awake()
    {
        instance = this;
        Inventory.ClearTrash();
        inventoryTabsManager = GetComponentInChildren<InventoryTabsManager>();
        // The dye shop has no large display or duck chooser, so the rest of the setup is skipped.
        if (isDyeShop) return;
        itemLargeDisplay = GetComponentInChildren<ItemLargeDisplay>();
        duckChooser = GetComponentInChildren<DuckChooser>();
        // The chooser starts in equipped-items mode with DuckPicked as its callback.
        // InventoryItemClicked later rebuilds it with false as the last argument.
        duckChooser.InitEquippedItems(SaveData.profile.flockDucks.ToArray(), DuckPicked, true);
    }

    private void Start()
    {
        if(isDyeShop) return;
        // The chooser stays hidden until the use button opens it, and the large display stays
        // empty until an item is clicked.
        duckChooser.gameObject.Deactivate();
        itemLargeDisplay.EmptyUI();
    }

    public void UpdateUI()
    {
        coins = SaveData.profile.coins;
        feathers = SaveData.profile.crystalFeathers;
        coinsText.text = coins.ToString();
        featherText.text = feathers.ToString();
    }

    public void Close()
    {
        PopupManager.Close();
        // Returns the flock scene to Idle only if it was in the InventoryOpen state, so any other
        // flock state is left alone.
        if (TheFlockManager.instance && TheFlockManager.instance.state == TheFlockManager.State.InventoryOpen)
        {
            TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
        }
    }

    /// <summary>
    /// Handles an item click in four steps. It marks the item viewed, moves the scroll view to the
    /// item, and swaps the highlight from the old selection to the new one. It then either sends an
    /// equippable to the dye shop or fills the large display and rebuilds the duck chooser for that
    /// item's type.
    /// </summary>
    public void InventoryItemClicked(ItemDisplay item, bool goToUpgradeButton = true)
    {
        int hashCode = item.item.hashCode;
        // The first click on an item records its hash in the profile and hides its alert; later
        // clicks change nothing here.
        if (!SaveData.profile.viewedItemHashes.Contains(hashCode))
        {
            SaveData.profile.viewedItemHashes.Add(hashCode);
            item.HideAlert();
        }
        if (item.item is EquippableItem)
        {
            item.image.sprite = null;
        }
        inventoryTabsManager.SnapTo(item.GetComponent<RectTransform>());
        if (currentItemSelected)
        {
            currentItemSelected.Unselected();
        }
        if (isDyeShop)
        {
            if(item.item is not EquippableItem)
            {
                Debug.LogWarning("Non-equippable item selected while inside the Dye Shop. This shouldn't be possible!");
            }
            else
            {
                dyeShopManager.SelectItem(item.item as EquippableItem);
            }            
        }
        else
        {
            // Controller or keyboard navigation: moving right from any menu button, or left from
            // the use button, lands on the clicked item.
            inventoryTabsManager.menuButtons.ForEach(x => x.SetSelectOnRight(item.GetComponent<ButtonMivoza>()));

            duckChooser.Clear();
            inventoryTabsManager.useButton.SetSelectOnLeft(item.GetComponent<ButtonMivoza>());

            // If the item's sprite has not arrived yet, the large display update waits until
            // isWaitingForSprite clears, so it never shows an empty image.
            if (!item.isWaitingForSprite)
            {
                itemLargeDisplay.UpdateUI(item.item, item.image.material, item.image.sprite);
            }
            else
            {
                Co.WaitUntil(() => !item.isWaitingForSprite).Then(() =>
                {
                    itemLargeDisplay.UpdateUI(item.item, item.image.material, item.image.sprite);
                });
            }
            // Ten frames later the chooser is rebuilt from currentItemSelected as it stands then,
            // which is this item unless another click came first. Equippables get equipped-items
            // mode with DuckPicked; meals get cooking mode with DuckPickedFood. Other types leave
            // the chooser cleared.
            Co.WaitForFrames(10).Then(() =>
            {
                if (currentItemSelected.item is EquippableItem)
                {
                    duckChooser.InitEquippedItems(SaveData.profile.flockDucks.ToArray(), DuckPicked, false);
                }
                else if (currentItemSelected.item is Meal)
                {
                    duckChooser.InitCooking(SaveData.profile.flockDucks.ToArray(), DuckPickedFood, false);
                }
            });
        }
        currentItemSelected = item;
        currentItemSelected.Selected();
    }

    /// <summary>
    /// Looks up the wearer in the item's equippedDuckId, then removes the item through the overload
    /// below.
    /// </summary>
    public static void RemoveItemFromDuck(InventoryItem item, AudioClip sound = null)
    {
        if (item is not EquippableItem) return;
        RemoveItemFromDuck(item, (item as EquippableItem).equippedDuckId, sound);
    }

    /// <summary>
    /// Nothing happens for non-equippables or for a duck id of -1. For the matching flock duck, the
    /// costume, hat or shoe slot is reset to a new default instance. Every inventory item of that
    /// type marked as worn by this duck gets equippedDuckId -1, so no item still points at the bare
    /// slot. The sound plays only when the duck was found.
    /// </summary>
    public static void RemoveItemFromDuck(InventoryItem item, int duckId, AudioClip sound = null)
    {
        if (item is not EquippableItem || duckId == -1) return;
        Duck duck = SaveData.profile.flockDucks.Find(d => d.id == duckId);
        if (duck != null)
        {
            if (item is Costume)
            {
                duck.appearance.costume = new Costume();
                Inventory.GetItems<Costume>().ForEach(c =>
                {
                    if (c.equippedDuckId == duckId)
                    {
                        c.equippedDuckId = -1;
                    }
                });
            }
            if (item is Hat)
            {
                duck.appearance.hat = new Hat();
                Inventory.GetItems<Hat>().ForEach(h =>
                {
                    if (h.equippedDuckId == duckId)
                    {
                        h.equippedDuckId = -1;
                    }
                });
            }
            if (item is Shoe)
            {
                duck.appearance.shoe = new Shoe();
                Inventory.GetItems<Shoe>().ForEach(s =>
                {
                    if (s.equippedDuckId == duckId)
                    {
                        s.equippedDuckId = -1;
                    }
                });
            }
            if (sound)
            {
                SFX.PlayClip(sound, false);
            }            
        }
        else
        {
            MonoBehaviour.print("No duck found wearing this... very strange...");
        }
        UpdateAvatar(duck);
    }

    /// <summary>
    /// The use button has three branches. An equipped item outside pick mode is unequipped. Special
    /// items with ids 14 to 17 close the popup and start their treasure hunt action. Anything else
    /// toggles pick mode.
    /// </summary>
    public void UseButtonClicked()
    {
        if (currentItemSelected.item is EquippableItem && (currentItemSelected.item as EquippableItem).isEquipped && waitingOnUseInteraction == false)
        {
            duckChooser.gameObject.Deactivate();
            RemoveItemFromDuck(currentItemSelected.item as EquippableItem, unEquipSound);
            var previousDuckId = (currentItemSelected.item as EquippableItem).equippedDuckId;
            (currentItemSelected.item as EquippableItem).equippedDuckId = -1;
            duckChooser.UpdateDuckPreviews(previousDuckId, (currentItemSelected.item as EquippableItem), null);
            this.UpdateAvatar(previousDuckId);
            itemLargeDisplay.RefreshUI();
        }
        else
        {
            if(currentItemSelected.item is SpecialItem && new int[] { 14, 15, 16, 17 }.Contains((currentItemSelected.item as SpecialItem).id))
            {
                duckChooser.gameObject.Deactivate();
                var id = (currentItemSelected.item as SpecialItem).id;

                if(id == 14)
                {
                    PopupManager.Close();
                    PopupManager.AddToQueue(new TreasureHuntMap());
                }

                // Id 15 acts only when a TreasureHunt instance exists; without one, the press just
                // hides the chooser and leaves the popup open.
                if (id == 15 && TreasureHunt.instance)
                {
                    PopupManager.Close();
                    TreasureHunt.Dig();
                }

                if (id == 16)
                {
                    PopupManager.Close();
                    PopupManager.AddToQueue(new TreasureHuntRiddle(0));
                }

                if (id == 17)
                {
                    PopupManager.Close();
                    PopupManager.AddToQueue(new TreasureHuntRiddle(1));
                }
            }
            else
            {
                // A second press while picking turns pick mode off again, and TogglePick reverses
                // the slide and fade.
                waitingOnUseInteraction = !waitingOnUseInteraction;
                duckChooser.gameObject.Activate();
                TogglePick(waitingOnUseInteraction);
                MonoBehaviour.print("PICKED FOOD!");
                
                // Only meals get their previews refreshed when pick mode opens.
                if (waitingOnUseInteraction)
                {
                    if(currentItemSelected.item is Meal)
                    {
                        MonoBehaviour.print("UPDATE PREVIEW!");
                        duckChooser.UpdateDuckPreviews(currentItemSelected.item as Meal);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Feeds one unit of the selected meal to the picked duck. Taps are ignored while any chomp
    /// animation runs. The stat changes happen in the first callback passed to Chomp, and the
    /// chooser refresh happens in the second.
    /// </summary>
    public void DuckPickedFood(Duck duck)
    {
        var food = (Meal)(currentItemSelected.item);
        if(DuckPreviewCooking.chomping) return;
        var duckPreview = (DuckPreviewCooking)duckChooser.GetDuckPreview(duck);
        SFX.PlayClip(chompSound);
        duckPreview.Chomp(() =>
        {
            duck.attributes.AddSleepiness(food.hungerRestored);
            duck.attributes.AddHunger(food.hungerRestored);
            // The xp gain is capped so energy xp never goes past the amount MaxEnergyXp returns
            // for the duck. For example, with a cap of 100, current xp 90 and a meal worth 25, xp
            // is min(100 - 90, 25) = 10.
            var xpToLevel = DuckChooser.MaxEnergyXp(duck, duckPreview.dataFinder);
            var previousLevel = duck.stats.energy.level;
            var xp = Mathf.Min(xpToLevel - duck.stats.energy.xp, food.xpGained);
            duck.stats.energy.xp += xp;
            // An ultra seed adds the same capped amount to the six other stats.
            if (food.isUltraSeed)
            {
                duck.stats.running.xp += xp;
                duck.stats.swimming.xp += xp;
                duck.stats.flying.xp += xp;
                duck.stats.climbing.xp += xp;
                duck.stats.jumping.xp += xp;
                duck.stats.balancing.xp += xp;
            }
            // The level sound plays if the energy level reads higher than before the xp was added;
            // otherwise the xp sound plays. Nothing plays when no xp was gained.
            if (xp > 0.01f)
            {
                SFX.PlayClip(duck.stats.energy.level > previousLevel ? levelSound : xpSound);
            }
            Inventory.RemoveItems(food, 1);
        }, () =>
        {
            // When the last unit is eaten, pick mode ends. The chooser is hidden after 0.2 s, the
            // same length as the slide and fade that TogglePick starts.
            if(Inventory.GetCount(food) == 0)
            {
                TogglePick(false);
                Co.Wait(0.2f).Then(() =>
                {
                    duckChooser.gameObject.Deactivate();
                });                
                waitingOnUseInteraction = false;
            }
            duckChooser.UpdateDuckPreviews(food);
        });
    }

    /// <summary>
    /// Equips the selected hat, costume or shoe on the picked duck. The item's previous wearer is
    /// recorded first. Any other item of the same type worn by this duck is cleared, and the item
    /// is written into this duck's appearance. The previous wearer is then stripped, and both
    /// avatars and both chooser previews are refreshed.
    /// </summary>
    public void DuckPicked(Duck duck)
    {
        int previousDuckId = -1;
        if (currentItemSelected.item is Hat)
        {
            previousDuckId = (currentItemSelected.item as Hat).equippedDuckId;
            // Keeps one item of each type per duck. The selected item may be cleared here too, but
            // it is reassigned on the next line.
            Inventory.GetItems<Hat>().ForEach(h =>
            {
                if (h.equippedDuckId == duck.id)
                {
                    h.equippedDuckId = -1;
                }
            });
            (currentItemSelected.item as Hat).equippedDuckId = duck.id;
            duck.appearance.hat = (currentItemSelected.item as Hat);
            MonoBehaviour.print("Setting hat equipped duck ID to " + duck.id);
        }
        if (currentItemSelected.item is Costume)
        {
            previousDuckId = (currentItemSelected.item as Costume).equippedDuckId;
            Inventory.GetItems<Costume>().ForEach(c =>
            {
                if (c.equippedDuckId == duck.id)
                {
                    c.equippedDuckId = -1;
                }
            });
            (currentItemSelected.item as Costume).equippedDuckId = duck.id;
            duck.appearance.costume = (currentItemSelected.item as Costume);
            MonoBehaviour.print("Setting costume equipped duck ID to " + duck.id);
        }
        if (currentItemSelected.item is Shoe)
        {
            previousDuckId = (currentItemSelected.item as Shoe).equippedDuckId;
            Inventory.GetItems<Shoe>().ForEach(s =>
            {
                if (s.equippedDuckId == duck.id)
                {
                    s.equippedDuckId = -1;
                }
            });
            (currentItemSelected.item as Shoe).equippedDuckId = duck.id;
            duck.appearance.shoe = (currentItemSelected.item as Shoe);
            MonoBehaviour.print("Setting shoe equipped duck ID to " + duck.id);
        }
        SFX.PlayClip(equipSound);
        MonoBehaviour.print("You picked " + duck.name);
        ItemLargeDisplay.instance.RefreshUI();
        // Re-equipping on the same duck turns previousDuckId into -1. RemoveItemFromDuck and
        // UpdateAvatar then do nothing, so the removal cannot undo the new equip.
        if(previousDuckId == duck.id)
        {
            previousDuckId = -1;
        }
        if (currentItemSelected.item is Hat || currentItemSelected.item is Costume || currentItemSelected.item is Shoe)
        {
            RemoveItemFromDuck(currentItemSelected.item, previousDuckId);
            this.UpdateAvatar(previousDuckId);
            UpdateAvatar(duck);
        }
        duckChooser.UpdateDuckPreviews(duck.id, currentItemSelected.item, currentItemSelected.image.material);
        // The previous wearer's preview is updated with a null material.
        duckChooser.UpdateDuckPreviews(previousDuckId, currentItemSelected.item, null);
    }

    /// <summary>
    /// Negative ids mean no duck and are ignored. In the flock scene the duck comes from its AI; in
    /// the overworld only the main duck can be updated.
    /// </summary>
    private void UpdateAvatar(int duckId)
    {
        if (duckId < 0)
        {
            return;
        }
        if (TheFlockManager.instance)
        {
            UpdateAvatar(TheFlockManager.instance.duckAIs.Find(x => x.GetDuck().id == duckId).GetDuck());
        }
        else if(OverworldMainDuck.instance)
        {
            if(SaveData.profile.mainDuck.id == duckId)
            {
                UpdateAvatar(SaveData.profile.mainDuck);
            }
        }
    }

    /// <summary>
    /// Finds the avatar for the duck: the flock AI's Avatar in the flock scene, or the overworld
    /// avatar when the duck is the main duck. Any other duck has no avatar here and is skipped.
    /// </summary>
    private static void UpdateAvatar(Duck duck)
    {
        Avatar avatar = null;
        if (TheFlockManager.instance)
        {
            avatar = TheFlockManager.instance.duckAIs.Find(x => x.GetDuck().id == duck.id).GetComponentInChildren<Avatar>(true);
        }
        else if(OverworldMainDuck.instance)
        {
            if (SaveData.profile.mainDuck.id == duck.id)
            {
                avatar = OverworldMainDuck.instance.avatar;
            }
        }
        if(avatar != null)
        {
            UpdateDuckAppearance(duck, avatar, true);
        }
    }

    /// <summary>
    /// Applies the saved appearance, then plays Happy or Upset. The only call shown passes true.
    /// </summary>
    private static void UpdateDuckAppearance(Duck duck, Avatar avatar, bool equippedItem)
    {
        avatar.SetAppearance(duck.appearance);
        if (equippedItem)
        {
            avatar.Happy();
        }
        else
        {
            avatar.Upset();
        }
    }

    /// <summary>
    /// Entering pick mode focuses the first duck button and swaps the use button for a cancel
    /// button. Leaving it focuses the use button and restores that button.
    /// </summary>
    private void TogglePick(bool value)
    {
        if (value)
        {
            duckChooser.content.GetComponentInChildren<ButtonMivoza>().Select();
        }
        else
        {
            useButton.Select();
        }
        if (value)
        {
            itemLargeDisplay.SwitchToCancelButton();
           
            // Over 0.2 s with in-out easing, the inventory slides from x 0 to -680 and fades from
            // 1 to 0.25 alpha, while the chooser fades in from 0 to 1. The branch below runs the
            // same animation in reverse.
            Co.Animate(0.2f, f =>
            {
                container.SetLocalPosX(f.Lerp(0f, -680f));
                GetComponentInChildren<CanvasGroup>().alpha = f.Lerp(1f, 0.25f);
                duckChooser.GetComponent<CanvasGroup>().alpha = f.Lerp(0f, 1f);
            }, Co.Ease.InOut);
        }
        else
        {
            itemLargeDisplay.RefreshUseButton();
            Co.Animate(0.2f, f =>
            {
                container.SetLocalPosX(f.Lerp(-680f, 0f));
                GetComponentInChildren<CanvasGroup>().alpha = f.Lerp(0.25f, 1f);
                duckChooser.GetComponent<CanvasGroup>().alpha = f.Lerp(1f, 0f);
            }, Co.Ease.InOut);
        }
    }

    /// <summary>
    /// Returns true when a material will be built for a hat, costume or shoe; the callback then
    /// runs later, once its textures are in. For other items it returns false and the callback is
    /// never called.
    /// </summary>
    public static bool TryCreateInventoryItemMaterial(InventoryItem item, Action<Material> then)
    {
        if (item is Hat)
        {
            CreateHatMaterial(item, then);
            return true;
        }
        if (item is Costume)
        {
            CreateCostumeMaterial(item, then);
            return true;
        }
        if (item is Shoe)
        {
            CreateShoeMaterial(item, then);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the shoe icon material. All five layers share one transform, scale (0.7, 1) × 1.1 =
    /// (0.77, 1.1) and offset (0.18, 0), so they stay aligned.
    /// </summary>
    private static void CreateShoeMaterial(InventoryItem item, Action<Material> then)
    {
        Material newMaterial = new Material(Shader.Find("Sprite/Shoe Icon UI"));
        Shoe shoe = (Shoe)item;
        newMaterial.SetTextureScale("_FrontFoot", new Vector2(0.7f, 1f) * 1.1f);
        newMaterial.SetTextureOffset("_FrontFoot", new Vector2(0.18f, 0f));
        newMaterial.SetTextureScale("_FrontFootColourMask", new Vector2(0.7f, 1f) * 1.1f);
        newMaterial.SetTextureOffset("_FrontFootColourMask", new Vector2(0.18f, 0f));
        newMaterial.SetTextureScale("_BackFoot", new Vector2(0.7f, 1f) * 1.1f);
        newMaterial.SetTextureOffset("_BackFoot", new Vector2(0.18f, 0f));
        newMaterial.SetTextureScale("_BackFootColourMask", new Vector2(0.7f, 1f) * 1.1f);
        newMaterial.SetTextureOffset("_BackFootColourMask", new Vector2(0.18f, 0f));
        newMaterial.SetTextureScale("_MannequinFeet", new Vector2(0.7f, 1f) * 1.1f);
        newMaterial.SetTextureOffset("_MannequinFeet", new Vector2(0.18f, 0f));
        // Each texture callback adds one to loadedCount. Waiting for more than 4 means the
        // callback fires only after all five textures are set.
        int loadedCount = 0;
        shoe.GetFrontShoeFrontTexture(delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_FrontFoot", texture2D);
            loadedCount++;
        });
        shoe.GetFrontShoeFrontMaskTexture(delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_FrontFootColourMask", texture2D);
            loadedCount++;
        });
        shoe.GetBackShoeFrontTexture(delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_BackFoot", texture2D);
            loadedCount++;
        });
        shoe.GetBackShoeFrontMaskTexture(delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_BackFootColourMask", texture2D);
            loadedCount++;
        });
        GraphicsCache.GetTextureNotInGroup("MannequinShoeFront", delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_MannequinFeet", texture2D);
            loadedCount++;
        });
        newMaterial.SetColor("_Color", shoe.colour);
        Co.WaitUntil(() =>loadedCount > 4 ).Then(() =>
        {
            then?.Invoke(newMaterial);
        }); 
    }

    /// <summary>
    /// Builds the costume icon material. The body layers use scale (0.81, 1) and offset (0.16, 0);
    /// the wing layers use scale (1.51, 1.3) and offset (0.15, -0.1).
    /// </summary>
    private static void CreateCostumeMaterial(InventoryItem item, Action<Material> then)
    {
        Material newMaterial = new Material(Shader.Find("Sprite/Costume Icon UI"));
        Costume costume = item as Costume;
        newMaterial.SetTextureScale("_Costume", new Vector2(0.81f, 1f));
        newMaterial.SetTextureOffset("_Costume", new Vector2(0.16f, 0f));
        newMaterial.SetTextureScale("_CostumeColourMask", new Vector2(0.81f, 1f));
        newMaterial.SetTextureOffset("_CostumeColourMask", new Vector2(0.16f, 0f));
        newMaterial.SetTextureScale("_MannequinBody", new Vector2(0.81f, 1f));
        newMaterial.SetTextureOffset("_MannequinBody", new Vector2(0.16f, 0f));
        newMaterial.SetTextureScale("_Wing", new Vector2(1.51f, 1.3f));
        newMaterial.SetTextureOffset("_Wing", new Vector2(0.15f, -0.1f));
        newMaterial.SetTextureScale("_WingColourMask", new Vector2(1.51f, 1.3f));
        newMaterial.SetTextureOffset("_WingColourMask", new Vector2(0.15f, -0.1f));
        newMaterial.SetTextureScale("_MannequinWing", new Vector2(1.51f, 1.3f));
        newMaterial.SetTextureOffset("_MannequinWing", new Vector2(0.15f, -0.1f));
        // A custom costume uses its custom tint and shows the custom texture at full opacity. A
        // plain costume uses its colour, with the custom layer at opacity 0.
        newMaterial.SetColor("_Color", (costume.isCustom ? costume.customTextureColour : costume.colour));
        newMaterial.SetFloat("_CustomTextureOpacity", (costume.isCustom ? 1f : 0f));
        if (costume.isCustom)
        {
            Texture2D customTexture = new Texture2D(1, 1);
            try
            {
                // The custom image is read from persistentDataPath as TShirtFront plus the texture
                // id plus .png. If reading it throws, a single white pixel stands in, so the
                // material still gets a texture.
                customTexture.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/TShirtFront" + costume.customTextureId + ".png"));
            }
            catch
            {
                customTexture.SetPixel(0, 0, Color.white);
                customTexture.Apply();
            }
            newMaterial.SetTexture("_CustomTexture", customTexture);
            newMaterial.SetTextureOffset("_CustomTexture", new Vector2(-0.11f, -0.075f));
        }
        int loadedCount = 0;
        costume.GetFrontTexture(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_Costume", texture2D);
            loadedCount++;
        });
        costume.GetFrontTextureMask(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_CostumeColourMask", texture2D);
            loadedCount++;
        });
        costume.GetWingFrontTexture(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_Wing", texture2D);
            loadedCount++;
        });
        costume.GetWingFrontTextureMask(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_WingColourMask", texture2D);
            loadedCount++;
        });
        GraphicsCache.GetTextureNotInGroup("MannequinCostumeFront", delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_MannequinBody", texture2D);
            loadedCount++;
        });
        GraphicsCache.GetTextureNotInGroup("MannequinWingFront", delegate (Texture2D texture2D)
        {
            newMaterial.SetTexture("_MannequinWing", texture2D);
            loadedCount++;
        });
        // Six textures load here, so the callback waits until loadedCount passes 5.
        Co.WaitUntil(() => loadedCount > 5).Then(() =>
        {
            then(newMaterial);
        });
    }

    /// <summary>
    /// Builds the hat icon material from the hat, its colour mask and the mannequin texture, tinted
    /// with the hat colour. The callback waits until all three textures are set.
    /// </summary>
    private static void CreateHatMaterial(InventoryItem item, Action<Material> then)
    {
        Material newMaterial = new Material(Shader.Find("Sprite/Hat Icon UI"));
        Hat hat = (Hat)item;
        int loadedCount = 0;
        hat.GetFrontTexture(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_Hat", texture2D);
            loadedCount++;
        });
        hat.GetFrontTextureMask(delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_ColourMask", texture2D);
            loadedCount++;
        });
        GraphicsCache.GetTextureNotInGroup("MannequinHatFront", delegate(Texture2D texture2D)
        {
            newMaterial.SetTexture("_Mannequin", texture2D);
            loadedCount++;
        });
        newMaterial.SetColor("_Color", hat.colour);
        Co.WaitUntil(() => loadedCount > 2).Then(delegate
        {
            then?.Invoke(newMaterial);
        });
    }

    /// <summary>
    /// Hands the item to the tabs manager, which InventoryUI.Show calls after UpdateUI when it has
    /// a focus item.
    /// </summary>
    public void SelectItem(InventoryItem focusItem)
    {
        inventoryTabsManager.focusItem = focusItem;
    }
}
