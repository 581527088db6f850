/*
 * Runs the salon shop screen, where the player picks one flock duck and previews and buys new
 * hair, body colour and eyes for it. Start fixes which item ids the building level unlocks and
 * builds the shop data. PopulateShop wires every button and shows the first flock duck. From then
 * on, picks in the item panel change a live preview avatar, each slot's clear button takes its
 * pick back out, and Purchase writes the previewed appearance into save data. The shared busy flag
 * is raised by every animated open, close or purchase. Update and the early returns of each toggle
 * read it, so two transitions never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Object = UnityEngine.Object;
using Mivoza;

namespace Shops
{
    /// <summary>
    /// Salon shop built on the generic shop base with SalonItem as its item type. It keeps three
    /// independent picks (hair, body colour, eyes) plus an optional eye colour, and shows their
    /// combined effect on a preview avatar before any coins are spent.
    /// </summary>
    public class SalonManager : ShopManager<SalonItem>
    {
        /// <summary>
        /// Set in Start, so it points at whichever salon manager started most recently.
        /// </summary>
        public static SalonManager instance;

        [Header("Specific")]
        public GameObject itemSelectionPanel;
        public GameObject itemSelectionPanelContentContainer;
        public Image itemSelectionPanelFade;
        public Image itemSelectionPanelScrollbar;
        public Button duckSelectButton;
        public TextMeshProUGUI selectedDuckName;
        public GameObject duckChooserParent;
        public Image duckChooserBlur;
        public GameObject duckPreviewWindow;
        public Avatar duckPreviewAvatar;
        public Avatar selectedEyesPreviewAvatar;
        public GameObject hairButtonObject;
        public GameObject hairButtonHighlight;
        public GameObject colourButtonObject;
        public GameObject colourButtonHighlight;
        public GameObject eyesButtonObject;
        public GameObject eyesButtonHighlight;
        public Button buyButton;
        public GameObject itemIconPrefab;
        public Sprite itemTypeButtonEmpty;
        public Sprite itemTypeButtonOccupied;
        public GameObject eyeColourSubWindow;
        public ButtonMivoza eyeColourSubWindowCloseButton;
        public Image eyeColourSubWindowBlur;
        public GameObject eyeColourSubWindowColourGrid;

        /// <summary>
        /// Hair and eye ids the current building level unlocks, made by adding whole tier lists in
        /// Start.
        /// </summary>
        List<int> availableItemIds;
        /// <summary>
        /// Body colour ids the current building level unlocks. Colour ids are spread across tiers
        /// by their remainder mod 4 rather than by tier lists; see Start.
        /// </summary>
        List<int> availableColourItemIds;
        /// <summary>
        /// Built once in Start and handed back by GetShopData; SetShopData replaces it.
        /// </summary>
        private ShopData<SalonItem> cachedShopData;

        private RawImage selectedHairIconImage;
        private RawImage selectedColourIconImage;
        private RawImage selectedEyesIconImage;

        private Button hairButton;
        private Button colourButton;
        private Button eyesButton;

        private Button hairClearButton;
        private Button colourClearButton;
        private Button eyesClearButton;

        private ItemType selectedItemType;
        private Duck selectedDuck;
        /// <summary>
        /// Baseline look of the selected duck with its hat id forced to -1. Clearing a slot
        /// rebuilds the preview from this baseline, and the item panel uses it to skip items the
        /// duck already wears.
        /// </summary>
        private Duck.Appearance selectedDuckOldAppearance;
        private Hair selectedHair;
        private SalonColour selectedSalonColour;
        private Eye selectedEyes;
        private DuckChooser duckChooser = null;

        /// <summary>
        /// Local Y of the item panel as laid out in the scene. Every slide in or out is an offset
        /// from this value, so it must be read before the first animation moves the panel.
        /// </summary>
        private float itemSelectionPanelDefaultY;

        public enum ItemType
        {
            None,
            Hair,
            Colour,
            Eyes
        }

        /// <summary>
        /// Colour blocks of the eye colour grid in child order. A block's index in this list is the
        /// eye colour id it stands for.
        /// </summary>
        List<Image> eyeColourGridBlocks;

        protected override void Start()
        {
            instance = this;

            // Each slot object holds the icon RawImage, the main Button and a second Button used
            // to clear the slot.
            selectedHairIconImage = hairButtonObject.GetComponentInChildren<RawImage>();
            selectedColourIconImage = colourButtonObject.GetComponentInChildren<RawImage>();
            selectedEyesIconImage = eyesButtonObject.GetComponentInChildren<RawImage>();
            hairButton = hairButtonObject.GetComponentInChildren<Button>();
            colourButton = colourButtonObject.GetComponentInChildren<Button>();
            eyesButton = eyesButtonObject.GetComponentInChildren<Button>();
            // Index 1 takes the second Button found under the slot object, so each slot object
            // must contain at least two Buttons, with the main one found first.
            hairClearButton = (hairButtonObject.GetComponentsInChildren<Button>())[1];
            colourClearButton = (colourButtonObject.GetComponentsInChildren<Button>())[1];
            eyesClearButton = (eyesButtonObject.GetComponentsInChildren<Button>())[1];

            // Each higher level adds its tier to the lower ones. At level 3, for example, the list
            // holds tiers one, two and three.
            int buildingUpgradeLevel = GetBuildingUpgradeLevel();
            availableItemIds = new List<int>(tierOneItemIds);
            if (buildingUpgradeLevel >= 2) availableItemIds.AddRange(tierTwoItemIds);
            if (buildingUpgradeLevel >= 3) availableItemIds.AddRange(tierThreeItemIds);
            if (buildingUpgradeLevel >= 4) availableItemIds.AddRange(tierFourItemIds);

            availableColourItemIds = new List<int>();
            int[] twoToFour = new int[] { 0, 1, 2, 3, 4, 5, 6 };
            // Tier one colours are 4*i for i from 0 to 6, giving 0, 4, 8, 12, 16, 20, 24. Level 2
            // adds 1, 5, …, 25, level 3 adds 2, 6, …, 26 and level 4 adds 3, 7, …, 27. Each level
            // adds seven colour ids.
            availableColourItemIds.AddRange(twoToFour.Select(i => 4 * i));
            if (buildingUpgradeLevel >= 2) availableColourItemIds.AddRange(twoToFour.Select(i => 4 * i + 1));
            if (buildingUpgradeLevel >= 3) availableColourItemIds.AddRange(twoToFour.Select(i => 4 * i + 2));
            if (buildingUpgradeLevel >= 4) availableColourItemIds.AddRange(twoToFour.Select(i => 4 * i + 3));

            // Init shop data
            List<ShopData<SalonItem>.ShopDataItem<SalonItem>> tierOneItems = new List<ShopData<SalonItem>.ShopDataItem<SalonItem>>();
            // Every id in a tier yields three shop entries, one Hair, one Eye and one SalonColour,
            // so each tier list is three times the length of its id list.
            tierOneItemIds.ForEach(id =>
            {
                tierOneItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Hair(id)));
                tierOneItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Eye(id)));
                tierOneItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new SalonColour(id)));
            });
            List<ShopData<SalonItem>.ShopDataItem<SalonItem>> tierTwoItems = new List<ShopData<SalonItem>.ShopDataItem<SalonItem>>();
            tierTwoItemIds.ForEach(id =>
            {
                tierTwoItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Hair(id)));
                tierTwoItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Eye(id)));
                tierTwoItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new SalonColour(id)));
            });
            List<ShopData<SalonItem>.ShopDataItem<SalonItem>> tierThreeItems = new List<ShopData<SalonItem>.ShopDataItem<SalonItem>>();
            tierThreeItemIds.ForEach(id =>
            {
                tierThreeItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Hair(id)));
                tierThreeItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Eye(id)));
                tierThreeItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new SalonColour(id)));
            });
            List<ShopData<SalonItem>.ShopDataItem<SalonItem>> tierFourItems = new List<ShopData<SalonItem>.ShopDataItem<SalonItem>>();
            tierFourItemIds.ForEach(id =>
            {
                tierFourItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Hair(id)));
                tierFourItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new Eye(id)));
                tierFourItems.Add(ShopData<SalonItem>.ShopDataItem<SalonItem>.FromItem(new SalonColour(id)));
            });

            cachedShopData = new ShopData<SalonItem>()
            {
                tierOneItems = tierOneItems,
                tierTwoItems = tierTwoItems,
                tierThreeItems = tierThreeItems,
                tierFourItems = tierFourItems
            };

            // Called last, so the available id lists and cachedShopData already exist by the time
            // base startup code runs and calls any overrides.
            base.Start();
        }

        protected override void Update()
        {
            base.Update();

            // Takes the item panel first and the duck chooser second, whichever is active. Only
            // one open panel is checked for outside clicks.
            GameObject openPanel = (new GameObject[] { itemSelectionPanel, duckChooser?.gameObject }).FirstOrDefault(panel => panel != null && panel.activeSelf);
            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && openPanel)
            {
                // The RectTransform rect is local and at layout scale. It is converted to screen
                // space before being tested against the mouse.
                Rect rect = new Rect(openPanel.GetComponent<RectTransform>().rect);

                //Adjust rect to screen scale
                rect = rect
                    .SetMin(rect.min * (Screen.height / 1080f))
                    .SetMax(rect.max * (Screen.height / 1080f));
                // The rect is recentred on the panel's world position so that Contains compares it
                // with the screen-space mouse position. At a 720-pixel-tall screen the size is
                // first scaled by 720/1080, about 0.67.
                rect = rect.SetCenter(rect.center + (Vector2)openPanel.transform.position);

                // A click outside the open panel closes it, but not while a transition is running.
                if (!rect.Contains(Input.mousePosition) && !busy)
                {
                    // The 0.1 second delay followed by a second busy check lets a click that
                    // started a transition (for example on another slot button) claim busy first,
                    // so the outside-click close does not undo it.
                    Co.Wait(0.1f)
                    .If(() => !busy)
                    .Then(() =>
                    {
                        if (itemSelectionPanel.activeSelf)
                        {
                            CloseAllOpenPanelsAndDialogues();
                        }
                        else if (duckChooser != null)
                        {
                            duckChooser.Close();
                        }
                    });
                }
            }

            // The price label on each slot button shows only while that slot has a pick.
            hairButtonObject.GetComponentInChildren<TextMeshProUGUI>().enabled = selectedHair != null;
            colourButtonObject.GetComponentInChildren<TextMeshProUGUI>().enabled = selectedSalonColour != null;
            eyesButtonObject.GetComponentInChildren<TextMeshProUGUI>().enabled = selectedEyes != null;

            // Each icon has its own visibility test: hair by whether a texture is set, colour by
            // whether its tint is clear, and eyes by whether an eye pick exists, since the eye
            // icon's render texture is blanked rather than removed.
            selectedHairIconImage.enabled = selectedHairIconImage.texture != null;
            selectedColourIconImage.enabled = selectedColourIconImage.color != Color.clear;
            selectedEyesIconImage.enabled = selectedEyes != null;

            // Highlights and slot sprites follow the EventSystem selection every frame, so they
            // also track keyboard and gamepad focus.
            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            hairButtonHighlight.SetActive(selectedObject == hairButton.gameObject);
            colourButtonHighlight.SetActive(selectedObject == colourButton.gameObject);
            eyesButtonHighlight.SetActive(selectedObject == eyesButton.gameObject);

            // A slot shows the occupied sprite only while its clear button holds the selection.
            hairButtonObject.GetComponent<Image>().sprite = selectedObject == hairClearButton.gameObject ? itemTypeButtonOccupied : itemTypeButtonEmpty;
            colourButtonObject.GetComponent<Image>().sprite = selectedObject == colourClearButton.gameObject ? itemTypeButtonOccupied : itemTypeButtonEmpty;
            eyesButtonObject.GetComponent<Image>().sprite = selectedObject == eyesClearButton.gameObject ? itemTypeButtonOccupied : itemTypeButtonEmpty;

            // All controls lock while busy. The buy button below is set by selection state alone,
            // not by busy.
            controlsCanvasGroup.interactable = !busy;
            hairButton.interactable = !busy;
            colourButton.interactable = !busy;
            eyesButton.interactable = !busy;
            // Buy needs at least one pick. Its label dims to 60% alpha when disabled.
            buyButton.interactable = selectedHair != null || selectedSalonColour != null || selectedEyes != null;
            TextMeshProUGUI buyButtonText = buyButton.GetComponentInChildren<TextMeshProUGUI>();
            buyButtonText.color = buyButtonText.color.WithAlpha(buyButton.interactable ? 1f : 0.6f);
        }

        public int GetSelectedColourId()
        {
            // With no body colour picked, this returns 15 instead of a real selection.
            return selectedSalonColour?.id ?? 15;
        }

        protected override void PopulateShop()
        {
            base.PopulateShop();

            // Small-screen layout scales the controls' parent, the preview window and the item
            // grid cells up, and moves the item panel left.
            if (isSmallScreen)
            {
                controlsCanvasGroup.transform.SetScaleXYZ(1);
                controlsCanvasGroup.transform.parent.SetScaleXYZ(1.2f);

                duckPreviewWindow.transform.SetScaleXYZ(1.2f);

                // The left shift is 120 units at 1920 pixels wide and scales with width; at 1280
                // wide it is 80.
                itemSelectionPanel.transform.position -= Vector3.right * 120f * (Screen.width / 1920f);

                itemSelectionPanel.GetComponentInChildren<GridLayoutGroup>().cellSize *= 1.5f;
            }

            // Fade and scrollbar are shown only above level 1, where more than tier one's items
            // are listed.
            itemSelectionPanelFade.enabled = GetBuildingUpgradeLevel() > 1;
            itemSelectionPanelScrollbar.enabled = GetBuildingUpgradeLevel() > 1;

            // The default Y is recorded while the panel is still in its laid-out place, before it
            // is hidden.
            itemSelectionPanelDefaultY = itemSelectionPanel.transform.localPosition.y;
            itemSelectionPanel.SetActive(false);

            duckSelectButton.onClick.AddListener(ToggleDuckSelectionPanel);
            // The first flock duck is selected initially, so the flock must contain at least one
            // duck.
            selectedDuck = new Duck()
            {
                id = SaveData.profile.flockDucks[0].id,
                name = SaveData.profile.flockDucks[0].name,
                appearance = SaveData.profile.flockDucks[0].appearance
            };
            selectedDuckName.text = selectedDuck.name;

            selectedDuckOldAppearance = CloneAppearance(selectedDuck.appearance);
            // The preview never shows a hat; Purchase puts the duck's own hat id back into save
            // data.
            selectedDuckOldAppearance.hat.id = -1;
            duckPreviewAvatar.SetAppearance(selectedDuckOldAppearance);
            duckPreviewAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);

            // All three slot buttons open the item panel with open set to true;
            // ToggleItemSelectionPanel ignores repeat clicks on the slot already open.
            hairButton.onClick.AddListener(() => ToggleItemSelectionPanel(ItemType.Hair, true));
            colourButton.onClick.AddListener(() => ToggleItemSelectionPanel(ItemType.Colour, true));
            eyesButton.onClick.AddListener(() => ToggleItemSelectionPanel(ItemType.Eyes, true));

            buyButton.onClick.AddListener(Purchase);
            // The total price label is the amount followed by a TextMeshPro sprite tag, the same
            // tag the coin count uses.
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = "0<sprite=8>";

            // Clearing hair drops the hair pick and rebuilds the preview from the hatless
            // baseline, carrying over the eye and body colour ids from the current preview so the
            // other picks stay.
            hairClearButton.onClick.AddListener(() =>
            {
                selectedHair = null;

                Duck.Appearance dummyAppearance = CloneAppearance(selectedDuckOldAppearance);
                dummyAppearance.eyeId = duckPreviewAvatar.appearance.eyeId;
                dummyAppearance.bodyColourId = duckPreviewAvatar.appearance.bodyColourId;
                duckPreviewAvatar.SetAppearance(dummyAppearance);

                // The new total is the sum of the two remaining picks, a missing pick counting as
                // 0; for example colour 15 plus no eyes gives 15.
                int selectedItemCost = (selectedSalonColour?.price ?? 0) + (selectedEyes?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                hairButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "HAIR";
                hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                hairClearButton.gameObject.SetActive(false);
                // Removing the texture lets Update hide the hair icon on the next frame.
                selectedHairIconImage.texture = null;

                // Navigation is rebuilt because the clear button just became inactive and
                // neighbours must skip it.
                UpdateKeyboardNavigation();
                hairButton.Select();
            });

            // Clearing colour works like clearing hair but keeps hair and eye ids from the
            // preview, and hides the colour icon by making it fully clear.
            colourClearButton.onClick.AddListener(() =>
            {
                selectedSalonColour = null;

                Duck.Appearance dummyAppearance = CloneAppearance(selectedDuckOldAppearance);
                dummyAppearance.hairId = duckPreviewAvatar.appearance.hairId;
                dummyAppearance.eyeId = duckPreviewAvatar.appearance.eyeId;
                duckPreviewAvatar.SetAppearance(dummyAppearance);

                int selectedItemCost = (selectedHair?.price ?? 0) + (selectedEyes?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "COLOUR";
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                colourClearButton.gameObject.SetActive(false);
                selectedColourIconImage.color = Color.clear;

                // The hair icon is tinted with the body colour, so it is retinted to the duck's
                // colour now that the colour pick is gone.
                if (selectedHairIconImage.texture) selectedHairIconImage.color = duckPreviewAvatar.appearance.bodyColour;

                UpdateKeyboardNavigation();
                colourButton.Select();
            });

            // Clearing eyes keeps hair and body colour from the preview and blanks the eye icon's
            // render texture.
            eyesClearButton.onClick.AddListener(() =>
            {
                selectedEyes = null;

                Duck.Appearance dummyAppearance = CloneAppearance(selectedDuckOldAppearance);
                dummyAppearance.hairId = duckPreviewAvatar.appearance.hairId;
                dummyAppearance.bodyColourId = duckPreviewAvatar.appearance.bodyColourId;
                duckPreviewAvatar.SetAppearance(dummyAppearance);

                int selectedItemCost = (selectedHair?.price ?? 0) + (selectedSalonColour?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                eyesButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "EYES";
                eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                eyesClearButton.gameObject.SetActive(false);
                // The cached clear texture is resized to 512×512 before being blitted into the eye
                // icon's render texture, which wipes the old eye image.
                GraphicsCache.GetClearTexture((clearTexture) =>
                {
                    clearTexture.Reinitialize(512, 512);
                    Graphics.Blit(clearTexture, selectedEyesIconImage.texture as RenderTexture);
                });

                UpdateKeyboardNavigation();
                eyesButton.Select();
            });

            // All clear buttons start hidden because no slot has a pick yet.
            hairClearButton.gameObject.SetActive(false);
            colourClearButton.gameObject.SetActive(false);
            eyesClearButton.gameObject.SetActive(false);
            GraphicsCache.GetClearTexture((clearTexture) =>
            {
                Graphics.Blit(clearTexture, selectedEyesIconImage.texture as RenderTexture);
            });

            // The eye colour window starts collapsed: zero Y scale, no blur, and a close button at
            // zero scale. ToggleEyeColourSubWindow reads the Y scale as its open flag.
            eyeColourSubWindow.transform.SetScaleY(0f);
            eyeColourSubWindowBlur.enabled = false;
            eyeColourSubWindowCloseButton.transform.SetScaleXY(0f);
            eyeColourSubWindowCloseButton.onClick.AddListener(() =>
            {
                ToggleEyeColourSubWindow(false);
            });

            // Each block gets its own copy of its material, so setting the gradient colours on one
            // block does not change the others that shared it.
            eyeColourGridBlocks = eyeColourSubWindowColourGrid.GetComponentsInChildren<Image>().ToList();
            for (int i = 0; i < eyeColourGridBlocks.Count; i++)
            {
                eyeColourGridBlocks[i].material = new Material(eyeColourGridBlocks[i].material);
                // Block i shows the top and bottom gradient colours for eye colour id i, which
                // matches the id SelectEyeColour derives from the block's list index.
                eyeColourGridBlocks[i].material.SetColor("_Top_Colour", GradientPalette.GetColour(ColourPalette.Palette.EyeColours, i, true));
                eyeColourGridBlocks[i].material.SetColor("_Bottom_Colour", GradientPalette.GetColour(ColourPalette.Palette.EyeColours, i, false));

                eyeColourGridBlocks[i].GetComponent<ButtonMivoza>().onClick.AddListener(SelectEyeColour);
            }

            // The eye preview avatar gets a clear beak texture and hair id 0, so it shows only the
            // eyes under test.
            GraphicsCache.GetClearTexture((clearTexture) =>
            {
                selectedEyesPreviewAvatar.GetComponentInChildren<SkinnedMeshRenderer>().material.SetTexture("_Beak", clearTexture);
            });

            selectedEyesPreviewAvatar.appearance.hairId = 0;
            selectedEyesPreviewAvatar.SetAppearance(selectedEyesPreviewAvatar.appearance);

            //Set up controls
            UpdateKeyboardNavigation();
            hairButton.Select();
        }

        /// <summary>
        /// -1 means no eye colour has been picked, and the duck's own eye colour is used.
        /// </summary>
        private int selectedEyeColourId = -1;
        /// <summary>
        /// Click handler shared by every colour block. It finds which block was clicked through the
        /// current EventSystem selection, not through a parameter.
        /// </summary>
        private void SelectEyeColour()
        {
            Image image = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();
            if (image == null) return;

            // The block's position in the grid list becomes the eye colour id.
            selectedEyeColourId = eyeColourGridBlocks.IndexOf(image);

            Duck.Appearance appearance = CloneAppearance(duckPreviewAvatar.appearance);
            appearance.eyeColourId = selectedEyeColourId;
            duckPreviewAvatar.SetAppearance(appearance);

            // Every listed item icon is recoloured too, so the eye options in the panel show the
            // chosen colour.
            itemSelectionPanel.GetComponentsInChildren<SalonItemIcon>().ForEach(itemIcon => itemIcon.ChangeEyeColour(selectedEyeColourId));

            selectedEyesPreviewAvatar.appearance.eyeColourId = selectedEyeColourId;
            selectedEyesPreviewAvatar.SetAppearance(selectedEyesPreviewAvatar.appearance);
        }

        protected override ShopData<SalonItem> GetShopData()
        {
            return cachedShopData;
        }

        protected override void SetShopData(ShopData<SalonItem> newShopData)
        {
            cachedShopData = newShopData;
        }

        /// <summary>
        /// Reads the level anew from the FlockBuildingDataFinder on the same GameObject on each
        /// call, rather than caching it.
        /// </summary>
        protected override int GetBuildingUpgradeLevel()
        {
            return GetComponent<FlockBuildingDataFinder>().FindShopLevel(FlockBuildingDataFinder.Shop.Salon);
        }

        /// <summary>
        /// Yields three items per id, all hairs first, then all eyes, then all colours; two ids
        /// give six items in that order.
        /// </summary>
        protected override List<SalonItem> GenerateShopItemsFromIds(List<int> ids)
        {
            var hairs = ids.Select(id => new Hair(id)).ToList();
            var eyes = ids.Select(id => new Eye(id)).ToList();
            var colours = ids.Select(id => new SalonColour(id)).ToList();

            var items = new List<SalonItem>();
            items.AddRange(hairs);
            items.AddRange(eyes);
            items.AddRange(colours);

            return items;
        }

        /// <summary>
        /// Charges for all current picks together, writes the previewed appearance to the selected
        /// duck in save data, then resets the three slots and runs the thank-you dialogue sequence.
        /// </summary>
        protected override void Purchase()
        {
            // Example: hair 20, no colour, eyes 30 gives 50.
            int selectedItemCost = (selectedHair?.price ?? 0) + (selectedSalonColour?.price ?? 0) + (selectedEyes?.price ?? 0);

            // Too few coins simply aborts the purchase with nothing changed.
            if (SaveData.profile.coins < selectedItemCost) return;
            if (busy) return;
            busy = true;

            // The haircut flag is set only when a hair pick is part of this purchase.
            if (selectedHair != null) SaveData.profile.haircutGiven = true;
            SaveData.AddCoins(-selectedItemCost);

            coinCount.text = $"<sprite=8>{SaveData.profile.coins}";

            // The duck is found in the save by id, since selectedDuck is a separate Duck object,
            // and it receives the preview's appearance.
            SaveData.profile.flockDucks.Find(duck => duck.id == selectedDuck.id).appearance = duckPreviewAvatar.appearance;
            // The preview is hatless, so the duck's own hat id is written back over the -1 it was
            // given.
            SaveData.profile.flockDucks.Find(duck => duck.id == selectedDuck.id).appearance.hat.id = selectedDuck.appearance.hat.id;
            // The bought look becomes the new baseline, so clearing slots afterwards and the
            // equipped-item filter both work from it.
            selectedDuckOldAppearance = CloneAppearance(duckPreviewAvatar.appearance);

            // All three slots are reset to the empty state, matching what each clear button does.
            hairButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
            hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "HAIR";
            hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
            hairClearButton.gameObject.SetActive(false);
            selectedHairIconImage.texture = null;

            colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "COLOUR";
            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
            colourClearButton.gameObject.SetActive(false);
            selectedColourIconImage.color = Color.clear;

            eyesButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
            eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "EYES";
            eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
            eyesClearButton.gameObject.SetActive(false);
            GraphicsCache.GetClearTexture((clearTexture) =>
            {
                clearTexture.Reinitialize(512, 512);
                Graphics.Blit(clearTexture, selectedEyesIconImage.texture as RenderTexture);
            });

            // Picks are dropped after the reset, so the buy button turns non-interactive and the
            // total becomes 0.
            selectedHair = null;
            selectedSalonColour = null;
            selectedEyes = null;

            // CloseAllOpenPanelsAndDialogues clears busy when its own animation ends, so busy is
            // raised again here as the purchase dialogue starts.
            Co.Wait(CloseAllOpenPanelsAndDialogues()).Then(() =>
            {
                ShowDialogue(shopDialogues.purchase, ShopVoiceClipType.Entry);
                busy = true;
            });

            // Waits for the dialogue to start talking and then to stop, plus 3 seconds, before the
            // follow-up line. Only then is busy released and focus returned to the hair button.
            Co.WaitUntil(() => talking).WaitUntil(() => { return !talking; }).Wait(3f).Then(() =>
            {
                ShowDialogue(shopDialogues.keepLooking, ShopVoiceClipType.Entry);

                UpdateKeyboardNavigation();
                hairButton.Select();

                busy = false;
            });
        }

        /// <summary>
        /// Leaving is refused during any transition. Open panels are closed first, then the base
        /// exit runs.
        /// </summary>
        protected override void ExitShop()
        {
            if (busy)
                return;

            CloseAllOpenPanelsAndDialogues();
            base.ExitShop();
        }

        /// <summary>
        /// Null-safe copy, so edits to the clone never touch the source appearance.
        /// </summary>
        private Duck.Appearance CloneAppearance(Duck.Appearance appearance) => appearance == null ? null : appearance.Copy();

        /// <summary>
        /// Callback from the duck chooser. It switches the preview to the chosen duck while keeping
        /// any picks that still change something for it.
        /// </summary>
        private void OnDuckSelection(Duck duck)
        {
            selectedDuck = new Duck()
            {
                name = duck.name,
                id = duck.id,
                appearance = CloneAppearance(duck.appearance)
            };

            selectedDuckName.text = selectedDuck.name;
            // Hump easing gives a quick grow-and-return of up to 10% on the name label.
            Co.Animate(0.2f, (f) => selectedDuckName.transform.SetScaleXYZ(1f + (f * 0.1f)), Co.Ease.Hump);

            selectedDuckOldAppearance = CloneAppearance(selectedDuck.appearance);
            selectedDuckOldAppearance.hat.id = -1;

            Duck.Appearance dummyAppearance = CloneAppearance(selectedDuckOldAppearance);

            // A pick equal to what the new duck already has would change nothing, so it is
            // dropped. With no pick the comparison is null against an int, which is false.
            // Example: hair 5 picked and the new duck already has hair 5, so the hair pick is
            // removed and the total loses its price.
            if (selectedHair?.id == dummyAppearance.hairId)
            {
                selectedHair = null;
                int selectedItemCost = (selectedSalonColour?.price ?? 0) + (selectedEyes?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                hairButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "HAIR";
                hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                hairClearButton.gameObject.SetActive(false);
                selectedHairIconImage.texture = null;
            }

            if (selectedEyes?.id == dummyAppearance.eyeId)
            {
                selectedEyes = null;
                int selectedItemCost = (selectedSalonColour?.price ?? 0) + (selectedHair?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                eyesButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "EYES";
                eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                eyesClearButton.gameObject.SetActive(false);
                GraphicsCache.GetClearTexture((clearTexture) =>
                {
                    clearTexture.Reinitialize(512, 512);
                    Graphics.Blit(clearTexture, selectedEyesIconImage.texture as RenderTexture);
                });
            }

            // Same rule for body colour. Dropping it also retints the hair icon, as clearing
            // colour does.
            if (selectedSalonColour?.id == dummyAppearance.bodyColourId)
            {
                selectedSalonColour = null;
                int selectedItemCost = (selectedHair?.price ?? 0) + (selectedEyes?.price ?? 0);
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

                colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "COLOUR";
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);

                colourClearButton.gameObject.SetActive(false);
                selectedColourIconImage.color = Color.clear;
                if (selectedHairIconImage.texture) selectedHairIconImage.color = duckPreviewAvatar.appearance.bodyColour;
            }

            // The remaining picks are laid over the new duck's hatless look; an absent pick keeps
            // the duck's own value.
            dummyAppearance.hairId = selectedHair?.id ?? dummyAppearance.hairId;
            dummyAppearance.bodyColourId = selectedSalonColour?.id ?? dummyAppearance.bodyColourId;
            dummyAppearance.eyeId = selectedEyes?.id ?? dummyAppearance.eyeId;
            // An eye colour picked earlier carries over to the new duck; -1 keeps the duck's own.
            dummyAppearance.eyeColourId = selectedEyeColourId > -1 ? selectedEyeColourId : dummyAppearance.eyeColourId;

            duckPreviewAvatar.SetAppearance(dummyAppearance);

            // The preview plays a happy expression and then returns to the breathing idle facing
            // south-east.
            duckPreviewAvatar.Happy(1f);
            duckPreviewAvatar.duckAnimation.ExpressionHappy(DuckAnimation.Direction.SouthEast, () =>
            {
                duckPreviewAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            });

            // The eye preview avatar mirrors the same eye id and colour rule as the main preview.
            selectedEyesPreviewAvatar.appearance.eyeId = selectedEyes?.id ?? dummyAppearance.eyeId;
            selectedEyesPreviewAvatar.appearance.eyeColourId = selectedEyeColourId == -1 ? dummyAppearance.eyeColourId : selectedEyeColourId;
            selectedEyesPreviewAvatar.SetAppearance(selectedEyesPreviewAvatar.appearance);
        }

        /// <summary>
        /// Opens the duck chooser if it is closed, or closes it if it is open. It is also
        /// registered as the chooser's onClose handler, so a chooser closing itself runs the close
        /// branch here.
        /// </summary>
        private void ToggleDuckSelectionPanel()
        {
            // A call made while busy is set returns here, so the toggle never runs twice at once.
            if (busy) return;
            busy = true;

            duckSelectButton.interactable = false;
            // The select button is also disabled for 0.3 seconds to absorb rapid repeat presses.
            Co.Wait(0.3f).Then(() => duckSelectButton.interactable = true);

            bool duckChooserWasNull = duckChooser == null;
            if (!duckChooserWasNull)
            {
                duckChooser.Close();
                duckChooser = null;

                // Closing fades the blur from 0.6 alpha to 0 over 0.3 seconds; busy is released
                // and focus goes to the hair button only after the fade.
                Co.Animate(0.3f, (f) => duckChooserBlur.color = Color.black.WithAlpha((1 - f) * 0.6f), Co.Ease.Linear).Then(() =>
                {
                    busy = false;
                    hairButton.Select();
                });
            }
            else
            {
                float closeTime = CloseAllOpenPanelsAndDialogues(); //Only 0.2 if there was something to close
                // Opening the chooser also stops any running dialogue at once.
                if (duckChooserWasNull && Dialogue.InProgress()) Dialogue.EndImmediately();

                // A blur left visible above 0.4 alpha is faded out first.
                if (duckChooserBlur.color.a > 0.4f)
                    Co.Animate(0.3f, (f) => duckChooserBlur.color = Color.black.WithAlpha((1 - f) * 0.6f), Co.Ease.Linear);
                // The chooser opens only after the other panels have finished closing, a delay of
                // 0 or 0.2 seconds.
                Co.Wait(closeTime).If(() => duckChooserWasNull).Then(() =>
                {
                    busy = true;

                    List<Duck> ducksCopy = new List<Duck>();
                    ducksCopy.AddRange(SaveData.profile.flockDucks.Select(duck => new Duck
                    {
                        id = duck.id,
                        name = duck.name,
                        appearance = duck.appearance
                    }));

                    // The chooser is created at the parent's position and told to call
                    // OnDuckSelection when a duck is picked.
                    duckChooser = DuckChooser.Open(duckChooserParent.transform.position, DuckChooser.AnimationType.Cut, 940f)
                    .InitEquippedItems(SaveData.profile.flockDucks.ToArray(), OnDuckSelection, true);
                    duckChooser.onClose += ToggleDuckSelectionPanel;

                    // It is reparented, centred and set to zero scale before being activated, so
                    // the following animation grows it from nothing.
                    duckChooser.transform.SetParent(duckChooserParent.transform);
                    duckChooser.transform.localPosition = Vector3.zero;
                    duckChooser.transform.SetScaleXYZ(0f);
                    duckChooser.gameObject.SetActive(true);

                }).Animate(0.3f, f =>
                {
                    busy = true;
                    duckChooser.transform.SetScaleXYZ(f);
                }, Co.Ease.In).Then(() =>
                {
                    // Once it is fully grown, navigation is rebuilt and the chooser's first
                    // selectable takes focus. The blur then fades in to 0.6 alpha, but only if it
                    // is below 0.3.
                    busy = false;

                    UpdateKeyboardNavigation();
                    duckChooser.GetComponentsInChildren<Selectable>()[0].Select();
                })
                .If(() => duckChooserBlur.color.a < 0.3f).Animate(0.3f, (f) => duckChooserBlur.color = Color.black.WithAlpha(f * 0.6f), Co.Ease.Linear);
            }
        }

        /// <summary>
        /// Opens the item panel for one slot type, first closing whatever else is open. With open
        /// false only the closing step runs.
        /// </summary>
        private void ToggleItemSelectionPanel(ItemType type, bool open)
        {
            // Clicking the slot whose panel is already open does nothing.
            if (busy || (selectedItemType == type && itemSelectionPanel.activeSelf)) return;
            busy = true;

            // The eye colour window is collapsed at once, without animation.
            eyeColourSubWindow.transform.SetScaleY(0f);
            eyeColourSubWindowBlur.enabled = false;
            eyeColourSubWindowCloseButton.transform.SetScaleXY(0f);

            // The type is stored before the panel is populated, because PopulateItemSelectionPanel
            // reads it to choose ids and prices.
            selectedItemType = type;

            if (open && Dialogue.InProgress()) Dialogue.EndImmediately();

            float closeTime = CloseAllOpenPanelsAndDialogues();
            if (open)
            {
                // After the close delay the panel is activated and refilled, then slid up from
                // 1080 units below its default Y to its default over 0.2 seconds.
                Co.Wait(closeTime).Then(() =>
                {
                    itemSelectionPanel.SetActive(true);
                    busy = true;

                    PopulateItemSelectionPanel();
                }).Animate(0.2f, f =>
                {
                    busy = true;
                    itemSelectionPanel.transform.SetLocalPosY(f.LerpUnclamped(-1080f, 0f) + itemSelectionPanelDefaultY);
                }, Co.Ease.In).Then(() =>
                {
                    UpdateKeyboardNavigation();
                    // Focus goes to the first icon, so the panel must list at least one item.
                    itemSelectionPanel.GetComponentsInChildren<SalonItemIcon>()[0].GetComponent<Selectable>().Select();

                    busy = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds the item panel's icons for the current slot type from the unlocked ids,
        /// skipping the item the duck already wears.
        /// </summary>
        private void PopulateItemSelectionPanel()
        {
            // Destroy in Unity takes effect at the end of the frame, so the old icons are still
            // present during the rest of this frame.
            itemSelectionPanelContentContainer.GetComponentsInChildren<SalonItemIcon>().ForEach(icon => Destroy(icon.gameObject));

            // Colour slots use the colour id list; hair and eyes share the tier id list.
            var itemIds = selectedItemType == ItemType.Colour ? availableColourItemIds : availableItemIds;
            // The baseline appearance supplies the worn id for the current type. -1 for no type
            // matches no id, so nothing is skipped.
            int equippedItemId = selectedItemType switch
            {
                ItemType.Hair => selectedDuckOldAppearance.hairId,
                ItemType.Colour => selectedDuckOldAppearance.bodyColourId,
                ItemType.Eyes => selectedDuckOldAppearance.eyeId,
                _ => -1
            };
            foreach (int itemId in itemIds)
            {
                if (itemId == equippedItemId) continue;

                // Price depends on slot type and id band: ids 0–3, 4–7, 8–9 and 10 or above. Hair
                // costs 10/20/35/50, colour 10/15/20/30, and eyes (and any other type)
                // 10/30/40/60. For example colour id 5 costs 15 and eye id 9 costs 40.
                int itemPrice = selectedItemType switch
                {
                    ItemType.Hair => itemId < 4 ? 10 : itemId < 8 ? 20 : itemId < 10 ? 35 : 50,
                    ItemType.Colour => itemId < 4 ? 10 : itemId < 8 ? 15 : itemId < 10 ? 20 : 30,
                    _ => itemId < 4 ? 10 : itemId < 8 ? 30 : itemId < 10 ? 40 : 60
                };

                SalonItemIcon icon = Instantiate(itemIconPrefab, itemSelectionPanelContentContainer.transform).GetComponent<SalonItemIcon>();
                // Each icon is built against the current preview appearance and takes the
                // preview's eye colour, so icons show items on the duck as it currently looks.
                icon.Initialise(selectedItemType, itemId, itemPrice, duckPreviewAvatar.appearance);
                icon.ChangeEyeColour(duckPreviewAvatar.appearance.eyeColourId);
                // The price is captured per icon and passed to the select handler for the slot's
                // price label.
                icon.AddOnClickListener(clickedIcon => OnSalonItemIconSelect(clickedIcon, itemPrice));
                // The icon camera's view size scales with screen width; at 1280 wide it is
                // 1280/1920, about 0.67 of its prefab value.
                icon.GetComponentInChildren<Camera>().orthographicSize *= Screen.width / 1920f;

                // Small screens make the label taller, extend the mask's bottom offset and enlarge
                // the icon images, all by 1.5.
                if (isSmallScreen)
                {
                    icon.GetComponentInChildren<TextMeshProUGUI>().rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                    icon.GetComponentInChildren<TextMeshProUGUI>().rectTransform.rect.height * 1.5f);

                    RectTransform mask = icon.GetComponentInChildren<Mask>().GetComponent<RectTransform>();
                    mask.offsetMin = new Vector2(mask.offsetMin.x, mask.offsetMin.y * 1.5f);

                    foreach (Transform trans in mask.GetComponentsInChildren<RawImage>().Select(image => image.transform.parent))
                    {
                        trans.transform.SetScaleXYZ(1.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Applies an item the player clicked in the panel to its slot: it records the pick,
        /// updates that slot's button and icon, refreshes the preview and updates the total.
        /// </summary>
        private void OnSalonItemIconSelect(SalonItemIcon salonItemIcon, int price)
        {
            // Works on a copy of the preview so the other slots' current picks are kept.
            Duck.Appearance appearance = CloneAppearance(duckPreviewAvatar.appearance);

            switch (selectedItemType)
            {
                case ItemType.Hair:
                    // The pick takes its price from the icon's itemPrice, which is what Purchase
                    // charges.
                    selectedHair = new Hair(salonItemIcon.itemId);
                    selectedHair.SetPrice(salonItemIcon.itemPrice);
                    appearance.hairId = salonItemIcon.itemId;

                    hairButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                    hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "CLEAR";
                    hairButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;

                    hairClearButton.gameObject.SetActive(true);

                    // The hair icon is loaded through a callback and tinted with the body colour
                    // of the appearance built here.
                    GraphicsCache.GetHairFront(salonItemIcon.itemId, (texture) =>
                    {
                        selectedHairIconImage.color = appearance.bodyColour;
                        selectedHairIconImage.texture = texture;
                    });

                    break;

                case ItemType.Colour:
                    // A colour pick tints the colour icon and retints any hair icon to the new
                    // body colour.
                    selectedSalonColour = new SalonColour(salonItemIcon.itemId);
                    selectedSalonColour.SetPrice(salonItemIcon.itemPrice);
                    appearance.bodyColourId = salonItemIcon.itemId;

                    colourButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                    colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "CLEAR";
                    colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;

                    colourClearButton.gameObject.SetActive(true);

                    selectedColourIconImage.color = appearance.bodyColour;
                    if (selectedHairIconImage.texture) selectedHairIconImage.color = appearance.bodyColour;

                    break;

                // Any type other than hair or colour, None included, is treated as eyes.
                case ItemType.Eyes:
                default:
                    selectedEyes = new Eye(salonItemIcon.itemId);
                    selectedEyes.SetPrice(salonItemIcon.itemPrice);
                    appearance.eyeId = salonItemIcon.itemId;

                    eyesButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                    eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "CLEAR";
                    eyesButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;

                    eyesClearButton.gameObject.SetActive(true);

                    // The eye preview shows the new eyes in the picked eye colour, or in the
                    // baseline's eye colour when none is picked.
                    selectedEyesPreviewAvatar.appearance.eyeId = salonItemIcon.itemId;
                    selectedEyesPreviewAvatar.appearance.eyeColourId = selectedEyeColourId == -1 ? selectedDuckOldAppearance.eyeColourId : selectedEyeColourId;
                    selectedEyesPreviewAvatar.SetAppearance(selectedEyesPreviewAvatar.appearance);

                    // Picking eyes opens the eye colour window so a colour can be chosen next.
                    ToggleEyeColourSubWindow(true);

                    break;
            }

            // The hat stays hidden in the preview whichever slot changed.
            appearance.hat.id = -1;
            duckPreviewAvatar.SetAppearance(appearance);

            // The total covers every current pick, a missing pick counting as 0.
            int selectedItemCost = (selectedHair?.price ?? 0) + (selectedSalonColour?.price ?? 0) + (selectedEyes?.price ?? 0);
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItemCost}<sprite=8>";

            UpdateKeyboardNavigation();
        }

        /// <summary>
        /// Animates the eye colour window open or closed. Its Y scale, not a separate flag, records
        /// whether it is open.
        /// </summary>
        private void ToggleEyeColourSubWindow(bool active)
        {
            // > binds tighter than ==, so this reads (active == isOpen) || busy: a request for the
            // state the window is already in, or any call during a transition, returns.
            if (active == eyeColourSubWindow.transform.localScale.y > 0f || busy) return;
            busy = true;

            if (active)
            {
                eyeColourSubWindow.transform.SetScaleY(0f);
                eyeColourSubWindowBlur.enabled = false;
                eyeColourSubWindowCloseButton.transform.SetScaleXY(0f);

                // Opening grows the window with an elastic ease over 0.2 seconds, then turns on
                // the blur, grows the close button, and focuses the first colour block.
                Co.Animate(0.2f, f => eyeColourSubWindow.transform.SetScaleY(f), Co.Ease.OutElastic).Then(() =>
                {
                    eyeColourSubWindowBlur.enabled = true;
                }).Animate(0.2f, f => eyeColourSubWindowCloseButton.transform.SetScaleXY(f), Co.Ease.Out).Then(() =>
                {
                    busy = false;
                    eyeColourSubWindowColourGrid.GetComponentInChildren<ButtonMivoza>().Select();
                });
            }
            else
            {
                // Closing shrinks the window and its close button together, then turns off the
                // blur and moves focus back to the first item icon.
                Co.Animate(0.2f, f =>
                {
                    eyeColourSubWindow.transform.SetScaleY(1 - f);
                    eyeColourSubWindowCloseButton.transform.SetScaleXY(1 - f);
                }, Co.Ease.Out).Then(() =>
                {
                    eyeColourSubWindowBlur.enabled = false;
                    itemSelectionPanel.GetComponentInChildren<SalonItemIcon>().GetComponent<Selectable>().Select();
                    busy = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds explicit keyboard and gamepad navigation for the item grid and every fixed
        /// control, based on which panels, clear buttons and purchase options are currently active.
        /// </summary>
        private void UpdateKeyboardNavigation()
        {
            buyButton.interactable = selectedHair != null || selectedSalonColour != null || selectedEyes != null;

            // Left from the fixed controls leads into whichever panel is open: the chooser's first
            // selectable, else the first item icon, else nowhere.
            var selectableOutsideItemOrDuckSelection = duckChooser != null && duckChooser.gameObject.activeSelf ?
            duckChooser.GetComponentsInChildren<Selectable>()[0] : itemSelectionPanel.activeSelf ?
            itemSelectionPanel.GetComponentsInChildren<SalonItemIcon>()[0].GetComponent<Selectable>() : null;

            if (itemSelectionPanel.activeSelf)
            {
                Selectable[] itemSelectables = itemSelectionPanel.GetComponentsInChildren<SalonItemIcon>().Select(icon => icon.GetComponent<Selectable>()).ToArray();

                // The column count is found from icon positions: walk forward until an icon's x is
                // not right of the one before it. Example: icons 0–3 step right and icon 4 wraps
                // left, so there are 4 per row.
                bool foundOneRow = false;
                float nElementsPerRow = 1f;
                while (!foundOneRow)
                {
                    if (itemSelectables[(int)nElementsPerRow].transform.position.x <= itemSelectables[(int)nElementsPerRow - 1].transform.position.x)
                    {
                        foundOneRow = true;
                    }
                    else
                    {
                        nElementsPerRow++;
                    }
                }

                // With n per row, icon i is in row floor(i/n) and column i mod n. For 10 icons and
                // 4 per row, icon 6 sits in row 1 of 0–2, so down goes to min(6+4, 9) = 9.
                for (int i = 0; i < itemSelectables.Count(); i++)
                {
                    Selectable selectable = itemSelectables[i];

                    bool firstRow = i < nElementsPerRow;
                    bool lastRow = Mathf.Floor(i / nElementsPerRow) == Mathf.Floor((itemSelectables.Count() - 1) / nElementsPerRow);
                    bool firstColumn = i % nElementsPerRow == 0;
                    bool lastColumn = i % nElementsPerRow == nElementsPerRow - 1 || i == itemSelectables.Count() - 1;

                    // Edges have no neighbour, except that moving right from a row's end or from
                    // the last icon goes to the hair button. Down from an incomplete row above the
                    // last clamps to the last icon.
                    selectable.navigation = new Navigation()
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnLeft = firstColumn ? null : itemSelectables[i - 1],
                        selectOnRight = lastColumn ? hairButton : itemSelectables[i + 1],
                        selectOnUp = firstRow ? null : itemSelectables[i - (int)nElementsPerRow],
                        selectOnDown = lastRow ? null : itemSelectables[(int)Mathf.Min(i + nElementsPerRow, itemSelectables.Count() - 1)],
                    };
                }
            }

            // The chooser's close button leads right to the duck select button.
            if (duckChooser != null) duckChooser.closeButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = duckSelectButton,
            };
            duckSelectButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = selectableOutsideItemOrDuckSelection,
                selectOnDown = hairButton,
            };
            // The slot buttons form a row under the duck select button. Down goes to that slot's
            // clear button when it is shown, otherwise to buy if it can be pressed, otherwise to
            // exit.
            hairButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = selectableOutsideItemOrDuckSelection,
                selectOnRight = colourButton,
                selectOnUp = duckSelectButton,
                selectOnDown = hairClearButton.gameObject.activeSelf ? hairClearButton : buyButton.interactable ? buyButton : exitButton,
            };
            hairClearButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = selectableOutsideItemOrDuckSelection,
                selectOnRight = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton,
                selectOnUp = hairButton,
                selectOnDown = buyButton.interactable ? buyButton : exitButton,
            };
            colourButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = hairButton,
                selectOnRight = eyesButton,
                selectOnUp = duckSelectButton,
                selectOnDown = colourClearButton.gameObject.activeSelf ? colourClearButton : buyButton.interactable ? buyButton : exitButton,
            };
            colourClearButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = hairClearButton.gameObject.activeSelf ? hairClearButton : hairButton,
                selectOnRight = eyesClearButton.gameObject.activeSelf ? eyesClearButton : eyesButton,
                selectOnUp = colourButton,
                selectOnDown = buyButton.interactable ? buyButton : exitButton,
            };
            eyesButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = colourButton,
                selectOnUp = duckSelectButton,
                selectOnDown = eyesClearButton.gameObject.activeSelf ? eyesClearButton : buyButton.interactable ? buyButton : exitButton,
            };
            eyesClearButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton,
                selectOnUp = eyesButton,
                selectOnDown = buyButton.interactable ? buyButton : exitButton,
            };
            // Up from buy goes to the middle slot, its clear button if shown.
            buyButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = selectableOutsideItemOrDuckSelection,
                selectOnRight = exitButton,
                selectOnUp = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton,
            };
            // Left from exit reaches buy only while buy can be pressed.
            exitButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = buyButton.interactable ? buyButton : null,
                selectOnUp = eyesClearButton.gameObject.activeSelf ? eyesClearButton : eyesButton,
            };
        }

        /// <summary>
        /// Closes the item panel, the duck chooser and any dialogue that is open, and returns how
        /// long the closing animation lasts so callers can wait before opening something else.
        /// </summary>
        private float CloseAllOpenPanelsAndDialogues()
        {
            // What was open is recorded first, because the animation and its completion step must
            // act only on those.
            bool closingItemSelection = itemSelectionPanel.activeSelf;
            bool closingDuckSelection = duckChooser?.gameObject.activeSelf ?? false;
            bool closingDialogue = Dialogue.InProgress();
            if (closingItemSelection || closingDuckSelection || closingDialogue)
            {
                // Busy is raised only when something will actually close; with nothing open, busy
                // is left as it was.
                busy = true;

                // The eye colour window collapses at once instead of animating with the rest.
                eyeColourSubWindow.transform.SetScaleY(0f);
                eyeColourSubWindowBlur.enabled = false;
                eyeColourSubWindowCloseButton.transform.SetScaleXY(0f);

                if (closingDialogue) Dialogue.EndImmediately(false, true);

                // Over 0.2 seconds the item panel slides 1080 units above its default Y and the
                // chooser shrinks to nothing; then both are deactivated, navigation is rebuilt and
                // busy is cleared.
                Co.Animate(0.2f, f =>
                {
                    if (closingItemSelection)
                        itemSelectionPanel.transform.SetLocalPosY(f.LerpUnclamped(0f, 1080f) + itemSelectionPanelDefaultY);

                    if (closingDuckSelection)
                        duckChooser.transform.SetScaleXYZ(1 - f);
                }, Co.Ease.In).Then(() =>
                {
                    itemSelectionPanel.SetActive(false);
                    duckChooser?.Close();

                    UpdateKeyboardNavigation();

                    busy = false;
                });
            }
            // Returns 0.2, the animation length, or 0 when nothing was open.
            return closingItemSelection || closingDuckSelection || closingDialogue ? 0.2f : 0f;
        }
    }
}
