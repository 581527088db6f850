/*
 * Runs a scripted onboarding sequence in which an animated character speaks a numbered series of
 * lines and a bouncing arrow points at the thing to use. NextStep increments currentStep and runs
 * the branch for that value. Large-mode lines advance when the continue button is pressed, and
 * that button only appears after a sentence finishes. Small-mode lines register a Co.WaitUntil on
 * some game state, which calls NextStep again. ChangeExpression slides the character out, swaps
 * pose and layout, slides it back in and starts the mouth loop. Update drives sway, bob, blinking
 * and the select key, and LateUpdate places the arrow for the current step.
 */
using GameAnalyticsSDK;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

public class Tutorial : MonoBehaviour
{
    public Transform continueButtonContainer;
    public ButtonMivoza continueButton;
    public GameObject smokeParticles;
    /// <summary>
    /// Handle to the running hover-circle animation, kept so select and deselect can stop each
    /// other's tween before starting their own.
    /// </summary>
    private Co.Routine continueButtonAnimation;

    /// <summary>
    /// Starts at 0 and is raised only by NextStep, so the opening Start line uses index 0 and the
    /// scripted steps run from 1 to 20.
    /// </summary>
    private int currentStep;
    /// <summary>
    /// smallMode selects the compact layout, in which the continue button never appears. upperMode
    /// records whether the character currently hangs from the top of the screen, which decides the
    /// slide direction.
    /// </summary>
    private bool smallMode, upperMode;

    /// <summary>
    /// One pose of the character. Each pose has its own child container, mouth frames and idle sway
    /// and bob settings, and GetExpression looks it up by type.
    /// </summary>
    [Serializable]
    public class Expression
    {
        public Type type;
        public enum Type { Normal, Eating, Embarrased, Impressed, Pointing, Spitting, Thinking, Waving, UpsideDown }
        public Transform container;
        public Image mouth, eyelids;
        /// <summary>
        /// Cycled by AnimateMouth while text scrolls. Frame 0 is the resting mouth, and the array
        /// must not be empty because the index is taken modulo its length.
        /// </summary>
        public Sprite[] mouthOptions;

        [Range(0f, 5f)]
        public float sway;
        [Range(0, 0.25f)]
        public float bob;
        [Range(2, 10f)]
        public float swaySpeed;
        [Range(2, 10f)]
        public float bobSpeed;
    }
    public Expression[] expressions;
    private Expression expression;

    public VoiceClip[] voiceClips;
    private VoiceClip activeVoiceClip;

    /// <summary>
    /// A single pointer reused across steps. It is visible only while its stored step equals the
    /// tutorial's current step.
    /// </summary>
    [Serializable]
    public class Arrow
    {
        public GameObject gameObject;
        /// <summary>
        /// A value of -1 matches no step, so the arrow stays hidden until a step positions it.
        /// </summary>
        internal int step = -1;
        internal Vector3 worldPosition, localPosition;
        internal float offset, rotation;
        internal bool useLocalPosition;
        /// <summary>
        /// Called every LateUpdate. The arrow is hidden whenever any context menu is open.
        /// </summary>
        public void Update(int currentStep)
        {
            gameObject.SetActive(step == currentStep && !ContextMenuBase.instance);
            // The world anchor is converted to canvas space every frame so the arrow follows its
            // target as the camera moves. A local-space anchor then overrides it.
            gameObject.transform.localPosition = (Vector3)gameObject.transform.GetComponentInParent<Canvas>().WorldToCanvasPosition(worldPosition);

            if (useLocalPosition)
                gameObject.transform.localPosition = localPosition;

            Transform t = gameObject.transform.GetChild(0);

            // The value is |sin(6t)| mapped onto 0..50, plus offset, and uses real time so it
            // keeps moving while the game is paused. With rotation 180 and offset 100 the child
            // moves between 100 and 150. With rotation 0 and offset 150 the sign flips, giving
            // -150 to -200.
            float bob = Mathf.Sin(Time.realtimeSinceStartup * 6).Abs().Lerp(0, 50f) + offset;
            if (rotation < 90f) bob = -bob;

            t.SetLocalPosY(bob);
            t.SetRotation(rotation);
        }
        public void SetPositionWorld(Vector3 worldPosition, int step, float rotation, float offset)
        {
            this.worldPosition = worldPosition;
            useLocalPosition = false;
            SetPosition(step, rotation, offset);
        }
        public void SetPositionLocal(Vector3 localPosition, int step, float rotation, float offset)
        {
            this.localPosition = localPosition;
            useLocalPosition = true;
            SetPosition(step, rotation, offset);
        }
        void SetPosition(int step, float rotation, float offset)
        {
            this.step = step;
            this.rotation = rotation;
            this.offset = offset;
        }
    }
    public Arrow arrow;
    private int mouthId;
    private float timeUntilBlink;

    /// <summary>
    /// First throws if no configured expression has the requested type.
    /// </summary>
    private Expression GetExpression(Expression.Type type) => expressions.First(e => e.type == type);
    /// <summary>
    /// Animates in two 0.2s legs. The first leg drops the character to -1300 (mirrored upward when
    /// upperMode is set) using the old upperMode, so it leaves from where it currently is. The
    /// layout and pose swap happens between the legs, then the character slides back to ±540 and
    /// the mouth starts moving.
    /// </summary>
    private void ChangeExpression(Expression.Type type, bool small, bool upper = false)
    {
        Co.Animate(0.2f, f => dougContainer.SetLocalPosY(f.Lerp(-540, -1300) * (upperMode ? -1 : 1)), Co.Ease.In).Then(() =>
        {
            // upperMode only changes after the slide-out has finished, so the exit direction uses
            // the previous position and the entry direction uses the new one.
            upperMode = upper;
            // smallMode is already updated by the time this callback runs, because it is assigned
            // synchronously below. Resetting the whole scale first also stops the upside-down flip
            // from adding up across calls.
            dougContainer.SetScaleXYZ(smallMode ? 0.3f : 1);
            // A negative Y scale mirrors the character so it hangs from the top edge in upper
            // mode.
            dougContainer.SetScaleY(upper ? -dougContainer.localScale.y : dougContainer.localScale.y);
            dougContainer.SetLocalPosX(smallMode ? -430 : -575);
            dougContainer.SetLocalPosY(upper ? 540 : -540);

            Dialogue.scale = small ? 1 : 1.5f;
            darkGradient.transform.SetLocalPosY(upper ? 540 : -540);
            darkGradient.transform.SetRotation(upper ? 180 : 0);

            expression = GetExpression(type);
            // All pose containers are hidden before the chosen one is shown, so only one pose is
            // visible at a time.
            foreach (Transform t in dougContainer.GetChild(0).GetChildren())
                t.gameObject.Deactivate();

            expression.container.gameObject.Activate();
            // Eyelids start open, and only the blink timer in Update closes them.
            expression.eyelids.enabled = false;
        }).Animate(0.2f, f => dougContainer.SetLocalPosY(f.Lerp(-1300, -540) * (upperMode ? -1 : 1)), Co.Ease.Out).Then(AnimateMouth);
        smallMode = small;
    }
    /// <summary>
    /// Voice clips are indexed by step number. Steps 0 to 19 all speak, so the array needs at least
    /// 20 entries. Any clip still playing is stopped first so lines never overlap.
    /// </summary>
    private void PlayVoiceClip(int step)
    {
        if (activeVoiceClip != null)
            SFX.StopClip(activeVoiceClip.clip);
        activeVoiceClip = voiceClips[step];
        activeVoiceClip.Play();
    }

    public Transform dougContainer;
    public Image darkGradient;

    /// <summary>
    /// Must be set true before the scene loads for Start to run the tutorial. Start clears it again
    /// once the scene changes.
    /// </summary>
    [NonSerialized] public static bool showTutorial = false;

    #region Steps

    private void NextStep()
    {
        currentStep++;

        // Each step keeps the dialogue canvas one layer above this tutorial's canvas.
        Dialogue.canvasSortOrder = GetComponent<Canvas>().sortingOrder + 1;
        Debug.Log($"Next dialog {currentStep}");

        if (currentStep == 1)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Tutorial");

            // Lowers the music to half volume over 0.5s while the character talks. Step 20 raises
            // it back.
            Co.Animate(0.5f, f => Music.Dip(f.Lerp(1f, 0.5f)));
            ShowDialogueBig("Welcome to *Featherhaven Island!* I’m *Doug* and around here everyone knows me as the greatest *running trainer* on the island!", Expression.Type.Waving);
        }
        if (currentStep == 2)
        {
            ShowDialogueBig("Hold up a minute - why are you here so early?! We weren’t expecting you until next week...", Expression.Type.Thinking);
        }
        if (currentStep == 3)
        {
            ShowDialogueBig("I mean, look how empty it is around here - I haven’t even had the time to finish *building your tent!*", Expression.Type.Embarrased);
        }
        if (currentStep == 4)
        {
            ShowDialogueBig("Now you’re here, maybe you can help me build you *somewhere to sleep?*", Expression.Type.Normal);
        }

        if (currentStep == 5)
        {
            ShowDialogueBig("You can build things in your *Flock* using the *Upgrade Well.*", Expression.Type.Normal);
        }
        if (currentStep == 6)
        {
            ShowDialogueSmall("Click the *Upgrade Well* to start building!", Expression.Type.Pointing);

            // Small steps that need player interaction re-enable camera controls. The large
            // narrative steps that follow disable them again.
            FlockCamera.instance.disableControls = false;

            // Advances as soon as any popup opens, which here is expected to be the well's upgrade
            // popup.
            Co.WaitUntil(() => PopupManager.popupShowing).Then(NextStep);

            arrow.SetPositionWorld(Well.instance.transform.position, currentStep, 180, 100);
        }
        if (currentStep == 7)
        {
            ShowDialogueSmall("Now click the *housing tab* to see what we can build!", Expression.Type.Normal);

            // Advances once the upgrade UI reaches the housing category.
            Co.WaitUntil(() => UpgradeManager.instance.currentState == UpgradeManager.UpgradeUICategory.Housing).Then(NextStep);

            arrow.SetPositionLocal(new Vector3(-465, 395), currentStep, 0, 150);
        }
        if (currentStep == 8)
        {
            // Passes upper as true so the character hangs from the top and leaves the lower build
            // button uncovered. The arrow points at that button in local canvas coordinates.
            ShowDialogueSmall("This one looks good! Click the *build* button", Expression.Type.UpsideDown, true);

            // Advances when the popup closes, which follows pressing build.
            Co.WaitUntil(() => !PopupManager.popupShowing).Then(NextStep);

            arrow.SetPositionLocal(new Vector3(460, -400), currentStep, 180, 100);
        }
        if (currentStep == 9)
        {
            // The arrow is not repositioned, so its stored step stays 8 and it stays hidden during
            // this step.
            ShowDialogueSmall("Now choose somewhere to place the tent", Expression.Type.Pointing);

            // Advances if the player leaves construction mode or a house object has been spawned,
            // whichever happens first.
            Co.WaitUntil(() => TheFlockManager.instance.state != TheFlockManager.State.ConstructionMode || ConstructionManager.instance.spawnedFlockObjects.Any(x => x is HouseFlockObject)).Then(NextStep);
        }
        if (currentStep == 10)
        {
            FlockCamera.instance.disableControls = true;

            // Still runs if the player left construction mode without placing a house. If
            // construction mode is still active, it is reset so the narrative can continue.
            TheFlockManager.instance.AssignDuckToEmptyHouse();

            if (TheFlockManager.instance.state == TheFlockManager.State.ConstructionMode)
                TheFlockManager.instance.ResetState();

            // A static flag, so it stays set for other code after this object is disabled.
            houseBuilt = true;

            ShowDialogueBig("Woah... I sure wouldn’t want to sleep in that thing...", Expression.Type.Thinking);
        }
        if (currentStep == 11)
        {
            ShowDialogueBig("Sorry - I mean... that looks *great!*", Expression.Type.Embarrased);
        }
        if (currentStep == 12)
        {
            ShowDialogueBig("You know, when you sleep in a tent, you’ll generate *crystal feathers* that can be used to build more upgrades!", Expression.Type.Normal);
        }
        if (currentStep == 13)
        {
            ShowDialogueBig("Ducks on this island love a good *race,* so you won’t get far without becoming a great racer! That’s why you’re here, isn’t it?", Expression.Type.Normal);
        }
        if (currentStep == 14)
        {
            ShowDialogueBig("Lucky for you, I can help you train your *running* skills!", Expression.Type.Waving);
        }
        if (currentStep == 15)
        {
            ShowDialogueBig("Unfortunately, the *Training Centre* is looking a little worse for wear...", Expression.Type.Embarrased);
        }
        if (currentStep == 16)
        {
            ShowDialogueSmall("Click the *Upgrade Well* to start building!", Expression.Type.Pointing);

            FlockCamera.instance.disableControls = false;

            Co.WaitUntil(() => PopupManager.popupShowing).Then(NextStep);

            arrow.SetPositionWorld(Well.instance.transform.position, currentStep, 180, 100);
        }

        // Repeats the popup-close pattern from step 8 with the same arrow position.
        if (currentStep == 17)
        {
            ShowDialogueSmall("Here it is! Click the *upgrade* button", Expression.Type.UpsideDown, true);

            Co.WaitUntil(() => !PopupManager.popupShowing).Then(NextStep);

            arrow.SetPositionLocal(new Vector3(460, -400), currentStep, 180, 100);
        }

        if (currentStep == 18)
        {
            // Smoke is shown from this step onward, after the upgrade popup closes.
            smokeParticles.Activate();

            FlockCamera.instance.disableControls = true;

            ShowDialogueBig("Amazing - I can’t wait to get settled in! Let’s head inside and get started!", Expression.Type.Impressed);
        }

        if (currentStep == 19)
        {
            ShowDialogueSmall("Click the *Training Centre* to go inside!", Expression.Type.Normal);

            FlockCamera.instance.disableControls = false;

            // Advances once the camera enters the interior state.
            Co.WaitUntil(() => FlockCamera.instance.state == FlockCamera.State.Interior).Then(NextStep);

            arrow.SetPositionWorld(TrainingCentre.instance.transform.position, currentStep, 180, 100);
        }
        // The final step speaks no line. It restores the music, fades the gradient, slides the
        // character off and deactivates this object after the fade. It also marks the profile
        // complete so the tutorial is recorded as finished.
        if (currentStep == 20)
        {
            Co.Animate(0.5f, f => Music.Dip(f.Lerp(0.5f, 1f)));
            Co.Animate(0.5f, f => darkGradient.SetAlpha(f.Lerp(0.5f, 0f))).Then(() => gameObject.SetActive(false));

            Dialogue.Close();

            Co.Animate(0.2f, f => dougContainer.SetLocalPosY(f.Lerp(-540, -1300) * (upperMode ? -1 : 1)), Co.Ease.In);

            SaveData.profile.tutorialComplete = true;
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Tutorial");
        }
    }

    /// <summary>
    /// Large mode sets the dialogue scale to 1.5, so the continue button can appear after the
    /// sentence. The gradient fades out only if it is fully shown, which avoids restarting a fade
    /// that is already at its target.
    /// </summary>
    private void ShowDialogueBig(string dialogue, Expression.Type expression = Expression.Type.Normal)
    {
        ChangeExpression(expression, false, false);
        PlayVoiceClip(currentStep);

        Dialogue.ShowSimple(dialogue, new Vector2(0.15f, 0), 500, CameraFinder.main.ViewportToScreenPoint(new Vector3(0.1f, 0.3f)), Dialogue.TextStyle.Normal);

        if (darkGradient.color.a > 0.49f)
            Co.Animate(0.5f, f => darkGradient.SetAlpha(f.Lerp(0.5f, 0f))).Unscaled();
    }
    /// <summary>
    /// Small mode places the bubble near the bottom, or near the top when upper is set. The screen
    /// is darkened to 0.5 alpha only if it is currently clear.
    /// </summary>
    private void ShowDialogueSmall(string dialogue, Expression.Type expression = Expression.Type.Normal, bool upper = false)
    {
        ChangeExpression(expression, true, upper);
        PlayVoiceClip(currentStep);

        Dialogue.ShowSimple(dialogue, new Vector2(0.08f, upper ? 0.36f : -0.4f), 800, CameraFinder.main.ViewportToScreenPoint(new Vector3(0.3f, upper ? 0.85f : 0.1f)), Dialogue.TextStyle.Normal);

        if (darkGradient.color.a < 0.01f)
            Co.Animate(0.5f, f => darkGradient.SetAlpha(f.Lerp(0f, 0.5f))).Unscaled();
    }

    #endregion

    /// <summary>
    /// Subscribes once, from Start. The button pops in only after large-mode sentences, and
    /// readyToContinue is set only when that pop finishes, so early clicks are ignored.
    /// </summary>
    private void ShowContinueButtonWhenFinishedSpeaking()
    {
        Dialogue.OnSentenceCompleted += () =>
        {
            if (!smallMode)
                Co.Animate(0.5f, f => continueButtonContainer.SetScaleXYZ(f), Co.Ease.OutElastic).Then(() => readyToContinue = true).Unscaled();
        };
    }
    /// <summary>
    /// Loops by scheduling itself every 0.05 to 0.15s of unscaled time while text scrolls, stepping
    /// through mouth frames. When scrolling stops it rests on frame 0 and the loop ends until the
    /// next ChangeExpression.
    /// </summary>
    private void AnimateMouth()
    {
        Co.Wait(UnityEngine.Random.Range(0.05f, 0.15f)).Then(() =>
        {
            // Grows without bound, but the modulo keeps the frame index in range.
            mouthId++;
            expression.mouth.sprite = expression.mouthOptions[mouthId % expression.mouthOptions.Length];

            if (Dialogue.IsTextScrolling())
                AnimateMouth();
            else
                expression.mouth.sprite = expression.mouthOptions[0];

        }).Unscaled();
    }

    #region Lifecycle

    public static bool houseBuilt = false;
    private bool readyToContinue = false;

    public bool debug;

    private void Start()
    {
        // Disables itself unless the tutorial flag was set or debug is ticked in the inspector.
        if (!showTutorial && !debug)
        {
            gameObject.SetActive(false);
            return;
        }

        TimeManager.instance.ForceTime(TimeManager.DayPart.Day, true);

        // Ends any dialogue bubble that is already showing so it does not collide with the
        // tutorial's first line.
        if (Dialogue.script != null && (Dialogue.instance.bubble.showing || Dialogue.instance.bubble.simple))
            Dialogue.EndImmediately();

        Co.WaitForFrames(5).Then(() =>
        {
            Dialogue.instance.GetComponentInChildren<Canvas>().sortingOrder = 100;
        });

        Co.WaitUntil(() => Game.sceneName != "The Flock").Then(() => showTutorial = false);

        FlockHUD.instance.Hide();
        CoinCounter.instance.coinPanel.Deactivate();

        Dialogue.scale = 1.5f;
        Dialogue.canvasSortOrder = 11;
        Dialogue.SetName("Doug the Dog");
        Dialogue.speakerHighlightColour = ExtensionMethods.HexToColor("E36A6A");

        // The opening pose. Two seconds later it switches to Spitting and speaks the step-0 line
        // before any numbered step runs.
        ChangeExpression(Expression.Type.Eating, false);
        Co.Wait(2f).Then(() =>
        {
            ChangeExpression(Expression.Type.Spitting, false);
            ShowDialogueBig("What?! You're here already?! I wasn't expecting you so soon!", Expression.Type.Spitting);
        });

        darkGradient.SetAlpha(0);

        FlockCamera.instance.disableControls = true;

        // The continue button starts at zero scale and only grows once a large sentence completes.
        continueButtonContainer.SetScaleXYZ(0);
        ShowContinueButtonWhenFinishedSpeaking();

        // Gated on readyToContinue, so a button press or the select key does nothing until the
        // pop-in animation is done. Clearing the flag right away prevents a double press from
        // skipping a step.
        continueButton.onClick.AddListener(() =>
        {
            if (!readyToContinue)
                return;

            SFX.PlayClip(GlobalSFX.selectSuccess);
            readyToContinue = false;

            CursorHelper.StandardArrow();

            Co.Animate(0.3f, f => continueButtonContainer.SetScaleXYZ(1 - f), Co.Ease.In);

            NextStep();
        });
        continueButton.OnPointerEnter(e => continueButton.Select());
        continueButton.OnPointerExit(e => EventSystem.current.SetSelectedGameObject(null));
        continueButton.OnSelect(e =>
        {
            CursorHelper.HandPointer();

            continueButtonAnimation?.Stop();

            Transform circle = continueButton.GetComponentInChildren<Mask>().transform.GetChild(0);
            float startScale = circle.transform.localScale.x;
            float bubbleWidth = continueButton.GetComponent<RectTransform>().sizeDelta.x;
            // A mask circle grows from its current scale to the button width divided by 100. For
            // example, a 300-wide button gives scale 3, which fills the button before it is
            // recoloured dark with white text.
            continueButtonAnimation = Co.Animate(0.3f, f => circle.SetScaleXYZ(f.Lerp(startScale, bubbleWidth / 100)), Co.Ease.InOut).Then(() =>
            {
                continueButton.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
                continueButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.white;
                circle.gameObject.Deactivate();
            });
        });
        continueButton.OnDeselect(e =>
        {
            CursorHelper.StandardArrow();

            // Stopping the select tween keeps it from finishing later and darkening the button
            // after deselection. The circle then shrinks from whatever scale it has reached.
            continueButtonAnimation?.Stop();

            Transform circle = continueButton.GetComponentInChildren<Mask>().transform.GetChild(0);
            float startScale = circle.transform.localScale.x;

            continueButton.GetComponent<Image>().color = Color.white;
            continueButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = Color.black;
            circle.gameObject.Activate();
            continueButtonAnimation = Co.Animate(0.3f, f => circle.SetScaleXYZ(f.Lerp(startScale, 0)), Co.Ease.InOut);
        });
    }
    private void Update()
    {
        // Nothing runs until the first ChangeExpression swap sets expression, including the select
        // key.
        if (expression == null)
            return;

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            print("Space key pressed");
            // Routes the key through the same click handler, so it follows the same
            // readyToContinue gate.
            continueButton.onClick.Invoke();
        }

        Transform t = dougContainer.GetChild(0);
        float tme = Time.timeSinceLevelLoad;

        // Sways by sin(t·swaySpeed)·sway degrees and stretches the child's Y scale by 1 +
        // sin(t·bobSpeed)·bob. With bob at 0.1, the height moves between 0.9 and 1.1.
        t.SetLocalRotation(Mathf.Sin(tme * expression.swaySpeed) * expression.sway);
        t.SetScaleY(1 + Mathf.Sin(tme * expression.bobSpeed) * expression.bob);

        timeUntilBlink -= Time.deltaTime;
        if (timeUntilBlink < 0)
        {
            // Blinks every 2 to 5 seconds and holds the eyelids for 0.15s of unscaled time.
            timeUntilBlink = UnityEngine.Random.Range(2f, 5f);
            expression.eyelids.enabled = true;
            Co.Wait(0.15f).Then(() => expression.eyelids.enabled = false).Unscaled();
        }
    }
    private void LateUpdate()
    {
        arrow.Update(currentStep);
    }

    #endregion
}
