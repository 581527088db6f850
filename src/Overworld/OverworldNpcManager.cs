/*
 * Coordinates dialogue with overworld NPCs as a scene singleton. StartDialogue freezes movement,
 * HUD and notifications, dips the music and records the NPC. Dialogue-driven calls then animate
 * that NPC, queue and play camera moves, change scenes or launch a race. StopDialogue unwinds it
 * all on a timer. interactingNpc and dialogueInProgress are the shared state read by the NPC
 * classes and the guard sequence. Camera instructions are consumed first-in first-out by
 * PlayCinematicForDialogueStep. Update ray-casts under the mouse to drive NPC hover highlights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrizeRevealScene;
using Sirenix.Utilities;
using UI;
using UI.Notifications;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Mivoza;
using Random = UnityEngine.Random;

namespace Overworld
{
    public class OverworldNpcManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later copy destroys its own component.
        /// </summary>
        public static OverworldNpcManager instance;

        [HideInInspector] public bool dialogueInProgress = false;

        private OverworldNpc _interactingNpc;
        /// <summary>
        /// The setter caches whether the NPC is an OverworldNpcDuck, so expression and race calls
        /// can reject other NPCs with a plain flag check.
        /// </summary>
        public OverworldNpc interactingNpc
        {
            get => _interactingNpc;
            set
            {
                _interactingNpc = value;
                interactingNpcIsDuck = interactingNpc is OverworldNpcDuck;
            }
        }
        private bool interactingNpcIsDuck;

        private Vector3 defaultDialogueCameraPosition;
        private Quaternion defaultDialogueCameraRotation;

        /// <summary>
        /// Queue of camera moves. Index 0 is played and removed by PlayCinematicForDialogueStep.
        /// </summary>
        private List<CinematicCameraInstruction> cinematicCameraInstructions;
        /// <summary>
        /// Step numbers registered by the dialogue, queried through IsCinematicStartStep.
        /// </summary>
        private List<int> dialogueCinematicStartSteps;
        /// <summary>
        /// Highest step already played. It is reset to -1 on StartDialogue, so step 0 can play.
        /// </summary>
        public int currentCinematicStep;

        /// <summary>
        /// Kept so a running camera move can be stopped by StopDialogue or
        /// ResetDialogueCameraPosition.
        /// </summary>
        private Co.Routine currentCinematicAnimation;

        private OverworldNpc highlightedNpc;
        
        /// <summary>
        /// A new opaque gradient is built on every access, with keys at 0, 0.51, 0.75 and 1;
        /// GetRaceIconColor samples it.
        /// </summary>
        private Gradient raceDuckIconColors => new Gradient
        {
            colorKeys = new[]
            {
                new GradientColorKey(new Color(0.37f, 0.80f, 0.36f), 0),
                new GradientColorKey(new Color(0.85f, 0.88f, 0.40f), 0.51f),
                new GradientColorKey(new Color(0.88f, 0.66f, 0.40f), 0.75f),
                new GradientColorKey(new Color(0.88f, 0.43f, 0.40f), 1)
            },
            alphaKeys = new[]
            {
                new GradientAlphaKey(1, 0),
                new GradientAlphaKey(1, 1)
            }
        };

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }

            if (instance != this)
            {
                Destroy(this);
            }

            // Lists are rebuilt here, so each loaded scene starts with empty camera queues.
            dialogueInProgress = false;
            cinematicCameraInstructions = new List<CinematicCameraInstruction>();
            dialogueCinematicStartSteps = new List<int>();
        }

        public void StartSpeakingAnimation()
        {
            interactingNpc.isAnimatingMouth = true;
        }
        
        public void StopSpeakingAnimation()
        {
            interactingNpc.isAnimatingMouth = false;
        }
        
        public void PlayExpressionAnimation(OverworldNpcDuck.Expression expression)
        {
            MonoBehaviour.print("Playing expression: " + expression);
            
            if (!interactingNpcIsDuck)
            {
                Debug.LogError("Attempted to play expression animation on non-Duck NPC. This is probably a mistake in the associated dialogue file for " + interactingNpc.npcName);
                return;
            }
            
            // Facing comes from the sign of the rig's x scale. The callback returns the duck to
            // its configured idle type after each expression.
            var direction = interactingNpc.npcRig.localScale.x > 0 ? DuckAnimation.Direction.right : DuckAnimation.Direction.left;
            Action callback = () => ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().Idle(direction, interactingNpc.idleAnimationType);
            switch (expression)
            {
                case OverworldNpcDuck.Expression.Happy:
                    ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().ExpressionHappy(direction, callback);
                    break;
                case OverworldNpcDuck.Expression.Sad:
                    ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().ExpressionSad(direction, callback);
                    break;
                case OverworldNpcDuck.Expression.Shocked:
                    ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().ExpressionShocked(direction, callback);
                    break;
                case OverworldNpcDuck.Expression.Suspicious:
                    ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().ExpressionSuspicious(direction, callback);
                    break;
                case OverworldNpcDuck.Expression.ThrowKey:
                    // Play happy animation
                    ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<DuckAnimation>().ExpressionHappy(direction, callback);
                    
                    // And throw key
                    var key = ((OverworldNpcDuck)interactingNpc).GetComponentInChildren<SpriteRenderer>();
                    // The first SpriteRenderer among the NPC's children is treated as the key.
                    // After 0.15s its start position is re-read, then over 0.3s it rises 3 units
                    // and fades to transparent.
                    if (key)
                    {
                        var keyStartPos = key.transform.position;
                        Co.Wait(0.15f)
                            .Then(() => { keyStartPos = key.transform.position; })
                            .Animate(0.3f, f =>
                            {
                                key.color = Color.white.WithAlpha(1 - f);
                                key.transform.position = keyStartPos + Vector3.up * (f * 3);
                            }, Co.Ease.In);
                    }
                    break;
            }
        }

        public void SetMood(OverworldNpc.OverworldNpcMood mood)
        {
            interactingNpc.mood = mood;
        }

        public void ChangeScene(string sceneName)
        {
            Debug.Log("TO SCENE " + sceneName);
            
            // The tutorial check is given the target scene before the transition starts.
            LoadingTutorial.ShouldShowTutorial(sceneName);
            Transition.ToScene(sceneName);
        }

        public void OpenRaceScene()
        {
            if (!interactingNpcIsDuck)
            {
                Debug.LogError("Attempted to race with non-Duck NPC. This is probably a mistake in the associated dialogue file for " + interactingNpc.npcName);
                return;
            }
            WorldCamera.instance.enabled = false;

            // Dialogue ends on the next frame, after the race state below has been filled in.
            Co.WaitOneFrame().Then(Dialogue.EndImmediately);
            
            // The player's position and the raced duck's id are cached before the scene changes.
            OverworldMainDuck.instance.CachePosition();
            var npc = (OverworldNpcDuck)interactingNpc;
            OverworldMainDuck.CacheDuckBeingRaced(npc.areaRaceDuckId);

            // A null taunt becomes an empty string, and the NPC's first voice clip is passed
            // along.
            UI.PreRaceScreen.PreRaceScreenManager.Populate(SceneManager.GetActiveScene().name, SaveData.profile.mainDuck, npc.duck, npc.raceTaunt ?? "", npc.voiceClips[0]);
            Race.enemyDucks = npc.raceConfig.enemyDucks;
            // When the NPC itself races, a new Duck with its name, stats and appearance is placed
            // first and its race id recorded. Otherwise the opponent is null and the id is -1.
            if (npc.raceConfig.overworldNPCIsFirstEnemy)
            {
                Race.enemyDucks.Insert(0, new Duck {name = npc.npcName, stats = npc.duck.stats, appearance = npc.duck.appearance});
                Race.overworldDuckOpponent = npc.duck;
                Race.overworldDuckRaceId = npc.areaRaceDuckId;
            }
            else
            {
                Race.overworldDuckOpponent = null;
                Race.overworldDuckRaceId = -1;
            }
            Race.id = npc.raceConfig.raceId;
            Race.raceName = npc.raceConfig.trackName;
            Race.areaRaceId = npc.areaRaceDuckId;
            Race.recruitAfterRace = npc.recruitable;
            // Both tournament flags are cleared, so the race is set up outside any tournament.
            Tournament.inQualifiers = false;
            Tournament.inChampionRace = false;

            UpdatePrizes(npc.raceConfig.prizes);
            
            // The transition centres on the midpoint of the two avatars, raised 0.5 units.
            var posBetweenBothDuckAvatars = (OverworldMainDuck.instance.avatar.transform.position + npc.avatar.transform.position) / 2 + Vector3.up * 0.5f;
            Mivoza.CookieTransition.ToScene("Pre-Race Screen", posBetweenBothDuckAvatars, CookieTransition.Cookie.Race, Transition.Type.curtains);
        }
        
        /// <summary>
        /// Rarity is Large if any prize is a SpecialItem, else Medium if any is a CurrencyItem with
        /// id 2, else Small; an empty list gives Small.
        /// </summary>
        public static void UpdatePrizes(List<PrizeRevealManager.Prize> prizes)
        {
            var maxRarity = prizes.Any(prize => prize.item is SpecialItem) ? PrizeRevealManager.PrizeRarity.Large : (prizes.Any(prize => prize.item is CurrencyItem && prize.item.id == 2) ? PrizeRevealManager.PrizeRarity.Medium : PrizeRevealManager.PrizeRarity.Small);
            PrizeRevealManager.PopulatePrizes(maxRarity, prizes);
        }

        public void OpenShop()
        {
            Debug.Log("Opening " + interactingNpc.npcName + "'s shop...");
            // Passing true also moves the player's duck mouth for 1s.
            StopDialogue(true);
        }

        /// <summary>
        /// Returns the suffix of the first saved entry whose npcName matches, or an empty string
        /// when none does.
        /// </summary>
        public static string GetDialogueFileSuffixForNpc(string npcName)
        {
            var dialogueIdForNpc = SaveData.profile.dialogueFileNamesForNpcs.FirstOrDefault(kvp => kvp.npcName == npcName);
            if (dialogueIdForNpc != null)
                return dialogueIdForNpc.dialogueFileSuffix;
            return "";
        }
        
        /// <summary>
        /// The Euler rotation is converted once here, so later steps lerp between quaternions.
        /// </summary>
        public void AddCinematicCameraInstruction(Dialogue.CinematicAnimation animationType, Vector3 position, Vector3 rotationEuler, float animationTime)
        {
            cinematicCameraInstructions.Add(new CinematicCameraInstruction
            {
                animationType = animationType,
                targetPosition = position,
                targetRotation = Quaternion.Euler(rotationEuler),
                animationTime = animationTime
            });
        }

        /// <summary>
        /// Queues a 1s Smooth move to the last queued pose, so the camera stays on that framing for
        /// one more dialogue step. It needs at least one explicit instruction first.
        /// </summary>
        public void AddCinematicCameraInstruction()
        {
            if (!cinematicCameraInstructions.Any())
            {
                Debug.LogError("Attempted to add first cinematic camera instruction without specifying position and rotation of camera.");
                return;
            }

            cinematicCameraInstructions.Add(new CinematicCameraInstruction
            {
                animationType = Dialogue.CinematicAnimation.Smooth,
                targetPosition = cinematicCameraInstructions.Last().targetPosition,
                targetRotation = cinematicCameraInstructions.Last().targetRotation,
                animationTime = 1f
            });
        }

        public void AddStartCinematicStep(int step)
        {
            dialogueCinematicStartSteps.Add(step);
        }
        
        public bool IsCinematicStartStep(int step) => dialogueCinematicStartSteps.Contains(step);

        public void StartDialogue(OverworldNpc npc)
        {
            ContextMenuBase.CloseMenu();
            NotificationsManager.instance.SetNotificationsActive(false);
            OverworldHUD.instance.Hide();
            OverworldManager.instance.paused = true;
            OverworldMainDuck.instance.ResetInteractableNpcIfEqual(npc);

            // Music is dipped from 1 to 0.5 over 0.5s; StopDialogue ramps it back.
            Co.Animate(0.5f, f =>
            {
                Music.Dip(Mathf.Lerp(1, 0.5f, f));
            });

            interactingNpc = npc;
            dialogueInProgress = true;
            OverworldDuckMovement.instance.ToggleMovement(false, true);

            
            // Same hue, saturation and value rule as OverworldNpcDuck.GetDialogueHighlightColour,
            // applied to the player's avatar.
            var isBlack = Avatar.mainDuckAvatar.appearance.bodyColourId == 15;
            Dialogue.playerHighlightColour = Color.HSVToRGB(Avatar.mainDuckAvatar.appearance.bodyColour.Hue(), 0.9f, isBlack ? 0.7f : 0.9f);
            currentCinematicStep = -1;
            
            // The camera pose is captured 0.7s in, and ResetDialogueCameraPosition restores it. A
            // reset before then restores whatever pose was stored last.
            Co.Wait(0.7f).Then(() =>
            {
                defaultDialogueCameraPosition = CameraFinder.main.transform.position;
                defaultDialogueCameraRotation = CameraFinder.main.transform.rotation;
            });
        }
        
        public void StopDialogue(bool moveDuckMouth)
        {
            // The running move is cancelled and both queues are cleared, so the next dialogue
            // starts with no leftover instructions.
            currentCinematicAnimation?.Stop();
            cinematicCameraInstructions.Clear();
            dialogueCinematicStartSteps.Clear();
            StopSpeakingAnimation();

            if (moveDuckMouth)
            {
                OverworldMainDuck.instance.isAnimatingMouth = true;
                Co.Wait(1f).Then(() => OverworldMainDuck.instance.isAnimatingMouth = false);
            }
            
            Co.Animate(0.5f, f =>
            {
                Music.Dip(Mathf.Lerp(0.5f, 1, f));
            });

            // Timeline: at 0.2s the NPC, movement, notifications, HUD and pause are restored. At
            // 0.7s dialogueInProgress is cleared.
            Co.Wait(0.2f).Then(() =>
            {
                interactingNpc.StopDialogue();
                OverworldDuckMovement.instance.ToggleMovement(true, true);
                NotificationsManager.instance.SetNotificationsActive(true);
                OverworldHUD.instance.StopHiding();
                OverworldManager.instance.paused = false;
    
            }).Wait(0.5f).Then(() => { dialogueInProgress = false; });         // prevent immediate click through dialogue
        }

        /// <summary>
        /// Example: a suffix of "_2" strips to "2", parses, and is replaced by "_3", with the entry
        /// moved to the end of the list. "_rematch" does not parse and is left unchanged. No entry
        /// adds "_1".
        /// </summary>
        public static void IncrementDialogueFileNameIdForNpc(string npcName)
        {
            var dialogueIdForNpc = SaveData.profile.dialogueFileNamesForNpcs.FirstOrDefault(kvp => kvp.npcName == npcName);
            if (dialogueIdForNpc != null)
            {
                if (int.TryParse(dialogueIdForNpc.dialogueFileSuffix.Replace("_", ""), out var id))
                {
                    SaveData.profile.dialogueFileNamesForNpcs.Remove(dialogueIdForNpc);
                    SaveData.profile.dialogueFileNamesForNpcs.Add(new SaveData.Profile.DialogueFileNameForNpc{npcName = npcName, dialogueFileSuffix = "_" + (id + 1)});
                }
            }
            else
            {
                SaveData.profile.dialogueFileNamesForNpcs.Add(new SaveData.Profile.DialogueFileNameForNpc{npcName = npcName, dialogueFileSuffix = "_1"});
            }
        }
        
        /// <summary>
        /// Uses the NPC's scriptLookupName, not npcName.
        /// </summary>
        public static void IncrementDialogueFileNameIdForNpc() => IncrementDialogueFileNameIdForNpc(instance.interactingNpc.scriptLookupName);
        
        public const string rematchDialogueFileSuffix = "_rematch";
        public const string defeatedDialogueFileSuffix = "_defeated";

        /// <summary>
        /// Steps at or below the last played one are ignored, so each step triggers at most one
        /// camera move.
        /// </summary>
        public void PlayCinematicForDialogueStep(int step)
        {
            if (currentCinematicStep >= step)
                return;
            
            currentCinematicStep = step;
            
            var cameraTransform = CameraFinder.main.transform;
            var instruction = cinematicCameraInstructions[0];
            // A Cut instruction snaps the camera. Any other type lerps position and rotation from
            // the current pose over animationTime with InOut easing.
            if (instruction.animationType == Dialogue.CinematicAnimation.Cut)
            {
                cameraTransform.position = instruction.targetPosition;
                cameraTransform.rotation = instruction.targetRotation;
            }
            else
            {
                var cameraStartPosition = cameraTransform.position;
                var cameraStartRotation = cameraTransform.rotation;

                currentCinematicAnimation = Co.Animate(instruction.animationTime, f =>
                {
                    cameraTransform.position = Vector3.Lerp(cameraStartPosition, instruction.targetPosition, f);
                    cameraTransform.rotation = Quaternion.Lerp(cameraStartRotation, instruction.targetRotation, f);
                }, Co.Ease.InOut);
            }
            
            // remove instruction after instruction has been accessed
            cinematicCameraInstructions.RemoveAt(0);
        }

        public void ResetDialogueCameraPosition()
        {
            currentCinematicAnimation?.Stop();

            var cameraTransform = CameraFinder.main.transform;
            cameraTransform.position = defaultDialogueCameraPosition;
            cameraTransform.rotation = defaultDialogueCameraRotation;
        }

        /// <summary>
        /// The level gap is clamped to ±50 and mapped to 0..1. Example: an NPC 30 levels above the
        /// player samples 0.8, between the last two keys; equal levels give 0.5; 50 or more below
        /// gives 0.
        /// </summary>
        public Color GetRaceIconColor(Duck npcDuck)
        {
            var diffLevel = Mathf.Clamp(npcDuck.stats.GetTotalLevel() - SaveData.profile.mainDuck.stats.GetTotalLevel(), -50, 50);
            return raceDuckIconColors.Evaluate(0.5f + (diffLevel / 100f));
        }
        
        private void Update()
        {
            // The ray is limited to 30 units on the NPC layer. OnMouseEnter is called every frame
            // while an NPC is under the cursor, and OnMouseExit once when the ray stops hitting.
            if (Physics.Raycast(CameraFinder.main.ScreenPointToRay(Input.mousePosition), out var hit, 30, LayerExtensions.GetLayerMask("NPC")))
            {
                print(hit.distance);
                // GetComponentInParent lets colliders on child objects resolve to their NPC.
                if (hit.transform.GetComponentInParent<OverworldNpc>())
                {
                    highlightedNpc = hit.transform.GetComponentInParent<OverworldNpc>();
                    highlightedNpc.OnMouseEnter();
                }
            }
            else if (highlightedNpc)
            {
                highlightedNpc.OnMouseExit();
                highlightedNpc = null;
            }
        }

        public struct CinematicCameraInstruction
        {
            public Dialogue.CinematicAnimation animationType;
            public Vector3 targetPosition;
            public Quaternion targetRotation;
            public float animationTime;
        }
    }
}
