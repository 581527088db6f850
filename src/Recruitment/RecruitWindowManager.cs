/*
 * Drives the popup that presents queued recruit ducks one at a time and lets the player name one
 * and add it to the flock. PopulateFromRecruitQueue must run first: it wires the button and field
 * listeners, captures the default item icons and shows the duck at index 0. The arrow handlers
 * cycle selectedDuckIndex through RecruitQueue.Get() and redraw via RefreshDuckDisplay. The add
 * button checks the nickname, the 15-duck cap and free tents, in that order.
 * AddSelectedDuckToFlock closes the popup, sets area unlock flags and hands the commit work to the
 * welcome window's callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mivoza;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Recruitment
{
	public class RecruitWindowManager : MonoBehaviour
	{
		public Button exitButton;
		[FormerlySerializedAs("flockSizeDuckIcon")] public Image houseIcon;
		[FormerlySerializedAs("flockSizeText")] public TextMeshProUGUI houseCount;
		public TextMeshProUGUI duckNameText;
		public TextMeshProUGUI title;

		public Image areaBanner;

		public RawImage hatIcon;
		public RawImage costumeIcon;
		public RawImage shoeIcon;
		public TMP_InputField nicknameField;
		public TextMeshProUGUI totalLevelText;
		public TextMeshProUGUI recruitQueueSizeText;
		public GameObject queueNavigationButtons;

		public Button addButton;

		public RawImage duckAvatarImage;

		public AnimationCurve shakeAnimationCurve;

		int selectedDuckIndex;
		/// <summary>
		/// True when houses outnumber flock ducks; it is set at populate time and not rechecked.
		/// </summary>
		bool canRecruitDucks;

		Texture defaultHatIcon;
		Texture defaultCostumeIcon;
		Texture defaultShoeIcon;
		Color defaultItemIconColor;

		List<RecruitQueue.RecruitQueueDuck> recruitQueue => RecruitQueue.Get();

		RecruitQueue.RecruitQueueDuck selectedDuck
		{
			get
			{
				// Past the end, e.g. index 0 of an empty queue, this yields the default value
				// instead of throwing.
				if (selectedDuckIndex >= recruitQueue.Count)
				{
					return default;
				}
				return recruitQueue[selectedDuckIndex];
			}
		}

		/// <summary>
		/// Generation counter for avatar requests; each InitialiseDuckAvatarImage call bumps it, so
		/// the stop condition of any older pending request turns true.
		/// </summary>
		int avatarId;

		public void PopulateFromRecruitQueue()
		{
			// Title
			if (recruitQueue.Count == 1)
			{
				title.text = "NEW RECRUIT!";
			}
			else
			{
				title.text = recruitQueue.Count + " NEW RECRUITS!";
			}

			selectedDuckIndex = 0;


			int flockCount = SaveData.profile.flockDucks.Count;
			int houseCount = TheFlockManager.instance.GetFlockObjectCount<HouseFlockObject>();
			// With 5 tents and 4 ducks this is true and the counter below shows 1; with 4 and 4 it
			// is false and shows 0 in noSpaceTextColor.
			canRecruitDucks = houseCount > flockCount;


			exitButton.onClick.AddListener(() =>
			{
				PopupManager.Close();
			});

			this.houseCount.text = (houseCount - flockCount).ToString();

			this.houseCount.color = canRecruitDucks ? Color.white : noSpaceTextColor;
			houseIcon.color = this.houseCount.color;

			nicknameField.onValueChanged.AddListener((newValue) =>
			{
				selectedDuck.duck.name = newValue;
			});


			// Captured before RefreshDuckDisplay runs, because RefreshItemIcons overwrites these
			// textures and colours and later restores them from these fields.
			defaultHatIcon			= hatIcon.texture;
			defaultCostumeIcon		= costumeIcon.texture;
			defaultShoeIcon			= shoeIcon.texture;
			defaultItemIconColor	= hatIcon.color;

			// RefreshDuckDisplay requests the avatar again, so the counter turns this first
			// request's stop condition true.
			InitialiseDuckAvatarImage();
			RefreshDuckDisplay();

			addButton.onClick.AddListener(() =>
			{
				// If duck has no nickname, wiggle its text box.
				string nickname = nicknameField.text.Replace(" ", "");
				if (nickname == "")
				{
					// Two back-to-back 0.3 s pulses, each scaling the field by 1 + 0.15·f.
					Co.Animate(0.3f, (f) =>
					{
						nicknameField.transform.localScale = (1 + f * 0.15f) * Vector3.one;
					}, Co.Ease.Hump).Animate(0.3f, (f) =>
					{
						nicknameField.transform.localScale = (1 + f * 0.15f) * Vector3.one;
					}, Co.Ease.Hump);
				}
				else if (SaveData.profile.flockDucks.Count >= 15)
				{
					// The 15-duck cap is checked before tent space: it queues the retire prompt
					// and a fresh recruit window, then closes this popup so the queue moves on.
					PopupManager.AddToQueue(new TwoButtonTitle()
					{
						title = "The Flock is full",
						message = "Would you like to *retire* a duck to make space for this new duck?",
						rightButtonLabel = "Okay",
						leftButtonLabel = "Cancel",
						rightButtonAction = () =>
						{
							// Pushed to the front so retirement shows before the recruit window
							// already queued behind it.
							PopupManager.AddToFrontOfQueue(new Retirement());
						}
					});
					PopupManager.AddToQueue(new RecruitWindow());
					PopupManager.Close();
				}
				else if (canRecruitDucks)
				{

					AddSelectedDuckToFlock();

				}
				else
				{
					PopupManager.AddToQueue(new SingleButtonNoTitle()
					{
						message = "You need to build a tent before you can recruit this duck!",
						buttonLabel = "Okay"
					});
					// Same reopen pattern as the full-flock case, then returns the flock manager
					// to Idle.
					PopupManager.AddToQueue(new RecruitWindow());
					PopupManager.Close();
					TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
				}
			});
		}

		void InitialiseDuckAvatarImage()
		{
			avatarId++;

			int thisAvatarId = avatarId;

			duckAvatarImage.SetAlpha(0);

			AvatarImage.GetDuckFullBodyMotion(selectedDuck.duck.appearance, (texture, avatar) =>
			{
				Co.Animate(0.3f, f =>
				{
					duckAvatarImage.SetAlpha(f);
				}, Co.Ease.Linear);
				duckAvatarImage.texture = texture;
				avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.RandomIdleType());
			}, 1024, stopCondition: () => !(thisAvatarId == avatarId));
		}

		bool readyToSwitchDuck = true;

		public void LeftButton()
		{
			if (!readyToSwitchDuck) { return; }
			// With fewer than two ducks there is nothing to cycle to.
			if (recruitQueue.Count < 2) return;
			
			// Adding Count keeps the operand non-negative: index 0 of 3 gives (0 - 1 + 3) % 3 = 2.
			selectedDuckIndex = (selectedDuckIndex - 1 + recruitQueue.Count) % recruitQueue.Count;
			
			OnQueueNavigationButtonClick();
		}

		public void RightButton()
		{
			if (!readyToSwitchDuck) { return; }
			if (recruitQueue.Count < 2) return;
			
			// Wraps forward: index 2 of 3 gives 0.
			selectedDuckIndex = (selectedDuckIndex + 1) % recruitQueue.Count;
			
			OnQueueNavigationButtonClick();
		}

		void OnQueueNavigationButtonClick()
		{
			RefreshDuckDisplay();
			// Blocks both arrows for 0.35 s after each switch.
			readyToSwitchDuck = false;
			Co.Wait(0.35f).Then(() =>
			{
				readyToSwitchDuck = true;
			});
		}

		void AddSelectedDuckToFlock()
		{
			PopupManager.Close();
				

			// The flock manager stays in Animating until ResetState at the end of the welcome
			// callback.
			TheFlockManager.instance.SetState(TheFlockManager.State.Animating);

			RecruitQueue.RecruitQueueDuck newRecruit = selectedDuck;
			
			print(newRecruit.areaRaceId + " GRAPE " +  selectedDuck.duck.homeArea);

			// Recruiting the duck from Quackbeard's Cove plays the cave
			// explosion in the Fishing Beach when the welcome window closes!
			WelcomeToTheFlock.instance.onClose = selectedDuck.areaRaceId == -1 && selectedDuck.duck.homeArea == WorldMap.Area.QuackbeardsCove
				? new Action(FishingBeachCave.instance.PlayExplosionCutscene)
				: null;

			// The Quackbeard's Cave opens next to the Fishing Beach if you've
			// recruited the duck from there!
			if (selectedDuck.areaRaceId == -1 && selectedDuck.duck.homeArea == WorldMap.Area.QuackbeardsCove)
			{
				SaveData.profile.hasOpenedFishingBeachCave = true;
			}
			
			// Recruiting the duck from Spring Meadows unlocks Tenzin!
			if (selectedDuck.areaRaceId == -1 && selectedDuck.duck.homeArea == WorldMap.Area.SpringMeadows)
			{
				SaveData.profile.theFlock.tenzinUnlocked = true;
			}
			
			// The vines don't open until you recruit Tenzin
			if (selectedDuck.areaRaceId == -1 && selectedDuck.duck.homeArea == WorldMap.Area.SpringMeadows)
			{
				// Replaces whatever onClose was set above; the Cove and Spring Meadows checks
				// can't both match, so nothing is lost.
				WelcomeToTheFlock.instance.onClose = new Action(TheFlockManager.instance.ShowVineChopDialogue);
			}
			
			// The Quackbeard's Cave opens next to the Fishing Beach if you've
			// recruited the duck from there!
			if (selectedDuck.areaRaceId == -1 && selectedDuck.duck.homeArea == WorldMap.Area.QuackbeardsCove)
			{
				SaveData.profile.hasOpenedFishingBeachCave = true;
			}
			// selectedDuck is re-read from the queue on each use inside this callback, so
			// RecruitQueue.Remove must stay last: after it the index points at a different entry
			// or past the end.
			WelcomeToTheFlock.instance.Init(selectedDuck.duck, () =>
			{
				selectedDuck.duck.name = nicknameField.text;
				
				// Only non-negative area race ids are recorded as race recruits.
				if (selectedDuck.areaRaceId >= 0)
				{
					SaveData.RecruitRaceDuck(selectedDuck.duck, selectedDuck.areaRaceId);
				}
					

				TheFlockManager.instance.AddDuckToFlock(selectedDuck.duck);
				SaveData.profile.recruitedCount++;
				// Each worn item (id not -1) is added to the inventory and marked as equipped by
				// this duck.
				if (selectedDuck.duck.appearance.hat.id != -1)
				{
					Inventory.AddItem(selectedDuck.duck.appearance.hat, -1);
					selectedDuck.duck.appearance.hat.equippedDuckId = selectedDuck.duck.id;
				}
				if (selectedDuck.duck.appearance.costume.id != -1)
				{
					Inventory.AddItem(selectedDuck.duck.appearance.costume, -1);
					selectedDuck.duck.appearance.costume.equippedDuckId = selectedDuck.duck.id;
				}
				if (selectedDuck.duck.appearance.shoe.id != -1)
				{
					Inventory.AddItem(selectedDuck.duck.appearance.shoe, -1);
					selectedDuck.duck.appearance.shoe.equippedDuckId = selectedDuck.duck.id;
				}
				RecruitQueue.Remove(selectedDuck, false);
				
				TheFlockManager.instance.ResetState();
			});
		}

		Color noSpaceTextColor => new Color(0.93f, 0.33f, 0.33f);

		/// <summary>
		/// Redraws every panel from selectedDuck; shared by populate and both arrow buttons.
		/// </summary>
		void RefreshDuckDisplay()
		{
			duckNameText.text = selectedDuck.duck.name;
			
			Debug.Log($"The sprite for the banner of the duck's home area has been set to the sprite " +
			          $"corresponding to {selectedDuck.duck.homeArea}.");

			RefreshItemIcons();
			
			// Bar i is initialised with skill (Duck.Skill)i, so statBars must be ordered like that
			// enum.
			for (int i = 0; i < statBars.Length; i++)
			{
				statBars[i].Init(selectedDuck.duck, (Duck.Skill) i);
			}
			totalLevelText.text = selectedDuck.duck.stats.GetTotalLevel().ToString(CultureInfo.InvariantCulture);
			// Shown one-based: index 1 of 5 reads 2/5.
			recruitQueueSizeText.text = $"{selectedDuckIndex + 1}/{recruitQueue.Count}";


			nicknameField.text = selectedDuck.duck.name;


			InitialiseDuckAvatarImage();
			// Banners are indexed by the home area's enum value, so areaBannerSprites must follow
			// WorldMap.Area order.
			areaBanner.sprite = areaBannerSprites[(int) selectedDuck.duck.homeArea];
		}

		void RefreshItemIcons()
		{
			// A slot with an item clears its texture, shows white at 1.3 scale and takes its
			// material when the callback supplies it; an empty slot restores the defaults captured
			// in PopulateFromRecruitQueue at scale 1.
			if (selectedDuck.duck.appearance.hat.id >= 0)
			{
				hatIcon.texture = null;
				InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.duck.appearance.hat, material =>
				{
					hatIcon.material = material;
				});
				hatIcon.color = Color.white;
				hatIcon.transform.SetScaleXYZ(1.3f);
			}
			else
			{
				hatIcon.material = null;
				hatIcon.texture = defaultHatIcon;
				hatIcon.color = defaultItemIconColor;
				hatIcon.transform.SetScaleXYZ(1);
			}
			if (selectedDuck.duck.appearance.costume.id >= 0)
			{
				costumeIcon.texture = null;
				InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.duck.appearance.costume, material =>
				{
					costumeIcon.material = material;
				});
				costumeIcon.color = Color.white;
				costumeIcon.transform.SetScaleXYZ(1.3f);
			}
			else
			{
				costumeIcon.material = null;
				costumeIcon.texture = defaultCostumeIcon;
				costumeIcon.color = defaultItemIconColor;
				costumeIcon.transform.SetScaleXYZ(1);
			}
			if (selectedDuck.duck.appearance.shoe.id >= 0)
			{
				shoeIcon.texture = null;
				InventoryUIManager.TryCreateInventoryItemMaterial(selectedDuck.duck.appearance.shoe, material =>
				{
					shoeIcon.material = material;
				});
				shoeIcon.color = Color.white;
				shoeIcon.transform.SetScaleXYZ(1.3f);
			}
			else
			{
				shoeIcon.material = null;
				shoeIcon.texture = defaultShoeIcon;
				shoeIcon.color = defaultItemIconColor;
				shoeIcon.transform.SetScaleXYZ(1);
			}
		}

		public Sprite[] areaBannerSprites;
		public StatBar[] statBars;
	}
}
