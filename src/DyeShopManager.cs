/*
 * Runs a clothing dye shop scene: Start loads the shop's dialogue JSON, wires the buttons and
 * calls PopulateShop, and Update animates the shopkeeper, cross-fades the day/night backgrounds
 * and recomputes button states from the shared busy flag and current selection. The player picks
 * an item through the inventory panel (SelectItem), then a colour (SelectColourOption), and
 * Purchase spends 30 coins to swap the item for a recoloured copy. ShowDialogue drives the speech
 * bubble, voice clip, chameleon tint and talking flag, and holds busy until each line ends.
 * ExitShop plays a farewell line and loads "The Flock".
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Mivoza;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;
using TextStyle = Dialogue.TextStyle;
using static SaveData;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Screen = UnityEngine.Screen;
using static Mivoza.Co;

public class DyeShopManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a shop voice line type with the tint the chameleon renderers fade to while that line
    /// plays; TransitionChameleonColour needs an entry for every type it is asked for.
    /// </summary>
    [System.Serializable]
    public struct ChameleonColour
    {
        public ShopVoiceClipType voiceClipType;
        public Color colour;
    }
    /// <summary>
    /// The numeric values index voiceClips directly in ShowDialogue, so voiceClips must be ordered
    /// Entry, Purchase, KeepLooking, Exit.
    /// </summary>
    public enum ShopVoiceClipType
    {
        Entry,
        Purchase,
        KeepLooking,
        Exit
    }

    public GameObject shopkeeper;
    public GameObject counter;
    public GameObject dialogueBubble;
    public Image shopkeeperOpenEyes;
    public Image shopkeeperBlinkingEyes;
    public Image shopkeeperOpenMouth;
    public ButtonMivoza[] colourOptions;
    public CanvasGroup controlsCanvasGroup;
    public TextMeshProUGUI coinCount;
    public ButtonMivoza buyButton;
    public ButtonMivoza exitButton;
    public Sprite exitButtonCondensedSprite;
    public TextMeshProUGUI selectedItemName;
    public RawImage selectedItemImage;
    public GameObject noItemSelected;
    public ButtonMivoza selectClothesButton;
    public AudioClip cashRegisterSound;
    public InventoryUIManager inventoryPanel;
    public SpriteRenderer backgroundDay;
    public SpriteRenderer backgroundNight;
    public Image[] chameleonRenderers;
    public ChameleonColour[] chameleonColours;
    public AudioClip splat;
    public Color duskDawnBackgroundTint = Mivoza.ExtensionMethods.HexToColor(default, "FFE09F");
    [Header("Shop Details")]
    public string shopName;
    public string shopkeeperName;
    public Color dialogueHighlightColour;
    public VoiceClip[] voiceClips;

    /// <summary>
    /// Below 1000 pixels wide, PopulateShop enlarges the scene and swaps the exit button to its
    /// condensed sprite.
    /// </summary>
    private bool isSmallScreen => Screen.width < 1000;
    private TextMeshProUGUI dialogueBubbleName;
    private Shops.ShopDialogues shopDialogues;
    /// <summary>
    /// Set during dialogue, the inventory pop-in and the purchase sequence; Update disables every
    /// control and the Cancel key while it is true.
    /// </summary>
    private bool busy;

    // Animation
    private float timeSinceLastBlink;
    private float timeToNextBlink;
    private bool _talking;
    /// <summary>
    /// Clearing the flag also closes the mouth, so the shopkeeper never stops talking mid-open;
    /// Update only toggles the mouth while this is true.
    /// </summary>
    private bool talking
    {
        get => _talking;
        set
        {
            _talking = value;
            if (!value)
                shopkeeperOpenMouth.enabled = false;
        }
    }
    private float timeSinceLastMouthChange;
    private float timeToNextMouthChange;
    private Routine shopkeeperTalkingCoroutine;

    // Customization
    private TimeManager.DayPart currentDayPart;
    private EquippableItem selectedItem;
    /// <summary>
    /// -1 means no colour chosen; Update keeps Buy disabled until it is 0 or more. Otherwise it
    /// holds a palette index, not a button index.
    /// </summary>
    private int selectedColourIndex;

    private void Start()
    {
        // -1 marks an unset seed; Random.Range with ints excludes the upper bound, so the stored
        // seed is 0 to 99999.
        if (SaveData.profile.shopStockRandomSeed == -1)
            SaveData.profile.shopStockRandomSeed = Random.Range(0, 100000);
        TimeManager.instance.pauseVisuals = true;
        // Spaces are stripped from the shop name to build the path, e.g. "Dye Shop" loads
        // "Dialogue/Shops/DyeShop".
        var shopDialoguesJson = ResourcesCache.LoadTextAsset("Dialogue/Shops/" + shopName.Replace(" ", ""));
        shopDialogues = JsonUtility.FromJson<Shops.ShopDialogues>(shopDialoguesJson.text);

        // Animate Shopkeeper
        shopkeeperOpenEyes.enabled = true;
        shopkeeperBlinkingEyes.enabled = false;
        shopkeeperOpenMouth.enabled = false;
        timeToNextBlink = Random.Range(2f, 5f);
        timeToNextMouthChange = Random.Range(0.05f, 0.15f);

        // Customization
        for (var i = 0; i < colourOptions.Length; i++)
        {
            // A C# for-loop variable is shared across iterations, so without this copy every
            // listener would pass the final value of i.
            var i1 = i;
            colourOptions[i].onClick.AddListener(() => SelectColourOption(i1));
        }
        buyButton.onClick.AddListener(Purchase);
        inventoryPanel.gameObject.SetActive(false);
        selectedItemName.enabled = false;
        selectedItemImage.enabled = false;
        selectClothesButton.onClick.AddListener(OpenInventory);
        
        // Cached so Update can detect a change of day part and start the background fade only once
        // per change.
        currentDayPart = TimeManager.instance.currentTime;

        PopulateShop();
    }

    protected virtual void Update()
    {
        // ExitShop makes the controls non-interactable, so this can fire only once per visit.
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && !busy && controlsCanvasGroup.interactable)
            ExitShop();

        controlsCanvasGroup.alpha = controlsCanvasGroup.interactable ? 1 : .5f;

        // Shopkeeper animation
        if (timeSinceLastBlink >= timeToNextBlink)
        {
            timeSinceLastBlink = 0;
            timeToNextBlink = Random.Range(2f, 5f);
            shopkeeperOpenEyes.enabled = false;
            shopkeeperBlinkingEyes.enabled = true;
            Wait(0.2f).Then(() =>
            {
                shopkeeperBlinkingEyes.enabled = false;
                shopkeeperOpenEyes.enabled = true;
            });
        }
        
        timeSinceLastBlink += Time.deltaTime;

        if (talking)
        {
            // While talking the mouth toggles every 0.05 to 0.15 seconds, giving a random flap
            // rhythm.
            if (timeSinceLastMouthChange > timeToNextMouthChange)
            {
                timeSinceLastMouthChange = 0;
                timeToNextMouthChange = Random.Range(0.05f, 0.15f);
                shopkeeperOpenMouth.enabled = !shopkeeperOpenMouth.enabled;
            }
            
            timeSinceLastMouthChange += Time.deltaTime;
        }

        // Background day/night

        if (TimeManager.instance.currentTime != currentDayPart)
        {
            currentDayPart = TimeManager.instance.currentTime;
            var oldDayBackgroundColour = backgroundDay.color;
            var oldNightBackgroundColour = backgroundNight.color;
            // Day shows the day background fully, Night hides it, and any other part tints it with
            // duskDawnBackgroundTint; the night layer is only visible at Night.
            var newDayBackgroundColour = currentDayPart switch
            {
                TimeManager.DayPart.Day => Color.white,
                TimeManager.DayPart.Night => Color.clear,
                _ => duskDawnBackgroundTint
            };
            var newNightBackgroundColour = currentDayPart switch
            {
                TimeManager.DayPart.Night => Color.white,
                _ => Color.clear
            };

            Debug.Log("changing day/night");
            // Lerps from the colours at the moment of change, so a fade that starts mid-fade
            // continues from where it was.
            Animate(5, f =>
            {
                backgroundDay.color = Color.Lerp(oldDayBackgroundColour, newDayBackgroundColour, f);
                backgroundNight.color = Color.Lerp(oldNightBackgroundColour, newNightBackgroundColour, f);
            });
        }

        // Update button states

        buyButton.interactable = selectedItem != null && selectedColourIndex >= 0 && !busy;
        exitButton.interactable = !busy;
        selectClothesButton.interactable = !busy;
        colourOptions.ForEach(button => button.interactable = !busy && selectedItem != null);
    }

    /// <summary>
    /// Restores visual updates paused in Start when the shop scene is torn down.
    /// </summary>
    private void OnDestroy() =>	
        TimeManager.instance.pauseVisuals = false;	

    protected virtual void PopulateShop()
    {
        // The entry line waits one second before being shown.
        Wait(1).Then(() => ShowDialogue(shopDialogues.entry, ShopVoiceClipType.Entry));
        coinCount.text = $"<sprite=8>{SaveData.profile.coins}";

        exitButton.onClick.AddListener(ExitShop);

        // Sets the backgrounds directly on entry, using the same mapping as Update, so there is no
        // fade on the first frame.
        backgroundNight.color = TimeManager.instance.currentTime == TimeManager.DayPart.Night ? Color.white : Color.clear;
        backgroundDay.color = TimeManager.instance.currentTime switch
        {
            TimeManager.DayPart.Day => Color.white,
            TimeManager.DayPart.Night => Color.clear,
            _ => duskDawnBackgroundTint
        };

        if (isSmallScreen)
        {
            counter.transform.SetScaleXYZ(1.3f);
            shopkeeper.transform.SetScaleXYZ(1.5f);
            coinCount.transform.parent.SetScaleXYZ(1.3f);
            exitButton.GetComponent<Image>().sprite = exitButtonCondensedSprite;
            exitButton.GetComponent<Image>().SetNativeSize();
            exitButton.GetComponentInChildren<TextMeshProUGUI>().text = " <sprite=4>";
        }

        // Clearing selectedItem before ResetColourOptions matters: with no item, no palette slot
        // is skipped and all five grey swatches fill the first five buttons.
        selectedItem = null;
        selectedColourIndex = -1;
        ResetColourOptions();
        buyButton.interactable = false;
    }

    /// <summary>
    /// Fades every chameleon renderer from the first renderer's current colour to the colour for
    /// voiceClipType over an animation of length 1; First throws if chameleonColours has no entry
    /// for that type. It also overrides the dialogue highlight colour.
    /// </summary>
    private void TransitionChameleonColour(ShopVoiceClipType voiceClipType = ShopVoiceClipType.Entry)
    {
        var startColour = chameleonRenderers[0].color;
        var targetColour = chameleonColours.First(col => col.voiceClipType == voiceClipType).colour;
        Dialogue.speakerHighlightColour = targetColour;
        Animate(1, f =>
        {
            chameleonRenderers.ForEach(r => r.color = f.Lerp(startColour, targetColour));
        });
    }

    /// <summary>
    /// Called with the item chosen in the inventory. Resetting selectedColourIndex to -1 keeps Buy
    /// disabled until a new colour is picked, and the preview image pops from 0.8 to full scale
    /// once its material is ready.
    /// </summary>
    public void SelectItem(EquippableItem item)
    {
        selectedItem = item;
        selectedColourIndex = -1;
        noItemSelected.SetActive(false);
        selectedItemName.enabled = true;
        selectedItemName.text = item.GetName();
        InventoryUIManager.TryCreateInventoryItemMaterial(item, material =>
        {
            selectedItemImage.enabled = true;
            selectedItemImage.material = material;
            Animate(.3f, f => selectedItemImage.transform.SetScaleXY(f.Lerp(.8f, 1)), Ease.OutElastic);
        });

        // Find colour palette for selected item, passing all colours to UpdateColourOptions
        var palette = item switch
        {
            Costume => ColourPalette.Palette.CostumeColours,
            Hat => ColourPalette.Palette.HatColours,
            _ => ColourPalette.Palette.ShoeColours
        };
        UpdateColourOptions(MultiColourPalette.GetAllColours(palette, item.id));
    }

    /// <summary>
    /// Fills the buttons from up to six palette slots, skipping the slot equal to the selected
    /// item's current colourId so its existing colour is not offered; j advances only when a button
    /// is filled. E.g. colourId 2 with six colours puts slots 0,1,3,4,5 on buttons 0 to 4.
    /// </summary>
    private void UpdateColourOptions(Color[] colours)
    {
        int j = 0;
        
        for (var i = 0; i < 6; i++)
        {
            if (selectedItem != null && i == selectedItem.colourId)
                continue;
            
            if (i < colours.Length)
            {
                // Tints the third Image found on the button, counting the button's own Image.
                colourOptions[j].GetComponentsInChildren<Image>()[2].color = colours[i];
                ++j;
            }
        }
    }

    private void ResetColourOptions() =>
        UpdateColourOptions(new[]
        {
            Color.grey.WithAlpha(0.7f), 
            Color.grey.WithAlpha(0.7f), 
            Color.grey.WithAlpha(0.7f), 
            Color.grey.WithAlpha(0.7f), 
            Color.grey.WithAlpha(0.7f)
        });

    /// <summary>
    /// Ends any dialogue, refreshes the grid on the All tab and pops the panel from 0.8 to 0.95
    /// scale; busy blocks input until the pop finishes and navigation is rewired.
    /// </summary>
    private void OpenInventory()
    {
        if (inventoryPanel.gameObject.activeSelf) return;
        Dialogue.EndImmediately();
        inventoryPanel.inventoryTabsManager.HardRefreshGridView(InventoryTabsManager.InventoryUITab.All);
        inventoryPanel.transform.SetScaleXY(0.8f);
        inventoryPanel.gameObject.SetActive(true);
        busy = true;
        Animate(0.2f, f => inventoryPanel.transform.SetScaleXY(f.Lerp(0.8f, 0.95f)), Ease.OutElastic)
            .Then(() =>
            {
                UpdateSelectableTargets();
                busy = false;
            });
    }

    private void CloseInventory()
    {
        if (!inventoryPanel.gameObject.activeSelf) return;
        UpdateSelectableTargets();
        // Shrinks from 0.95 to zero scale, then deactivates the panel; returns early if it is
        // already hidden.
        Animate(0.2f, f => inventoryPanel.transform.SetScaleXY((1 - f) * 0.95f), Ease.Out)
            .Then(() => inventoryPanel.gameObject.SetActive(false));
    }

    /// <summary>
    /// Plays a splat at a random pitch and previews the chosen colour without changing the selected
    /// item.
    /// </summary>
    private void SelectColourOption(int optionIndex)
    {
        if (selectedItem == null || colourOptions.Length < optionIndex)
        {
            Debug.LogWarning("Trying to update colour with selected item (if any) doesn't have that many colours!");
            return;
        }
        
        SFX.PlayClip(splat).pitch = Random.Range(0.9f, 1.1f);
        
        // Converts the button index back to a palette index, undoing the skip in
        // UpdateColourOptions: with colourId 2, button 2 maps to palette slot 3, while button 1
        // stays 1.
        if (optionIndex >= selectedItem.colourId)
            optionIndex++;
        
        selectedColourIndex = optionIndex;
        
        // A fresh item with the same id is built for the preview, so selectedItem keeps its
        // current colourId until Purchase.
        var item = selectedItem switch
        {
            Costume c => new Costume(selectedItem.id) as EquippableItem,
            Hat => new Hat(selectedItem.id),
            _ => new Shoe(selectedItem.id)
        };

        item.colourId = optionIndex;
        InventoryUIManager.TryCreateInventoryItemMaterial(item, material =>
        {
            selectedItemImage.enabled = true;
            selectedItemImage.material = material;
            Animate(.3f, f => selectedItemImage.transform.SetScaleXY(f.Lerp(.8f, 1)), Ease.OutElastic);
        });
    }

    /// <summary>
    /// Needs at least 30 coins and a colour different from the current one. The old item is removed
    /// and the same object is re-added with its new colourId, then the selection is cleared and the
    /// purchase line plays.
    /// </summary>
    private void Purchase()
    {
        if (busy || selectedItem.colourId == selectedColourIndex || profile.coins < 30)
            return;

        SFX.PlayClip(cashRegisterSound);
        profile.dyedItem = true;
        AddCoins(-30);
        coinCount.text = $"<sprite=8>{SaveData.profile.coins}";
        Inventory.RemoveItems(selectedItem);
        selectedItem.colourId = selectedColourIndex;
        Inventory.AddItem(selectedItem);
        CloseInventory();
        busy = true;

        Wait(.5f).Then(() => ShowDialogue(shopDialogues.purchase, ShopVoiceClipType.Purchase));
        selectedItem = null;
        selectedColourIndex = -1;
        buyButton.interactable = false;
        exitButton.interactable = false;
        noItemSelected.SetActive(true);
        selectedItemName.enabled = false;
        selectedItemImage.enabled = false;
        selectClothesButton.interactable = false;
        ResetColourOptions();

        // Waits for the purchase line to start and finish talking, pauses 2.5 seconds, plays the
        // keep-looking line, then after one more second unlocks the controls.
        WaitUntil(() => talking).WaitUntil(() => !talking)
            .Wait(2.5f).Then(() => ShowDialogue(shopDialogues.keepLooking, ShopVoiceClipType.KeepLooking))
            .Wait(1)
            .Then(() =>
            {
                busy = false;
                exitButton.interactable = true;
                selectClothesButton.interactable = true;
                selectClothesButton.Select();
            });
        
    }
    
    /// <summary>
    /// Shows one shopkeeper line, plays the matching voice clip and fades the chameleon to the
    /// matching tint; busy is held until the line has scrolled and lingered two seconds.
    /// </summary>
    private void ShowDialogue(string dialogue, ShopVoiceClipType type = ShopVoiceClipType.Entry)
    {
        dialogueBubble.SetActive(false);
        Dialogue.SetName(shopkeeperName);
        Dialogue.speakerHighlightColour = dialogueHighlightColour;
        voiceClips[(int)type].Play();
        // Stops the previous talking chain so an earlier line cannot clear talking or busy in the
        // middle of this one.
        shopkeeperTalkingCoroutine?.Stop();
        busy = true;
        // Runs after the highlight assignment above, so the speaker highlight ends up as the
        // chameleon colour for this line type.
        TransitionChameleonColour(type);
        // The bubble's screen position is converted to a viewport point and shifted by 0.5 so the
        // position is relative to the screen centre.
        Dialogue.ShowSimple(dialogue, CameraFinder.main.ScreenToViewportPoint(dialogueBubble.transform.position) - Vector3.one * .5f,
            700, textStyle: TextStyle.Normal);

        // Animating talking
        shopkeeperTalkingCoroutine = Wait(.4f)
            .WaitUntil(() => Dialogue.IsTextScrolling()).Then(() => talking = true)
            .WaitUntil(() => !Dialogue.IsTextScrolling()).Then(() => talking = false)
            .Wait(2)
            .Then(() =>
            {
                Dialogue.EndImmediately(false, true);
                busy = false;
                selectClothesButton.Select();
            })
            .If(() => type == ShopVoiceClipType.KeepLooking)
            .Wait(2)
            .Then(() => TransitionChameleonColour());
    }
    
    /// <summary>
    /// Locks the controls and closes the inventory, then plays the exit line, waits for the talking
    /// to end, clears the dialogue and loads "The Flock".
    /// </summary>
    private void ExitShop()
    {
        controlsCanvasGroup.interactable = false;
        busy = true;
        CloseInventory();

        Wait(.3f).Then(() => ShowDialogue(shopDialogues.exit, ShopVoiceClipType.Exit))
            .Wait(.5f).WaitUntil(() => !talking)
            .Wait(1.5f).Then(Dialogue.EndImmediately)
            .Wait(.3f).Then(() => Transition.ToScene("The Flock"));
    }

    /// <summary>
    /// Rewires explicit controller navigation between the shop buttons and the inventory; needs at
    /// least five colour buttons and one inventory tab while the panel is open.
    /// </summary>
    private void UpdateSelectableTargets()
    {
        if (inventoryPanel.gameObject.activeSelf)
        {
            // Set up custom selection paths for inventory hierarchy
            buyButton.SetSelectOnUp(colourOptions[2]);
            exitButton.SetSelectOnUp(colourOptions[4]);
            buyButton.SetSelectOnLeft(inventoryPanel.inventoryTabsManager.sortingDropdown.buttonMivoza);
            colourOptions[0].SetSelectOnLeft(inventoryPanel.inventoryTabsManager.sortingDropdown.buttonMivoza);
            inventoryPanel.inventoryTabsManager.sortingDropdown.buttonMivoza.SetSelectOnRight(colourOptions[0]);
            inventoryPanel.inventoryTabsManager.tabs[0].transform.GetComponentInChildren<ButtonMivoza>().Select();
        }
        else
        {
            buyButton.SetSelectOnUp(selectClothesButton);
            exitButton.SetSelectOnUp(selectClothesButton);
            selectClothesButton.Select();
        }
    }
}
