/*
 * Runs a shop screen where the player picks a flock duck, chooses a tattoo from a grid of icons or
 * a tattoo colour from a picker texture, previews the result on an avatar and pays coins for it.
 * Start builds the list of offered tattoo ids and the cached tiered shop data. PopulateShop wires
 * the buttons and takes a snapshot of the chosen duck's appearance, and Update handles
 * click-outside dismissal, button states and the colour picker each frame. The pending tattoo and
 * colour are compared with that snapshot to decide what is charged, and Purchase writes the
 * preview into the save profile. Panels open and close through timed animation chains guarded by
 * the shared busy flag, with UpdateKeyboardNavigation rebuilding explicit controller navigation
 * after each change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Mivoza;
using static Mivoza.Co;

namespace Shops
{
    /// <summary>
    /// Shop screen for tattoos and tattoo colours. The static instance is set in Start, so it
    /// refers to the most recently started manager.
    /// </summary>
    public class TattooShopManager : ShopManager<TattooShopItem>
    {
        public static TattooShopManager instance;

        public GameObject itemSelectionPanel;
        public GameObject itemSelectionPanelContentContainer;
        public GameObject colourPickerComponent;
        public Button duckSelectButton;
        public Transform duckChooserParent;
        public Image duckChooserBackgroundBlur;
        public GameObject duckPreviewWindow;
        public Avatar duckPreviewAvatar;
        public TextMeshProUGUI selectedDuckName;
        
        public GameObject tattooButtonObject;
        public GameObject tattooButtonHighlight;
        public GameObject colourButtonObject;
        public GameObject colourButtonHighlight;
        public Button buyButton;
        public GameObject itemIconPrefab;

        public Sprite itemTypeButtonEmpty;
        public Sprite itemTypeButtonOccupied;

        /// <summary>
        /// Tattoo ids shown in the item selection panel, gathered in Start from the tier lists up
        /// to the building's upgrade level.
        /// </summary>
        List<int> availableItemIds;
        /// <summary>
        /// Shop data with all four tiers, built once in Start and returned by GetShopData.
        /// SetShopData replaces it.
        /// </summary>
        ShopData<TattooShopItem> cachedShopData;

        GameObject itemSelectionPanelScrollRect;
        RawImage colourPicker;
        GameObject colourPickerSelectionBox;
        /// <summary>
        /// On-screen width of the picker: the rect width scaled by Screen.width / 1920. A 400-unit
        /// rect on a 960-pixel-wide screen gives 200. The same value serves as the height span in
        /// the picker math, so the picker is treated as square.
        /// </summary>
        float colourPickerWidth => colourPicker.rectTransform.rect.width * (Screen.width / 1920f);

        RawImage selectedTattooIconImage;
        RawImage selectedColourIconImage;
        Button tattooButton;
        Button colourButton;
        Button tattooClearButton;
        Button colourClearButton;

        /// <summary>
        /// Which selection the item panel is showing: the tattoo icon grid or the colour picker.
        /// </summary>
        public enum ItemType
        {
            Tattoo,
            Colour
        }

        ItemType selectedItemType;

        Duck selectedDuck;
        /// <summary>
        /// Snapshot of the selected duck's appearance before any preview changes. Price checks
        /// compare against it, and the clear buttons restore from it.
        /// </summary>
        Duck.Appearance selectedDuckOldAppearance;
        Tattoo selectedTattoo;
        TattooShopColour selectedTattooShopColour;

        DuckChooser duckChooser;

        /// <summary>
        /// Last direction the picker selection box moved. A repeat in the same direction uses the
        /// shorter repeat delay.
        /// </summary>
        GameInputManager.Control colourPickerDirection;
        /// <summary>
        /// Seconds left before the picker selection box may move again. It counts down only while
        /// the picker has focus.
        /// </summary>
        float colourPickerMoveDelay;

        protected override void Start()
        {
            instance = this;

            colourPicker = colourPickerComponent.GetComponentInChildren<RawImage>();
            // The last Image under the picker component is used as the selection box that marks
            // the keyboard or controller cursor.
            colourPickerSelectionBox = colourPickerComponent.GetComponentsInChildren<Image>().Last().gameObject;
            itemSelectionPanelScrollRect = itemSelectionPanel.GetComponentInChildren<ScrollRect>().gameObject;
            selectedTattooIconImage = tattooButtonObject.GetComponentInChildren<RawImage>();
            selectedColourIconImage = colourButtonObject.GetComponentInChildren<RawImage>();
            tattooButton = tattooButtonObject.GetComponentInChildren<Button>();
            colourButton = colourButtonObject.GetComponentInChildren<Button>();
            // Each type button object holds two Buttons. The one at index 1 is used as its clear
            // button, and the first found is the main button.
            tattooClearButton = tattooButtonObject.GetComponentsInChildren<Button>()[1];
            colourClearButton = colourButtonObject.GetComponentsInChildren<Button>()[1];

            // Tier one ids are always offered, and each higher tier is added once the level
            // reaches 2, 3 or 4. At level 3, for example, tiers one to three are offered and tier
            // four is not.
            int buildingUpgradeLevel = GetBuildingUpgradeLevel();
            availableItemIds = new List<int>(tierOneItemIds);
            if (buildingUpgradeLevel >= 2) availableItemIds.AddRange(tierTwoItemIds);
            if (buildingUpgradeLevel >= 3) availableItemIds.AddRange(tierThreeItemIds);
            if (buildingUpgradeLevel >= 4) availableItemIds.AddRange(tierFourItemIds);

            // Unlike availableItemIds, the cached shop data lists every tier whatever the upgrade
            // level, with one Tattoo item per id.
            var tierOneItems = new List<ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>>();
            tierOneItemIds.ForEach(id => tierOneItems.Add(ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>.FromItem(new Tattoo(id))));
            var tierTwoItems = new List<ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>>();
            tierTwoItemIds.ForEach(id => tierTwoItems.Add(ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>.FromItem(new Tattoo(id))));
            var tierThreeItems = new List<ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>>();
            tierThreeItemIds.ForEach(id => tierThreeItems.Add(ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>.FromItem(new Tattoo(id))));
            var tierFourItems = new List<ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>>();
            tierFourItemIds.ForEach(id => tierFourItems.Add(ShopData<TattooShopItem>.ShopDataItem<TattooShopItem>.FromItem(new Tattoo(id))));

            cachedShopData = new ShopData<TattooShopItem>
            {
                tierOneItems = tierOneItems,
                tierTwoItems = tierTwoItems,
                tierThreeItems = tierThreeItems,
                tierFourItems = tierFourItems
            };

            // The base Start runs last, once the component references and the cache that
            // GetShopData returns are in place.
            base.Start();
        }

        protected override void Update()
        {
            base.Update();

            // Picks the panel a click outside of should dismiss. The item panel takes precedence
            // over the duck chooser, and with neither open nothing is dismissed.
            var keyboardDismissObject = itemSelectionPanel.activeSelf ?
                itemSelectionPanel :
                duckChooser != null ? duckChooser.gameObject : null;

            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && keyboardDismissObject)
            {
                // Builds a screen-space rect for the panel by scaling its local rect by
                // Screen.height / 1080 and centring it on the panel's position. The mouse position
                // is then tested against it.
                var panelRect = new Rect(keyboardDismissObject.GetComponent<RectTransform>().rect);
                panelRect = panelRect
                    .SetMin(panelRect.min * (Screen.height / 1080f))
                    .SetMax(panelRect.max * (Screen.height / 1080f))
                    .SetCenter(panelRect.center + (Vector2)keyboardDismissObject.transform.position);

                if (!panelRect.Contains(Input.mousePosition))
                {
                    // After a 0.1 s wait, the close runs only if nothing has set busy in the
                    // meantime, so a click that started an animation does not also close it.
                    Co.Wait(0.1f)
                        .If(() => !busy)
                        .Then(() => CloseAllOpenPanelsAndDialogues());
                }
            }

            // Price labels on the type buttons show only while that type has a pending selection.
            // Icons show only once a tattoo texture or a non-clear colour has been set.
            tattooButtonObject.GetComponentInChildren<TextMeshProUGUI>().enabled = selectedTattoo != null;
            colourButtonObject.GetComponentInChildren<TextMeshProUGUI>().enabled = selectedTattooShopColour != null;
            selectedTattooIconImage.enabled = selectedTattooIconImage.texture != null;
            selectedColourIconImage.enabled = selectedColourIconImage.color != Color.clear;

            // The highlight objects follow the EventSystem's focus rather than the mouse, so
            // controller focus on a type button is visible.
            var selectedGameObject = EventSystem.current.currentSelectedGameObject;
            tattooButtonHighlight.SetActive(selectedGameObject == tattooButton.gameObject);
            colourButtonHighlight.SetActive(selectedGameObject == colourButton.gameObject);

            controlsCanvasGroup.interactable = !busy;
            tattooButton.interactable = !busy;
            colourButton.interactable = !busy;

            // Buy is enabled when either a tattoo or a colour is pending, and its label fades to
            // 60% alpha while disabled.
            buyButton.interactable = selectedTattoo != null || selectedTattooShopColour != null;
            var buyButtonText = buyButton.GetComponentInChildren<TextMeshProUGUI>();
            buyButtonText.color = buyButtonText.color.WithAlpha(buyButton.interactable ? 1f : 0.6f);

            // The selection box appears only while the picker itself holds focus, which is when
            // directional input moves it.
            colourPickerSelectionBox.SetActive(colourPickerComponent.activeInHierarchy && EventSystem.current.currentSelectedGameObject == colourPickerComponent);

            if (selectedItemType == ItemType.Colour && colourPickerComponent.activeInHierarchy)
            {
                UpdateColourPicker();
            }
        }

        /// <summary>
        /// Handles both ways of picking a colour. A mouse click samples the texel under the cursor
        /// at once. With the picker focused, directional input steps the selection box and Select
        /// samples the centre of the grid cell under it.
        /// </summary>
        void UpdateColourPicker()
        {
            // A click counts only when the point falls inside the picker.
            // GetPixelPositionOnColourPicker returns false outside it, and no colour is selected
            // then.
            if (
                GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && GetPixelPositionOnColourPicker(CameraFinder.main.WorldToScreenPoint(CameraFinder.worldMousePosition), out var position)
            )
            {
                var selectionColour = ((Texture2D)colourPicker.texture).GetPixel((int)position.x, (int)position.y);
                SelectColour(selectionColour);
            }

            if (EventSystem.current.currentSelectedGameObject == colourPickerComponent)
            {
                // Each step moves the box a tenth of the picker width and is allowed only if it
                // stays inside the half-width bounds around the picker's centre. With a 200-pixel
                // picker the box moves 20 pixels and stays within 100 pixels of the centre.
                if (GameInputManager.VerticalMain() > 0f && colourPickerMoveDelay <= 0f && colourPickerSelectionBox.transform.position.y + 0.1f * colourPickerWidth < colourPicker.transform.position.y + colourPickerWidth / 2)
                {
                    colourPickerSelectionBox.transform.position += Vector3.up * (0.1f * colourPickerWidth);
                    // The first step in a new direction waits 0.2 s and repeats in the same
                    // direction wait 0.1 s, so holding a direction speeds up after the first move.
                    colourPickerMoveDelay = colourPickerDirection == GameInputManager.Control.Forward ? 0.1f : 0.2f;
                    colourPickerDirection = GameInputManager.Control.Forward;
                }

                if (GameInputManager.VerticalMain() < 0f && colourPickerMoveDelay <= 0f && colourPickerSelectionBox.transform.position.y - 0.1f * colourPickerWidth > colourPicker.transform.position.y - colourPickerWidth / 2)
                {
                    colourPickerSelectionBox.transform.position += Vector3.up * (-0.1f * colourPickerWidth);
                    colourPickerMoveDelay = colourPickerDirection == GameInputManager.Control.Back ? 0.1f : 0.2f;
                    colourPickerDirection = GameInputManager.Control.Back;
                }

                if (GameInputManager.HorizontalMain() < 0f && colourPickerMoveDelay <= 0f && colourPickerSelectionBox.transform.position.x - 0.1f * colourPickerWidth > colourPicker.transform.position.x - colourPickerWidth / 2)
                {
                    colourPickerSelectionBox.transform.position += Vector3.right * (-0.1f * colourPickerWidth);
                    colourPickerMoveDelay = colourPickerDirection == GameInputManager.Control.Left ? 0.1f : 0.2f;
                    colourPickerDirection = GameInputManager.Control.Left;
                }

                if (GameInputManager.HorizontalMain() > 0f && colourPickerMoveDelay <= 0f && colourPickerSelectionBox.transform.position.x + 0.1f * colourPickerWidth < colourPicker.transform.position.x + colourPickerWidth / 2)
                {
                    colourPickerSelectionBox.transform.position += Vector3.right * (0.1f * colourPickerWidth);
                    colourPickerMoveDelay = colourPickerDirection == GameInputManager.Control.Right ? 0.1f : 0.2f;
                    colourPickerDirection = GameInputManager.Control.Right;
                }
                else if (GameInputManager.HorizontalMain() > 0f && colourPickerMoveDelay <= 0f)
                {
                    tattooButton.Select();
                }

                // The delay keeps counting down only while it is still non-negative, and is reset
                // to 0 whenever the item panel is toggled.
                if (colourPickerMoveDelay >= 0f)
                {
                    colourPickerMoveDelay -= Time.deltaTime;
                }

                // Converts the box's position to a texel position and divides by the texture
                // width, giving a fraction in roughly 0..1 on both axes.
                GetPixelPositionOnColourPicker(colourPickerSelectionBox.transform.position, out position);
                position /= colourPicker.texture.width;

                // Snap to the center of the nearest grid cell
                position = new Vector2(
                    Mathf.Floor(position.x * 10f) / 10f + 0.05f,
                    Mathf.Floor(position.y * 10f) / 10f + 0.05f
                );

                if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
                {
                    Debug.Log(new Vector2((int)(position.x * colourPicker.texture.width), (int)(position.y * colourPicker.texture.width)));
                    // Both coordinates are scaled by the texture width before sampling, the same
                    // as the division above.
                    var selectionColour = ((Texture2D)colourPicker.texture).GetPixel((int)(position.x * colourPicker.texture.width), (int)(position.y * colourPicker.texture.width));
                    SelectColour(selectionColour);
                }
            }
        }

        /// <summary>
        /// Maps a screen position to texel coordinates by finding where it lies across the picker's
        /// width-sized span, centred on the picker, on each axis. Example: picker width 200 and a
        /// point 50 right of centre give a fraction of 0.75, which on a 256-wide texture is about
        /// column 192. The result is true only when both fractions lie in 0..1.
        /// </summary>
        bool GetPixelPositionOnColourPicker(Vector3 screenPos, out Vector2 position)
        {
            var localPos = screenPos - colourPicker.transform.position;
            var pickerWidth = colourPickerWidth;
            var textureSize = new Vector2Int(colourPicker.texture.width, colourPicker.texture.height);

            // The inverse lerps are unclamped, so points outside the picker give fractions below 0
            // or above 1. The return value reports that, while position still holds the
            // out-of-range texel.
            float xFraction = localPos.x.InverseLerpUnclamped(-pickerWidth / 2, pickerWidth / 2);
            float yFraction = localPos.y.InverseLerpUnclamped(-pickerWidth / 2, pickerWidth / 2);
            int xPixelPosition = (xFraction * textureSize.x).RoundToInt(1);
            int yPixelPosition = (yFraction * textureSize.y).RoundToInt(1);
            position = new Vector2Int(xPixelPosition, yPixelPosition);
            return xFraction >= 0f && xFraction <= 1f && yFraction >= 0f && yFraction <= 1f;
        }

        /// <summary>
        /// Makes the sampled colour the pending colour item, priced at 30, and applies it to the
        /// preview. It then relabels the type buttons and the buy button and refreshes navigation.
        /// </summary>
        void SelectColour(Color colour)
        {
            selectedTattooShopColour = new TattooShopColour(colour);
            var duckTempAppearance = duckPreviewAvatar.appearance;
            selectedTattooShopColour.SetPrice(30);
            duckTempAppearance.tattooColour = selectedTattooShopColour.colour;
            colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonOccupied;

            // A tattoo counts as new when one is pending and the duck had none (tattooId of 0 or
            // less) or had a different one. A new tattoo is charged and the colour rides along
            // free. Otherwise the tattoo costs 0 and the colour costs 30.
            bool hasNewTattoo = selectedTattoo != null && (selectedDuckOldAppearance.tattooId <= 0 || selectedTattoo.id != selectedDuckOldAppearance.tattooId);
            colourButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = (hasNewTattoo ? 0 : 30) + "<sprite=8>";
            tattooButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = (hasNewTattoo ? 50 : 0) + "<sprite=8>";

            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "CLEAR";
            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;
            colourClearButton.gameObject.SetActive(true);

            selectedColourIconImage.color = selectedTattooShopColour.colour;
            // The pending tattoo's icon is tinted only when one is shown, so the icon previews the
            // new colour.
            if (selectedTattooIconImage.texture)
            {
                selectedTattooIconImage.color = selectedTattooShopColour.colour;
            }

            duckPreviewAvatar.SetAppearance(duckTempAppearance);

            // The buy label matches the rule Purchase uses. Example: with a new tattoo priced 50
            // and a colour at 30 it shows 50, and re-picking the duck's current tattoo with a
            // colour shows 30.
            var price = !hasNewTattoo ? selectedTattooShopColour?.price ?? 0 : selectedTattoo?.price ?? 0;
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";

            UpdateKeyboardNavigation();
        }

        /// <summary>
        /// Sets up the screen after the base populate step. It adjusts the layout for small
        /// screens, selects the first flock duck, wires every button, and locks input until the
        /// opening dialogue has played.
        /// </summary>
        protected override void PopulateShop()
        {
            base.PopulateShop();

            // On small screens the controls, preview and panels are enlarged and the chooser and
            // item panel shift left by an amount scaled to screen width.
            if (isSmallScreen)
            {
                controlsCanvasGroup.transform.SetScaleXYZ(1f);
                controlsCanvasGroup.transform.parent.SetScaleXYZ(1.2f);
                duckPreviewWindow.transform.SetScaleXYZ(1.2f);
                duckChooserParent.transform.position -= Vector3.right * 200f * (Screen.width / 1920f);
                itemSelectionPanel.transform.position -= Vector3.right * 120f * (Screen.width / 1920f);
                itemSelectionPanel.GetComponentInChildren<GridLayoutGroup>().cellSize *= 1.5f;
            }

            itemSelectionPanel.SetActive(false);
            duckSelectButton.onClick.AddListener(ToggleDuckSelectionPanel);

            // Starts on the first duck in the flock. An empty flock list would make this index
            // throw.
            selectedDuck = SaveData.profile.flockDucks[0];
            selectedDuckName.text = selectedDuck.name;

            // The snapshot copies each appearance field into a new Appearance, so later changes to
            // the preview do not reach it.
            selectedDuckOldAppearance = new Duck.Appearance
            {
                hairId = selectedDuck.appearance.hairId,
                bodyColourId = selectedDuck.appearance.bodyColourId,
                tufts = selectedDuck.appearance.tufts,
                eyeId = selectedDuck.appearance.eyeId,
                eyeColourId = selectedDuck.appearance.eyeColourId,
                crystalPupils = selectedDuck.appearance.crystalPupils,
                tattooId = selectedDuck.appearance.tattooId,
                tattooColour = selectedDuck.appearance.tattooColour
            };

            duckPreviewAvatar.SetAppearance(selectedDuck.appearance);
            duckPreviewAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);

            tattooButton.onClick.AddListener(() => ToggleItemSelectionPanel(ItemType.Tattoo, true));
            colourButton.onClick.AddListener(() => ToggleItemSelectionPanel(ItemType.Colour, true));

            buyButton.onClick.AddListener(Purchase);
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = "0<sprite=8>";

            // Clearing the tattoo restores the snapshot's tattoo id but keeps the preview's
            // current colour, so a pending colour survives. The buy label falls back to the
            // colour's price, or 0.
            tattooClearButton.onClick.AddListener(() =>
            {
                selectedTattoo = null;
                duckPreviewAvatar.SetAppearance(new Duck.Appearance
                {
                    hairId = selectedDuckOldAppearance.hairId,
                    bodyColourId = selectedDuckOldAppearance.bodyColourId,
                    tufts = selectedDuckOldAppearance.tufts,
                    eyeId = selectedDuckOldAppearance.eyeId,
                    eyeColourId = selectedDuckOldAppearance.eyeColourId,
                    crystalPupils = selectedDuckOldAppearance.crystalPupils,
                    tattooId = selectedDuckOldAppearance.tattooId,
                    tattooColour = duckPreviewAvatar.appearance.tattooColour
                });

                var price = selectedTattooShopColour?.price ?? 0;
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                
                tattooButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "TATTOO";
                tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
                tattooClearButton.gameObject.SetActive(false);
                selectedTattooIconImage.texture = null;

                UpdateKeyboardNavigation();
                tattooButton.Select();
            });

            // Clearing the colour mirrors the tattoo clear. The snapshot's colour returns, the
            // preview's tattoo id stays, and the buy label falls back to the tattoo's price. A
            // shown tattoo icon is re-tinted to the restored colour.
            colourClearButton.onClick.AddListener(() =>
            {
                selectedTattooShopColour = null;
                duckPreviewAvatar.SetAppearance(new Duck.Appearance
                {
                    hairId = selectedDuckOldAppearance.hairId,
                    bodyColourId = selectedDuckOldAppearance.bodyColourId,
                    tufts = selectedDuckOldAppearance.tufts,
                    eyeId = selectedDuckOldAppearance.eyeId,
                    eyeColourId = selectedDuckOldAppearance.eyeColourId,
                    crystalPupils = selectedDuckOldAppearance.crystalPupils,
                    tattooId = duckPreviewAvatar.appearance.tattooId,
                    tattooColour = selectedDuckOldAppearance.tattooColour
                });

                var price = selectedTattoo?.price ?? 0;
                buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                
                colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "COLOUR";
                colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
                colourClearButton.gameObject.SetActive(false);
                selectedColourIconImage.color = Color.clear;
                if (selectedTattooIconImage.texture)
                {
                    selectedTattooIconImage.color = duckPreviewAvatar.appearance.tattooColour;
                }

                UpdateKeyboardNavigation();
                colourButton.Select();
            });

            tattooClearButton.gameObject.SetActive(false);
            colourClearButton.gameObject.SetActive(false);

            UpdateKeyboardNavigation();
            tattooButton.Select();

            // Input stays locked until a dialogue has started and then finished, after which focus
            // moves to the duck select button.
            busy = true;
            Co.WaitUntil(Dialogue.InProgress)
                .WaitUntil(() => !Dialogue.InProgress())
                .Then(() =>
                {
                    busy = false;
                    duckSelectButton.Select();
                });
        }

        /// <summary>
        /// Returns the cache built in Start or replaced through SetShopData.
        /// </summary>
        protected override ShopData<TattooShopItem> GetShopData()
        {
            return cachedShopData;
        }

        protected override void SetShopData(ShopData<TattooShopItem> newShopData)
        {
            cachedShopData = newShopData;
        }

        /// <summary>
        /// The upgrade level comes from a FlockBuildingDataFinder on the same GameObject, asked for
        /// the tattoo shop's level.
        /// </summary>
        protected override int GetBuildingUpgradeLevel()
        {
            return GetComponent<FlockBuildingDataFinder>().FindShopLevel(FlockBuildingDataFinder.Shop.Tattoo);
        }

        /// <summary>
        /// Each id becomes a new Tattoo, cast to the shop item type.
        /// </summary>
        protected override List<TattooShopItem> GenerateShopItemsFromIds(List<int> ids)
        {
            return ids.Select(id => (TattooShopItem)new Tattoo(id)).ToList();
        }

        /// <summary>
        /// Charges for the pending selection and writes the previewed appearance to the save
        /// profile. It then resets both type buttons and plays the purchase dialogue, followed 3 s
        /// after it ends by the keep-looking dialogue, which unlocks input.
        /// </summary>
        protected override void Purchase()
        {
            // Same rule as the buy label: a new tattoo is charged at its price, otherwise the
            // pending colour's price, and 0 when neither is set.
            int price = selectedTattoo != null && (selectedDuckOldAppearance.tattooId <= 0 || selectedTattoo.id != selectedDuckOldAppearance.tattooId) ? selectedTattoo?.price ?? 0 : selectedTattooShopColour?.price ?? 0;

            // Too few coins ends the call before busy is checked or set, so nothing changes.
            if (SaveData.profile.coins < price)
            {
                return;
            }

            if (busy)
            {
                return;
            }

            busy = true;

            SaveData.profile.givenTattoo = true;

            SaveData.AddCoins(-price);
            coinCount.text = $"<sprite=8>{SaveData.profile.coins}";

            // The saved flock entry matching the selected duck receives the preview appearance.
            // The snapshot is then refreshed from it, so the bought tattoo now counts as the
            // duck's current one in later price checks.
            selectedDuck.appearance = selectedDuckOldAppearance;
            SaveData.profile.flockDucks.Find(duck => duck == selectedDuck).appearance = duckPreviewAvatar.appearance;
            selectedDuckOldAppearance = duckPreviewAvatar.appearance.Copy();

            tattooButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
            tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "TATTOO";
            tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
            tattooClearButton.gameObject.SetActive(false);
            selectedTattooIconImage.texture = null;

            colourButtonObject.GetComponent<Image>().sprite = itemTypeButtonEmpty;
            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "COLOUR";
            colourButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = new Color(0.8f, 0.8f, 0.8f);
            colourClearButton.gameObject.SetActive(false);
            selectedColourIconImage.color = Color.clear;

            selectedTattoo = null;
            selectedTattooShopColour = null;

            // Waits for any open panels to shrink away before the purchase dialogue, and keeps
            // busy set after showing it.
            Co.Wait(CloseAllOpenPanelsAndDialogues())
                .Then(() =>
                {
                    ShowDialogue(shopDialogues.purchase, ShopVoiceClipType.Purchase);
                    busy = true;
                }
            );

            // Runs alongside the chain above. It waits for the purchase dialogue to start talking
            // and finish, then 3 s more, before showing the next dialogue and releasing busy.
            Co.WaitUntil(() => talking)
                .WaitUntil(() => !talking)
                .Wait(3f)
                .Then(() =>
                {
                    ShowDialogue(shopDialogues.keepLooking, ShopVoiceClipType.KeepLooking);
                    UpdateKeyboardNavigation();
                    tattooButton.Select();
                    busy = false;
                });
        }

        /// <summary>
        /// Exit is refused while busy or while a popup shows.
        /// </summary>
        protected override void ExitShop()
        {
            if (busy || PopupManager.popupShowing)
            {
                return;
            }

            // Hide the current dialogue faster
            Dialogue.EndImmediately();

            // The exit button is disabled before the panels close and the base exit runs, so it
            // cannot be pressed again meanwhile.
            exitButton.interactable = false;
            CloseAllOpenPanelsAndDialogues();
            base.ExitShop();
        }

        /// <summary>
        /// Callback from the duck chooser. It takes a fresh snapshot of the chosen duck and
        /// previews it with any pending tattoo and colour laid over it.
        /// </summary>
        void OnDuckSelection(Duck duck)
        {
            selectedDuck = duck;
            selectedDuckName.text = selectedDuck.name;
            // Over 0.2 s the name label's scale follows the Hump ease, reaching 1.1 when the eased
            // value is 1.
            Co.Animate(0.2f, f => selectedDuckName.transform.SetScaleXYZ(1f + f * 0.1f), Ease.Hump);
            selectedDuckOldAppearance = new Duck.Appearance
            {
                hairId = duck.appearance.hairId,
                bodyColourId = duck.appearance.bodyColourId,
                tufts = duck.appearance.tufts,
                eyeId = duck.appearance.eyeId,
                eyeColourId = duck.appearance.eyeColourId,
                crystalPupils = duck.appearance.crystalPupils,
                tattooId = duck.appearance.tattooId,
                tattooColour = duck.appearance.tattooColour
            };

            // With no pending colour, the tattoo icon takes the new duck's own tattoo colour.
            if (selectedTattooShopColour == null)
            {
                selectedTattooIconImage.color = duck.appearance.tattooColour;
            }

            // Each pending choice overrides the duck's own value, and with none pending the duck's
            // tattoo id and colour are kept.
            var duckTempAppearance = new Duck.Appearance
            {
                hairId = duck.appearance.hairId,
                bodyColourId = duck.appearance.bodyColourId,
                tufts = duck.appearance.tufts,
                eyeId = duck.appearance.eyeId,
                eyeColourId = duck.appearance.eyeColourId,
                crystalPupils = duck.appearance.crystalPupils,
                tattooId = selectedTattoo?.id ?? duck.appearance.tattooId,
                tattooColour = selectedTattooShopColour?.colour ?? duck.appearance.tattooColour
            };

            duckPreviewAvatar.SetAppearance(duckTempAppearance);
            duckPreviewAvatar.Happy(1f);

            duckPreviewAvatar.duckAnimation.ExpressionHappy(DuckAnimation.Direction.SouthEast, () =>
            {
                duckPreviewAvatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            });
        }

        /// <summary>
        /// Opens the duck chooser when none exists and closes it otherwise. The blur fades out if
        /// visible, other panels close first, and opening scales the chooser in over 0.3 s before
        /// the blur fades back in.
        /// </summary>
        void ToggleDuckSelectionPanel()
        {
            if (busy)
            {
                return;
            }

            busy = true;

            if (duckChooserBackgroundBlur.color.a > 0.5f)
            {
                Co.Animate(0.3f, f => duckChooserBackgroundBlur.color = Color.white.WithAlpha(1f - f), Ease.Linear);
            }

            if (duckChooser != null)
            {
                // When closing, focus returns to the duck select button after the 0.3 s close
                // animation.
                Wait(0.3f).Then(() => duckSelectButton.Select());
            }

            // Captured before the close starts, so the steps below run only when no chooser
            // existed at the time of the call.
            bool animatingIn = duckChooser == null;
            Wait(CloseAllOpenPanelsAndDialogues())
                .If(() => animatingIn)
                .Then(() =>
                {
                    busy = true;

                    duckChooser = DuckChooser
                        .Open(duckChooserParent.transform.position, DuckChooser.AnimationType.Cut, 940f)
                        .InitEquippedItems(SaveData.profile.flockDucks.ToArray(), OnDuckSelection, true);

                    duckChooser.transform.SetScaleXYZ(0f);
                    // The chooser's close event calls back into this toggle.
                    duckChooser.onClose += ToggleDuckSelectionPanel;

                    duckChooser.transform.SetParent(duckChooserParent.transform);
                    duckChooser.transform.localPosition = Vector3.zero;

                    // Scale is set to 0 again after reparenting, so the chooser starts invisible
                    // and grows with the animation below.
                    duckChooser.transform.SetScaleXYZ(0f);
                    duckChooser.gameObject.SetActive(true);
                })
                .Animate(0.3f, f =>
                {
                    // Busy is set again on every animation frame, so input stays locked while the
                    // chooser opens even if another chain clears the flag.
                    busy = true;
                    duckChooser.transform.SetScaleXYZ(f);
                }, Ease.In)
                .Then(() =>
                {
                    UpdateKeyboardNavigation();
                    duckChooser.GetComponentsInChildren<Selectable>()[0].Select();

                    busy = false;
                })
                .If(() => duckChooserBackgroundBlur.color.a < 0.3f)
                .Animate(0.3f, f => duckChooserBackgroundBlur.color = Color.white.WithAlpha(f), Ease.Linear);
        }

        /// <summary>
        /// Switches the item panel to a type. It does nothing while busy or when that type's panel
        /// is already open. Otherwise it refills an open panel in place, or closes everything and
        /// grows the panel in over 0.3 s.
        /// </summary>
        void ToggleItemSelectionPanel(ItemType type, bool open)
        {
            if (busy || (selectedItemType == type && itemSelectionPanel.activeSelf))
            {
                return;
            }

            busy = true;

            // Picker movement starts fresh for each toggle, so the first step after opening uses
            // the 0.2 s delay.
            colourPickerMoveDelay = 0f;
            colourPickerDirection = GameInputManager.Control.None;

            selectedItemType = type;

            // If the panel is already open for the other type, it is refilled in place and
            // refocused after 0.2 s, with no close and reopen. A closed panel is filled once it
            // is shown, so the new icons' parts are found.
            if (open && itemSelectionPanel.activeSelf)
            {
                PopulateItemSelectionPanel();
                Wait(0.2f).Then(() =>
                {
                    busy = false;
                    UpdateKeyboardNavigation();
                    itemSelectionPanel.GetComponentInChildren<Selectable>().Select();
                });
            }
            else
            {
                // With open false the call only closes the open panels and dialogues.
                var waitTime = CloseAllOpenPanelsAndDialogues();
                if (open)
                {
                    // Waits for the close animation, 0.3 s or 0, then activates the panel at scale
                    // 0 and fills it before scaling it up.
                    Wait(waitTime)
                        .Then(() =>
                        {
                            itemSelectionPanel.transform.SetScaleXYZ(0f);
                            itemSelectionPanel.SetActive(true);
                            PopulateItemSelectionPanel();
                            busy = true;
                        })
                        .Animate(0.3f, f =>
                        {
                            busy = true;
                            itemSelectionPanel.transform.SetScaleXYZ(f);
                        }, Ease.In)
                        .Then(() =>
                        {
                            UpdateKeyboardNavigation();
                            itemSelectionPanel.GetComponentInChildren<Selectable>().Select();
                            busy = false;
                        });
                }
            }


        }

        /// <summary>
        /// Refills the item panel for the current type. The tattoo grid is shown for tattoos and
        /// the colour picker for colours, and only tattoo mode creates icons.
        /// </summary>
        void PopulateItemSelectionPanel()
        {
            // Unity destroys objects at the end of the frame, so old icons still appear in child
            // searches made in the same frame.
            itemSelectionPanelContentContainer.GetComponentsInChildren<TattooShopItemIcon>().ForEach(icon => Destroy(icon.gameObject));

            // Tattoos are offered at 50 and colours at 30. The 60 fallback covers any other enum
            // value.
            int price = selectedItemType switch
            {
                ItemType.Tattoo => 50,
                ItemType.Colour => 30,
                _ => 60
            };

            itemSelectionPanelScrollRect.SetActive(selectedItemType == ItemType.Tattoo);
            colourPickerComponent.SetActive(selectedItemType == ItemType.Colour);

            if (selectedItemType == ItemType.Tattoo)
            {
                foreach (int id in availableItemIds)
                {
                    var icon = Instantiate(itemIconPrefab, itemSelectionPanelContentContainer.transform).GetComponent<TattooShopItemIcon>();
                    icon.Initialise(selectedItemType, id, price);
                    // The lambda's parameter shadows the loop variable but refers to the same
                    // clicked icon, and the price is captured per panel fill.
                    icon.AddOnClickListener(icon => OnTattooShopItemIconSelect(icon, price));

                    // Each icon's own render camera is zoomed by the screen width relative to
                    // 1920.
                    icon.GetComponentInChildren<Camera>().orthographicSize *= Screen.width / 1920f;

                    // On small screens the label height, the mask's bottom offset and the icon
                    // images' parents are scaled by 1.5.
                    if (isSmallScreen)
                    {
                        icon.GetComponentInChildren<TextMeshProUGUI>().rectTransform
                            .SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, icon.GetComponentInChildren<TextMeshProUGUI>().rectTransform.rect.height * 1.5f);
                        var maskRectTransform = icon.GetComponentInChildren<Mask>().GetComponent<RectTransform>();
                        maskRectTransform.offsetMin = new Vector2(maskRectTransform.offsetMin.x, maskRectTransform.offsetMin.y * 1.5f);
                        foreach (var iconTransform in maskRectTransform.GetComponentsInChildren<RawImage>().Select(image => image.transform.parent))
                        {
                            iconTransform.SetScaleXYZ(1.5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Click handler for a tattoo icon. It makes the tattoo pending, previews it on a copy of
        /// the preview appearance, relabels the buttons and buy price, and loads the icon texture.
        /// </summary>
        void OnTattooShopItemIconSelect(TattooShopItemIcon tattooShopItemIcon, int price)
        {
            // Compared with the snapshot rather than the preview, so re-picking the duck's
            // existing tattoo counts as not new and costs 0.
            bool hasNewTattoo = selectedDuckOldAppearance.tattooId <= 0 || tattooShopItemIcon.itemId != selectedDuckOldAppearance.tattooId;
            var duckTempAppearance = duckPreviewAvatar.appearance.Copy();

            if (selectedItemType == ItemType.Tattoo)
            {
                selectedTattoo = new Tattoo(tattooShopItemIcon.itemId);
                selectedTattoo.SetPrice(tattooShopItemIcon.itemPrice);
                duckTempAppearance.tattooId = tattooShopItemIcon.itemId;
                tattooButtonObject.GetComponent<Image>().sprite = itemTypeButtonOccupied;
                if (!hasNewTattoo) {
                    price = 0;
                }
                tattooButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = $"{price}<sprite=8>";
                // A new tattoo makes the colour free, otherwise a colour costs 30. This matches
                // the labels set in SelectColour.
                colourButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = (hasNewTattoo ? 0 : 30) + "<sprite=8>";

                tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "CLEAR";
                tattooButtonObject.GetComponentsInChildren<TextMeshProUGUI>()[1].color = Color.white;
                tattooClearButton.gameObject.SetActive(true);
                // The texture arrives through a callback, and the icon is tinted with the colour
                // in the copied appearance.
                GraphicsCache.GetTattooFront(tattooShopItemIcon.itemId, texture =>
                {
                    selectedTattooIconImage.color = duckTempAppearance.tattooColour;
                    selectedTattooIconImage.texture = texture;
                });
            }

            duckPreviewAvatar.SetAppearance(duckTempAppearance);

            // Same rule as the buy label in SelectColour and the charge in Purchase.
            var buyButtonPrice = !hasNewTattoo ? selectedTattooShopColour?.price ?? 0 : selectedTattoo?.price ?? 0;
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{buyButtonPrice}<sprite=8>";

            UpdateKeyboardNavigation();
        }

        /// <summary>
        /// Rebuilds explicit navigation for the grid, the type and clear buttons, and buy and exit,
        /// based on what is shown now. The open chooser or panel's first Selectable is the left
        /// target of the right-hand controls.
        /// </summary>
        void UpdateKeyboardNavigation()
        {
            buyButton.interactable = selectedTattoo != null || selectedTattooShopColour != null;

            Selectable topLeftSelectable = null;
            if (duckChooser != null)
            {
                topLeftSelectable = duckChooser.GetComponentsInChildren<Selectable>()[0];
            }
            else if (itemSelectionPanel.activeSelf)
            {
                topLeftSelectable = itemSelectionPanel.GetComponentInChildren<Selectable>();
            }

            if (itemSelectionPanel.activeSelf && selectedItemType == ItemType.Tattoo)
            {
                // The column count is found by walking the icons until one's x is not right of the
                // previous one, which marks a wrapped row. With seven icons three to a row this
                // gives 3.
                var containerItems = itemSelectionPanel.GetComponentsInChildren<TattooShopItemIcon>().Select(icon => icon.GetComponent<Selectable>()).ToArray();
                int columns = 1;

                bool incrementColumns = true;
                while (incrementColumns)
                {
                    if (columns >= containerItems.Length || containerItems[columns].transform.position.x <= containerItems[columns - 1].transform.position.x)
                    {
                        incrementColumns = false;
                    }
                    else
                    {
                        columns++;
                    }
                }

                for (int i = 0; i < containerItems.Count(); ++i)
                {
                    var selectable = containerItems[i];

                    bool firstRowItem = i < columns;
                    // The integer division already floors, so the row test compares row indexes.
                    // With 7 icons in 3 columns, icon 6 is on the last row and icon 4's down
                    // target is clamped to 6.
                    bool lastRowItem = Mathf.Floor(i / columns) == Mathf.Floor((containerItems.Count() - 1) / columns);
                    bool firstColumnItem = i % columns == 0;
                    // The last icon also counts as last in its column, and moving right from any
                    // last-column icon goes to the tattoo button.
                    bool lastColumnItem = i % columns == columns - 1 || i == containerItems.Count() - 1;

                    selectable.navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnLeft = firstColumnItem ?
                            null :
                            containerItems[i - 1],
                        selectOnRight = lastColumnItem ?
                            tattooButton :
                            containerItems[i + 1],
                        selectOnUp = firstRowItem ?
                            null :
                            containerItems[i - columns],
                        selectOnDown = lastRowItem ?
                            null :
                            containerItems[Mathf.Min(i + columns, containerItems.Count() - 1)]
                    };
                }
            }

            duckSelectButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = topLeftSelectable,
                selectOnDown = tattooButton
            };

            tattooButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = topLeftSelectable,
                selectOnRight = colourButton,
                selectOnUp = duckSelectButton,
                selectOnDown = tattooClearButton.gameObject.activeSelf ? tattooClearButton : buyButton.interactable ? buyButton : exitButton
            };

            tattooClearButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = topLeftSelectable,
                selectOnRight = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton,
                selectOnUp = tattooButton,
                selectOnDown = buyButton.interactable ? buyButton : exitButton
            };

            colourButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = tattooButton,
                selectOnUp = duckSelectButton,
                selectOnDown = colourClearButton.gameObject.activeSelf ? colourClearButton : buyButton.interactable ? buyButton : exitButton
            };

            colourClearButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = tattooClearButton.gameObject.activeSelf ? tattooClearButton : tattooButton,
                selectOnUp = colourButton,
                selectOnDown = buyButton.interactable ? buyButton : exitButton
            };

            buyButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = topLeftSelectable,
                selectOnRight = exitButton,
                selectOnUp = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton
            };

            exitButton.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = buyButton.interactable ? buyButton : null,
                selectOnUp = colourClearButton.gameObject.activeSelf ? colourClearButton : colourButton
            };
        }

        /// <summary>
        /// Starts closing the item panel, the duck chooser and any dialogue, and returns how long
        /// to wait: 0.3 s when something was open, 0 otherwise. The panels shrink over 0.3 s under
        /// busy, then are deactivated or closed, navigation is rebuilt and busy is released.
        /// </summary>
        float CloseAllOpenPanelsAndDialogues()
        {
            bool closingItemSelection = itemSelectionPanel.activeSelf;
            bool closingDuckSelection = duckChooser != null;
            bool closingDialogue = Dialogue.InProgress();
            
            // The non-short-circuit OR combines the three flags, all computed before anything
            // changes.
            bool animatingOut = closingItemSelection | closingDuckSelection | closingDialogue;
            if (animatingOut)
            {
                busy = true;
                if (closingDialogue)
                {
                    // A running dialogue ends at once without its own out-animation, so only the
                    // panels animate.
                    Dialogue.EndImmediately(animateOut: false, endClip: true);
                }
                Co.Animate(0.3f, f =>
                {
                    if (closingItemSelection) {
                        itemSelectionPanel.transform.SetScaleXYZ(1f - f);
                    }
                    if (closingDuckSelection)
                    {
                        duckChooser.transform.SetScaleXYZ(1f - f);
                    }
                }, Ease.In)
                    .Then(() =>
                    {
                        itemSelectionPanel.SetActive(false);

                        if (duckChooser != null)
                        {
                            duckChooser.Close();
                        }

                        UpdateKeyboardNavigation();
                        busy = false;
                    });
            }

            // Callers pass this to Wait so a new panel opens only after the old ones have shrunk
            // away.
            return animatingOut ? 0.3f : 0f;
        }
    }
}
