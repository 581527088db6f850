/*
 * Base MonoBehaviour for a shop scene. Start seeds the profile's stock seed once, pauses
 * TimeManager visuals (OnDestroy undoes this), loads dialogue JSON named after shopName and reads
 * the unlocked tier from the subclass. PopulateShop then reuses the saved four-tier stock or
 * builds new stock, and it lays out the UI. Update animates the shopkeeper's blinking and talking
 * and cross-fades the backgrounds when the day part changes. The busy and leaving flags gate item
 * selection, exiting and the automatic closing of dialogue, while subclasses supply storage, item
 * generation and purchasing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using Mivoza;

namespace Shops
{
	public abstract class ShopManager<T> : MonoBehaviour where T : ShopItem
	{
		public GameObject shopkeeper;
        public GameObject counter;

        public GameObject dialogueBubble;
        public Image shopkeeperBlinkingEyes;
		public Image shopkeeperOpenMouth;
        public bool useClosedMouth = false;
        public Image shopkeeperClosedMouth;

        /// <summary>
        /// Day background colour for any day part that is neither Day nor Night, used by both
        /// PopulateShop and Update.
        /// </summary>
        public Color duskDawnBackgroundTint = "FFE09F".HexToColor();
        public CanvasGroup controlsCanvasGroup;
		public TextMeshProUGUI coinCount;
        public ButtonMivoza exitButton;
        public Sprite exitButtonCondensedSprite;

        public AudioClip cashRegisterSound;
        public SpriteRenderer backgroundDay;
        public SpriteRenderer backgroundNight;

        [Header("Shop Details")]
        public string shopName;
		public string shopkeeperName;
        public Color dialogueHighlightColour;
        public VoiceClip[] voiceClips;
		public List<int> tierOneItemIds;
		public List<int> tierTwoItemIds;
		public List<int> tierThreeItemIds;
		public List<int> tierFourItemIds;

		protected TextMeshProUGUI dialogueBubbleName;
		protected ShopDialogues shopDialogues;

        /// <summary>
        /// ShowDialogue casts these values to index voiceClips, so voiceClips needs at least four
        /// clips in this order.
        /// </summary>
        protected enum ShopVoiceClipType 
        {
            Entry = 0,
			Purchase = 1,
			KeepLooking = 2,
			Exit = 3
        }

        protected int selectedTierIndex;
        protected int maxTierUnlockedIndex;
		/// <summary>
		/// Index 0 is tier one through index 3 for tier four; the entries are the saved lists
		/// themselves, so changing an entry changes shopData.
		/// </summary>
		protected List<ShopData<T>.ShopDataItem<T>>[] tiersByIndex;
		/// <summary>
		/// Set by SelectItem and ExitShop, and both return early while it is set; nothing in this
		/// class clears it.
		/// </summary>
		protected bool busy;
        protected bool leaving;
        private float timeSinceLastBlink;
        private float timeToNextBlink;
		private bool _talking;
		private float timeSinceLastMouthChange;
		private float timeToNextMouthChange;
        private Mivoza.Co.Routine shopkeeperTalkingCoroutine;
        private TimeManager.DayPart currentDayPart;

        protected abstract ShopData<T> GetShopData();
        protected abstract void SetShopData(ShopData<T> newShopData);
		protected abstract int GetBuildingUpgradeLevel();
		protected abstract List<T> GenerateShopItemsFromIds(List<int> ids);
		protected abstract void Purchase();
        /// <summary>
        /// Each read calls GetShopData again, and assigning replaces the subclass's saved object.
        /// </summary>
        protected ShopData<T> shopData
        {
            get
            {
                return GetShopData();
            }
            set
            {
                SetShopData(value);
            }
        }
        /// <summary>
        /// Below 1000 pixels wide, PopulateShop enlarges the scene and condenses the exit button.
        /// </summary>
        protected bool isSmallScreen
        {
            get
            {
                return Screen.width < 1000;
            }
        }
        protected bool talking
		{
			get 
			{
				return _talking;
			}
			// Switching talking off also hides the open mouth, so the shopkeeper never stays with
			// an open mouth after speaking.
			private set 
			{
				_talking = value;
				if (value == false) {
					shopkeeperOpenMouth.enabled = false;
				}
			}
		}

		protected virtual void Start()
		{
            // -1 marks a profile with no seed yet; the seed is generated once, from 0 to 99999,
            // and then kept.
            if (SaveData.profile.shopStockRandomSeed == -1) {
                SaveData.profile.shopStockRandomSeed = UnityEngine.Random.Range(0, 100000);
            }

            TimeManager.instance.pauseVisuals = true;
            
			leaving = false;
			// For example, a shopName of "Shoe Shop" loads "Dialogue/Shops/ShoeShop".
			TextAsset textAsset = ResourcesCache.LoadTextAsset("Dialogue/Shops/" + shopName.Replace(" ", ""));
			shopDialogues = JsonUtility.FromJson<ShopDialogues>(textAsset.text);
			shopkeeperBlinkingEyes.enabled = false;
			shopkeeperOpenMouth.enabled = false;
            timeToNextBlink = UnityEngine.Random.Range(2f, 5f);
            timeToNextMouthChange = UnityEngine.Random.Range(0.05f, 0.15f);

            // Fetched before PopulateShop, which runs last here because its delayed entry line
            // reads shopDialogues.
            maxTierUnlockedIndex = GetBuildingUpgradeLevel();
            // Stores the starting day part so that Update fades only on later changes.
            currentDayPart = TimeManager.instance.currentTime;

            PopulateShop();
        }

		protected virtual void Update()
		{
			// Goes through ExitShop, which ignores the key while busy or while a popup is showing.
			if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
			{
				ExitShop();
			}

			// Controls drop to half opacity whenever they are not interactable, for example after
			// ExitShop.
			controlsCanvasGroup.alpha = controlsCanvasGroup.interactable ? 1f : 0.5f;

			// Shows the blink image for 0.2 s, then waits a fresh random 2–5 s before the next
			// blink.
			if (timeSinceLastBlink >= timeToNextBlink) {
				timeSinceLastBlink = 0f;
                timeToNextBlink = UnityEngine.Random.Range(2f, 5f);
                shopkeeperBlinkingEyes.enabled = true;
				Co.Wait(0.2f).Then(() => shopkeeperBlinkingEyes.enabled = false);
			}

			timeSinceLastBlink += Time.deltaTime;

			// While talking, the open mouth toggles every 0.05–0.15 s; the mouth timer advances
			// only during speech.
			if (talking) {
				if (timeSinceLastMouthChange > timeToNextMouthChange) {
					timeSinceLastMouthChange = 0f;
                    timeToNextMouthChange = UnityEngine.Random.Range(0.05f, 0.15f);
					shopkeeperOpenMouth.enabled = !shopkeeperOpenMouth.enabled;
				}
				timeSinceLastMouthChange += Time.deltaTime;
			}

			if (useClosedMouth) {
				// The closed mouth always mirrors the open mouth, so exactly one of them shows.
				shopkeeperClosedMouth.enabled = !shopkeeperOpenMouth.enabled;
			}

            if (TimeManager.instance.currentTime != currentDayPart) {
                currentDayPart = TimeManager.instance.currentTime;
                var oldDayBackgroundColour = backgroundDay.color;
                var oldNightBackgroundColour = backgroundNight.color;
                // Day gives day white and night clear; Night gives day clear and night white; any
                // other part gives the tinted day and a clear night.
                var newDayBackgroundColour = currentDayPart == TimeManager.DayPart.Day ? Color.white : currentDayPart == TimeManager.DayPart.Night ? Color.clear : duskDawnBackgroundTint;
                var newNightBackgroundColour = currentDayPart == TimeManager.DayPart.Night ? Color.white : Color.clear;
                Debug.Log("changing day/night");
                // The fade runs for 5 s from the colours the backgrounds have now, so a change
                // during a fade starts from the partly faded colours.
                Co.Animate(5f, f =>
                {
                    backgroundDay.color = Color.Lerp(oldDayBackgroundColour, newDayBackgroundColour, f);
                    backgroundNight.color = Color.Lerp(oldNightBackgroundColour, newNightBackgroundColour, f);
                }, Co.Ease.Linear);
            }
		}

        void OnDestroy() 
        {
            TimeManager.instance.pauseVisuals = false;
        }
		
		protected virtual void PopulateShop()
		{
			// Stock is regenerated only when there is no save or tier one is missing or empty; in
			// that case all four tiers are rebuilt and any saved stock in the other tiers is
			// discarded.
			if (shopData == null || shopData.tierOneItems == null || shopData.tierOneItems.Count == 0) {
				// FromItem marks each new item in stock with zero restock time.
				shopData = new ShopData<T>
				{
					tierOneItems = GenerateShopItemsFromIds(tierOneItemIds).Select(item => ShopData<T>.ShopDataItem<T>.FromItem(item)).ToList(),
					tierTwoItems = GenerateShopItemsFromIds(tierTwoItemIds).Select(item => ShopData<T>.ShopDataItem<T>.FromItem(item)).ToList(),
					tierThreeItems = GenerateShopItemsFromIds(tierThreeItemIds).Select(item => ShopData<T>.ShopDataItem<T>.FromItem(item)).ToList(),
					tierFourItems = GenerateShopItemsFromIds(tierFourItemIds).Select(item => ShopData<T>.ShopDataItem<T>.FromItem(item)).ToList()
				};
			}

			tiersByIndex = new List<ShopData<T>.ShopDataItem<T>>[] { shopData.tierOneItems, shopData.tierTwoItems, shopData.tierThreeItems, shopData.tierFourItems };

            Co.Wait(1f).Then(() => {
                ShowDialogue(shopDialogues.entry, ShopVoiceClipType.Entry);
            });

			coinCount.text = string.Format("<sprite=8>{0}", SaveData.profile.coins);

			// Each call to PopulateShop adds one more listener.
			exitButton.onClick.AddListener(ExitShop);

            // On small screens the counter and coin panel scale to 1.3 and the shopkeeper to 1.5;
            // the exit button switches to the condensed sprite at its native size with a
            // sprite-only label.
            if (isSmallScreen) {
                counter.transform.SetScaleXYZ(1.3f);
                shopkeeper.transform.SetScaleXYZ(1.5f);
                coinCount.transform.parent.SetScaleXYZ(1.3f);
                exitButton.GetComponent<Image>().sprite = exitButtonCondensedSprite;
                exitButton.GetComponent<Image>().SetNativeSize();
                exitButton.GetComponentInChildren<TextMeshProUGUI>().text = " <sprite=4>";
            }

            // The backgrounds start with the same colours Update fades towards, set at once
            // without a fade.
            backgroundNight.color = TimeManager.instance.currentTime == TimeManager.DayPart.Night ? Color.white : Color.clear;
            backgroundDay.color = TimeManager.instance.currentTime == TimeManager.DayPart.Day ? Color.white : TimeManager.instance.currentTime == TimeManager.DayPart.Night ? Color.clear : duskDawnBackgroundTint;
		}

        /// <summary>
        /// The early return only leaves this method, so an override that calls it cannot tell
        /// whether busy was already set.
        /// </summary>
        protected virtual void SelectItem(ShopData<T>.ShopDataItem<T> item) {
            if (busy) return;
			busy = true;
			Dialogue.EndImmediately(false, true);
		}

        protected void ShowDialogue(string dialogue, ShopVoiceClipType type = ShopVoiceClipType.Entry) {
            dialogueBubble.SetActive(false);
            Dialogue.SetName(shopkeeperName);
            Dialogue.speakerHighlightColour = dialogueHighlightColour;
            voiceClips[(int)type].Play();
            // Stopping the previous chain keeps an earlier line's close and music restore from
            // cutting into this one.
            shopkeeperTalkingCoroutine?.Stop();
            // Viewport coordinates run from 0 to 1, so subtracting 0.5 centres them; a bubble at
            // the middle of the screen gives (0, 0).
            Dialogue.ShowSimple(dialogue, (Vector2)(CameraFinder.main.ScreenToViewportPoint(dialogueBubble.transform.position) - Vector3.one * 0.5f), 700);
            // Music dips from 1 to 0.5 over 0.4 s, the mouth moves only while the text scrolls,
            // and 2 s after scrolling ends the line closes and the music returns to 1.
            shopkeeperTalkingCoroutine = Co.Animate(0.4f, f =>
                    {
                        Music.Dip(f.Lerp(1f, 0.5f));
                    })
                .WaitUntil(() => Dialogue.IsTextScrolling()).Then(() =>
                {
                    talking = true;
                })
                .WaitUntil(() => !Dialogue.IsTextScrolling()).Then(() =>
                {
                    talking = false;
                })
                .Wait(2f).Then(() =>
                {
                    // While leaving, ExitShop has already ended the dialogue, so it is not closed
                    // again.
                    if (!leaving) { 
                        Dialogue.EndImmediately(false, true);
                    }
                })
                .Animate(0.4f, f =>
                    {
                        Music.Dip(f.Lerp(0.5f, 1f));
                    });
        }

		protected virtual void ExitShop()
		{
            // Setting busy and leaving before the scene change makes SelectItem, a repeated Cancel
            // and pending dialogue closes all stand down.
            if (busy || PopupManager.popupShowing) return;

            Dialogue.EndImmediately();
			controlsCanvasGroup.interactable = false;
			busy = true;
            leaving = true;
            
			Transition.ToScene("The Flock");
		}
	}
}
