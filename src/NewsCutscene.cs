/*
 * Runs a news-studio cutscene around Dialogue. After one second it sets up the dialogue box and
 * calls NextDialogue, which derived classes fill in. Each completed sentence stops the speaking
 * anchor's mouth, then calls NextDialogue after 1.5 seconds, or sooner if the skip key is pressed.
 * Update dips music, animates rosebud and briefly reveals the skip button on the skip key. The
 * button opens a confirmation popup with time paused.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class NewsCutscene : MonoBehaviour
{
	[System.Serializable]
	public class Anchor
	{
		public string name;
		public int mouthId;
		public Image mouth;
		public Image eyelids;
		public Image eyesForward;
		public Sprite[] mouthOptions;
		public Vector2 mouthViewportPosition;
		public Transform inside;
		public Color colour;
		public bool lookingAtCamera;

		[Range(0, 5)]
		public float sway;

		[Range(0, 0.25f)]
		public float bob;

		[Range(2, 10)]
		public float swaySpeed;

		[Range(2, 10)]
		public float bobSpeed;

		internal bool moveMouth;

		float timeUntilBlink;


		/// <summary>
		/// Self-rescheduling chain: every 0.05 to 0.15 seconds it advances mouthId and shows
		/// mouthOptions[mouthId % length]; with 3 options, mouthId 4 shows index 1. Once moveMouth
		/// is false it rests on sprite 0.
		/// </summary>
		public void AnimateMouth()
		{
			Co.Wait(Random.Range(0.05f, 0.15f)).Then(() =>
			{
				mouthId++;
				if (!mouth)
					return;
				mouth.sprite = mouthOptions[mouthId % mouthOptions.Length];
				if (moveMouth)
					AnimateMouth();
				else
					mouth.sprite = mouthOptions[0];
			});
		}

		public void Update()
		{
			timeUntilBlink -= Time.deltaTime;
			// Blinks by showing the eyelids for 0.15 seconds, then waits a random 2 to 5 seconds
			// before the next blink.
			if (timeUntilBlink < 0)
			{
				timeUntilBlink = Random.Range(2f, 5f);
				eyelids.enabled = true;
				Co.Wait(0.15f).Then(() => eyelids.enabled = false);
			}

			var t = Time.timeSinceLevelLoad;
			// Sway 5 at swaySpeed 2 rocks between -5 and 5 degrees; bob 0.25 stretches Y between
			// 0.75 and 1.25.
			inside.SetLocalRotation(Mathf.Sin(t * swaySpeed) * sway);
			inside.SetScaleY(1 + Mathf.Sin(t * bobSpeed) * bob);
			// Reads the static instance, so Awake must have run before any anchor updates.
			eyesForward.gameObject.SetActive(lookingAtCamera || instance.trailerClip);
		}
	}

	public bool trailerClip;
	protected int currentDialogue;
	public ButtonMivoza skipButton;
	public Anchor rosebud;
	protected float musicDipAmount = 0.25f;
	protected bool skipping;

	void Awake()
	{
		instance = this;
	}

	protected virtual void SkipAction()
	{
		// Repeat requests are ignored once a skip has started; the scene change follows half a
		// second later.
		if (skipping)
			return;
		skipping = true;
		Co.Wait(0.5f).Then(() => Transition.ToScene("Intro Flyover"));
	}

	protected virtual void NextDialogue()
	{
	}

	void Start()
	{
		skipButton.GetComponent<CanvasGroup>().alpha = 0;
		skipButton.onClick.AddListener(() =>
		{
			Time.timeScale = 0;
			PopupManager.AddToQueue(
				new TwoButtonTitle
				{
					title = "Skip cutscene?",
					message = "Are you sure you want to skip the cutscene?",
					rightButtonLabel = "Skip",
					leftButtonLabel = "Cancel",
					leftButtonAction = () =>
					{
						if (skipButton.interactable)
							skipButton.Select();
						Time.timeScale = 1;
					},
					rightButtonAction = () =>
					{
						SkipAction();
						Time.timeScale = 1;
						Dialogue.Close();
						Dialogue.ResetOnSentenceCompleted();
					}
				});
			// Restores time scale once no popup shows, whichever button closed it.
			Co.WaitUntil(() => !PopupManager.popupShowing).Then(() => Time.timeScale = 1);
		});
		Co.Wait(1).Then(() =>
		{
			Dialogue.canvasSortOrder = 1;
			Dialogue.scale = 1.25f;
			Dialogue.SetTextStyle(Dialogue.TextStyle.Normal);
			// Clearing handlers first keeps earlier subscribers from also firing on sentence
			// completion.
			Dialogue.ResetOnSentenceCompleted();
			Dialogue.OnSentenceCompleted += () =>
			{
				talkingAnchor.moveMouth = false;
				var delay = 1.5f;
				Co.DoUntil(() => delay <= 0, () =>
				{
					delay -= Time.deltaTime;
					if (GameInputManager.GetKeyDown(GameInputManager.Control.Skip))
						delay = 0;
				}).Then(NextDialogue);
			};
			NextDialogue();
		});
	}

	bool showingSkipButton;

	Anchor talkingAnchor;

	protected virtual void Update()
	{
		Music.Dip(musicDipAmount);

		rosebud.Update();

		// The button fades in over 0.1 seconds, stays selectable for 2 seconds, then fades out;
		// the flag ignores presses until that sequence ends.
		if (GameInputManager.GetKeyDown(GameInputManager.Control.Skip))
		{
			if (showingSkipButton)
				return;
			showingSkipButton = true;
		
			Co.Animate(0.1f, f => skipButton.GetComponent<CanvasGroup>().alpha = f, Co.Ease.Linear)
				.Then(() =>
				{
					skipButton.interactable = true;
					skipButton.Select();
				})
				.Wait(2)
				.Animate(0.1f, f => skipButton.GetComponent<CanvasGroup>().alpha = 1 - f, Co.Ease.Linear)
				.Then(() =>
				{
					skipButton.interactable = false;
					showingSkipButton = false;
				});
		}
	}


	protected virtual void ShowDialogueNewsRoom(string dialogue, Anchor anchor, Dialogue.TextStyle textStyle)
	{
		// Remembers the speaker so the sentence-completed handler can stop its mouth.
		talkingAnchor = anchor;
		Dialogue.SetName(anchor.name);
		Dialogue.speakerHighlightColour = anchor.colour;
		// The mouth's viewport position becomes the screen point for the dialogue box.
		var position = CameraFinder.main.ViewportToScreenPoint(anchor.mouthViewportPosition);
		print(textStyle + " " + dialogue);
		Dialogue.ShowSimple(dialogue, new Vector2(0, -0.3f), 800, position, textStyle);
		anchor.moveMouth = true;
		anchor.AnimateMouth();
	}


	static NewsCutscene instance;


}
