/*
 * Holds several flock-scene interactables. TrainingPlatform shows a trainer on a podium, gives the
 * trainer a breathing idle, and pops a pulsing overhead skill icon on hover. Its context menu
 * leads to a TrainingGamePreview popup. ProTrainingChooser opens a popup whose
 * ProTrainerChooserManager adds one skill to proSkillsUnlocked, or cancels and calls UndoUpgrade
 * on the training centre. TrophyUI shows an owned trophy and, on click, locks zoom, hides the HUD
 * and moves the camera focus until its menu closes. TwoDFlockObject and TShirtOMatic respond to
 * clicks only in the Starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.Co;
using Object = UnityEngine.Object;

public class TrainingPlatform : FlockInteractable
{
	public Duck.Skill skill;
	public DuckAnimation.Direction animationDirection;
	public GameObject emptyPodium, fullPodium, trainer;
	/// <summary>
	/// Gates every update, hover and click method; only UpdatePodium sets it, so the platform stays
	/// inert until that is called with true.
	/// </summary>
	bool active;

	DuckAnimation duckAnimation;
	/// <summary>
	/// Accumulates frame time until it passes waitTime, a random delay of 0 to 1 seconds set in
	/// Awake, so each platform starts its idle after its own delay.
	/// </summary>
	float waitIdle;
	float waitTime;

	public Transform overheadIcon;
	public Vector3 offset;
	/// <summary>
	/// The icon's authored x scale, captured in Awake; the hover tweens and the pulse in LateUpdate
	/// all scale relative to it.
	/// </summary>
	float baseScale;

	CanvasGroup canvasGroup;
	/// <summary>
	/// While true, LateUpdate skips its pulse so it does not overwrite the scale that an enter or
	/// exit tween is setting.
	/// </summary>
	bool animating;
	Routine animationRoutine;

	void Awake()
	{
		duckAnimation = trainer.GetComponentInChildren<DuckAnimation>(true);
		waitTime = UnityEngine.Random.Range(0f, 1f);
		overheadIcon.gameObject.SetActive(false);
		baseScale = overheadIcon.transform.localScale.x;
		canvasGroup = overheadIcon.GetComponent<CanvasGroup>();
	}

	public void UpdatePodium(bool show)
	{
		active = show;
		emptyPodium.SetActive(!show);
		fullPodium.SetActive(show);
		trainer.SetActive(show);
	}

	public void Update()
	{
		if (!active)
		{
			return;
		}

		if (waitIdle > waitTime)
		{
			// Once the delay has passed, Idle is called every frame, not just once.
			duckAnimation.Idle(animationDirection, DuckAnimation.IdleType.Breathe);
		}
		else
		{
			waitIdle += Time.deltaTime;
		}
	}

	public void OpenPreview(bool pro)
	{
		if (!active)
		{
			return;
		}

		// The duck currently inside the training centre is previewed; the profile's main duck is
		// used when there is none.
		var duck = TrainingCentre.insideDuck;
		if (duck == null)
		{
			duck = SaveData.profile.mainDuck;
		}
		
		PopupManager.AddToQueue(new TrainingGamePreview{skill = skill, pro = pro, duck = duck});
	}

	public override void Click()
	{
		if (!active)
		{
			return;
		}
		
		// Three menus: with this skill's pro tier unlocked, both tiers are offered; with only
		// other pro skills unlocked, just beginner; with none unlocked, one "Train" entry that
		// uses the enum name rather than the skills array text.
		if (SaveData.profile.theFlock.proSkillsUnlocked.Contains(skill))
		{
			ContextMenu.Show(trainer.transform.position + new Vector3(0, 2, 1.5f), skills[(int)skill] + " Trainer", new[]
			{
				("Beginner Training", new Action(() =>
				{
					OpenPreview(false);
				})),
				("Pro Training", new Action(() =>
				{
					OpenPreview(true);
				}))
			});
		}
		else if (SaveData.profile.theFlock.proSkillsUnlocked.Count > 0)
		{
			
			ContextMenu.Show(trainer.transform.position + new Vector3(0, 2, 1.5f), skills[(int)skill] + " Trainer", new[]
			{
				("Beginner Training", new Action(() =>
				{
					OpenPreview(false);
				}))
			});
		}
		else
		{
			
			ContextMenu.Show(trainer.transform.position + new Vector3(0, 2, 1.5f), skills[(int)skill] + " Trainer", new[]
			{
				("Train " + skill, new Action(() =>
				{
					OpenPreview(false);
				}))
			});
		}
	}

	/// <summary>
	/// Indexed by (int)skill for menu titles, so its order must follow Duck.Skill, and any skill
	/// value of 7 or more would be out of range.
	/// </summary>
	private string[] skills = new[]
	{
		"Running",
		"Swimming",
		"Flying",
		"Climbing",
		"Jumping",
		"Balancing",
		"Energy"
	};

	public override void DirectDuckClick()
	{
		Click();
	}

	public override void MouseEnter()
	{
		if (!active)
		{
			return;
		}

		// The trainer is highlighted even during the tutorial; only the overhead icon is
		// suppressed.
		GetComponentInChildren<TrainerHighlights>().SetHighlight(true);

		if (Tutorial.showTutorial)
		{
			return;
		}
		
		var skillInfo = CanvasObjectSpawner.instance.trainingXpCounters.ToList()
			.Find(x => x.skill == skill);
		
		overheadIcon.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = skillInfo.image;
		overheadIcon.gameObject.SetActive(true);
		// Positioned now so the icon appears in place on its first frame, before LateUpdate runs.
		overheadIcon.transform.localPosition = (Vector2)overheadIcon.GetComponentInParent<Canvas>().WorldToCanvasPosition(trainer.transform.position + offset);
		animating = true;
		// Forcing the scale to 0 makes currentScale 0, so the tween always grows from nothing.
		// Alpha uses Max, so it never dips: if an interrupted exit left alpha at 0.6, it holds
		// there until f passes 0.6.
		overheadIcon.transform.SetScaleXYZ(0f);
		var currentScale = overheadIcon.localScale.x;
		var currentAlpha = canvasGroup.alpha;

		// Stopping the previous tween keeps an unfinished exit's Then from deactivating the icon
		// after this enter begins.
		animationRoutine?.Stop();
		animationRoutine = Animate(.2f, f =>
		{
			overheadIcon.SetScaleXYZ(f.Lerp(currentScale, baseScale));
			canvasGroup.alpha = Mathf.Max(f, currentAlpha);
		}, Ease.OutSoft).Then(() =>
		{
			animating = false;
		});
	}

	public override void MouseExit()
	{
		if (!active)
		{
			return;
		}
		
		GetComponentInChildren<TrainerHighlights>().SetHighlight(false);
		animating = true;
		// Starts from the current scale, so an interrupted enter shrinks from its partial size.
		// Min keeps alpha from rising: starting at 0.4, it stays there until f reaches 0.6.
		var currentScale = overheadIcon.localScale.x;
		var currentAlpha = canvasGroup.alpha;

		animationRoutine?.Stop();
		animationRoutine = Animate(.2f, f =>
		{
			overheadIcon.SetScaleXYZ(f.Lerp(currentScale, 0f));
			canvasGroup.alpha = Mathf.Min(1f - f, currentAlpha);
		}, Ease.InOut).Then(() =>
		{
			animating = false;
			overheadIcon.gameObject.SetActive(false);
		});
	}

	void LateUpdate()
	{
		if (!active)
		{
			return;
		}
		
		// Refreshed every frame, even while a tween runs, so the icon follows the trainer as the
		// camera moves.
		overheadIcon.transform.localPosition = (Vector2)overheadIcon.GetComponentInParent<Canvas>().WorldToCanvasPosition(trainer.transform.position + offset);
		if (animating)
		{
			return;
		}
		// Pulses about 5% around baseScale, for example 0.95 to 1.05 when baseScale is 1, with a
		// period of about 1.26 s. realtimeSinceStartup keeps the pulse running regardless of time
		// scale.
		overheadIcon.transform.SetScaleXYZ(baseScale + Mathf.Sin(Time.realtimeSinceStartup * 5f) * .05f);
	}
}

public class ProTrainerChooserManager : MonoBehaviour
{
	/// <summary>
	/// Order matters: entry i is assigned the skill (Duck.Skill)i in Awake.
	/// </summary>
	public GameObject[] trainings;
	private class TrainingButton
	{
		public ButtonMivoza buttonMivoza;
		public CanvasGroup canvasGroup;
		public Duck.Skill skill;
	}

	private List<TrainingButton> trainingButtons;

	internal TrainingCentre trainingCentre;
	
	void ButtonPressed(TrainingButton trainingButton)
	{
		// The skill is added before UpdateButton so the button dims at once, then the popup
		// closes.
		SaveData.profile.theFlock.proSkillsUnlocked.Add(trainingButton.skill);
		UpdateButton(trainingButton);
		Close();
	}

	void Close()
	{
		PopupManager.Close();
	}

	public void Cancel()
	{
		// Reverts the training-centre upgrade, so trainingCentre must already have been set by
		// ProTrainingChooser.Show.
		trainingCentre.UndoUpgrade();
		Close();
	}

	void Awake()
	{
		int i = 0;
		trainingButtons = new List<TrainingButton>();
		foreach (var training in trainings)
		{
			var button = new TrainingButton
			{
				buttonMivoza = training.GetComponent<ButtonMivoza>(),
				canvasGroup = training.GetComponent<CanvasGroup>(),
				skill = (Duck.Skill)i
			};
			// Replacing the event drops any listeners set in the inspector, leaving only
			// ButtonPressed.
			button.buttonMivoza.onClick = new Button.ButtonClickedEvent();
			button.buttonMivoza.onClick.AddListener(() =>
			{
				// button is declared inside the loop, so each listener captures its own entry.
				ButtonPressed(button);
			});
			UpdateButton(button);
			i++;
			trainingButtons.Add(button);
		}
	}

	void UpdateButton(TrainingButton trainingButton)
	{
		if (SaveData.profile.theFlock.proSkillsUnlocked.Contains(trainingButton.skill))
		{
			// Unlocked skills are dimmed to 0.15 alpha and made non-interactable, so a skill
			// cannot be picked twice.
			trainingButton.canvasGroup.interactable = false;
			trainingButton.canvasGroup.alpha = .15f;
		}
		else
		{
			trainingButton.canvasGroup.interactable = true;
			trainingButton.canvasGroup.alpha = 1f;
		}
	}
	
	void Start()
	{
		// Start runs after Awake has built the list; this needs at least one entry in trainings.
		trainingButtons[0].buttonMivoza.SelectWithoutSound();
	}
}

public class ProTrainingChooser : PopupManager.Popup
{
	internal TrainingCentre trainingCentre;

	public override void Show()
	{
		prefabName = "ProTrainingChooser";
		base.Show();
		// Handed over after base.Show creates window; the manager's Cancel depends on it.
		window.GetComponentInChildren<ProTrainerChooserManager>().trainingCentre = trainingCentre;
	}
}

public class TrophyInfos
{
	public TrophyInfo[] trophyInfos;
}

[Serializable]
public class TrophyInfo
{
	public int id;
	public string name, description;
}

public class TrophyUI : FlockInteractable
{
	internal SpriteRenderer spriteRenderer;
	public bool bigTrophy;
	/// <summary>
	/// Static and shared by all trophies, so only one can be focused at a time; the close action
	/// below clears it.
	/// </summary>
	static bool focused;
	internal TrophyItem trophyItem;
	float oldZoom;
	bool noTrophy;
	public Color colour;

	static System.Collections.Generic.Dictionary<string, Sprite> cachedIcons = new System.Collections.Generic.Dictionary<string, Sprite>();


	void Awake()
	{
		spriteRenderer = GetComponentInChildren<SpriteRenderer>();
	}

	public void UpdateIcon(int id)
	{
		// With no matching trophy in the inventory the sprite is hidden, and noTrophy blocks
		// clicks and hover.
		if (!Inventory.ContainsItem(new TrophyItem(id)))
		{
			spriteRenderer.gameObject.SetActive(false);
			noTrophy = true;
			return;
		}

		noTrophy = false;
		spriteRenderer.gameObject.SetActive(true);

		trophyItem = Inventory.GetItem<TrophyItem>(id);

		trophyItem.GetIcon(sprite =>
		{
			spriteRenderer.sprite = sprite;
		});
	}

	public override void Click()
	{
		if (!gameObject.activeInHierarchy || focused || noTrophy)
		{
			return;
		}
		
		focused = true;
		// LockZoom returns the previous zoom, kept so the close action can restore it.
		oldZoom = FlockCamera.instance.LockZoom();
		FlockHUD.instance.Hide();

		// Big trophies put the menu lower and pull the camera to 9 units forward instead of 10.
		if (bigTrophy)
		{
			ContextMenuTrophy.Show(spriteRenderer.transform.position + Vector3.right * 1.2f + Vector3.down * .2f, this);

			FlockCamera.instance.interiorFocusPosition = spriteRenderer.transform.position +
				Vector3.forward * 9f + Vector3.down * 2.5f + Vector3.right * .4f;
		}
		else
		{
			ContextMenuTrophy.Show(spriteRenderer.transform.position + Vector3.right + Vector3.up * .5f, this);
			
			FlockCamera.instance.interiorFocusPosition = spriteRenderer.transform.position +
				Vector3.forward * 10f + Vector3.down * 2.8f + Vector3.right * .4f;
		}

		// Undoes each change made above once the menu closes: clears focused, returns camera focus
		// to the museum position, restores zoom and shows the HUD.
		ContextMenuBase.instance.afterCloseAction = () =>
		{
			focused = false;
			FlockCamera.instance.interiorFocusPosition = Museum.instance.cameraPosition.position;
			FlockCamera.instance.UnlockZoom(oldZoom);
			FlockHUD.instance.StopHiding();
		};
	}

	public override void DirectDuckClick()
	{
		Click();
	}

	public override void MouseEnter()
	{
		if (!gameObject.activeInHierarchy || noTrophy)
		{
			return;
		}

		GetComponentsInChildren<DrawHighlight>().ForEach(x => x.WhiteHighlight());
		spriteRenderer.material.SetInt("_ShowBorder", 1);
	}

	public override void MouseExit()
	{
		if (!gameObject.activeInHierarchy || noTrophy)
		{
			return;
		}

		GetComponentsInChildren<DrawHighlight>().ForEach(x => x.RemoveWhiteHighlight());
		spriteRenderer.material.SetInt("_ShowBorder", 0);
	}
}

public class TShirtOMatic : TwoDFlockObject
{
	public override bool canInteract => isBuildingSiteActive;
	
	public override FlockNeed GetFlockNeed() => FlockNeed.Other;

	public override void Click()
	{
		// Repeats the base state check because, outside building-site mode, this class shows its
		// own menu instead of calling base.Click.
		if (TheFlockManager.instance.state != TheFlockManager.State.Starting)
		{
			return;
		}
		
		if (isBuildingSiteActive)
		{
			base.Click();
			return;
			
		}
		
		ContextMenu.Show(contextPosition, name, new[]
		{
			("Create T-Shirt", new Action(() =>
			{
				CookieTransition.ToScene("TShirt Machine", transform.position, CookieTransition.Cookie.Race, Transition.Type.curtains);
			})),
			("Edit", new Action(() =>
			{
				OpenEditMenu(contextPosition);
			}))
		});
	}
}

public class TwoDFlockObject : InteractiveFlockObject
{
	public Transform menuPoint;
	public SpriteRenderer image;

	/// <summary>
	/// Virtual so subclasses can place their context menu elsewhere than menuPoint.
	/// </summary>
	protected virtual Vector3 contextPosition => menuPoint.transform.position;

	public override void Click()
	{
		if (TheFlockManager.instance.state != TheFlockManager.State.Starting)
		{
			return;
		}

		if (isBuildingSiteActive)
		{
			// The base class only responds while a building site is active, opening the
			// construction menu 4 units above the object.
			OpenConstructionEditMenu(transform.position + Vector3.up * 4f);
		}
	}

	public override void MouseEnter()
	{
		// No border is drawn in ConstructionMode, but MouseExit clears it in every state.
		if (TheFlockManager.instance.state == TheFlockManager.State.ConstructionMode)
		{
			return;
		}

		image.material.SetInt("_ShowBorder", 1);
		GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
	}

	public override void MouseExit()
	{
		image.material.SetInt("_ShowBorder", 0);
		GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
	}

	public override Vector2Int[] GetHighlighterBackTiles() => Array.Empty<Vector2Int>();
}
