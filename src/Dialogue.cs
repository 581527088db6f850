/*
 * Runs scripted conversations as a per-frame step machine over a shared static Script. Callers
 * build a list of Instructions through the fluent Script methods or the static entry points, which
 * also make sure a single Dialogue object exists. Dialogue.Update then executes control
 * instructions such as Skip, Goto and SetMood, and stops on Show and Cinematic steps, which the
 * nested Bubble turns into animated speech bubbles, answer buttons and cinematic captions. Bubble
 * keeps its own currentStep and reacts whenever script.currentStep moves away from it, closing the
 * old bubble before showing the new one. Choosing an answer runs its Action and then advances the
 * step, and EndImmediately or an End instruction clear the static script, which idles both update
 * loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using UnityEngine.EventSystems;
using UnityEngine.AI;
using Mivoza;
using Overworld;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using TMPro;

/// <summary>
/// One instance is expected, reachable through the static instance field set in Awake; Script's
/// constructor adds one on a new GameObject when none exists. Its Update hands each frame first to
/// the Bubble and then to the control instructions.
/// </summary>
public class Dialogue : MonoBehaviour
{
    /// <summary>
    /// Kind of step an Instruction holds. Show and Cinematic wait for the Bubble to display them
    /// and for player input to move on; control kinds such as Skip, Goto, SetTextStyle and SetMood
    /// are acted on by Dialogue.Update without any display.
    /// </summary>
    public enum MethodName
    {
        Show, Skip, SkipIf, End, Goto, GotoIf, SetTextStyle, SetTextStyleSingle, SetMood, SetMoodSingle,
        PlayExpressionAnimation, IncrementNpcDialogueId, Cinematic, GiveSpecialItem,
    }

#pragma warning disable 0649

    /// <summary>
    /// Normal, Big and Small pick font sizes of 36, 54 and 24; Slow reveals text at 5 characters a
    /// second instead of 30 times the speed multiplier. Big also triggers a rumble when a Show step
    /// opens.
    /// </summary>
    public enum TextStyle
    {
        Normal, Big, Small, Wobble, Slow
    }

    /// <summary>
    /// Shared by every bubble; set by SetTextStyle instructions and put back to Normal by
    /// EndImmediately, or after one further step for SetTextStyleSingle.
    /// </summary>
    public static TextStyle textStyle;

    public enum CinematicAnimation
    {
        Cut, Smooth
    }
    
    /// <summary>
    /// One step of a Script. options and actions are parallel lists matched by index, and an option
    /// with no action at its index simply advances the dialogue.
    /// </summary>
    public class Instruction
    {
        public MethodName methodName;
        public string message = "";
        public List<string> options = new List<string>();
        public List<Action> actions = new List<Action>();
        /// <summary>
        /// Meaning depends on methodName: an instruction count for Skip and SkipIf, an absolute
        /// step index for Goto, an enum value cast to int for the style, mood and expression kinds,
        /// or the value handed to SpecialItem for GiveSpecialItem.
        /// </summary>
        public int value;
        /// <summary>
        /// Indexes of options that never get the end-of-dialogue icon, even when they are on the
        /// last instruction or their action is EndImmediately.
        /// </summary>
        public List<int> moveActionIds = new List<int>();
        /// <summary>
        /// Tested each time Dialogue.Update reaches a SkipIf step; a true result adds value to the
        /// step before the usual move of one.
        /// </summary>
        public Func<bool> condition;
    }

    /// <summary>
    /// Draws the current Show or Cinematic step and turns input into step changes. It is a plain
    /// object owned by the Dialogue instance and driven from Dialogue.Update rather than by Unity,
    /// and it reaches the running script only through the static script field.
    /// </summary>
    public class Bubble
    {
        /// <summary>
        /// A simple bubble ignores select, cancel and option navigation and has no exit button, so
        /// it stays on screen until EndImmediately or Close runs.
        /// </summary>
        public bool simple = false;
        public bool invertTextBoxPlacement;

        /// <summary>
        /// Step index the bubble currently shows. Starting at -1 guarantees the first Update sees a
        /// difference from script.currentStep, which starts at 0, and opens a bubble.
        /// </summary>
        public int currentStep = -1;
        /// <summary>
        /// True while an open or close animation or an answer pop-in is in progress; Update neither
        /// starts another step change nor accepts selection while it is set.
        /// </summary>
        bool animating = false;
        /// <summary>
        /// Becomes true once the pop-in animation finishes and false once the close animation ends;
        /// Update uses it to choose between closing the old step and showing the new one.
        /// </summary>
        public bool showing = false;

        public GameObject message;
        public List<GameObject> options = new List<GameObject>();
        /// <summary>
        /// Pop-in routines of the answer buttons, stopped whenever an answer is chosen or the
        /// bubble closes so they cannot rescale a button that is being animated away.
        /// </summary>
        public List<Co.Routine> optionAnimations = new List<Co.Routine>();
        GameObject cinematicMessageBubble, cinematicContinueButton;
        /// <summary>
        /// Voice clip of the last shown step, stopped before the next step's clip plays.
        /// </summary>
        VoiceClip playingClip;
        
        /// <summary>
        /// When overrideBubblePositionViewport is set, ShowDialogueStep places the bubble from this
        /// viewport point instead of relative to npcScreenPosition.
        /// </summary>
        public Vector2 manualBubblePositionViewport;
        public bool overrideBubblePositionViewport;

        /// <summary>
        /// When set, the text box width is forced to manualBubbleSize before the text is measured,
        /// so the bubble is sized from text laid out in that width.
        /// </summary>
        public bool overrideBubbleSize;
        public float manualBubbleSize;

        /// <summary>
        /// Multiplies the reveal speed of 30 characters a second; loaded from the saved text speed
        /// or overrideTextSpeed when a step opens, doubled on each select press during the scroll,
        /// and reset to 1 when the scroll ends.
        /// </summary>
        private float textSpeedMultiplier = 1;

        /// <summary>
        /// True from the start of a Show step's text scroll until every character is revealed; read
        /// through Dialogue.IsTextScrolling.
        /// </summary>
        public bool textScrolling;

        /// <summary>
        /// The last Button found under the dialogue canvas; destroyed at once for simple bubbles or
        /// when canExit is false.
        /// </summary>
        internal GameObject exitButton;
        /// <summary>
        /// Position in options of the highlighted answer, or -1 when the exit button is
        /// highlighted. options runs last to first relative to the instruction's own lists.
        /// </summary>
        int selectedOptionIndex;

        /// <summary>
        /// True from the frame a Cinematic instruction is current until the closing animation that
        /// a following Show triggers has completed.
        /// </summary>
        bool cinematic;
        Co.Routine cinematicContinueButtonAnimation;
        float cinematicContinueButtonPositionY;

        /// <summary>
        /// Stick state from the previous frame, so a held direction moves the highlight only once.
        /// </summary>
        bool upPressed, downPressed;

        /// <summary>
        /// Called once per frame by Dialogue.Update. Handles cancel and select input, switches
        /// between the cinematic and normal display paths, and starts a close or show animation
        /// when script.currentStep has moved away from currentStep.
        /// </summary>
        public void Update()
        {
            if(script == null)
            {
                return;
            }

            // Keeps the exit button hidden even if something re-activates it while exiting is not
            // allowed.
            if (simple || !canExit)
            {
                if (exitButton && exitButton.activeSelf)
                {
                    exitButton.SetActive(false);
                }
            }
        
            // The cinematic flag is set only here and cleared only when a Show step ends a
            // cinematic run. Past the last instruction there is no step to read; the step change
            // below then closes the bubble.
            if(script.currentStep < script.instructions.Count && script.GetInstruction().methodName == MethodName.Cinematic)
            {
                cinematic = true;
            }

            if(script.currentStep < script.instructions.Count && script.GetInstruction().methodName == MethodName.Show)
            {
                // First Show after a run of Cinematic steps: the caption and continue button
                // shrink, then the camera is restored. Copying the step at once keeps this block
                // from starting the animation again on later frames, and the decrement afterwards
                // makes the steps differ again so the normal path opens the Show bubble.
                if(cinematic)
                {
                    if(currentStep != script.currentStep)
                    {
                        cinematicContinueButtonAnimation?.Stop();
                        Co.Animate(0.3f, f =>
                        {
                            cinematicMessageBubble.transform.SetScaleXYZ(1 - f);
                            cinematicContinueButton.transform.SetScaleXYZ(1 - f);
                        }, Co.Ease.In).Then(() =>
                        {
                            OverworldNpcManager.instance.ResetDialogueCameraPosition();
                            cinematic = false;
                            currentStep--;
                        }).Unscaled();
                        currentStep = script.currentStep;
                    }
                }
            }

            if (canExit)
            {
                if (!simple)
                {
                    // Cancel ends the dialogue without moveDuckMouth. In a cinematic the caption,
                    // continue button, exit button and the whole Dialogue object are destroyed
                    // after a 0.3 second shrink; EndImmediately also schedules its own destroy
                    // after 0.5 seconds.
                    if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
                    {
                        if (cinematic)
                        {
                            Co.Animate(0.3f, f =>
                            {
                                cinematicContinueButton.transform.SetScaleXYZ(1 - f);
                                cinematicMessageBubble.transform.SetScaleXYZ(1 - f);
                                exitButton.transform.SetScaleXYZ(1 - f);
                            }, Co.Ease.Linear).Then(() =>
                            {
                                Destroy(cinematicContinueButton);
                                Destroy(cinematicMessageBubble);
                                Destroy(exitButton);
                                Destroy(instance.gameObject);
                            });
                        }
                        optionAnimations.ForEach(anim => anim.Stop());
                        Destroy(message);
                        EndImmediately(false);
                    }
                }
            }
        
            // During a cinematic only UpdateCinematic runs, so select, option navigation and the
            // normal bubble are all skipped.
            if (cinematic)
            {
                UpdateCinematic();
                return;
            }
            if(!simple)
            {
                // The check only passes while currentStep equals script.currentStep. The step is
                // advanced here, so ProcessOptionNavigation later in the same Update does not run
                // the option again.
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Select) && !animating && script.currentStep == currentStep)
                {
                    // -1 means the exit button is highlighted, so select ends the dialogue.
                    if (selectedOptionIndex == -1)
                    {
                        optionAnimations.ForEach(anim => anim.Stop());
                        EndImmediately(false);
                    }
                    else
                    {
                        // An option with no action only moves the step on; an action that ends
                        // the dialogue leaves no script to step. Options are listed last to first,
                        // so the script's own index counts from the end of the list.
                        script.GetAction(options.Count - 1 - selectedOptionIndex)?.Invoke();
                        if (script == null) return;
                        if(script.GetOptionMessage(options.Count - 1 - selectedOptionIndex) != "...")
                        {
                            OverworldMainDuck.instance.AnimateMouth();
                        }
                        script.currentStep++;

                        // Highlights the chosen answer in the player's colour and pops it to 1.2
                        // times its size over 0.1 seconds, after stopping the pop-in routines that
                        // would otherwise keep rescaling it.
                        var option = options[selectedOptionIndex];
                        option.GetComponentInChildren<TextMeshProUGUI>().color = playerHighlightColour;
                        foreach (var routine in optionAnimations)
                        {
                            routine?.Stop();
                        }
                        Co.Animate(0.1f, f =>
                        {
                            option.transform.SetScaleXYZ(f.Lerp(1, 1.2f));
                        }).Unscaled();
                    }
                }
            }
            // Back on the normal path the cinematic objects are hidden, not destroyed, so
            // UpdateCinematic can reuse them for a later Cinematic step.
            if (cinematicMessageBubble)
                cinematicMessageBubble.SetActive(false);
            if (cinematicContinueButton)
                cinematicContinueButton.SetActive(false);
            // Re-activates the bubble and answers hidden by UpdateCinematic; destroyed answers are
            // passed over by the null check.
            if (message)
            {
                message.SetActive(true);
                options.ForEach(option =>
                {
                    if (option)
                        option.SetActive(true);
                });
            }
            // The message bubble is created on the first normal frame and again whenever it has
            // been destroyed, for example by cancel.
            if (!message)
                InstantiateMessageBubble();
            // A step change takes two passes: an open bubble is closed first, and
            // CloseDialogueStep later clears animating and showing, so a following frame sees the
            // still-different step and calls ShowDialogueStep.
            if (currentStep != script.currentStep && !animating)
            {
                animating = true;
                if (showing)
                {
                    CloseDialogueStep();
                }
                else
                {
                    ShowDialogueStep();
                }
            }
            // Arrow navigation only runs once the step is settled and no animation is playing.
            if (!simple)
            {
                if (!animating && script.currentStep == currentStep)
                {
                    ProcessOptionNavigation();
                }
            }
        }

        /// <summary>
        /// Turns each pair of '*' marks into a colour tag in speakerHighlightColour, then fills in
        /// the flock placeholders. For example "Find *five* ducks" becomes "Find
        /// &lt;color=#...&gt;five&lt;/color&gt; ducks"; an unmatched '*' leaves the tag open.
        /// </summary>
        public static string ParseHighlights(string input)
        {
            bool highlighting = false;

            string output = "";

            for(int i = 0; i < input.Length; i++)
            {
                if(input[i] == '*')
                {
                    output += highlighting ? "</color>" : "<color=#" + speakerHighlightColour.ColorToHex() + ">";
                    highlighting = !highlighting;
                }
                else
                {
                    output += input[i];
                }
            }

            output = ParseFlockMemberCountRemaining(output);
            
            return output;
        }

        /// <summary>
        /// Replaces the _flock5_, _flock7_, _flock8_ and _flock9_ placeholders with how many ducks
        /// are still missing from the saved flock. With 5 flock ducks, _flock5_ becomes 0 and
        /// _flock7_ becomes "2 more ducks"; with 6 it becomes "1 more duck".
        /// </summary>
        static string ParseFlockMemberCountRemaining(string output)
        {
            output = output.Replace("_flock5_", (5 - SaveData.profile.flockDucks.Count).ToString());
            output = output.Replace("_flock7_", (7 - SaveData.profile.flockDucks.Count).ToString() + " more duck" + (7 - SaveData.profile.flockDucks.Count > 1 ? "s" : ""));
            output = output.Replace("_flock8_", (8 - SaveData.profile.flockDucks.Count).ToString());
            output = output.Replace("_flock9_", (9 - SaveData.profile.flockDucks.Count).ToString());
            return output;
        }

        /// <summary>
        /// Creates the message bubble under the dialogue canvas at zero scale, so nothing shows
        /// until ShowDialogueStep pops it in, and sets up the exit button for this bubble.
        /// </summary>
        void InstantiateMessageBubble()
        {
            message = ResourcesCache.Instantiate("Message Bubble");
            message.transform.SetParent(instance.canvas.transform, false);
            message.transform.SetScaleXYZ(0);
            playingClip = null;

            // The exit button is taken to be the last Button under the canvas, inactive ones
            // included.
            exitButton = instance.canvas.GetComponentsInChildren<Button>(true).Last().gameObject;
            exitButton.SetActive(canExit);
            cinematicContinueButtonPositionY = exitButton.transform.localPosition.y;
            if (simple || !canExit)
            {
                Destroy(exitButton);
            }
            else
            {
        
                // Clicking exit does the same as the cancel key in Update: in a cinematic the
                // cinematic objects and the Dialogue object are destroyed after a 0.3 second
                // shrink, and in every case the dialogue ends without moveDuckMouth.
                exitButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if(cinematic)
                    {
                        Co.Animate(0.3f, f =>
                        {
                            cinematicContinueButton.transform.SetScaleXYZ(1 - f);
                            cinematicMessageBubble.transform.SetScaleXYZ(1 - f);
                        }, Co.Ease.In).Then(() =>
                        {
                            Destroy(cinematicContinueButton);
                            Destroy(cinematicMessageBubble);
                            Destroy(exitButton);
                            Destroy(instance.gameObject);
                        });
                    }
                    optionAnimations.ForEach(anim => anim.Stop());
                    EndImmediately(false);
                });            
            
                // Starts the button below its anchor at y -125 and, after 2 seconds, springs it up
                // to 125; EndImmediately slides it back down over the same range.
                exitButton.transform.SetAnchoredPosY(-125);
                Co.Wait(2).Animate(0.5f, f =>
                {
                    exitButton.transform.SetAnchoredPosY(f.LerpUnclamped(-125f, 125f));
                }, Co.Ease.OutElastic).Then(() =>
                {
                }).Unscaled();
            }
            // Negates the local x of both the bubble and the exit button when the text box goes on
            // the other side.
            if (invertTextBoxPlacement)
            {
                message.transform.localPosition = message.transform.localPosition.FlipX();
                exitButton.transform.localPosition = exitButton.transform.localPosition.FlipX();
            }
        }
        
        /// <summary>
        /// Opens a Cinematic step: a caption at the top centre of the screen with a continue
        /// button, replacing the normal bubble and answers. It acts once per step, when the step
        /// has changed and the current instruction is Cinematic, and sets currentStep to the new
        /// step at its end, so the delayed callbacks below read the new value.
        /// </summary>
        void UpdateCinematic()
        {
            if (currentStep != script.currentStep && script.GetInstruction().methodName == MethodName.Cinematic)
            {
                float continueButtonSeed = 0;
                Vector3 continueButtonStartPos = Vector3.zero;
                Image bubbleBackgroundShadow = null;
                Vector3 bubbleTextSize = Vector3.zero;
                Image bubbleBackground = null;
                TextMeshProUGUI cinematicNameText = null;
                bool isCinematicStartStep = false;
                string messageFinalText = "";
                int bubbleTextCharacterId = 0;
                float textScrollF = 0;
                TextMeshProUGUI bubbleText = null;

                // The caption and continue button are built on first use and then reused, so the
                // listeners below are attached only once.
                if (!cinematicMessageBubble)
                {
                    cinematicMessageBubble = ResourcesCache.Instantiate("CinematicDialogueBubble");
                    cinematicMessageBubble.transform.SetParent(instance.canvas.transform, false);
                    cinematicContinueButton = ResourcesCache.Instantiate("CinematicDialogueContinueButton");
                    cinematicContinueButton.transform.SetParent(instance.canvas.transform, false);
                    Button continueButton = cinematicContinueButton.GetComponent<Button>();
                    // Continue advances the script by one step and disables itself; it is
                    // re-enabled when the next Cinematic step reuses it. Clicks while the caption
                    // is still scrolling are ignored.
                    continueButton.onClick.AddListener(() =>
                    {
                        if (animating)
                            return;

                        CursorHelper.StandardArrow();
                        script.currentStep++;
                        continueButton.interactable = false;
                        SFX.PlayClip(GlobalSFX.selectSuccess);
                    });
                    // Hover fill: a masked circle grows from its current scale to the button width
                    // divided by 100, then the button turns dark with white text and the circle is
                    // hidden. Ignored once the step has moved on.
                    continueButton.OnSelect(e =>
                    {
                        if (script.currentStep != currentStep)
                            return;
                    
                        CursorHelper.HandPointer();
                        cinematicContinueButtonAnimation?.Stop();
                        var circle = cinematicContinueButton.GetComponentInChildren<Mask>().transform.GetChild(0);
                        float startScale = circle.transform.localScale.x;
                        float bubbleWidth = cinematicContinueButton.GetComponent<RectTransform>().sizeDelta.x;
                        cinematicContinueButtonAnimation = Co.Animate(0.3f, f =>
                        {
                            circle.SetScaleXYZ(f.Lerp(startScale, bubbleWidth / 100f));
                        }).Then(() =>
                        {
                            cinematicContinueButton.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
                            cinematicContinueButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
                            circle.gameObject.Deactivate();
                        });
                    });
                    // Reverses the hover look at once and shrinks the circle back to zero over 0.3
                    // seconds.
                    continueButton.OnDeselect(e =>
                    {
                        CursorHelper.StandardArrow();
                        if (script.currentStep != currentStep)
                            return;

                        cinematicContinueButtonAnimation?.Stop();
                        var circle = cinematicContinueButton.GetComponentInChildren<Mask>().transform.GetChild(0);
                        float startScale = circle.transform.localScale.x;

                        cinematicContinueButton.GetComponent<Image>().color = Color.white;
                        cinematicContinueButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
                        circle.gameObject.Activate();

                        cinematicContinueButtonAnimation = Co.Animate(0.3f, f =>
                        {
                            circle.SetScaleXYZ(f.Lerp(startScale, 0f));
                        });
                    });
                }
                else
                {
                    cinematicMessageBubble.SetActive(true);
                    cinematicContinueButton.SetActive(true);
                    cinematicContinueButton.GetComponent<Button>().interactable = true;
                }
            
                // After one second the continue button takes focus, so a controller can press it
                // without navigating.
                Co.Wait(1f).Then(() =>
                {
                    cinematicContinueButton.GetComponent<Button>().Select();
                });
                // A normal bubble still on screen shrinks away; the answers shrink after a random
                // 0.1 to 0.3 second stagger and are hidden rather than destroyed.
                if (message.activeSelf)
                {
                    if (currentStep >= 0)
                    {
                        Co.Animate(0.3f, f =>
                        {
                            message.transform.SetScaleXYZ((1 - f) * scale);
                        }, Co.Ease.In).Wait(0.3f).Then(() =>
                        {
                            showing = false;
                            message.SetActive(false);
                        }).Unscaled();
                    }

                    foreach (var optionAnimation in optionAnimations)
                    {
                        optionAnimation?.Stop();
                    }
                    foreach (var option in options)
                    {
                        float startScale = option.transform.localScale.x;
                        // A circle scale above 0.1 marks the answer that was highlighted or
                        // chosen, which may still be popping up to 1.2, so it shrinks from 1.2.
                        if (option.GetComponentInChildren<Mask>().transform.GetChild(0).localScale.x > 0.1f)
                        {
                            startScale = 1.2f;
                        }

                        Co.Wait(Random.Range(0.1f, 0.3f)).Animate(0.3f, f =>
                        {
                            option.transform.SetScaleXYZ((1 - f) * startScale);
                            option.GetComponent<CanvasGroup>().alpha = f.Lerp(1.5f, 0f).Clamp(0f, 1f);
                        }, Co.Ease.In).Then(() =>
                        {
                            option.SetActive(false);
                        }).Unscaled();
                    }
                }
                
                // Start-of-sequence steps were registered by the static Show with indexes into the
                // caller's list, which sits one place later in the script behind the added
                // SetTextStyle instruction; hence the minus one. The voice clip lookup below uses
                // the same offset.
                isCinematicStartStep = OverworldNpcManager.instance.IsCinematicStartStep(script.currentStep - 1);
                bubbleText = cinematicMessageBubble.GetComponentInChildren<TextMeshProUGUI>();
                bubbleText.text = ParseHighlights(script.GetInstruction().message);
                bubbleText.fontSize = 36;
                if (textStyle == TextStyle.Big)
                    bubbleText.fontSize = 54;
                if(textStyle == TextStyle.Small)
                    bubbleText.fontSize = 24;
                // Makes TextMesh Pro lay out the full text now, so textBounds gives the caption's
                // final size before the reveal empties it.
                bubbleText.ForceMeshUpdate();
                continueButtonStartPos = cinematicContinueButton.transform.localPosition.WithX(0);
                // A random seed per step gives the continue button its own Perlin wobble of up to
                // 5 units each way and 2 degrees of rotation, driven by real time so it keeps
                // moving while the game is paused.
                continueButtonSeed = Random.Range(0f, 99999f);
                cinematicMessageBubble.Update(() =>
                {
                    cinematicContinueButton.transform.SetLocalPosX(Mathf.PerlinNoise(time + continueButtonSeed, time + continueButtonSeed * 2f).Lerp(continueButtonStartPos.x - 5f, continueButtonStartPos.x + 5f));
                    cinematicContinueButton.transform.SetLocalPosY(Mathf.PerlinNoise(time + continueButtonSeed * 3f, time + continueButtonSeed * 4f).Lerp(continueButtonStartPos.y - 5f, continueButtonStartPos.y + 5f));
                    cinematicContinueButton.transform.SetRotation(Mathf.PerlinNoise(time + continueButtonSeed * 5f, time + continueButtonSeed * 6f).Lerp(-2, 2));
                });
                bubbleTextSize = bubbleText.textBounds.size;
                Image bubbleBackgroundText = cinematicMessageBubble.GetComponentInChildren<Image>();
                bubbleBackgroundShadow = bubbleBackgroundText;
                bubbleBackground = cinematicMessageBubble.GetComponentsInChildren<Image>()[1];
                cinematicNameText = cinematicMessageBubble.GetComponentsInChildren<TextMeshProUGUI>()[1];
                // The first caption of a sequence is sized to its text plus 75 on each axis and
                // placed at once at 80% of the screen height, centred. Later captions tween their
                // background from the previous caption's size over 0.3 seconds, repositioning the
                // speaker name each frame.
                if (isCinematicStartStep)
                {
                    bubbleBackgroundShadow.rectTransform.sizeDelta = bubbleTextSize + Vector3.one * 75;
                    bubbleBackground.rectTransform.sizeDelta = bubbleTextSize + Vector3.one * 75;
                    cinematicMessageBubble.transform.position = CameraFinder.main.ViewportToScreenPoint(new Vector3(0.5f, 0.8f));
                    cinematicNameText.text = speakerName;
                    // The name sits above the top-left corner of the text: for a 400 by 100 text
                    // block it goes to (-220, 120).
                    cinematicNameText.transform.localPosition = new Vector3(-bubbleTextSize.x / 2 - 20, bubbleTextSize.y / 2 + 70);
                    Vector3 bubbleStartPos = cinematicMessageBubble.transform.localPosition;
                    float bubbleSeed = Random.Range(0f, 99999f);
                    cinematicMessageBubble.Update(() =>
                    {
                        cinematicMessageBubble.transform.SetLocalPosX(Mathf.PerlinNoise(time + bubbleSeed, time + bubbleSeed * 2f).Lerp(bubbleStartPos.x - 5f, bubbleStartPos.x + 5f));
                        cinematicMessageBubble.transform.SetLocalPosY(Mathf.PerlinNoise(time + bubbleSeed * 3f, time + bubbleSeed * 4f).Lerp(bubbleStartPos.y - 5f, bubbleStartPos.y + 5f));
                        cinematicMessageBubble.transform.SetRotation(Mathf.PerlinNoise(time + bubbleSeed * 5f, time + bubbleSeed * 6f).Lerp(-2, 2));
                    });
                }
                else
                {
                    Vector2 bubbleBackgroundStartSizeDelta = bubbleBackground.rectTransform.sizeDelta;
                    Co.Animate(0.3f, f =>
                    {
                        bubbleBackgroundShadow.rectTransform.sizeDelta = f.Lerp(bubbleBackgroundStartSizeDelta, (Vector2)bubbleTextSize + Vector2.one * 75);
                        bubbleBackground.rectTransform.sizeDelta = f.Lerp(bubbleBackgroundStartSizeDelta, (Vector2)bubbleTextSize + Vector2.one * 75);

                        Vector2 containerSizeDelta = bubbleBackground.rectTransform.rect.size;
                        cinematicMessageBubble.transform.position = CameraFinder.main.ViewportToScreenPoint(new Vector3(0.5f, 0.8f));
                        cinematicNameText.transform.localPosition = new Vector3(-(containerSizeDelta.x - 75) / 2 - 20, (containerSizeDelta.y - 75) / 2 + 70);
                    }, Co.Ease.In).Then(() =>
                    {
                        Vector3 bubbleStartPos = cinematicMessageBubble.transform.localPosition;
                        float bubbleSeed = Random.Range(0f, 99999f);
                        cinematicMessageBubble.Update(() =>
                        {
                            cinematicMessageBubble.transform.SetLocalPosX(Mathf.PerlinNoise(time + bubbleSeed, time + bubbleSeed * 2f).Lerp(bubbleStartPos.x - 5f, bubbleStartPos.x + 5f));
                            cinematicMessageBubble.transform.SetLocalPosY(Mathf.PerlinNoise(time + bubbleSeed * 3f, time + bubbleSeed * 4f).Lerp(bubbleStartPos.y - 5f, bubbleStartPos.y + 5f));
                            cinematicMessageBubble.transform.SetRotation(Mathf.PerlinNoise(time + bubbleSeed * 5f, time + bubbleSeed * 6f).Lerp(-2, 2));
                        });
                    }).Unscaled();
                }
                // From here the caption is revealed letter by letter as ShowDialogueStep does it,
                // but at a fixed 30 characters a second (5 when Slow) with no speed-up on select.
                animating = true;
                messageFinalText = ParseFlockMemberCountRemaining(script.GetInstruction().message);
                bubbleText.text = "";
                textScrollF = 0;
                bubbleTextCharacterId = 0;
                // A start step pops in from zero: the manager plays this step's cinematic after
                // 0.6 seconds, then 0.2 seconds later the caption grows over 0.3 seconds. Later
                // steps stay at full size and the cinematic plays without the delay.
                cinematicMessageBubble.transform.SetScaleXYZ(isCinematicStartStep ? 0 : 1);
                cinematicContinueButton.transform.SetScaleXYZ(isCinematicStartStep ? 0 : 1);
                Co.Wait(isCinematicStartStep ? 0.6f : 0).Then(() =>
                {
                    OverworldNpcManager.instance.PlayCinematicForDialogueStep(currentStep);
                }).Wait(0.2f).Animate(0.3f, f =>
                {
                    cinematicMessageBubble.transform.SetScaleXYZ(isCinematicStartStep ? f : 1);
                }, Co.Ease.In).Unscaled();
                // The voice clip starts 1.1 seconds in on a start step and 0.3 seconds otherwise;
                // a caption made only of dots stays silent, though its clip is still recorded as
                // playing.
                Co.Wait(isCinematicStartStep ? 1.1f : 0.3f).Then(() =>
                {
                    if (script.voiceClips != null)
                    {
                        if (playingClip != null)
                        {
                            SFX.StopClip(playingClip.clip);
                        }
                        if(messageFinalText.Any(c => c != '.'))
                            script.voiceClips[currentStep - 1].Play();
                        playingClip = script.voiceClips[currentStep - 1];
                    }
                }).DoUntil(() => bubbleTextCharacterId == messageFinalText.Length, () =>
                {

                    int speed = textStyle == TextStyle.Slow ? 5 : 30;
                    textScrollF += Time.unscaledDeltaTime * speed;
                    bubbleTextCharacterId = Mathf.Min(Mathf.CeilToInt(textScrollF), messageFinalText.Length);
                    bubbleText.text =
                        ParseHighlights(messageFinalText.Substring(0, bubbleTextCharacterId)) +
                        "</color>" +
                        "<color=white>" +
                        messageFinalText.Substring(bubbleTextCharacterId).Replace("*", "");
                }).Then(() =>
                {
                    animating = false;
                });
                // On a start step the continue button pops in after 1.5 seconds, and then left and
                // right are wired to move focus between it and the exit button.
                if (isCinematicStartStep)
                {
                    Co.Wait(1.5f).Animate(0.3f, f =>
                    {
                        cinematicContinueButton.transform.SetScaleXYZ(f);
                    }, Co.Ease.In).Then(() =>
                    {
                        var exitButtonButton = exitButton.GetComponent<Button>();
                        var continueButtonButton = cinematicContinueButton.GetComponent<Button>();
                        exitButtonButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = continueButtonButton, selectOnRight = continueButtonButton };
                        continueButtonButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = exitButtonButton, selectOnRight = exitButtonButton };
                    }).Unscaled();
                }
                currentStep = script.currentStep;
            }
        }

        /// <summary>
        /// Shrinks and fades the message bubble over 0.3 seconds and clears showing and animating
        /// 0.2 seconds later; answers shrink after a random stagger and are destroyed. These
        /// routines ignore timeScale only when the game is nearly paused, with timeScale below 0.1
        /// at the moment of the call.
        /// </summary>
        public void CloseDialogueStep()
        {
            print("Closing dialogue");
            Co.Animate(0.3f, f =>
            {
                if (message)
                {
                    message.transform.SetScaleXYZ((1 - f) * scale);
                    message.GetComponent<CanvasGroup>().alpha = f.Lerp(1.5f, 0f).Clamp(0f, 1f);
                }
            }, Co.Ease.In).Wait(0.2f).Then(() =>
            {
                showing = false;
                animating = false;
            }).unscaled = Time.timeScale < 0.1f;
            foreach (var optionAnimation in optionAnimations)
            {
                optionAnimation?.Stop();
            }
            foreach (var option in options)
            {
                float startScale = option.transform.localScale.x;

                // The scale is read again after the stagger, because the chosen answer may still
                // be popping up to 1.2 when the close starts.
                Co.Wait(Random.Range(0.1f, 0.2f)).Then(() =>
                {
                    startScale = option.transform.localScale.x;
                }).Animate(0.3f, f =>
                {
                    option.transform.SetScaleXYZ((1 - f) * startScale);
                    option.GetComponent<CanvasGroup>().alpha = f.Lerp(1.5f, 0f).Clamp(0f, 1f);
                }, Co.Ease.In).Then(() =>
                {
                    Destroy(option);
                }).unscaled = Time.timeScale < 0.1f;
            }
        }
        /// <summary>
        /// Displays the current Show step: plays its voice clip, fills and sizes the bubble,
        /// positions it and its pointer arrow, rebuilds the answers, then reveals the text letter
        /// by letter while the bubble springs in. The answers appear one after another once the
        /// text is complete.
        /// </summary>
        void ShowDialogueStep()
        {
            // Past the end of the script the bubble detaches itself; Dialogue.Update then finds
            // bubble null and destroys the Dialogue object.
            if (script == null || script.currentStep >= script.instructions.Count)
            {
                instance.bubble = null;
                return;
            }
            // A control step here has not been run yet; animating is cleared so a later frame
            // tries again once Dialogue.Update has moved the step on.
            if (script.GetInstruction().methodName != MethodName.Show)
            {
                animating = false;
                return;
            }
            currentStep = script.currentStep;
            // Voice clips are indexed one lower than the step, matching the caller's list before
            // the SetTextStyle instruction the static Show adds; a message of exactly "..." plays
            // nothing.
            if (script.voiceClips != null)
            {
                if (playingClip != null)
                {
                    SFX.StopClip(playingClip.clip);
                }
                print(script.instructions[currentStep].message);
                if(script.instructions[currentStep].message != "...")
                    script.voiceClips[currentStep - 1].Play();
                playingClip = script.voiceClips[currentStep - 1];
            }

            // The bubble is at full scale while the layout below reads world positions; it is set
            // back to zero before the pop-in.
            message.transform.SetScaleXYZ(scale);
        
            var tmPro = message.GetComponentsInChildren<TextMeshProUGUI>()[0];
            if (overrideBubbleSize)
            {
                tmPro.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, manualBubbleSize);
            }
            tmPro.text = ParseHighlights(script.instructions[currentStep].message);
            tmPro.fontSize = 36;
            if (textStyle == TextStyle.Big)
            {
                tmPro.fontSize = 54;
                RumbleManager.Regular();
            }
            if (textStyle == TextStyle.Small)
                tmPro.fontSize = 24;
            tmPro.ForceMeshUpdate();
            var textSize = tmPro.textBounds.size;
            Image backgroundPrefab = message.GetComponentsInChildren<Image>()[1];
            Image bubbleSizeBasedOnText = message.GetComponentsInChildren<Image>()[3];
            // Both backgrounds get the text size plus 75 on each axis, so a 300 by 100 text block
            // gives a 375 by 175 bubble.
            bubbleSizeBasedOnText.rectTransform.sizeDelta = textSize + Vector3.one * 75;
            backgroundPrefab.rectTransform.sizeDelta = textSize + Vector3.one * 75;
            // The bubble centre sits half its size plus 300 up from the NPC, scaled from a
            // 1920-wide layout: the 375 by 175 bubble on a 1280-wide screen is offset by about
            // (125, 258).
            Vector3 offset = ScaleToScreenSize((Vector3)bubbleSizeBasedOnText.rectTransform.rect.size / 2 + new Vector3(0, 300, 0));
            if (overrideBubblePositionViewport)
            {
                message.transform.localPosition = message.GetComponentInParent<Canvas>().ViewportToCanvasPosition(manualBubblePositionViewport);
            }
            else
            {
                if (npcScreenPosition == null)
                {
                    Debug.LogError("No NPC screen position set, and no override supplied for the NPC screen position. Be sure to set this before starting dialogue!");
                }

                // The sideways part of the offset is mirrored when invertTextBoxPlacement is set,
                // putting the bubble on the NPC's other side.
                if(invertTextBoxPlacement)
                {
                    offset = offset.FlipX();
                }
                message.transform.position = npcScreenPosition.Value + offset;
            }
            // Same seeded Perlin wobble as the cinematic objects, around the placed position.
            Vector3 startPos = message.transform.localPosition;
            float seed = Random.Range(0f, 99999f);
            message.Update(() =>
            {
                message.transform.SetLocalPosX(Mathf.PerlinNoise(time + seed, time + seed * 2f).Lerp(startPos.x - 5f, startPos.x + 5f));
                message.transform.SetLocalPosY(Mathf.PerlinNoise(time + seed * 3f, time + seed * 4f).Lerp(startPos.y - 5f, startPos.y + 5f));
                message.transform.SetRotation(Mathf.PerlinNoise(time + seed * 5f, time + seed * 6f).Lerp(-2, 2));
            });

            // Images in the bubble are read by index: 0 is used as the arrow's shadow, 1 and 3 as
            // backgrounds and 2 as the white arrow. With no NPC position both arrows are hidden.
            var shadowArrow = message.GetComponentsInChildren<Image>()[0].rectTransform;
            var whiteArrow = message.GetComponentsInChildren<Image>()[2].rectTransform;
            bool overrideNameTextParams = false;
            if (npcScreenPosition == null)
            {
                whiteArrow.gameObject.SetActive(false);
                shadowArrow.gameObject.SetActive(false);
            }
            else
            {
                // Arrow placement follows the direction from the bubble centre to the NPC. A
                // mostly horizontal direction puts the arrow on the left or right edge, 10 in from
                // it; otherwise it sits on the bottom edge. Its rotation is the direction angle
                // minus 90, so an NPC straight above gives zero rotation.
                var toNpc = npcScreenPosition.Value - (bubbleSizeBasedOnText.rectTransform.position);
                float angle = Mathf.Atan2(toNpc.y, toNpc.x) * Mathf.Rad2Deg;

                bool overrideAngleToBehindCamera = toNpc.x < 0 && toNpc.x.Abs() > toNpc.y.Abs();
                bool overrideAngleForward = toNpc.x > 0 && toNpc.x.Abs() > toNpc.y.Abs();

                if (!overrideAngleToBehindCamera && !overrideAngleForward &&
                    bubbleSizeBasedOnText.rectTransform.sizeDelta.x < 200 &&
                    toNpc.x.Abs() > toNpc.y.Abs())
                {
                    if (toNpc.x > 0)
                    {
                        overrideAngleForward = true;
                    }
                    else
                    {
                        overrideAngleToBehindCamera = true;
                    }
                }

                if (overrideAngleToBehindCamera)
                {
                    whiteArrow.localPosition = Vector3.right * (-bubbleSizeBasedOnText.rectTransform.sizeDelta.x / 2 + 10);
                }
                else if (overrideAngleForward)
                {
                    whiteArrow.localPosition = Vector3.right * (bubbleSizeBasedOnText.rectTransform.sizeDelta.x / 2 - 10);
                }
                else
                {
                    whiteArrow.localPosition = Vector3.up * (-bubbleSizeBasedOnText.rectTransform.sizeDelta.y / 2 + 10);
                }

                // When the bubble is wider than 200 and the NPC is above its centre, the arrow
                // moves to the top edge, 100 in from the left corner, or from the right corner
                // when the NPC is to the right, and its angle is taken from there and clamped to
                // 70 to 110 degrees, close to straight up.
                if (bubbleSizeBasedOnText.rectTransform.sizeDelta.x > 200 && toNpc.y > 0.2f)
                {
                    float desiredPosOneX = -bubbleSizeBasedOnText.rectTransform.sizeDelta.x / 2 + 100;
                    if (toNpc.x > 0)
                        desiredPosOneX *= -1;
                    float desiredPosOneY = bubbleSizeBasedOnText.rectTransform.sizeDelta.y / 2 - 10;
                    whiteArrow.localPosition = new Vector3(desiredPosOneX, desiredPosOneY);

                    var toNpcMod = npcScreenPosition.Value - whiteArrow.GetComponent<RectTransform>().position;
                    angle = Mathf.Atan2(toNpcMod.y, toNpcMod.x) * Mathf.Rad2Deg;
                    angle = angle.Clamp(70, 110);

                    // With the arrow at the top-left, the name is mirrored to the top-right
                    // further down.
                    if (desiredPosOneX < 0)
                    {
                        overrideNameTextParams = true;
                    }
                }
                whiteArrow.localRotation = Quaternion.Euler(0, 0, angle - 90);
                shadowArrow.localPosition = whiteArrow.localPosition + new Vector3(5, -5);
                shadowArrow.sizeDelta = whiteArrow.sizeDelta;
                shadowArrow.localRotation = whiteArrow.localRotation;
            }

            var nameText = message.GetComponentsInChildren<TextMeshProUGUI>().Last();
            nameText.text = speakerName;
            // The name goes above the top-left of the text, for example (-170, 120) for a 300 by
            // 100 block; the override flips its x and right-aligns it from a right pivot.
            nameText.transform.localPosition = new Vector3(-textSize.x / 2 - 20, textSize.y / 2 + 70);
            if (overrideNameTextParams)
            {
                nameText.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                nameText.transform.SetLocalPosX(-nameText.transform.localPosition.x);
                nameText.alignment = TextAlignmentOptions.MidlineRight;
            }

            // finalText keeps the '*' marks so ParseHighlights can be applied to the revealed
            // prefix each frame.
            string finalText = ParseFlockMemberCountRemaining(script.instructions[currentStep].message);
            tmPro.text = "";
            int characterId = 0;
            float f = 0;
            // Simple bubbles and "..." lines do not start the NPC's speaking animation.
            if (!simple && OverworldNpcManager.instance && finalText != "...")
            {
                OverworldNpcManager.instance.StartSpeakingAnimation();
            }
            textScrolling = true;
            textSpeedMultiplier = SaveData.settings.textSpeed;
            // A positive overrideTextSpeed replaces the saved setting; the default of -1 leaves it
            // alone.
            if (overrideTextSpeed > 0)
                textSpeedMultiplier = overrideTextSpeed;
            Co.DoUntil(() => finalText.Length == characterId, () =>
            {
                if(GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
                {
                    textSpeedMultiplier *= 2;
                }

                // The conditional operator binds looser than the product, so Slow always gives 5
                // characters a second and ignores the multiplier. At 30 with a multiplier of 1, a
                // 60-character line takes two seconds; one select press during it doubles the rate
                // for the rest.
                float speed = textStyle == TextStyle.Slow ? 5 : 30 * textSpeedMultiplier;
                f += Time.unscaledDeltaTime * speed;
                // Each frame the revealed prefix is highlighted and the rest stays in the text
                // coloured white with '*' stripped, so the whole line is always present. The extra
                // closing tag ends a highlight whose closing '*' is not revealed yet.
                characterId = Mathf.Min(Mathf.CeilToInt(f), finalText.Length);
                tmPro.text =
                    ParseHighlights(finalText.Substring(0, characterId)) + 
                    "</color>" +
                    "<color=white>" + 
                    finalText.Substring(characterId).Replace("*", "");
                    
            }).Then(() =>
            {
                if (!simple && OverworldNpcManager.instance)
                {
                    OverworldNpcManager.instance.StopSpeakingAnimation();
                }

                textScrolling = false;
                textSpeedMultiplier = 1;
                OnSentenceCompleted?.Invoke();
            });
            // Answers from the previous step are destroyed and rebuilt for this one.
            foreach (var option in options)
            {
                Destroy(option);
            }
            options.Clear();
        
            ShowOptions();
            // The bubble springs to full size over 0.5 seconds with an elastic ease, reaching full
            // alpha two thirds of the way through.
            message.transform.SetScaleXYZ(0);
            Co.Animate(0.5f, g =>
            {
                message.GetComponent<CanvasGroup>().alpha = (g * 1.5f).Clamp(0f, 1f);
                message.transform.SetScaleXYZ(g * scale);
            }, Co.Ease.OutElastic).Then(() =>
            {
                showing = true;
                float delay = 0;
                // Answers are only revealed after the whole line has scrolled: each starts 0.3
                // seconds after the one before, and the first entry in options receives focus 0.3
                // seconds in. With no answers, animating clears straight away.
                Co.WaitUntil(() => finalText.Length == characterId).Then(() =>
                {
                    optionAnimations.Clear();
                    if (!options.Any())
                    {
                        animating = false;
                    }
                    else
                    {
                        Co.Wait(0.3f).Then(() =>
                        {
                            EventSystem.current.SetSelectedGameObject(options.First());
                            selectedOptionIndex = 0;
                            animating = false;
                        });
                    }
                    foreach (var option in options)
                    {
                        optionAnimations.Add(Co.Wait(delay).Animate(0.5f, g =>
                        {
                            option.transform.SetScaleXYZ(g);
                            option.GetComponent<CanvasGroup>().alpha = (g * 1.5f).Clamp(0f, 1f);
                        }, Co.Ease.OutElastic).Then(() =>
                        {
                            if (options.Last() == option)
                            {
                                animating = false;
                            }
                        }));
                        delay += 0.3f;
                    }
                });
            }).Unscaled();
        }

        /// <summary>
        /// Select behaves as in Update. Up moves selectedOptionIndex forward through options, which
        /// is upward on screen since they are stacked from the bottom, and past the top reaches the
        /// exit button (-1) when exiting is allowed. With three answers up goes 0, 1, 2, exit, 0
        /// and down goes 0, exit, 2, 1, 0.
        /// </summary>
        void ProcessOptionNavigation()
        {
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                if (selectedOptionIndex == -1)
                {
                    optionAnimations.ForEach(anim => anim.Stop());
                    EndImmediately(false);
                }
                else
                {
                    script.instructions[currentStep].actions[options.Count - 1 - selectedOptionIndex].Invoke();
                    if(script.GetOptionMessage(options.Count - 1 - selectedOptionIndex) != "...")
                    {
                        OverworldMainDuck.instance.AnimateMouth();
                    }
                    
                    script.currentStep++;

                    var option = options[selectedOptionIndex];
                    option.GetComponentInChildren<TextMeshProUGUI>().color = playerHighlightColour;
                    foreach (var routine in optionAnimations)
                    {
                        routine?.Stop();
                    }
                    Co.Animate(0.1f, f =>
                    {
                        option.transform.SetScaleXYZ(f.Lerp(1, 1.2f));
                    });
                }
            }
            else if (!upPressed && GameInputManager.VerticalMain() > 0.5f)
            {
                selectedOptionIndex++;
                if (selectedOptionIndex == options.Count && canExit)
                {
                    selectedOptionIndex = -1;
                    EventSystem.current.SetSelectedGameObject(exitButton);
                }
                else
                {
                    // Without the exit button the index wraps, so up from the top answer returns
                    // to the bottom one.
                    selectedOptionIndex %= options.Count;
                    EventSystem.current.SetSelectedGameObject(options[selectedOptionIndex]);
                }
            }
            else if (!downPressed && GameInputManager.VerticalMain() < -0.5f)
            {
                selectedOptionIndex--;
                if(selectedOptionIndex == -2)
                {
                    selectedOptionIndex = options.Count - 1;
                }
                if (selectedOptionIndex == -1 && canExit)
                {
                    EventSystem.current.SetSelectedGameObject(exitButton);
                }
                else
                {
                    // Adding the count before the modulo keeps the index non-negative when -1 is
                    // not an allowed stop: with three answers and no exit, down from 0 gives (-1 +
                    // 3) % 3 = 2.
                    selectedOptionIndex += options.Count;
                    selectedOptionIndex %= options.Count;
                    EventSystem.current.SetSelectedGameObject(options[selectedOptionIndex]);
                }
            }
            upPressed = GameInputManager.VerticalMain() > 0.5f;
            downPressed = GameInputManager.VerticalMain() < -0.5f;
        }

        /// <summary>
        /// Builds one answer bubble per option of the current step, in reverse order, so options[0]
        /// holds the script's last option and sits lowest. Each is sized to its text, stacked
        /// upward beside the player, given a pointer toward the player, and wired for click,
        /// select, deselect, hover and a Perlin wobble.
        /// </summary>
        void ShowOptions()
        {
            float offY = 0;
            selectedOptionIndex = 0;
            for (int i = script.instructions[currentStep].options.Count - 1; i >= 0; i--)
            {
                string optionText = script.instructions[currentStep].options[i];
                Action action = script.instructions[currentStep].actions.Count <= i ? null : script.instructions[currentStep].actions[i];
                bool overrideEnd = script.instructions[currentStep].moveActionIds.Contains(i);
                // An option is marked as ending the dialogue when it belongs to the script's last
                // instruction or its action is the parameterless EndImmediately, unless
                // moveActionIds lists it; one whose action is the manager's OpenRaceScene is
                // marked as starting a race.
                bool endsDialogue = !overrideEnd && (currentStep >= script.instructions.Count - 1 || action == EndImmediately);
                bool startsRace = action == OverworldNpcManager.instance.OpenRaceScene;
                if (endsDialogue || startsRace)
                {
                    // Sprite 0 marks an ending option and sprite 1 a race; either prefix is 16
                    // characters long, which the hover animation passes over.
                    optionText = $"<sprite={(startsRace ? 1 : 0)} tint> " + optionText;
                }
                var option = ResourcesCache.Instantiate("Answer Bubble");
                options.Add(option);
                option.transform.SetParent(instance.canvas.transform, false);
                var textMesh = option.GetComponentInChildren<TextMeshProUGUI>();
                textMesh.text = optionText;
                textMesh.ForceMeshUpdate();
                var textSize = textMesh.textBounds.size;
                // Text width is at least 100 and the bubble adds 50 on each axis: a 40 by 30 label
                // gives a 150 by 80 answer.
                textSize.x = Mathf.Max(textSize.x, 100);
                option.GetComponent<RectTransform>().sizeDelta = textSize + Vector3.one * 50;
                option.transform.SetScaleXYZ(0);

                var triangleMaskCircle = option.GetComponentsInChildren<Image>()[4];
                var optionBackground = option.GetComponentsInChildren<Image>()[5];
                var shadowArrowBackground = option.GetComponentsInChildren<Image>()[0];
                optionBackground.rectTransform.sizeDelta = textSize + Vector3.one * 50;
                shadowArrowBackground.rectTransform.sizeDelta = textSize + Vector3.one * 50;

                var pointyArrow = option.GetComponentsInChildren<Image>()[2].rectTransform;
                var shadowArrow = option.GetComponentsInChildren<Image>()[1].rectTransform;
                pointyArrow.localPosition = new Vector3(optionBackground.rectTransform.rect.width * 0.2f, 10 - optionBackground.rectTransform.rect.height / 2, 0);

                // Answers stack upward with offY scaled to screen height: half the bubble height
                // is added before placing it, the other half plus 50 after. Two 80-high answers at
                // 1080 pixels sit 40 and 170 above the base offset.
                offY += optionBackground.rectTransform.rect.height / 2 * (Screen.height / 1080f);
                // The base offset is 200 up and 200 sideways, scaled by screen width, toward the
                // player's left unless invertTextBoxPlacement is set, the opposite sideways
                // direction from the message bubble's offset.
                Vector3 offset = ScaleToScreenSize(new Vector3(200, 200, 0));
                offset += Vector3.up * offY;
                if(!invertTextBoxPlacement)
                    offset = offset.FlipX();
                option.transform.position = playerScreenPosition + offset;

                // The pointer sits at the bottom centre and is turned toward the player's screen
                // position, angle minus 90 as for the message arrow; its shadow copies it 5 right
                // and 5 down.
                pointyArrow.localPosition = Vector3.up * (-optionBackground.rectTransform.sizeDelta.y / 2 + 10);
                var toDuck = playerScreenPosition - pointyArrow.position;
                float angle = Mathf.Atan2(toDuck.y, toDuck.x) * Mathf.Rad2Deg;
                pointyArrow.localRotation = Quaternion.Euler(0, 0, angle - 90);
                shadowArrow.localPosition = pointyArrow.localPosition + new Vector3(5, -5);
                shadowArrow.localScale = pointyArrow.localScale;
                shadowArrow.sizeDelta = pointyArrow.sizeDelta;
                shadowArrow.localRotation = pointyArrow.localRotation;
                offY += (optionBackground.rectTransform.rect.height / 2 + 50) * (Screen.height / 1080f);

                // Clicks are ignored while an animation runs or after the step has moved on. After
                // the action, a spoken answer plays a quack at a random pitch from 1 to 1.5 and
                // volume 0.3, and a "..." answer plays the select sound.
                option.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (animating || script.currentStep != currentStep)
                        return;
                    
                    CursorHelper.StandardArrow();
                    
                    action?.Invoke();
                    // An action that ended the dialogue leaves no script to step.
                    if (script == null) return;
                    
                    // Reads selectedOptionIndex rather than this option's own index. Pointer enter
                    // updates the index before the click; options are listed last to first.
                    if(script.instructions[currentStep].options[options.Count - 1 - selectedOptionIndex] != "...")
                    {
                        OverworldMainDuck.instance.AnimateMouth();
                        var audioSource = SFX.PlayClip(GlobalSFX.quack1);
                        audioSource.pitch = Random.Range(1f, 1.5f);
                        audioSource.volume = 0.3f;
                    }
                    else
                    {
                        SFX.PlayClip(GlobalSFX.selectSuccess);
                    }
                    
                    // Advancing the step is what makes Bubble.Update close this bubble and open
                    // the next step.
                    script.currentStep++;

                    option.GetComponentInChildren<TextMeshProUGUI>().color = playerHighlightColour;
                    foreach (var routine in optionAnimations)
                    {
                        routine?.Stop();
                    }
                    Co.Animate(0.1f, f =>
                    {
                        option.transform.SetScaleXYZ(f.Lerp(1, 1.2f));
                    });
                });

                Co.Routine buttonAnimation = null;
                Co.Routine textAnimation = null;
                    
                // Hover look: the circle in the second Mask grows to the bubble's diagonal divided
                // by 120 over 0.2 seconds, the triangle's circle following it, and then the answer
                // turns dark with white text. A 300 by 100 answer has a diagonal of about 316, a
                // scale of about 2.6.
                option.GetComponent<Button>().OnSelect(e =>
                {
                    if (script.currentStep != currentStep)
                        return;
                    
                    SFX.PlayClip(GlobalSFX.select);
                    CursorHelper.HandPointer();
                    buttonAnimation?.Stop();
                    var triangleCircle = option.GetComponentInChildren<Mask>().transform.GetChild(0);
                    var circle = option.GetComponentsInChildren<Mask>()[1].transform.GetChild(0);
                    float startScale = circle.transform.localScale.x;
                    float bubbleWidth = option.GetComponent<RectTransform>().sizeDelta.x;
                    float bubbleHeight = option.GetComponent<RectTransform>().sizeDelta.y;
                    float bubbleDiagonal = Mathf.Sqrt(bubbleWidth * bubbleWidth + bubbleHeight * bubbleHeight);
                    buttonAnimation = Co.Animate(0.2f, f =>
                    {
                        circle.SetScaleXYZ(f.Lerp(startScale, bubbleDiagonal / 120));
                        triangleCircle.SetScaleXYZ(circle.localScale.x);
                        triangleCircle.transform.position = circle.transform.position;
                    }, Co.Ease.In).Then(() =>
                    {
                        var triangleImage = option.GetComponentsInChildren<Image>()[2];
                        triangleImage.color = new Color(0.2f, 0.2f, 0.2f);
                        optionBackground.color = new Color(0.2f, 0.2f, 0.2f);
                        option.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
                        circle.gameObject.Deactivate();
                        triangleMaskCircle.gameObject.Deactivate();
                    });
                    var tmPro = option.GetComponentInChildren<TextMeshProUGUI>();
                    var text = tmPro.text;
                    var hump = Co.GetCurve(Co.Ease.Hump);
                    hump.postWrapMode = WrapMode.Once;
                    // A wave lifts characters by up to 5 units: character j of n is shifted by the
                    // Hump curve at 2f - j/n, so it enters the curve when f reaches j/(2n) and the
                    // wave runs from first to last character over 0.5 seconds. The icon prefix is
                    // copied unchanged, the original text is restored at the end, and a new wave
                    // only starts once the previous one has finished.
                    if (textAnimation == null || !textAnimation.running)
                    {
                        textAnimation = Co.Animate(0.5f, f =>
                        {
                            bool hasPostStartText = endsDialogue || startsRace;
                            var output = hasPostStartText ? $"<sprite={(startsRace ? 1 : 0)} tint> " : "";
                            for (int j = hasPostStartText ? 16 : 0; j < text.Length; j++)
                            {
                                var x = 1 - j.ToFloat() / text.Length;
                                var c = text[j];
                                var y = hump.Evaluate(x - 1 + f * 2) * 5;
                                output += "<voffset=" + y.ToString("0.0") + ">" + c + "</voffset>";
                            }
                            tmPro.text = output;
                        }, Co.Ease.Linear).Then(() =>
                        {
                            tmPro.text = text;
                        });
                    }
                });
                // Undoes the hover look at once and shrinks the circles back to zero over 0.3
                // seconds; the cursor is reset even if the step has moved on.
                option.GetComponent<Button>().OnDeselect(e =>
                {
                    CursorHelper.StandardArrow();
                    if (script.currentStep != currentStep)
                        return;

                    buttonAnimation?.Stop();
                    var triangleCircle = option.GetComponentInChildren<Mask>().transform.GetChild(0);
                    var circle = option.GetComponentsInChildren<Mask>()[1].transform.GetChild(0);
                    float startScale = circle.transform.localScale.x;
                    var triangleImage = option.GetComponentsInChildren<Image>()[2];
                    triangleImage.color = Color.white;
                    optionBackground.color = Color.white;

                    option.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
                    circle.gameObject.Activate();
                    triangleCircle.gameObject.Activate();

                    buttonAnimation = Co.Animate(0.3f, f =>
                    {
                        circle.SetScaleXYZ(f.Lerp(startScale, 0));
                        triangleCircle.SetScaleXYZ(circle.localScale.x);
                        triangleCircle.transform.position = circle.transform.position;
                    });
                });

                // Pointer hover runs this answer's select handler and every other answer's
                // deselect handler directly, then updates selectedOptionIndex and the event
                // system, so keyboard and mouse share one highlight.
                option.GetComponent<Button>().OnPointerEnter(e =>
                {
                    option.GetComponent<Button>().OnSelect(e);
                    options.Where(o => o != option).ToList().ForEach(o => o.GetComponent<Button>().OnDeselect(e));
                    selectedOptionIndex = options.IndexOf(option);
                    EventSystem.current.SetSelectedGameObject(option);
                });

                Vector3 optionsStartPos = option.transform.localPosition;
                float optionSeed = Random.Range(0f, 99999f);
                option.Update(() =>
                {
                    option.transform.SetLocalPosX(Mathf.PerlinNoise(time + optionSeed, time + optionSeed * 2f).Lerp(optionsStartPos.x - 5f, optionsStartPos.x + 5f));
                    option.transform.SetLocalPosY(Mathf.PerlinNoise(time + optionSeed * 3f, time + optionSeed * 4f).Lerp(optionsStartPos.y - 5f, optionsStartPos.y + 5f));
                    option.transform.SetRotation(Mathf.PerlinNoise(time + optionSeed * 5f, time + optionSeed * 6f).Lerp(-2, 2));
                });
            }
        }
    }

    /// <summary>
    /// A list of Instructions plus the index of the one being run. Builder methods append and
    /// return the same Script, so calls chain; Dialogue.Update and the Bubble move currentStep.
    /// </summary>
    public class Script
    {
        public List<Instruction> instructions = new List<Instruction>();
        /// <summary>
        /// Indexed by step minus one; null means the steps play without voice.
        /// </summary>
        public VoiceClip[] voiceClips;

        /// <summary>
        /// Starts at 0 and may run past the last instruction, which ends the display.
        /// </summary>
        internal int currentStep;

        /// <summary>
        /// Creating any Script makes sure a Dialogue object exists; AddComponent runs Awake at
        /// once, so instance and its bubble are set before the constructor returns.
        /// </summary>
        public Script()
        {
            if(!instance)
            {
                var go = new GameObject("Dialogue Helper");
                go.AddComponent<Dialogue>();
            }
        }

        internal Instruction GetInstruction() => instructions[currentStep];
        /// <summary>
        /// Returns "ERROR" when id is past the end of the current instruction's options.
        /// </summary>
        internal string GetOptionMessage(int id)
        {
            if (instructions[currentStep].options.Count <= id)
            {
                return "ERROR";
            }
            return instructions[currentStep].options[id];
        }
        /// <summary>
        /// Returns null when id is past the end of actions, so options without a matching action
        /// are allowed.
        /// </summary>
        internal Action GetAction(int id)
        {
            if (instructions[currentStep].actions.Count <= id) { 
                return null;
            }
            return instructions[currentStep].actions[id];
        }
    
        /// <summary>
        /// Dialogue.Update adds value plus one, so Skip(2) at step 4 continues at step 7, passing
        /// over the next two instructions.
        /// </summary>
        public Script Skip(int instructionCount)
        {
            instructions.Add(new Instruction() { methodName = MethodName.Skip, value = instructionCount });
            return this;
        }
        public Script SkipIf(int instructionCount, Func<bool> condition)
        {
            instructions.Add(new Instruction() { methodName = MethodName.SkipIf, value = instructionCount, condition = condition });
            return this;
        }
        /// <summary>
        /// Stores -n-1 so that the usual plus one lands n steps back: MoveBack(2) at step 5
        /// continues at step 3.
        /// </summary>
        public Script MoveBack(int instructionCount)
        {
            Skip(-instructionCount - 1);
            return this;
        }
        /// <summary>
        /// Same as MoveBack but only when condition returns true; otherwise the script goes on to
        /// the next step.
        /// </summary>
        public Script MoveBackIf(int instructionCount, Func<bool> condition)
        {
            SkipIf(-instructionCount - 1, condition);
            return this;
        }
        /// <summary>
        /// instructionId is an absolute index into instructions, counting any instruction a static
        /// entry point put first, such as the SetTextStyle added by Dialogue.Show.
        /// </summary>
        public Script Goto(int instructionId)
        {
            instructions.Add(new Instruction() { methodName = MethodName.Goto, value = instructionId });
            return this;
        }
        public Script End()
        {
            instructions.Add(new Instruction() { methodName = MethodName.End });
            return this;
        }
        public Script GotoIf(int instructionId, Func<bool> condition)
        {
            instructions.Add(new Instruction() { methodName = MethodName.GotoIf, value = instructionId, condition = condition });
            return this;
        }

        /// <summary>
        /// With nothing past the message, the single answer is "..." with no action, which only
        /// advances.
        /// </summary>
        public Script Show(string message, string option = "...", Action action = null)
        {
            return Show(message, new List<string>() { option }, new List<Action>() { action });
        }
        public Script Show(string message, string option1, string option2, Action action1, Action action2 = null)
        {
            return Show(message, new List<string>() { option1, option2 }, new List<Action>() { action1, action2 });
        }

        /// <summary>
        /// The lists are stored as given and read by position; actions may be shorter than options.
        /// </summary>
        public Script Show(string message, List<string> options, List<Action> actions)
        {
            instructions.Add(new Instruction() { methodName = MethodName.Show, message = message, options = options, actions = actions });
            return this;
        }
        public Script SetTextStyle(TextStyle style)
        {
            instructions.Add(new Instruction() { methodName = MethodName.SetTextStyle, value = (int)style });
            return this;
        }
        /// <summary>
        /// Like SetTextStyle, but Dialogue.Update puts the style back to Normal once the step after
        /// this one is left.
        /// </summary>
        public Script SetTextStyleSingle(TextStyle style)
        {
            instructions.Add(new Instruction() { methodName = MethodName.SetTextStyleSingle, value = (int)style });
            return this;
        }
        public Script SetMood(OverworldNpc.OverworldNpcMood mood)
        {
            instructions.Add(new Instruction() { methodName = MethodName.SetMood, value = (int)mood });
            return this;
        }
        /// <summary>
        /// Like SetMood, but Dialogue.Update returns the NPC to Neutral once the step after this
        /// one is left.
        /// </summary>
        public Script SetMoodSingle(OverworldNpc.OverworldNpcMood mood)
        {
            instructions.Add(new Instruction() { methodName = MethodName.SetMoodSingle, value = (int)mood });
            return this;
        }
        public Script PlayExpressionAnimation(OverworldNpcDuck.Expression expression)
        {
            instructions.Add(new Instruction() { methodName = MethodName.PlayExpressionAnimation, value = (int)expression });
            return this;
        }
        public Script IncrementNpcDialogueId()
        {
            instructions.Add(new Instruction() { methodName = MethodName.IncrementNpcDialogueId });
            return this;
        }
        /// <summary>
        /// A caption step shown by the bubble's cinematic path; the first Cinematic of each run
        /// opens with the start animation.
        /// </summary>
        public Script Cinematic(string message)
        {
            instructions.Add(new Instruction() { methodName = MethodName.Cinematic, message = message });
            return this;
        }
    }
#pragma warning restore 0649
    /// <summary>
    /// Multiplier for the message bubble's size; reset to 1 when a dialogue ends.
    /// </summary>
    public static float scale = 1;

    /// <summary>
    /// Screen points that anchor the answers and the message; a null npcScreenPosition hides the
    /// message arrow and, without a viewport override, is logged as an error.
    /// </summary>
    public static Vector3 playerScreenPosition;
    public static Vector3? npcScreenPosition;
    /// <summary>
    /// Shown above every bubble and caption; changed through SetName.
    /// </summary>
    private static string speakerName = "Duck";
    /// <summary>
    /// The speaker colour tints '*' highlights in the text, the player colour recolours a chosen
    /// answer.
    /// </summary>
    public static Color speakerHighlightColour = new Color(0.1f, 0.6f, 0.9f);
    public static Color playerHighlightColour = new Color(0.1f, 0.6f, 0.9f);

    /// <summary>
    /// When false the exit button is destroyed and cancel does nothing; ShoutAndTeleport turns it
    /// off until its follow-up dialogue ends.
    /// </summary>
    public static bool canExit = true;
    /// <summary>
    /// Reveal speed multiplier that replaces the saved text speed while positive.
    /// </summary>
    public static float overrideTextSpeed = -1;

    /// <summary>
    /// The one running script; every static builder replaces it, and null means no dialogue is in
    /// progress.
    /// </summary>
    public static Script script;
    public static Dialogue instance;
    Canvas canvas;
    /// <summary>
    /// ShowDialogueStep sets this to null once the script runs past its end, which lets Update
    /// destroy the object.
    /// </summary>
    internal Bubble bubble;

    public static Script Show(string message, string option = "...", Action action = null)
    {
        return Show(message, new List<string>() { option }, new List<Action>() { action });
    }
    public static Script Show(string message, string option1, string option2, Action action1, Action action2 = null)
    {
        return Show(message, new List<string>() { option1, option2 }, new List<Action>() { action1, action2 });
    }

    /// <summary>
    /// Starts a prepared instruction list behind a SetTextStyle(Normal) step. First it registers
    /// with the manager each Cinematic that has no earlier Cinematic since the last Show or the
    /// start: for Show, Cinematic, Cinematic, Show, Cinematic only indexes 1 and 4 are registered.
    /// </summary>
    public static Script Show(List<Instruction> instructions, bool invertTextBoxPlacement = false, VoiceClip[] voiceClips = null)
    {
        script = new Script();

        bool alreadyCinematic = false;
        for (int i = 0; i < instructions.Count; ++i)
        {
            var instruction = instructions[i];
            if (instruction.methodName == MethodName.Show)
            {
                alreadyCinematic = false;
            }
            if (instruction.methodName == MethodName.Cinematic)
            {
                if (!alreadyCinematic)
                {
                    OverworldNpcManager.instance.AddStartCinematicStep(i);
                }
                alreadyCinematic = true;
            }
        }
        // SetTextStyle on the script returns the same script, so this only appends the Normal
        // style step at index 0; the voice clip and cinematic lookups subtract one for it.
        script = script.SetTextStyle(TextStyle.Normal);

        script.instructions.AddRange(instructions);

        if(voiceClips != null)
        {
            script.voiceClips = voiceClips;
        }

        // instance exists here because new Script() above creates it when missing.
        instance.bubble.invertTextBoxPlacement = invertTextBoxPlacement;
        instance.bubble.simple = false;
        instance.bubble.overrideBubbleSize = false;

        print("Showing script with instruction count: " + instructions.Count);

        return script;
    }

    /// <summary>
    /// Replaces the running script with a new one holding SetTextStyle(Normal) followed by this
    /// Show step; both shorter overloads land here.
    /// </summary>
    public static Script Show(string message, List<string> options, List<Action> actions)
    {
        script = new Script().SetTextStyle(TextStyle.Normal);
        script.Show(message, options, actions);
        return script;
    }

    /// <summary>
    /// True while a script exists and the bubble is either fully shown or simple.
    /// </summary>
    public static bool showing => script != null && instance && (instance.bubble.showing || instance.bubble.simple);

    /// <summary>
    /// Shows a one-off bubble with no answers that stays until closed. An existing one is closed
    /// and its Dialogue object destroyed after 0.3 seconds; the new script is set up after 0.35
    /// seconds and one more frame, when the old object is gone, so new Script() builds a fresh
    /// Dialogue object.
    /// </summary>
    public static void ShowSimple(string message, Vector2 viewportPosition = default, float bubbleLocalWidth = 0, Vector3? npcScreenPos = null, TextStyle textStyle = TextStyle.Normal)
    {
        bool alreadyShowing = script != null && (instance.bubble.showing || instance.bubble.simple);
        if(alreadyShowing)
        {
            instance.bubble.CloseDialogueStep();
            Co.Wait(0.3f).Then(() =>
            {
                Destroy(instance.gameObject);
            }).Unscaled();
        }
        Co.Wait(alreadyShowing ? 0.35f : 0).WaitForFrames(1).Then(() =>
        {
            script = new Script().SetTextStyle(textStyle);
            instance.bubble.simple = true;
            npcScreenPosition = npcScreenPos;
            instance.bubble.invertTextBoxPlacement = false;
            instance.bubble.overrideBubblePositionViewport = true;
            instance.bubble.manualBubblePositionViewport = viewportPosition;
            // A positive width fixes the text box width; zero keeps the prefab's.
            instance.bubble.overrideBubbleSize = bubbleLocalWidth > 0;
            instance.bubble.manualBubbleSize = bubbleLocalWidth;
            script.instructions.Add(new Instruction
            {
                methodName = MethodName.Show,
                message = message
            });
        }).Unscaled();
    }

    /// <summary>
    /// Plays an NPC shout from a distance, then teleports the player next to the NPC and starts its
    /// follow-up dialogue. The steps are chained in time: camera move and shout bubble, close after
    /// 2.5 seconds, a curtains transition that repositions camera, player and NPC and starts the
    /// _afterShout script, a turn of the player toward the NPC, and restoring canExit and the world
    /// camera once that dialogue ends.
    /// </summary>
    public static void ShoutAndTeleport(OverworldNpc speaker, string shoutText, VoiceClip shoutVoiceClip)
    {
        if (!OverworldMainDuck.instance)
        {
            Debug.LogWarning("Attempt to call Dialogue.Shout while not in an overworld area - this call will be ignored.");
            return;
        }

        // Read by Awake, so Dialogue objects created from here on draw their canvas at sort order
        // 5.
        canvasSortOrder = 5;
        OverworldNpcManager.instance.dialogueInProgress = true;

        WorldCamera.instance.enabled = false;
        Vector3 midpoint = (OverworldMainDuck.instance.avatar.transform.position + speaker.npcRig.position) / 2;
        Vector3 speakerToPlayer = (OverworldMainDuck.instance.avatar.transform.position - speaker.npcRig.position).normalized;
        // A horizontal direction perpendicular to the line between the two. The chained comparison
        // reads as (signs match) == (speaker-to-player z is negative), so the direction is flipped
        // when both hold or neither does.
        Vector3 outwardDirection = Vector3.Cross(speakerToPlayer, Vector3.up);
        if (outwardDirection.z.SignInt() == CameraFinder.main.transform.forward.z.SignInt() == speakerToPlayer.z < 0)
        {
            outwardDirection *= -1;
        }

        Vector3 cameraStartPosition = CameraFinder.main.transform.position;
        // The camera slides over 0.5 seconds to 20 units back along its view direction from the
        // midpoint, keeping the player idle each frame.
        Vector3 cameraTargetPos = midpoint - CameraFinder.main.transform.forward * 20;
        OverworldDuckMovement.instance.ToggleMovement(false, true);
        OverworldDuckMovement.instance.duckAnimation.Idle(OverworldDuckMovement.instance.duckAnimation.currentDirection, DuckAnimation.IdleType.Breathe);
        speaker.AnimateOverheadIcon(false);
        canExit = false;
        Co.Animate(0.5f, f =>
        {
            OverworldDuckMovement.instance.duckAnimation.Idle(OverworldDuckMovement.instance.duckAnimation.currentDirection, DuckAnimation.IdleType.Breathe);
            CameraFinder.main.transform.position = f.Lerp(cameraStartPosition, cameraTargetPos);
        }, Co.Ease.InOut).Then(() =>
        {
            var speakerHeadPosition = speaker.npcRig.transform.position + Vector3.up * 2.5f;
            Debug.Log("Shout bubble position: " + CameraFinder.main.WorldToViewportPoint(speakerHeadPosition));
            
            SetName(speaker.npcName);
            speakerHighlightColour = speaker.dialogueHighlightColour;
            // The bubble is placed from the speaker's head point 2.5 above the rig, turned into a
            // viewport point centred on zero, with a 400-wide text box and an arrow toward the
            // rig.
            ShowSimple(shoutText, (CameraFinder.main.WorldToViewportPoint(speakerHeadPosition)).WithZ(0) - new Vector3(0.5f, 0.5f, 0), 400,
                CameraFinder.main.WorldToScreenPoint(speaker.npcRig.transform.position), TextStyle.Normal);
            shoutVoiceClip.Play();
            RumbleManager.Regular();
        });
        // InProgress only turns true once ShowSimple's delayed setup has made the script, so the
        // 2.5 seconds count from then.
        Co.WaitUntil(InProgress).Wait(2.5f).Then(() =>
        {
            EndImmediately();
            OverworldDuckMovement.instance.ToggleMovement(false, true);
        }).Wait(0.5f).Then(() =>
        {
            Transition.targetScene = Game.sceneName;
            // Under the curtains, the camera goes 7 out along the outward direction and 4 up from
            // a point 0.75 from the speaker toward the player, and the player is set on the nav
            // mesh point found within 1 unit of a spot 1.5 from the speaker, raised 0.57.
            Transition.ToAction(() =>
            {
                midpoint = (speaker.npcRig.position + (speakerToPlayer * 0.75f));
                CameraFinder.main.transform.position = midpoint + outwardDirection * 7 + Vector3.up * 4;
                CameraFinder.main.transform.forward = -(outwardDirection * 7 + Vector3.up * 2.5f);
                OverworldDuckMovement.instance.ToggleMovement(false, true);
                NavMesh.SamplePosition(speaker.npcRig.position + speakerToPlayer * 1.5f, out var hit, 1, NavMesh.AllAreas);
                OverworldDuckMovement.instance.rb.position = hit.position + Vector3.up * 0.57f;
                OverworldMainDuck.instance.ResetInteractableNpc();
                // The rig's x scale is made positive when the player lies to the camera's right of
                // the speaker and negative otherwise; the same flag mirrors the follow-up text
                // box.
                bool overrideNegativeScaling = Vector3.Dot(CameraFinder.main.transform.right, speakerToPlayer) > 0;
                speaker.npcRig.localScale = speaker.npcRig.localScale.WithX(Mathf.Abs(speaker.npcRig.localScale.x) * (overrideNegativeScaling ? 1 : -1));
                playerScreenPosition = CameraFinder.main.WorldToScreenPoint(OverworldDuckMovement.instance.rb.position + Vector3.up * 0.4f);
                npcScreenPosition = CameraFinder.main.WorldToScreenPoint(speaker.npcRig.position + Vector3.up * (0.1f + speaker.overheadIconOffset - 1.2f));
                OverworldNpcManager.instance.StartDialogue(speaker);
                Show(
                    SerialisedDialogue.ConvertToInstructions(ResourcesCache.LoadTextAsset("Dialogue/Overworld/" + speaker.sceneName + "/" +
                                                                                        speaker.scriptLookupName + "_afterShout")), overrideNegativeScaling, speaker.shoutVoiceLines);
            }, Transition.Type.curtains);
        }).Wait(1).Then(() =>
        {
            print("switching player facing position");
            var direction = CameraFinder.main.WorldToScreenPoint(OverworldDuckMovement.instance.rb.position).x < CameraFinder.main.WorldToScreenPoint(speaker.npcRig.position).x ? DuckAnimation.Direction.Right : DuckAnimation.Direction.Left;
            OverworldDuckMovement.instance.duckAnimation.Idle(direction, DuckAnimation.IdleType.Breathe);
            OverworldDuckMovement.instance.duckAnimation.ForceLastAnimation();
        }).WaitUntil(InProgress).WaitUntil(() => !InProgress()).Then(() =>
        {
            // Reached after waiting for the follow-up dialogue to start and then to end; exit is
            // allowed again and the world camera is placed behind the player and re-enabled.
            canExit = true;
            var (targetDirection, targetDistance) = WorldCamera.instance.CalculateTargetValuesForCamera();
            CameraFinder.main.transform.rotation = targetDirection;
            Vector3 midpoint1 = OverworldMainDuck.instance.avatar.transform.position;
            CameraFinder.main.transform.position = midpoint1 - CameraFinder.main.transform.forward * targetDistance;

            WorldCamera.instance.SaveState();
            WorldCamera.instance.enabled = true;
        });
    }
    
    /// <summary>
    /// These static entry points each start a fresh script whose first step is the given
    /// instruction, for chaining further steps onto it.
    /// </summary>
    public static Script SkipIf(int instructionCount, Func<bool> condition)
    {
        script = new Script();
        script.SkipIf(instructionCount, condition);
        return script;
    }
    public static Script GotoIf(int instructionId, Func<bool> condition)
    {
        script = new Script();
        script.GotoIf(instructionId, condition);
        return script;
    }
    /// <summary>
    /// Acts on the running script directly. Called from an answer's action, the click handler adds
    /// one afterwards, so MoveBack(2) from a Show at step 5 ends at 5 - 3 + 1 = 3, the same as
    /// Script.MoveBack.
    /// </summary>
    public static void MoveBack(int instructionCount)
    {
        script.currentStep -= instructionCount + 1;
    }
    /// <summary>
    /// Called from an answer's action, Skip(2) at step 4 gives 6 and then 7 after the click
    /// handler's increment, matching Script.Skip.
    /// </summary>
    public static void Skip(int instructionCount)
    {
        script.currentStep += instructionCount;
    }

    /// <summary>
    /// Raised each time a Show step's text finishes scrolling; ResetOnSentenceCompleted drops every
    /// subscriber.
    /// </summary>
    public static event Action OnSentenceCompleted;

    public static void ResetOnSentenceCompleted()
    {
        OnSentenceCompleted = null;
    }

    /// <summary>
    /// Real time since startup, so the Perlin wobble keeps moving while timeScale is zero.
    /// </summary>
    private static float time => Time.realtimeSinceStartup;

    /// <summary>
    /// Ends with moveDuckMouth true and destroys the Dialogue object after 0.5 seconds.
    /// </summary>
    public static void EndImmediately()
    {
        EndImmediately(true);
    }

    /// <summary>
    /// setRunning passes on as moveDuckMouth; endBlip plays the select blip as the bubble closes.
    /// </summary>
    public static void EndImmediately(bool setRunning, bool endBlip, bool destroy = true)
    {
        // With three bool arguments C# picks this overload over the four-parameter one, since it
        // needs no default value filled in; the four-parameter form is reached only with a fourth
        // argument or named arguments.
        if (endBlip && script != null) SFX.PlayClip(GlobalSFX.select);
        EndImmediately(setRunning, destroy);
    }

    /// <summary>
    /// animateOut false removes the bubble at once instead of after its close animation; endClip
    /// plays the select blip as it closes.
    /// </summary>
    public static void EndImmediately(bool animateOut, bool endClip, bool moveDuckMouth = true, bool destroy = true)
    {
        // With animateOut false and destroy true the core call gets destroy false and the object
        // is destroyed below at once; with animateOut true the core call destroys it 0.5 seconds
        // later.
        if (script == null) return;
        if (endClip) SFX.PlayClip(GlobalSFX.select);
        EndImmediately(moveDuckMouth, destroy && animateOut);
        if (destroy && !animateOut) Destroy(instance.gameObject);
    }

    /// <summary>
    /// Core shutdown: resets text style and scale, stops the NPC's dialogue unless the bubble is
    /// simple, clears the static script, closes the bubble and slides the exit button down. With no
    /// script running it returns at once, so a second call does nothing.
    /// </summary>
    public static void EndImmediately(bool moveDuckMouth, bool destroy = true)
    {
        if (script == null)
        {
            return;
        }
        SetTextStyle(TextStyle.Normal);
        scale = 1;
        // Skipped when the manager is missing or destroyed, and for simple bubbles.
        if (OverworldNpcManager.instance && OverworldNpcManager.instance.gameObject && !instance.bubble.simple)
        {
            OverworldNpcManager.instance.StopDialogue(moveDuckMouth);
        }

        instance.bubble.textScrolling = false;
        // Cleared before CloseDialogueStep so Bubble.Update returns early and cannot open another
        // step during the close animation.
        script = null;
        instance.bubble.optionAnimations.ForEach(anim => anim.Stop());
        instance.bubble.CloseDialogueStep();

        if (destroy)
        {
            Co.Wait(0.5f).Then(() =>
            {
                Destroy(instance.gameObject);
            });
        }

        if (instance.bubble.exitButton)
        {
            Co.Animate(0.3f, f =>
        {
            instance.bubble.exitButton.transform.SetAnchoredPosY(f.LerpUnclamped(125f, -125f));
        }, Co.Ease.In);
        }
    }
    public static Script SetTextStyle(TextStyle style)
    {
        script = new Script();
        script.SetTextStyle(style);
        return script;
    }
    public static Script SetTextStyleSingle(TextStyle style)
    {
        script = new Script();
        script.SetTextStyleSingle(style);
        return script;
    }
    public static Script SetMood(OverworldNpc.OverworldNpcMood mood)
    {
        script = new Script();
        script.SetMood(mood);
        return script;
    }
    public static Script SetMoodSingle(OverworldNpc.OverworldNpcMood mood)
    {
        script = new Script();
        script.SetMoodSingle(mood);
        return script;
    }
    public static Script PlayExpressionAnimation(OverworldNpcDuck.Expression expression)
    {
        script = new Script();
        script.PlayExpressionAnimation(expression);
        return script;
    }
    public static Script IncrementNpcDialogueId()
    {
        script = new Script();
        script.IncrementNpcDialogueId();
        return script;
    }
    public static Script Cinematic(string message)
    {
        script = new Script();
        script.Cinematic(message);
        return script;
    }

    public static void SetName(string speakerName)
    {
        Dialogue.speakerName = speakerName;
    }

    /// <summary>
    /// Registers this object as the shared instance and creates its canvas and bubble; runs during
    /// the Script constructor's AddComponent.
    /// </summary>
    void Awake()
    {
        instance = this;

        canvas = ResourcesCache.Instantiate("Dialogue Canvas").GetComponent<Canvas>();
        canvas.transform.SetParent(transform, false);
        canvas.sortingOrder = canvasSortOrder;
        bubble = new Bubble();
    }

    /// <summary>
    /// Each frame the bubble is updated first, then at most one control instruction runs, so a
    /// chain of three control steps takes three frames.
    /// </summary>
    void Update()
    {
        bubble?.Update();
        // Update stops past the last instruction, so a control instruction (End, Skip and so on)
        // placed last is run too, while a final Show still displays through the bubble.
        if (script == null || script.currentStep >= script.instructions.Count)
        {
            if (bubble == null)
            {
                Destroy(gameObject);
            }
            return;
        }
        if (script.GetInstruction().methodName == MethodName.Show)
        {
            return;
        }
        if (script.GetInstruction().methodName == MethodName.Skip)
        {
            script.currentStep += script.GetInstruction().value + 1;
            return;
        }
        // The condition is evaluated on the frame the step is reached; the step always moves one
        // on, plus value when it holds.
        if (script.GetInstruction().methodName == MethodName.SkipIf)
        {
            if (script.GetInstruction().condition())
            {
                script.currentStep += script.GetInstruction().value;
            }
            script.currentStep++;
            return;
        }
        // End only clears the static script, which idles both update loops; EndImmediately's other
        // steps are not run here.
        if (script.GetInstruction().methodName == MethodName.End)
        {
            script = null;
            return;
        }
        // Goto continues at instruction value directly, with no extra step.
        if (script.GetInstruction().methodName == MethodName.Goto)
        {
            script.currentStep = script.GetInstruction().value;
            return;
        }
        if (script.GetInstruction().methodName == MethodName.SetTextStyle)
        {
            textStyle = (TextStyle)script.GetInstruction().value;
            script.currentStep++;
            return;
        }
        // styleChangeStep is the step after the style instruction; the style returns to Normal
        // once the script moves past it. For a style at step 3 that is step 4, so the reset comes
        // when the step exceeds 4.
        if (script.GetInstruction().methodName == MethodName.SetTextStyleSingle)
        {
            textStyle = (TextStyle)script.GetInstruction().value;
            script.currentStep++;
            int styleChangeStep = script.currentStep;
            Co.WaitUntil(() => script.currentStep > styleChangeStep).Then(() =>
            {
                textStyle = TextStyle.Normal;
            });
            return;
        }
        if (script.GetInstruction().methodName == MethodName.SetMood)
        {
            OverworldNpcManager.instance.SetMood((OverworldNpc.OverworldNpcMood)script.GetInstruction().value);
            script.currentStep++;
            return;
        }
        // Same one-step scope as SetTextStyleSingle, returning the NPC's mood to Neutral.
        if (script.GetInstruction().methodName == MethodName.SetMoodSingle)
        {
            OverworldNpcManager.instance.SetMood((OverworldNpc.OverworldNpcMood)script.GetInstruction().value);
            script.currentStep++;
            int moodChangeStep = script.currentStep;
            Co.WaitUntil(() => script.currentStep > moodChangeStep).Then(() =>
            {
                OverworldNpcManager.instance.SetMood(OverworldNpc.OverworldNpcMood.Neutral);
            });
            return;
        }
        // The expression plays 0.5 seconds later in real time, while the script moves on
        // immediately.
        if (script.GetInstruction().methodName == MethodName.PlayExpressionAnimation)
        {
            var expression = (OverworldNpcDuck.Expression)script.GetInstruction().value;
            Co.Wait(0.5f).Then(() =>
            {
                OverworldNpcManager.instance.PlayExpressionAnimation(expression);
            }).Unscaled();
            script.currentStep++;
            return;
        }
        if (script.GetInstruction().methodName == MethodName.IncrementNpcDialogueId)
        {
            OverworldNpcManager.IncrementDialogueFileNameIdForNpc();
            script.currentStep++;
            return;
        }
        // Cinematic steps are advanced by the bubble's continue button, not here.
        if (script.GetInstruction().methodName == MethodName.Cinematic)
        {
            return;
        }
        // value is handed to the SpecialItem constructor.
        if (script.GetInstruction().methodName == MethodName.GiveSpecialItem)
        {
            Inventory.AddItem(new SpecialItem(script.GetInstruction().value));
            script.currentStep++;
            return;
        }
    }

    /// <summary>
    /// Sort order applied to canvases created in Awake; changing it does not affect an existing
    /// canvas.
    /// </summary>
    public static int canvasSortOrder = 0;

    /// <summary>
    /// Converts from a 1920-wide layout to the current width: (200, 200) on a 1280-wide screen
    /// becomes about (133, 133).
    /// </summary>
    static Vector3 ScaleToScreenSize(Vector3 vector)
    {
        return vector * Screen.width / 1920f;
    }

    /// <summary>
    /// False when there is no Dialogue object or its bubble has been detached.
    /// </summary>
    public static bool IsTextScrolling()
    {
        if (!instance)
            return false;
        if (instance.bubble == null)
            return false;
        return instance.bubble.textScrolling;
    }

    /// <summary>
    /// True while a Dialogue object exists and a script is running.
    /// </summary>
    public static bool InProgress()
    {
        if (!instance)
            return false;
        return script != null;
    }

    /// <summary>
    /// Ends the dialogue without moveDuckMouth, then closes the bubble again and destroys the
    /// Dialogue object after 0.3 seconds if it still exists; the core EndImmediately also schedules
    /// its own destroy after 0.5 seconds.
    /// </summary>
    public static void Close()
    {
        EndImmediately(false, true);

        scale = 1;

        instance.bubble.CloseDialogueStep();
        Co.Wait(0.3f).Then(() =>
        {
            if (instance)
            {
                Destroy(instance.gameObject);
            }
        });
    }
}
