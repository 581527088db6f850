/*
 * Shows the end-of-round results popup for a training game. It fades in a dark backdrop, fills in
 * the xp and coin gains and renders the duck avatar. It then either animates the xp bar level by
 * level or, when playAnimations is false, writes the final values straight in. The starting level
 * is always found by subtracting this round's xpGained from the duck's current skill xp, so the
 * stats must already include the gain when Show runs. If the round crossed into a new block of ten
 * levels, AnimateUI queues a TrainingGameUpgradeUnlock popup and closes this one, and that popup
 * later queues this class again with playAnimations false.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.PopupManager;
public class TrainingGameOutro : Popup
{

	public TrainingGame trainingGame;
	private OutroStorage outroStorage;

	// Store the Duck object as a property on this class
	private Duck duck => TrainingGame.duck;
	/// <summary>
	/// Set in Show when the ending level's block of ten is higher than the starting one and
	/// gameLevel is below 4. It dims the buttons and makes AnimateUI hand over to the upgrade
	/// popup.
	/// </summary>
	private bool hasUnlockedNewPart;

	// Duck avatar
	private Avatar avatar;
	/// <summary>
	/// Chosen once per Show, so the avatar returns to the same idle after every happy reaction in
	/// AnimateXpBar.
	/// </summary>
	private DuckAnimation.IdleType baseIdleType;

	// Audio
	private AudioSource audioSource;

	/// <summary>
	/// When false, Show skips all animation and calls PopulateUIWithEndValues, and the buttons are
	/// always wired because the hasUnlockedNewPart branch is bypassed.
	/// </summary>
	public bool playAnimations = true;

	public override void Show()
	{
		prefabName = "TrainingGameOutro";
		base.Show();

		// Fade in the background 
		Image darkBg = window.GetComponentInChildren<Image>();
		// Alpha starts at 0, and Co.Animate raises it linearly to 0.25 over 0.3 seconds.
		darkBg.SetAlpha(0);
		Co.Animate(0.3f, value =>
		{
			darkBg.SetAlpha(value.Lerp(0, 0.25f));
		}, Co.Ease.Linear);

		// Handle to the storage component
		outroStorage = window.GetComponent<OutroStorage>();

		// Extrac the text objects
		window.GetComponentsInChildren<TextMeshProUGUI>().Extract(out var titleText, out var titleTextShadow, out var partText, out var xpGainedText, out var otherXpGainedText, out var levelsUntilNumberText, out var levelsUntilText, out var partText2,
			out var allPartsUnlockedText, out var levelText, out var xpBarText);
		// Hidden here and shown by AnimateTitleText once the rope panel has slid in.
		titleText.enabled = false;
		titleTextShadow.color = Duck.GetSkillColour(TrainingGame.instance.skill);
		levelText.color = Duck.GetSkillColour(TrainingGame.instance.skill);

		// Init text
		xpGainedText.text = $"+{trainingGame.xpGained.Round(1)}xp";
		otherXpGainedText.text = $"+{trainingGame.coinsGained.Round(1)}<sprite=8>";

		// Level before the round: the current total skill xp minus xpGained, mapped back to a
		// level.
		int startingLevel = duck.stats.GetLevel(duck.stats.GetXp(trainingGame.skill) - trainingGame.xpGained);
		// The part label is the block of ten plus 2, shifted down 5 for pro. For example, beginner
		// level 23 gives 2 + 2 = 4, shown as "PART 04", and pro level 63 gives 6 + 2 - 5 = 3. The
		// Replace turns "PART 010" into "PART 10" because a "0" is always prepended.
		float startingPart = Mathf.Floor(startingLevel / 10f) + 2 + (TrainingGame.instance.pro ? -5 : 0);
		partText2.text = $"PART 0{startingPart}".Replace("010", "10");

		window.GetComponentsInChildren<RawImage>().Extract(out var skillIconShadow, out var skillIcon, out var duckAvatarImage);
		GraphicsCache.GetSkillIcon(trainingGame.skill, (Texture2D texture2D) =>
		{
			skillIcon.texture = texture2D;
			skillIconShadow.texture = texture2D;
		});

		// Max-level test is level 5 or more for beginner and 10 or more for pro. It stops a capped
		// duck from looking sad when it earns under 1 xp.
		var hitMaxLevel = duck.stats.GetLevel(trainingGame.skill) >= 5 && !trainingGame.pro ||
						  duck.stats.GetLevel(trainingGame.skill) >= 10 && trainingGame.pro;
		// Set up the duck avatar
		baseIdleType = DuckAnimation.RandomIdleType();
	   
		AvatarImage.GetDuckFullBodyMotion(duck.appearance, (RenderTexture texture, Avatar avatar) =>
		{
			duckAvatarImage.texture = texture;
			this.avatar = avatar;
			// With under 1 xp and no cap, the duck plays an upset reaction and a sad expression,
			// then falls back to a breathing idle. Otherwise it idles with baseIdleType.
			if (TrainingGame.instance.xpGained < 1 && !hitMaxLevel)
			{
				this.avatar.Upset(3);
				this.avatar.duckAnimation.ExpressionSad(DuckAnimation.Direction.SouthEast, () => this.avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe));
			}
			else
			{
				this.avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, baseIdleType);
			}
		});

		var endingLevel = duck.stats.GetLevel(trainingGame.skill);
		// True only when the level crossed a multiple of ten (for example 18 to 21 moves the block
		// from 1 to 2) and gameLevel is below 4.
		hasUnlockedNewPart = Mathf.Floor(endingLevel / 10f) > Mathf.Floor(startingLevel / 10f) &&
							 TrainingGame.instance.gameLevel < 4;
		window.GetComponentsInChildren<Button>().Extract(out var nextButton, out var giveUpButton);
		// The buttons are live only when no upgrade popup will take over. Otherwise they are
		// dimmed to 0.4 alpha and made non-interactable, because AnimateUI closes this popup
		// itself.
		if (!hasUnlockedNewPart || !playAnimations)
		{
			nextButton.onClick.AddListener(() =>
			{
				Transition.ToScene(Game.sceneName);
			});

			giveUpButton.onClick.AddListener(() =>
			{
				// pauseVisuals is cleared on both give-up paths before anything else.
				TimeManager.instance.pauseVisuals = false;
				// During a speedrun, a confirmation popup is queued and this one is closed. "No,
				// no!" returns to the game scene, while "Yep." goes to the title screen and clears
				// the speedrunning flag.
				if (SpeedrunEvent.speedrunning)
				{
					PopupManager.AddToQueue(new TwoButtonTitle
					{
						title = "Give up?",
						message = "Exiting will abandon your current run",
						rightButtonLabel = "Yep.",
						leftButtonLabel = "No, no!",
						leftButtonAction = () => Transition.ToScene(Game.sceneName),
						rightButtonAction = () =>
						{
							Transition.ToScene("Title Screen");
							SpeedrunEvent.speedrunning = false;
						}
					});
					PopupManager.Close(false);
				}
				else Transition.ToScene("The Flock");
			});
		}
		else
		{
			nextButton.GetComponent<CanvasGroup>().alpha = 0.4f;
			nextButton.GetComponent<CanvasGroup>().interactable = false;
			giveUpButton.GetComponent<CanvasGroup>().interactable = false;
			giveUpButton.GetComponent<CanvasGroup>().alpha = 0.4f;
		}

		if (playAnimations)
		{
			// The coroutine is started on the xp bar text component, so it runs on that object.
			xpBarText.StartCoroutine(AnimateUI(titleText, titleTextShadow, levelText, levelsUntilNumberText, levelsUntilText, partText2, xpBarText, allPartsUnlockedText));
		}
		else
		{
			PopulateUIWithEndValues(titleTextShadow, levelText, levelsUntilNumberText, levelsUntilText, partText2, xpBarText, allPartsUnlockedText);
		}
	}

	/// <summary>
	/// Runs the animated sequence in order: set the starting values, slide the rope panel in and
	/// wait a second, pop the title, then fill the xp bar. Only after the bar finishes does it
	/// queue the upgrade popup.
	/// </summary>
	private IEnumerator AnimateUI(TextMeshProUGUI titleTextShadow, TextMeshProUGUI titleText, TextMeshProUGUI levelText, TextMeshProUGUI levelsUntilNumberText, TextMeshProUGUI levelsUntilText, TextMeshProUGUI partText, TextMeshProUGUI xpBarText, TextMeshProUGUI allPartsUnlockedText)
	{
		InitialiseUIValues(titleText, levelText, levelsUntilNumberText, levelsUntilText, partText, xpBarText, allPartsUnlockedText);
		// Slide the rope panel in
		yield return AnimateRopePanel();
		yield return new WaitForSeconds(1);

		// Show and pop the title
		AnimateTitleText(titleText, titleTextShadow);

		// Animate the XP going up
		yield return AnimateXpBar(levelText, levelsUntilNumberText, levelsUntilText, partText, xpBarText);
		if (hasUnlockedNewPart)
		{
			SFX.PlayClip(outroStorage.newPartUnlocked);
			// The part number sent to the upgrade popup is the new block of ten plus 1, shifted
			// down 5 for pro and capped at 5. For example, a beginner reaching level 21 gives 2 +
			// 1 = 3.
			PopupManager.AddToQueue(new TrainingGameUpgradeUnlock
			{
				partUnlocked = ((int)Mathf.Floor(duck.stats.GetLevel(trainingGame.skill) / 10f) + 1 - (TrainingGame.instance.pro ? 5 : 0)).Min(5),
				trainingGame = trainingGame,
				
			});
			PopupManager.Close();
		}
	}
	
	/// <summary>
	/// Puts the UI in its pre-round state from the starting level, so AnimateXpBar can count up
	/// from it.
	/// </summary>
	private void InitialiseUIValues(TextMeshProUGUI titleText, TextMeshProUGUI levelText, TextMeshProUGUI levelsUntilNumberText, TextMeshProUGUI levelsUntilText, TextMeshProUGUI partText, TextMeshProUGUI xpBarText, TextMeshProUGUI allPartsUnlockedText)
	{
		titleText.enabled = false;
		window.GetComponentsInChildren<Image>().Extract(9, out var xpBarBg, out var xpBarStart, out var xpBarParent, out var xpBarInner, out var xpBarEnd, out var xpBarMiddle, out var xpBarFlash);
		xpBarFlash.color = new Color(xpBarFlash.color.r, xpBarFlash.color.g, xpBarFlash.color.g, 0);
		
		var currentLevel = duck.stats.GetLevel(trainingGame.skill);
		var endXp = duck.stats.GetXp(trainingGame.skill);
		var startXp = endXp - trainingGame.xpGained;
		var startLevel = duck.stats.GetLevel(startXp);
	 
		// Tests the level cap on the starting level: 40 or more for beginner, 90 or more for pro.
		// Past the cap it hides the progress widgets and shows the all-parts-unlocked text.
		if (!trainingGame.pro && startLevel >= 40 || trainingGame.pro && startLevel >= 90)
		{
			xpBarBg.enabled = false;
			levelsUntilText.enabled = false;
			levelsUntilNumberText.enabled = false;
			partText.enabled = false;
			allPartsUnlockedText.enabled = true;
		}
		else
		{
			allPartsUnlockedText.enabled = false;
		}

		
		// Clamped at 0 so the xp into the level can't be negative.
		var startXpSinceLastLevel = Mathf.Max(startXp - duck.stats.GetXp(startLevel), 0);
		var totalXpForLevel = duck.stats.GetXp(startLevel + 1) - duck.stats.GetXp(startLevel);
		
		levelText.text = startLevel.ToString();
		
		// Levels left to the next multiple of ten. For example, level 23 gives 7 and "levels
		// until", while level 29 gives 1 and the singular "level until".
		levelsUntilNumberText.text = (10 - startLevel % 10).ToString();
		levelsUntilText.text = startLevel % 10 == 9 ? "level until" : "levels until";

		xpBarText.text = $"{(int)Mathf.Floor(startXpSinceLastLevel)}/{(int)Mathf.Ceil(totalXpForLevel)}";
		// Bar width is the fraction of the level filled times 400, and the end cap sits at that
		// width minus 182. For example, 50 of 125 xp gives a width of 160 with the cap at -22.
		xpBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((float)startXpSinceLastLevel / Mathf.Ceil(totalXpForLevel)) * 400);
		xpBarEnd.rectTransform.localPosition = Vector3.right * (((float)startXpSinceLastLevel / Mathf.Ceil(totalXpForLevel)) * 400 - 182);
	}
	
	/// <summary>
	/// Waits 0.1 seconds, then starts the rope slide-in. AnimateIn is not awaited, so the caller's
	/// one-second wait covers the slide.
	/// </summary>
	private IEnumerator AnimateRopePanel() 
	{
		yield return new WaitForSeconds(0.1f);
		window.GetComponentInChildren<RopeAnimationUI>().AnimateIn(1, 5);
	}

	private void AnimateTitleText(TextMeshProUGUI titleText, TextMeshProUGUI titleTextShadow)
	{
		titleText.enabled = true;
		titleTextShadow.enabled = true;
		PopUIElement(titleText.rectTransform, 0.2f);
		PopUIElement(titleTextShadow.rectTransform, 0.2f);
	}
	
	private IEnumerator AnimateXpBar(TextMeshProUGUI levelText, TextMeshProUGUI levelsUntilNumberText, TextMeshProUGUI levelsUntilText, TextMeshProUGUI partText, TextMeshProUGUI xpBarText)
	{
		// With no xp gained, the bar keeps its starting values and nothing is animated.
		if (trainingGame.xpGained == 0) yield break;
		window.GetComponentsInChildren<Image>().Extract(9, out var xpBarBg, out var xpBarStart, out var xpBarParent, out var xpBarInner, out var xpBarEnd, out var xpBarMiddle, out var xpBarFlash);
		
		var finalLevel = duck.stats.GetLevel(trainingGame.skill);
		var xpSinceLastLevel = (int)Mathf.Floor(duck.stats.GetXp(trainingGame.skill) - duck.stats.GetXp(finalLevel));
		var startXp = duck.stats.GetXp(trainingGame.skill) - trainingGame.xpGained;
		int displayedLevel = duck.stats.GetLevel(startXp);
		var startingLevel = displayedLevel;
		// Kept as a float so that 5 / levelsIncreased is a float division. When no level is gained
		// the result is infinity, so the time cap below has no effect.
		float levelsIncreased = finalLevel - displayedLevel;
		bool hasReachedNextPart = false;

		// Xp already earned into the starting level. Only the first pass starts from it; later
		// passes reset it to 0.
		float startingXp = startXp - duck.stats.GetXp(displayedLevel);
		
		float skipBy = 0;
		// Plays a tick sound every 0.1 seconds until the count passes finalLevel or the window is
		// destroyed.
		Co.DoUntil(() => displayedLevel > finalLevel || !window, () =>
		{
			skipBy += Time.deltaTime;
			if (skipBy > 0.1f)
			{
				SFX.PlayClip(outroStorage.singlePoint);
				skipBy = 0;
			}
		});
		
		
		// One pass per level, from the starting level through finalLevel inclusive. The last pass
		// fills only up to the xp held inside the final level.
		while (displayedLevel <= finalLevel)
		{
			// Increment to xpGainedForLevel or xpSinceLastLevel if it's the last level
			var totalXpForLevel = duck.stats.GetXp(displayedLevel + 1) - duck.stats.GetXp(displayedLevel);
			var xpGainedForLevel = displayedLevel < finalLevel ? totalXpForLevel : xpSinceLastLevel;
			// Adjust wait time so its shorter if lots of levels gained
			var waitTime = (xpGainedForLevel - startingXp) / totalXpForLevel;
			// waitTime is the share of the level filled in this pass, capped here at 5 /
			// levelsIncreased. For example, starting from 30 of 100 xp with two levels gained, the
			// first pass takes 0.7 s, under the 2.5 s cap.
			waitTime = waitTime.Min(5 / levelsIncreased);
			
			// The level number pops on every pass except the first, since the first pass shows the
			// starting level.
			if (displayedLevel > startingLevel)
			{
				PopUIElement(levelText.rectTransform, 0.2f, animationTime: waitTime);
			}
			
			// Animate the level up, keeping track of starting xp since last level
			Co.Animate(waitTime, f =>
			{
				levelText.text = displayedLevel.ToString();
				
				// Once a multiple of ten above the start is displayed, the levels-until count
				// stays at "0" for the rest of the run.
				if (displayedLevel > startingLevel && displayedLevel % 10 == 0)
					hasReachedNextPart = true;
				
				levelsUntilNumberText.text = hasReachedNextPart ? "0" : (10 - displayedLevel % 10).ToString();
				levelsUntilText.text = displayedLevel % 10 == 9 ? "level until" : "levels until";
				
				var xpThisLevel = f.Lerp(startingXp, xpGainedForLevel);
				xpBarText.text = $"{(int)Mathf.Floor(xpThisLevel)}/{(int)Mathf.Ceil(totalXpForLevel)}";
				xpBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((float)xpThisLevel / Mathf.Ceil(totalXpForLevel)) * 400);
				xpBarEnd.rectTransform.localPosition = Vector3.right * (((float)xpThisLevel / Mathf.Ceil(totalXpForLevel)) * 400 - 182);
			}, Co.Ease.Linear);
			// Wait until the level up is complete
			yield return new WaitForSeconds(waitTime);

			// Flash the xp bar
			if (Mathf.Floor(finalLevel / 10f) > Mathf.Floor(displayedLevel / 10f) && displayedLevel % 10 == 9)
			{
				// The bar flashes after filling a level ending in 9 when finalLevel lies in a
				// higher block of ten.
				Co.Animate(0.7f, f =>
				{
					// Flash the xp bar
					float flashAmount;
					// Alpha rises as f × 3.5 and reaches 1 at f = 0.2857, which is 0.2 s of the
					// 0.7 s. After that, 1.4 × (1 − f) brings it back to 0 at f = 1.
					if (f <= 0.2857143f)
						flashAmount = f * 0.7f * 5;
					else
						flashAmount = (1.4f * (1 - f)).Lerp(0, 1);
					xpBarFlash.color = new Color(xpBarFlash.color.r, xpBarFlash.color.g, xpBarFlash.color.g, flashAmount);
				}, Co.Ease.Linear);
			}
			
			// Every completed level except the last pops the bar and gives a happy reaction before
			// returning to baseIdleType.
			if (displayedLevel < finalLevel)
			{
				PopUIElement(xpBarParent.rectTransform, 0.1f, animationTime: waitTime);
				avatar.Happy(1);
				avatar.duckAnimation.ExpressionHappy(DuckAnimation.Direction.SouthEast, () => {
					avatar.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, baseIdleType);
				});
			}
			startingXp = 0;
			displayedLevel++;
		}
	}

	/// <summary>
	/// After a 0.05 s wait, snaps the rope to its end position and writes the final level's values
	/// directly.
	/// </summary>
	private void PopulateUIWithEndValues(TextMeshProUGUI titleText, TextMeshProUGUI levelText, TextMeshProUGUI levelsUntilNumberText, TextMeshProUGUI levelsUntilText, TextMeshProUGUI partText, TextMeshProUGUI xpBarText, TextMeshProUGUI allPartsUnlockedText)
	{
		Co.Wait(0.05f).Then(() => 
		{
			window.GetComponentInChildren<RopeAnimationUI>().MoveToAnimationEndPosition();
			var level = duck.stats.GetLevel(trainingGame.skill);
			var xpSinceLastLevel = duck.stats.GetXp(trainingGame.skill) - duck.stats.GetXp(level);
			var totalXpForLevel = duck.stats.GetXp(level + 1) - duck.stats.GetXp(level);
			titleText.enabled = true;
			levelText.text = duck.stats.GetLevel(trainingGame.skill).ToString();
			levelsUntilNumberText.text = (10 - level % 10).ToString();
			levelsUntilText.text = level % 10 == 9 ? "level until" : "levels until";
			// Same part formula as in Show, but taken from the final level.
			partText.text = $"PART 0{Mathf.Floor(level / 10f) + 2 + (TrainingGame.instance.pro ? -5 : 0)}".Replace("010", "10");
			xpBarText.text = $"{(int)Mathf.Floor(xpSinceLastLevel)}/{(int)Mathf.Ceil(totalXpForLevel)}";
			window.GetComponentsInChildren<Image>().Extract(9, out var xpBarBg, out var xpBarStart, out var xpBarParent, out var xpBarInner, out var xpBarEnd, out var xpBarMiddle, out var xpBarFlash);
			xpBarFlash.color = new Color(xpBarFlash.color.r, xpBarFlash.color.g, xpBarFlash.color.g, 0);
			if (!trainingGame.pro && level >= 40 || trainingGame.pro && level >= 90)
			{
				xpBarBg.enabled = false;
				levelsUntilText.enabled = false;
				levelsUntilNumberText.enabled = false;
				partText.enabled = false;
				allPartsUnlockedText.enabled = true;
			}
			else
			{
				allPartsUnlockedText.enabled = false;
			}
			xpBarMiddle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (xpSinceLastLevel / Mathf.Ceil(totalXpForLevel)) * 400);
			xpBarEnd.rectTransform.localPosition = Vector3.right * ((xpSinceLastLevel / Mathf.Ceil(totalXpForLevel)) * 400 - 182);
		});
	}
	private void PopUIElement(RectTransform rectTransform, float popAmount = 0.2f, float animationTime = 0.2f) 
	{
		// The scale is captured at call time, and Co.Animate with the Hump ease moves between it
		// and (1 + popAmount) times it.
		var initialScale = rectTransform.localScale;
		Co.Animate(animationTime, f =>
		{
			rectTransform.localScale = f.Lerp(initialScale, initialScale * (1 + popAmount)); 
		}, Co.Ease.Hump);
	}
}
