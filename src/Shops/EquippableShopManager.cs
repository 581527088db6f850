/*
 * Runs a shop for wearable items laid out as four tiers of six-slot shelves, where each icon
 * position matches the same position in the current tier's item list. PopulateShop wires the
 * icons, tier buttons and buy button. Update then restocks items whose restock time has passed and
 * closes the details window on a click outside it. Clicking an icon goes through SelectItem, which
 * slides in a details window showing the item on a mannequin; Purchase then charges coins, empties
 * that slot's stock and queues an inventory popup. After most of these steps
 * UpdateNavigationTargets rebuilds explicit controller navigation so it skips hidden icons, and
 * the shared busy flag makes Purchase and ExitShop return early while animations run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Mivoza;
using static Duck;
using UnityEngine.EventSystems;

namespace Shops {

	public abstract class EquippableShopManager<T> : ShopManager<T> where T : EquippableItem {

		public GameObject shelfParent;
		public GameObject tierOneShelf;
		public GameObject tierTwoShelf;
		public GameObject tierThreeShelf;
		public GameObject tierFourShelf;
		public Transform smokeParticlesTransform;
		
		public Button tierUpButton;
		public Button tierDownButton;

		public GameObject itemDetailsWindow;
		public MeshRenderer itemDetailsPreviewRenderer;
		public TextMeshProUGUI itemDetailsTitle;
		public TextMeshProUGUI itemDetailsDescription;
		public CanvasGroup itemDetailsBuyButtonCanvasGroup;
		public Button itemDetailsBuyButton;
		public GameObject itemDetailsRunningStat;
		public GameObject itemDetailsSwimmingStat;
		public GameObject itemDetailsFlyingStat;
		public GameObject itemDetailsClimbingStat;
		public GameObject itemDetailsJumpingStat;
		public GameObject itemDetailsBalancingStat;

		/// <summary>
		/// The item whose details are shown and which Purchase buys; it is set after the SelectItem
		/// delay and reset to the first item of the new tier on a tier change.
		/// </summary>
		protected ShopData<T>.ShopDataItem<T> selectedItem;
		/// <summary>
		/// Icons found in children, in hierarchy order; index i shows item i of selectedTier, and
		/// the navigation code indexes icons 0 to 5, so at least six are needed.
		/// </summary>
		protected List<EquippableShopItemIcon> itemIconImages;
		/// <summary>
		/// Read each time it is used, so lambdas that call it see the tier current at call time,
		/// not the tier current when they were made.
		/// </summary>
		protected List<ShopData<T>.ShopDataItem<T>> selectedTier => tiersByIndex[selectedTierIndex];
		/// <summary>
		/// Shelves in tier order; after PopulateShop and each tier change only the one at
		/// selectedTierIndex is active.
		/// </summary>
		private GameObject[] shelfObjects;

		/// <summary>
		/// Built anew on each access; Skill.Energy has no entry, so PopulateItemDetailsWindow has
		/// to skip it.
		/// </summary>
		private Dictionary<Skill, GameObject> itemDetailStatsBySkill => new Dictionary<Skill, GameObject> {
			{Skill.Running, itemDetailsRunningStat},
			{Skill.Swimming, itemDetailsSwimmingStat},
			{Skill.Flying, itemDetailsFlyingStat},
			{Skill.Climbing, itemDetailsClimbingStat},
			{Skill.Jumping, itemDetailsJumpingStat},
			{Skill.Balancing, itemDetailsBalancingStat},
		};

		public Avatar mannequinAvatar;
		public AudioClip whooshSound;

		protected override void Update() {
			
			base.Update();
			
			itemDetailsWindow.transform.GetChild(0).Float(Vector3.zero, 5f, 1f);
			
			// Half alpha marks a buy button the player cannot afford, as set in
			// PopulateItemDetailsWindow.
			itemDetailsBuyButtonCanvasGroup.alpha = itemDetailsBuyButton.interactable ? 1f : 0.5f;

			// While controls are enabled, a disabled tier button shows at half alpha; while the
			// whole group is off, both buttons show full white.
			if (controlsCanvasGroup.interactable) {
				tierUpButton.GetComponent<Image>().color = Color.white.WithAlpha(tierUpButton.interactable ? 1f : 0.5f);
				tierDownButton.GetComponent<Image>().color = Color.white.WithAlpha(tierDownButton.interactable ? 1f : 0.5f);
			} else {
				tierUpButton.GetComponent<Image>().color = Color.white;
				tierDownButton.GetComponent<Image>().color = Color.white;
			}

			if (GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse) && itemDetailsWindow.activeSelf) {
				// Scales the window rect from a 1920-wide reference to the real screen, centred on
				// the scaled anchored x and mid-screen height. For example, at 1280 wide the
				// factor is 0.667, so a 600-unit-wide window is tested as 400 pixels wide.
				var internalRect = new Rect(itemDetailsWindow.GetComponent<RectTransform>().rect);
				internalRect = internalRect.SetMin(internalRect.min * (Screen.width / 1920f));
				internalRect = internalRect.SetMax(internalRect.max * (Screen.width / 1920f));
				internalRect = internalRect.SetCenter(new Vector2(itemDetailsWindow.GetComponent<RectTransform>().anchoredPosition.x * (Screen.width / 1920f), Screen.height / 2f));
				if (!internalRect.Contains(Input.mousePosition)) {
					// A release over an icon is left to that icon's click, so only a release
					// outside both the window and every icon shrinks and hides the window.
					if (itemIconImages.All(icon => !icon.IsMouseOverIcon())) {
						busy = true;
						EventSystem.current.SetSelectedGameObject(null);
						(0.3f).Animate(f => itemDetailsWindow.transform.SetScaleXYZ(1f - f),
							Co.Ease.In)
							.Then(() => {
							itemDetailsWindow.SetActive(false);
							busy = false;
							SelectFirstActive();
						});
					}
				}
			}

			// Restocks any item in the current tier whose restock game time has arrived, giving it
			// a freshly generated item with the same id. The icon at the item's list index is
			// updated, and its material arrives later through a callback.
			foreach (var item in selectedTier) {
				if (!item.inStock && item.gameTimeToRestock <= SaveData.profile.gameTime) {
					item.item = GenerateShopItemFromId(item.item.id);
					item.inStock = true;
					var index = selectedTier.IndexOf(item);
					itemIconImages[index].Restock();
					GetIconMaterialFromItem(item.item, material => { itemIconImages[index].SetIconMaterial(material); });
				}
			}
		}

		protected override void PopulateShop() {

			base.PopulateShop();
			
			itemIconImages = GetComponentsInChildren<EquippableShopItemIcon>().ToList();
			// Tier lists indexed 0 to 3, which ChangeTier steps through.
			tiersByIndex = new List<ShopData<T>.ShopDataItem<T>>[] {shopData.tierOneItems, shopData.tierTwoItems, shopData.tierThreeItems, shopData.tierFourItems};
			selectedTierIndex = 0;

			shelfObjects = new GameObject[] {tierOneShelf, tierTwoShelf, tierThreeShelf, tierFourShelf};
			// Only the first tier's shelf shows at start.
			shelfObjects.ForEach(obj => obj.SetActive(false));
			shelfObjects[0].SetActive(true);

			// Same restock rule as Update; items still waiting for their restock time are shown as
			// purchased on their icon.
			foreach (var item in selectedTier) {
				if (!item.inStock) {
					if (item.gameTimeToRestock <= SaveData.profile.gameTime) {
						item.item = GenerateShopItemFromId(item.item.id);
						item.inStock = true;
						var index = selectedTier.IndexOf(item);
						itemIconImages[index].Restock();
						GetIconMaterialFromItem(item.item, material => { itemIconImages[index].SetIconMaterial(material); });
					} else {
						itemIconImages[selectedTier.IndexOf(item)].Purchase();
					}
				}
			}
			
			itemDetailsWindow.SetActive(false);
			itemDetailsBuyButton.onClick.AddListener(Purchase);

			// Icons whose tier-one item is out of stock get no item, material or click handler
			// here. The click handler reads selectedTier when clicked, so after a tier change the
			// same icon selects the new tier's item at its position.
			itemIconImages.ForEach(icon => {
				if (!selectedTier[itemIconImages.IndexOf(icon)].inStock) return;
				var index = itemIconImages.IndexOf(icon);
				icon.SetItem(selectedTier[index].item);
				GetIconMaterialFromItem(selectedTier[index].item, icon.SetIconMaterial);
				icon.onClick = () => { SelectItem(selectedTier[index]); };
			});

			// maxTierUnlockedIndex works as a count here: the up button is live only if at least
			// two tiers are unlocked, which matches the index + 1 < max check in ChangeTier.
			tierUpButton.interactable = maxTierUnlockedIndex >= 2;
			tierDownButton.interactable = false;
			tierUpButton.onClick.AddListener(() => { ChangeTier(true); });
			tierDownButton.onClick.AddListener(() => { ChangeTier(false); });

			SelectFirstActive();

			UpdateNavigationTargets();
		}

		/// <summary>
		/// Gives controller focus to the first icon still active in the hierarchy, or to the exit
		/// button when every icon is hidden.
		/// </summary>
		private void SelectFirstActive() {
			var activeIcons = itemIconImages.Where(x => x.gameObject.activeInHierarchy).ToList();
			if (activeIcons.Count > 0) {
				activeIcons[0].selectable.Select();
			} else {
				exitButton.SelectWithoutSound();
			}
		}

		/// <summary>
		/// Moves one tier up or down while the shelf is lifted out of view and dropped back.
		/// Callers must keep the result within 0 to 3; the tier buttons do this by being disabled
		/// at the ends.
		/// </summary>
		protected void ChangeTier(bool increase) {
			EventSystem.current.SetSelectedGameObject(null);
			controlsCanvasGroup.interactable = false;
			busy = true;
			(0.3f).Animate(f => {
				shelfParent.transform.position = shelfParent.transform.position.WithY(f.Lerp(0.75f, 15f));
			}, Co.Ease.In)
				.Then(() => {
					// Swap items out with a visual effect
					if (increase) {
						selectedTierIndex++;
					} else {
						selectedTierIndex--;
					}
					selectedItem = selectedTier[0];
					itemIconImages.ForEach(icon => {
						var index = itemIconImages.IndexOf(icon);
						icon.SetItem(selectedTier[index].item);
						GetIconMaterialFromItem(selectedTier[index].item, icon.SetIconMaterial);
					});

					shelfObjects.ForEach(obj => obj.SetActive(false));
					shelfObjects[selectedTierIndex].SetActive(true);
				})
				.Animate(0.3f, f => {
					shelfParent.transform.position = shelfParent.transform.position.WithY(f.Lerp(15f, 0.75f));
				}, Co.Ease.In)
				.Then(() => {
					// Smoke is spawned at the marker transform's position, rotation and scale once
					// the new shelf has landed.
					GameObject obj = Mivoza.ResourcesCache.Instantiate("Smoke Particles");
					obj.transform.position = smokeParticlesTransform.position;
					obj.transform.rotation = smokeParticlesTransform.rotation;
					obj.transform.localScale = smokeParticlesTransform.localScale;
					// Example: with maxTierUnlockedIndex 3, index 1 keeps up enabled (2 < 3) but
					// index 2 disables it; down is enabled from index 1 upward.
					tierUpButton.interactable = selectedTierIndex + 1 < maxTierUnlockedIndex;
					tierDownButton.interactable = selectedTierIndex >= 1;
					controlsCanvasGroup.interactable = true;
					UpdateNavigationTargets();
					SelectFirstActive();
					busy = false;
				});
		}

		/// <summary>
		/// Fills the details window for selectedItem. It dresses the mannequin, sets the title,
		/// description and price, and enables buying only when coins cover the price. It then
		/// focuses the buy button and writes each stat line.
		/// </summary>
		private void PopulateItemDetailsWindow() {

			var appearance = new Appearance();
			appearance.hat = selectedItem.item as Hat; // only used when selected hat; create a clone
			if (appearance.hat != null) {
				appearance.hat = new Hat(selectedItem.item.id) {colourId = selectedItem.item.colourId};
			}

			appearance.costume = selectedItem.item as Costume;
			if (appearance.costume != null) {
				appearance.costume = new Costume(selectedItem.item.id) {colourId = selectedItem.item.colourId};
			}

			appearance.shoe = selectedItem.item as Shoe;
			if (appearance.shoe != null) {
				appearance.shoe = new Shoe(selectedItem.item.id) {colourId = selectedItem.item.colourId};
			}

			// The mannequin wears nothing in the slots the item does not fill.
			appearance.hat ??= new Hat();
			appearance.shoe ??= new Shoe();
			appearance.bodyColourId = 15;

			mannequinAvatar.SetWaterLine(-999999);
			mannequinAvatar.SetAppearance(appearance);

			itemDetailsTitle.text = selectedItem.item.GetName();
			itemDetailsDescription.text = selectedItem.item.description;
			itemDetailsBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedItem.item.GetPrice()}<sprite=8>";
			itemDetailsBuyButton.interactable = SaveData.profile.coins >= selectedItem.item.GetPrice();
			itemDetailsBuyButton.Select();
			var skills = ((Skill[])Enum.GetValues(typeof(Skill))).Cast<Skill>();
			foreach (var skill in skills) {
				if (skill != Skill.Energy) {
					// The second text under each stat object holds the value, for example "+2" for
					// a stat of 2.
					itemDetailStatsBySkill[skill].GetComponentsInChildren<TextMeshProUGUI>()[1].text =
						$"+{selectedItem.item.stats.ForSkill(skill)}";
				}
			}
		}

		/// <summary>
		/// Opens the details window for an item. If a window is already showing, it first slides up
		/// out of view. After 0.15 seconds selectedItem changes, the window is filled and slides in
		/// from below, then navigation is rebuilt and busy is cleared.
		/// </summary>
		protected override void SelectItem(ShopData<T>.ShopDataItem<T> item) {
			
			if (selectedItem == item && itemDetailsWindow.activeSelf) {
				print("already selecting that");
				return; // avoid double clicking fuckery
			}
			
			base.SelectItem(item);

			SFX.PlayClip(whooshSound);
			// Resets any shrink left by an earlier close or purchase.
			itemDetailsWindow.transform.SetScaleXYZ(1f);
			if (itemDetailsWindow.activeSelf) {
				0.15f.Animate(f => {
					itemDetailsWindow.transform.SetLocalPosY(f.Lerp(0, 1080));
				}, Co.Ease.In);
			}
			
			Co.Wait(0.15f).Then(() => {
					Debug.Log("item being selected: " + item.item.name);
					selectedItem = item;
					// Shown first, so the texts inside the window are found while it is filled.
					itemDetailsWindow.SetActive(true);
					PopulateItemDetailsWindow();
				})
				.Animate(0.15f, f => {
					itemDetailsWindow.transform.SetLocalPosY(f.LerpUnclamped(-1080, 0));
				}, Co.Ease.Out)
				.Then(() => {
					UpdateNavigationTargets();
					busy = false;
				});
		}

		/// <summary>
		/// Charges the price, marks the icon at selectedItem's list position as purchased, empties
		/// its stock and adds the item to the inventory. Meanwhile the details window shrinks away
		/// and the purchase dialogue plays.
		/// </summary>
		protected override void Purchase() {
			if (busy) return;
			SFX.PlayClip(cashRegisterSound);
			SaveData.profile.boughtClothing = true;
			if (selectedItem.item as Hat != null) {
				SaveData.profile.boughtHat = true;
			}
			SaveData.AddCoins(-selectedItem.item.GetPrice());
			coinCount.text = $"<sprite=8>{SaveData.profile.coins}";
			itemIconImages[selectedTier.IndexOf(selectedItem)].Purchase();
			selectedItem.EmptyStock();

			(0.3f).Animate(f => itemDetailsWindow.transform.SetScaleXYZ(1f - f), Co.Ease.In)
				.Wait(0.4f)
				.Then(() => {
					UpdateNavigationTargets();
					itemDetailsWindow.SetActive(false);
					ShowDialogue(shopDialogues.purchase, ShopVoiceClipType.Purchase);
				});

			Inventory.AddItem(selectedItem.item);
			
			var popup = new InventoryUI {focusItem = selectedItem.item};
			// Exit stays disabled through the whole sequence below. It waits a second, waits for
			// talking to end, queues the inventory popup and waits for it to open and close. Then
			// it refocuses, plays the keep-looking line, and re-enables exit a second later.
			exitButton.interactable = false;

			Debug.Log("Starting talk coroutine");
			Co.Wait(1f).Then(() => {
					Debug.Log("talking");
				})
				.WaitUntil(() => !talking)
				.Then(() => {
					Debug.Log("not talking");
				})
				.Wait(0.1f)
				.Then(() => {
					PopupManager.AddToQueue(popup);
				})
				.WaitUntil(() => PopupManager.popupShowing)
				.WaitUntil(() => !PopupManager.popupShowing)
				.Then(SelectFirstActive)
				.Wait(0.3f)
				.Then(() => {
					ShowDialogue(shopDialogues.keepLooking, ShopVoiceClipType.KeepLooking);
				})
				.Wait(1f)
				.Then(() => {
					exitButton.interactable = true;
				});
		}

		/// <summary>
		/// Refused while busy or while a popup is up; an open details window shrinks and hides
		/// while base.ExitShop runs.
		/// </summary>
		protected override void ExitShop() {
			if (busy || PopupManager.popupShowing) return;
			if (itemDetailsWindow.activeSelf) {
				(0.3f).Animate(f => itemDetailsWindow.transform.SetScaleXYZ(1f - f), Co.Ease.In).Then(() => itemDetailsWindow.SetActive(false));
			}

			base.ExitShop();
		}

		protected abstract T GenerateShopItemFromId(int id);

		/// <summary>
		/// Subclasses decide how each id becomes an item; the order of ids is kept.
		/// </summary>
		protected override List<T> GenerateShopItemsFromIds(List<int> ids) {
			return ids.Select(GenerateShopItemFromId).ToList();
		}

		protected abstract void GetIconMaterialFromItem(T item, Action<Material> then);

		/// <summary>
		/// Rebuilds explicit navigation for the six-icon grid, which ResetNavigation lays out as
		/// rows 0-1, 2-3 and 5-4. The buy button is linked on the outer edges only when the details
		/// window is open. The bottom icons lead down to the exit or tier buttons only while
		/// controls are interactable.
		/// </summary>
		private void UpdateNavigationTargets() {
			var itemIconSelectables = itemIconImages.Select(image => image.selectable).ToArray();
			
			var itemDetailBuyButtonVisible = itemDetailsWindow.activeSelf;
			var rightOfItemIcon = itemDetailBuyButtonVisible ? itemDetailsBuyButton : null;

			// Only outer edges are set here; ResetNavigation later rewrites the inner and vertical
			// links between icons but never these, nor the down links of icons 4 and 5.
			itemIconSelectables[0].SetSelectOnLeft(rightOfItemIcon);
			itemIconSelectables[1].SetSelectOnRight(rightOfItemIcon);
			
			itemIconSelectables[2].SetSelectOnLeft(rightOfItemIcon);
			itemIconSelectables[3].SetSelectOnRight(rightOfItemIcon);
			
			itemIconSelectables[4].SetSelectOnRight(rightOfItemIcon);
			itemIconSelectables[4].SetSelectOnDown(controlsCanvasGroup.interactable ? exitButton : null);
			itemIconSelectables[5].SetSelectOnLeft(rightOfItemIcon);
			// Icon 5 prefers the down tier button, then the up tier button, then exit.
			itemIconSelectables[5].SetSelectOnDown(controlsCanvasGroup.interactable ? 
				tierDownButton.interactable ? tierDownButton :
				tierUpButton.interactable ? tierUpButton :
				exitButton : null);

			tierUpButton.navigation = new Navigation {
				mode = Navigation.Mode.Explicit,
				selectOnLeft = rightOfItemIcon,
				selectOnRight = tierDownButton.interactable ? tierDownButton : exitButton,
				selectOnUp = itemIconSelectables[5],
			};

			tierDownButton.navigation = new Navigation {
				mode = Navigation.Mode.Explicit,
				selectOnLeft = tierUpButton.interactable ? tierUpButton : rightOfItemIcon,
				selectOnRight = exitButton,
				selectOnUp = itemIconSelectables[5],
			};

			exitButton.navigation = new Navigation {
				mode = Navigation.Mode.Explicit,
				selectOnLeft = tierDownButton.interactable ? tierDownButton : tierUpButton.interactable ? tierUpButton : rightOfItemIcon,
				selectOnUp = itemIconSelectables[4],
			};

			// Points the buy button's right link back at the icon showing the selected item, found
			// by matching item references.
			if (selectedItem != null) {
				var appearingItemIconSelectables = itemIconImages.Select(i => i.item).ToArray();
				var selectedItemIconSelectables = Array.IndexOf(appearingItemIconSelectables, selectedItem.item);
				itemDetailsBuyButton.SetSelectOnRight(itemIconSelectables[selectedItemIconSelectables]);
			}
			
			HandlePurchasedItems(itemIconImages);
		}

		/// <summary>
		/// First restores the full grid. Then, for each hidden icon, it joins that icon's
		/// neighbours to each other. Finally, for each active icon, it points each direction that
		/// has a visible candidate at the first one from GetDirectionPositions; directions with no
		/// visible candidate keep their earlier link.
		/// </summary>
		private void HandlePurchasedItems(List<EquippableShopItemIcon> itemIconSelectables) {
			ResetNavigation(itemIconSelectables);

			var shownIcons = new List<int>();
			var hiddenIcons = new List<int>();

			for (var i = 0; i < 6; i++) {
				ResetAllNeighbourNavigation(itemIconSelectables[i]);
				if (itemIconSelectables[i].gameObject.activeInHierarchy) {
					shownIcons.Add(i);
				} else {
					hiddenIcons.Add(i);
				}
			}

			for (var i = 0; i < 6; i++) {
				if (!itemIconSelectables[i].gameObject.activeInHierarchy) {
					continue;
				}

				var (left, right, down, up) = GetDirectionPositions(hiddenIcons, i);
				HandleMissingNavigation(itemIconSelectables, i, left, right, down, up);
			}
		}

		/// <summary>
		/// Lists, for one grid slot, the icons to try in each direction in order of preference,
		/// minus the hidden ones. Example: for icon 0, down is 2, 3, 5, 4; with 2 hidden, 3 comes
		/// first, so down from 0 goes to 3.
		/// </summary>
		private (List<int> left, List<int> right, List<int> down, List<int> up) GetDirectionPositions(List<int> hiddenIcons, int number) {
			var leftPositions = new List<int>();
			var rightPositions = new List<int>();
			var downPositions = new List<int>();
			var upPositions = new List<int>();

			if (number == 0) {
				downPositions.Add(2);
				downPositions.Add(3);
				downPositions.Add(5);
				downPositions.Add(4);

				rightPositions.Add(1);
				rightPositions.Add(3);
				rightPositions.Add(4);
			} else if (number == 1) {
				leftPositions.Add(0);
				leftPositions.Add(2);
				leftPositions.Add(5);

				downPositions.Add(3);
				downPositions.Add(2);
				downPositions.Add(4);
				downPositions.Add(5);
			} else if (number == 2) {
				rightPositions.Add(3);
				rightPositions.Add(1);
				rightPositions.Add(4);

				downPositions.Add(5);
				downPositions.Add(4);

				upPositions.Add(0);
				upPositions.Add(1);
			} else if (number == 3) {
				leftPositions.Add(2);
				leftPositions.Add(0);
				leftPositions.Add(5);

				downPositions.Add(4);
				downPositions.Add(5);

				upPositions.Add(1);
				upPositions.Add(0);
			} else if (number == 4) {
				leftPositions.Add(5);
				leftPositions.Add(2);
				leftPositions.Add(0);

				upPositions.Add(3);
				upPositions.Add(2);
				upPositions.Add(1);
				upPositions.Add(0);
			} else if (number == 5) {
				rightPositions.Add(4);
				rightPositions.Add(3);
				rightPositions.Add(1);

				upPositions.Add(2);
				upPositions.Add(3);
				upPositions.Add(0);
				upPositions.Add(1);
			}

			leftPositions.RemoveAll(hiddenIcons.Contains);
			rightPositions.RemoveAll(hiddenIcons.Contains);
			downPositions.RemoveAll(hiddenIcons.Contains);
			upPositions.RemoveAll(hiddenIcons.Contains);

			return (leftPositions, rightPositions, downPositions, upPositions);
		}

		private void HandleMissingNavigation(List<EquippableShopItemIcon> itemIconSelectables, int number, List<int> left, List<int> right, List<int> down, List<int> up) {
			
			if (left.Count > 0) {
				itemIconSelectables[number].selectable.SetSelectOnLeft(itemIconSelectables[left[0]].selectable);
			}

			if (right.Count > 0) {
				itemIconSelectables[number].selectable.SetSelectOnRight(itemIconSelectables[right[0]].selectable);
			}

			if (down.Count > 0) {
				itemIconSelectables[number].selectable.SetSelectOnDown(itemIconSelectables[down[0]].selectable);
			}

			if (up.Count > 0) {
				itemIconSelectables[number].selectable.SetSelectOnUp(itemIconSelectables[up[0]].selectable);
			}
		}

		/// <summary>
		/// For a hidden icon, links its current left and right neighbours to each other, and
		/// likewise its up and down neighbours, so moves pass over it; active icons are left alone.
		/// </summary>
		private void ResetAllNeighbourNavigation(EquippableShopItemIcon shopItemIcon) {
			if (shopItemIcon.gameObject.activeInHierarchy) return;
			var onLeft = shopItemIcon.selectable.FindSelectableOnLeft();
			var onRight = shopItemIcon.selectable.FindSelectableOnRight();
			var onUp = shopItemIcon.selectable.FindSelectableOnUp();
			var onDown = shopItemIcon.selectable.FindSelectableOnDown();
			if (onLeft && onRight) {
				onLeft.SetSelectOnRight(onRight);
			}

			if (onRight && onLeft) {
				onRight.SetSelectOnLeft(onLeft);
			}

			if (onUp && onDown) {
				onUp.SetSelectOnDown(onDown);
			}

			if (onDown && onUp) {
				onDown.SetSelectOnUp(onUp);
			}
		}

		/// <summary>
		/// Sets the inner links of the full grid: 0 beside 1, 2 beside 3, 5 beside 4, with columns
		/// 0-2-5 and 1-3-4.
		/// </summary>
		private void ResetNavigation(List<EquippableShopItemIcon> itemIconSelectables) {
			itemIconSelectables[0].selectable.SetSelectOnRight(itemIconSelectables[1].selectable);
			itemIconSelectables[2].selectable.SetSelectOnRight(itemIconSelectables[3].selectable);
			itemIconSelectables[5].selectable.SetSelectOnRight(itemIconSelectables[4].selectable);

			itemIconSelectables[1].selectable.SetSelectOnLeft(itemIconSelectables[0].selectable);
			itemIconSelectables[3].selectable.SetSelectOnLeft(itemIconSelectables[2].selectable);
			itemIconSelectables[4].selectable.SetSelectOnLeft(itemIconSelectables[5].selectable);

			itemIconSelectables[0].selectable.SetSelectOnDown(itemIconSelectables[2].selectable);
			itemIconSelectables[1].selectable.SetSelectOnDown(itemIconSelectables[3].selectable);
			itemIconSelectables[2].selectable.SetSelectOnDown(itemIconSelectables[5].selectable);
			itemIconSelectables[3].selectable.SetSelectOnDown(itemIconSelectables[4].selectable);

			itemIconSelectables[5].selectable.SetSelectOnUp(itemIconSelectables[2].selectable);
			itemIconSelectables[4].selectable.SetSelectOnUp(itemIconSelectables[3].selectable);
			itemIconSelectables[2].selectable.SetSelectOnUp(itemIconSelectables[0].selectable);
			itemIconSelectables[3].selectable.SetSelectOnUp(itemIconSelectables[1].selectable);
		}
	}
}
