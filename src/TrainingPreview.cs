/*
 * Runs the popup for starting a training session in one skill at beginner or pro difficulty. Init
 * stores the skill and difficulty and builds the difficulty dropdown. RefreshScreen then redraws
 * the labels, the selected duck and the preview video each time either value changes. Opening duck
 * selection slides the main box aside while a duck chooser appears, and PickDuck slides it back
 * through CloseDuckSelection. Begin loads the scene named by the skill plus the difficulty with
 * the chosen duck as main duck, or opens selection first if no duck has been picked.
 */
using UnityEngine;
using System.Linq;
using Mivoza;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static WorldMap;
using Sirenix.OdinInspector;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;
using Lofelt.NiceVibrations;
using Shapes;

public class TrainingPreview : MonoBehaviour
{
	public TextMeshProUGUI titleSkill;
	public TextMeshProUGUI titleTraining;
	public TextMeshProUGUI duckName;
	public TextMeshProUGUI maxLevel;
	public TextMeshProUGUI maxLevelLabel;

	public RawImage titleIcon;
	public RawImage titleIconShadow;
	public RawImage duckPortrait;
	public RawImage videoImage;
	public Transform mainBox;
	public Button coverButton;
	public CanvasGroup beginButton;
	public VideoPlayer videoPlayer;

	public GameObject noDuckSelected;
	public GameObject duckSelected;
	public StatBar statBar;
	public Material staticMaterial;
	public DropdownMivoza dropdown;

	private Duck.Skill skill;
	private string typeText;
	private Duck selectedDuck;

	private bool pro;
	private bool animating = false;

	public void Init(Duck.Skill skill, bool pro, Duck duck = null)
	{
		this.skill = skill;
		this.pro = pro;

		titleSkill.text = skill.ToString();

		var col = Duck.GetSkillColour(skill);

		titleSkill.color = col;
		titleTraining.color = col;
		duckName.color = col;
		typeText = pro ? "Pro" : "Beginner";

		// Index 1 preselects Pro and 0 preselects Beginner. Each option sets the difficulty
		// through DropdownClicked.
		dropdown.Init(new[] { ("Beginner", (Action)(() => DropdownClicked(false))), ("Pro", (Action)(() => DropdownClicked(true))) }, pro ? 1 : 0);
		// The dropdown only opens once pro training for this skill is in the flock's unlocked
		// list.
		dropdown.checkIfCanOpen = () => SaveData.profile.theFlock.proSkillsUnlocked.Contains(skill);

		GraphicsCache.GetSkillIcon(skill, texture2D =>
		{
			titleIcon.texture = texture2D;
			titleIconShadow.texture = texture2D;
		});

		selectedDuck = duck;
		RefreshScreen();
	}

	private void RefreshScreen()
	{
		typeText = pro ? "Pro" : "Beginner";
		maxLevel.text = pro ? "100" : "50";
		maxLevelLabel.text = skill + " " + (pro ? "Pro" : "Beginner") + "\nMaximum Level";

		// Pro needs level 50 or more, so a lower-level duck is dropped and must be chosen again.
		if (pro && selectedDuck != null && selectedDuck.stats.GetLevel(skill) < 50) selectedDuck = null;

		noDuckSelected.SetActive(selectedDuck == null);
		duckSelected.SetActive(selectedDuck != null);

		maxLevel.color = new Color(0.2f, 0.2f, 0.2f);
		maxLevelLabel.color = new Color(0.2f, 0.2f, 0.2f);

		if (selectedDuck != null)
		{
			statBar.Init(selectedDuck, skill);
			// The red maximum-level text marks a duck that has already reached the beginner
			// maximum of 50.
			if (selectedDuck.stats.GetStat(skill).level >= 50 && !pro)
			{
				maxLevel.color = new Color(0.8f, 0.0f, 0.0f);
				maxLevelLabel.color = new Color(0.8f, 0.0f, 0.0f);
			}

			SetDuckImage(selectedDuck);
			duckName.text = selectedDuck.name;
		}

		SetVideo(selectedDuck);
	}

	private void SetVideo(Duck duck)
	{
		// The static material shows until the clip loads, and the completion handler then clears
		// it.
		videoImage.material = staticMaterial;
		int tierIndex = 0;
		// The clip tier is the level in tens, shifted down 5 for pro and clamped to 0–4. Level 37
		// beginner gives 3, level 73 pro gives 2, and level 100 pro gives 5, clamped to 4.
		if (duck != null) tierIndex = (duck.stats.GetLevel(skill) / 10f).FloorToInt() + (pro ? -5 : 0);
		tierIndex = tierIndex.Clamp(0, 4);

		Addressables.LoadAssetAsync<VideoClip>(skill + (pro ? "Pro" : "Beginner") + "Preview" + tierIndex).Completed += handle =>
		{
			videoPlayer.clip = handle.Result;
			videoPlayer.Play();
			videoImage.material = null;
		};
	}

	private void PickDuck(Duck duck)
	{
		// The portrait and stat bar are reloaded only when a different duck is picked.
		if (duck != selectedDuck)
		{
			SetDuckImage(duck);
			statBar.Init(duck, skill);
		}
		selectedDuck = duck;
		duckName.text = duck.name;
		CloseDuckSelection();

		noDuckSelected.Deactivate();
		duckSelected.Activate();
		beginButton.GetComponent<ButtonMivoza>().Select();
		
		SetVideo(duck);
	}

	private void SetDuckImage(Duck duck)
	{
		// The portrait stays hidden until the headshot arrives, then fades in over 0.3 seconds.
		duckPortrait.SetAlpha(0);
		AvatarImage.GetDuckHeadShot(duck.appearance, t =>
		{
			duckPortrait.texture = t;
			Co.Animate(0.3f, f => duckPortrait.SetAlpha(f));
		});
	}

	public void Close()
	{
		PopupManager.Close();

		// Ducks inside the training centre start moving again once the popup closes.
		if (TrainingCentre.instance && TrainingCentre.instance.ducksInside.Count > 0) TrainingCentre.instance.ducksInside.ForEach(x => x.movement.StartMoving(true));
	}

	public void Begin()
	{
		if (selectedDuck == null)
		{
			OpenDuckSelection();
		}
		else
		{
			AFK.instance.UpdateModel();
			TrainingCentre.insideDuck = selectedDuck;
            SaveData.profile.mainDuck = selectedDuck;
            CookieTransition.ToScene(skill + typeText, CookieTransition.Cookie.Race, Transition.Type.diamond);
        }
	}

	public void OpenDuckSelection()
	{
		// The animating flag drops open and close requests while a slide is running, so the two
		// slides cannot run at the same time on mainBox.
		if (animating) return;
		animating = true;
		coverButton.gameObject.Activate();

		Co.WaitOneFrame().Animate(0.3f, f => 
		{
			mainBox.SetLocalPosX(f.Lerp(0, -610));
			mainBox.GetComponent<CanvasGroup>().alpha = f.Lerp(1, 0.25f);
		}, Co.Ease.InOut).Then(() => animating = false);

		// The chooser is offered every flock duck, filtered to this skill, and picking one calls
		// PickDuck.
		DuckChooser.Open(new Vector3(270, 0), DuckChooser.AnimationType.FadeSlide, 825).InitRace(SaveData.profile.flockDucks.ToArray(), new[] { skill }, PickDuck, pro, () => PopupManager.AddToQueue(new TrainingGamePreview { skill = skill, pro = true, duck = selectedDuck })).SetFadeSlideSettings(new Vector3(880, 0), 0.3f);
		DuckChooser.instance.onClose = CloseDuckSelection;
	}

	public void CloseDuckSelection()
	{
		if (animating) return;
		animating = true;
		coverButton.gameObject.Deactivate();

		Co.Animate(0.3f, f =>
		{
			mainBox.SetLocalPosX(f.Lerp(-610, 0));
			mainBox.GetComponent<CanvasGroup>().alpha = f.Lerp(0.25f, 1f);
		}, Co.Ease.InOut).Then(() => animating = false);

		DuckChooser.instance.Close();
		beginButton.GetComponent<ButtonMivoza>().Select();
	}

	private void Update()
	{
		// Begin is dimmed until a duck is chosen, but it can still be clicked to open duck
		// selection.
		beginButton.alpha = selectedDuck == null ? 0.5f : 1f;

	}

	public void DropdownClicked(bool proClicked)
	{
		pro = proClicked;
		RefreshScreen();
	}
}
