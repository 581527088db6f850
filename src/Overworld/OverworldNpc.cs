/*
 * Drives an overworld character the player can walk up to and talk with. Trigger callbacks
 * registered in Start report the player entering and leaving the interact radius to
 * OverworldMainDuck. While the NPC is interactable, Update turns the rig toward the player, and a
 * Select press walks the player to a NavMesh point beside it. StartDialogue then flies the camera
 * into a framing shot and gives Dialogue a script plus voice clips, and StopDialogue hands the
 * camera back through WorldCamera. A screen-space overhead icon follows the rig in LateUpdate,
 * scales with camera distance and pops in or out through AnimateOverheadIcon, while the mouth
 * texture cycles through mood-specific sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Mivoza;
using Object = UnityEngine.Object;

namespace Overworld
{
    public class OverworldNpc : MonoBehaviour
    {
        /// <summary>
        /// Selects which of the three mouth sprite arrays GetActiveMouthSprites returns; Start
        /// records the inspector value and StopDialogue restores it.
        /// </summary>
        public enum OverworldNpcMood
        {
            Neutral,
            Happy,
            Sad
        }
        
        public Transform npcRig;
        public GameObject interactTriggerRadius;
        /// <summary>
        /// Shader texture property on the head material that receives the current mouth sprite.
        /// </summary>
        public string mouthRendererPropertyName = "_Beak";
        public Transform overheadIcon;
        public SkinnedMeshRenderer headRenderer;
        public Texture2D[] neutralMouthSprites;
        public Texture2D[] happyMouthSprites;
        public Texture2D[] sadMouthSprites;

        [Header("NPC Info")]
        public int id;
        public string npcName;
        public Color dialogueHighlightColour = Color.white;
        public OverworldNpcMood mood;
        public DuckAnimation.IdleType idleAnimationType;
        public string sceneName;
        /// <summary>
        /// Name used to build the dialogue resource path with spaces removed; Start overwrites it
        /// with npcName when scriptLookupNameIsNpcName is set.
        /// </summary>
        public string scriptLookupName;
        public bool scriptLookupNameIsNpcName = true;
        public bool manuallySetPlayerTalkPosition;
        /// <summary>
        /// Offsets from this object's position, used only when manuallySetPlayerTalkPosition is
        /// set; the one nearest the player is snapped to the NavMesh and becomes the walk target.
        /// </summary>
        public List<Vector3> playerTalkOffsets;
        /// <summary>
        /// Clips for the default script; the defeated and rematch sets replace them only for race
        /// ducks whose dialogue suffix is "_defeated" or "_rematch". VoiceMismatch compares each
        /// set's count with the non-empty lines of the matching script.
        /// </summary>
        public VoiceClip[] voiceClips;
        public VoiceClip[] voiceClipsDefeated;
        public VoiceClip[] voiceClipsRematch;
        /// <summary>
        /// Chooses the higher, closer framing in StartDialogue: 4 back and 5 up from the midpoint
        /// instead of 7 back and 2.5 up.
        /// </summary>
        public bool highDialogueCamera;
        /// <summary>
        /// Height above the rig where the overhead icon sits; it also shifts the NPC anchor handed
        /// to Dialogue.
        /// </summary>
        public float overheadIconOffset = 1.2f;
        /// <summary>
        /// When set, StartDialogue raises the camera near clip plane to 6 so geometry close to the
        /// camera is cut away; StopDialogue resets it to 0.05 either way.
        /// </summary>
        public bool increaseNearClipPlane = true;

        public bool hasShout;
        public bool onlyShoutOnce;

        public VoiceClip[] shoutVoiceLines;

        // Internal variables =========================================================================

        private bool _isAnimatingMouth;
        /// <summary>
        /// Setting this resets the swap timer and shows the first sprite when starting or the last
        /// when stopping, so the last sprite of each array is the resting mouth. The swap interval
        /// is read from the current text style: 0.3 s for slow text, 0.15 s otherwise.
        /// </summary>
        public bool isAnimatingMouth
        {
            get { return _isAnimatingMouth; }
            set
            {
                _isAnimatingMouth = value;
                timeSinceLastMouthSpriteSwap = 0f;
                activeMouthSpriteIndex = value ? 0 : activeMouthSprites.Length - 1;
                if (headRenderer)
                    headRenderer.material.SetTexture(mouthRendererPropertyName,
                        activeMouthSprites[activeMouthSpriteIndex]);
                timeBetweenMouthSpriteSwaps = Dialogue.textStyle == Dialogue.TextStyle.Slow ? 0.3f : 0.15f;
            }
        }
        
        
        protected Avatar mainDuckAvatar => Avatar.mainDuckAvatar;
        
        public bool isInteractable;
        public bool isTalking;
        /// <summary>
        /// Walk target from MovePlayerToTalkingPosition, raised 0.6 above the NavMesh point so
        /// Update can compare it with the player's rigidbody position.
        /// </summary>
        [HideInInspector] public Vector3 playerDestination;

        private int activeMouthSpriteIndex;
        private float timeSinceLastMouthSpriteSwap;
        private float timeBetweenMouthSpriteSwaps;
        
        public bool isFacingRight;

        private Vector3 initialScale;
        private float defaultOverheadIconScale;
        private bool animatingOverheadIcon;
        private bool holdHighlight;
        /// <summary>
        /// Rechecked when the walk finishes and again inside StartDialogue, so a menu opening or a
        /// second request in between cancels the talk.
        /// </summary>
        private bool canTalk => !isTalking && isInteractable && !HUD.isMenuOpen;

        private OverworldNpcMood defaultMood;

        private Camera mainCamera => CameraFinder.main;

        private bool animatingDirectionChange;

        public float dialogueYOffset;

        /// <summary>
        /// Builds "Dialogue/Overworld/&lt;sceneName&gt;/&lt;lookup name&gt;&lt;suffix&gt;", taking
        /// the suffix from OverworldNpcManager, so the script chosen follows the NPC's current
        /// state there.
        /// </summary>
        TextAsset dialogueTextAsset
        {
            get
            {
                var suffix = scriptLookupName.Replace(" ", "") + OverworldNpcManager.GetDialogueFileSuffixForNpc(scriptLookupName.Replace(" ", ""));
                print("Dialogue/Overworld/" + sceneName + "/" + suffix);
                return ResourcesCache.LoadTextAsset("Dialogue/Overworld/" + sceneName + "/" + suffix);
            }
        }

        /// <summary>
        /// Same path as dialogueTextAsset but with a caller-given suffix, so the mismatch checks
        /// below can inspect the default, "_defeated" and "_rematch" scripts whatever the current
        /// state.
        /// </summary>
        TextAsset GetDialogueTextAsset(string suffix)
        {
            var finalSuffix = scriptLookupName.Replace(" ", "") + suffix;
            return ResourcesCache.LoadTextAsset("Dialogue/Overworld/" + sceneName + "/" + finalSuffix);
        }

        bool VoiceMismatchBasic() => VoiceMismatch(GetDialogueTextAsset(""), voiceClips.Length);
        string WarningMessageBasic() => WarningMessage(GetDialogueTextAsset(""));

        bool VoiceMismatchDefeated() => VoiceMismatch(GetDialogueTextAsset("_defeated"), voiceClipsDefeated.Length);
        string WarningMessageDefeated() => WarningMessage(GetDialogueTextAsset("_defeated"));

        bool VoiceMismatchRematch() => VoiceMismatch(GetDialogueTextAsset("_rematch"), voiceClipsRematch.Length);
        string WarningMessageRematch() => WarningMessage(GetDialogueTextAsset("_rematch"));

        /// <summary>
        /// Both checks read flags declared on OverworldNpcDuck, so they can be true only for the
        /// two duck subclasses.
        /// </summary>
        bool IsRaceDuck() => (this is OverworldNpcDuck || this is OverworldNpcDuckGuard) && ((OverworldNpcDuck)this).isRaceDuck;

        bool IsTournamentGameDuck() => (this is OverworldNpcDuck || this is OverworldNpcDuckGuard) && ((OverworldNpcDuck)this).isTournamentGameDuck;

        /// <summary>
        /// Counts non-empty lines after splitting on '\n' and compares with the clip count; for
        /// "a\nb\n" the split gives "a", "b" and "", so two lines count. A missing file reports no
        /// mismatch.
        /// </summary>
        bool VoiceMismatch(TextAsset dialogueTextAsset, int voiceClipCount)
        {
            if (!dialogueTextAsset) return false;
            return !(dialogueTextAsset.text.Split('\n').Count(t => t.Length > 0) == voiceClipCount);
        }

        /// <summary>
        /// A missing file gets its own text; otherwise the counted line total is appended for
        /// comparison with the clip count.
        /// </summary>
        string WarningMessage(TextAsset dialogueTextAsset)
        {
            if (!dialogueTextAsset) return "No dialogue file found";
            return "The number of voice clips does not match the number of lines of dialogue (" +
                dialogueTextAsset.text.Split('\n').Count(t => t.Length > 0) + ")";
        }
        
        protected virtual void Start()
        {
            defaultMood = mood;
            // Reparenting under the HUD speech bubble container lets LateUpdate place the icon in
            // screen coordinates.
            overheadIcon.SetParent(OverworldHUD.instance.speechBubbleContainer);
            overheadIcon.SetScaleXYZ(defaultOverheadIconScale);
            overheadIcon.gameObject.SetActive(false);
            // Base icon scale is 1080 divided by screen height, clamped to 1..1.5: a 720 px screen
            // gives 1.5, 2160 px gives 1. Update replaces it each frame.
            defaultOverheadIconScale = Mathf.Clamp(1080 / (float)Screen.height, 1, 1.5f);
            animatingOverheadIcon = false;
            isFacingRight = CameraFinder.main.WorldToScreenPoint(mainDuckAvatar.transform.position).x > CameraFinder.main.WorldToScreenPoint(npcRig.position).x;
            isAnimatingMouth = false;
            isTalking = false;
            initialScale = npcRig.transform.localScale;
            // Facing is taken from the sign of the rig's x scale, which UpdateXScale and
            // StartDialogue later flip.
            isFacingRight = initialScale.x > 0;
            GetComponentInChildren<DuckAnimation>().Idle(isFacingRight ? DuckAnimation.Direction.SouthEast : DuckAnimation.Direction.SouthWest, idleAnimationType);
            // Swimming idles get a random animator speed of 0.4 to 0.6; cliff grabbers are frozen
            // after 0.1 s.
            if (idleAnimationType == DuckAnimation.IdleType.Swim)
                GetComponentInChildren<DuckAnimation>().animator.speed = UnityEngine.Random.Range(0.4f, 0.6f);
            if (idleAnimationType == DuckAnimation.IdleType.GrabCliff) Co.Wait(0.1f).Then(() => GetComponentInChildren<DuckAnimation>().animator.speed = 0f);
            if (scriptLookupNameIsNpcName)
            {
                scriptLookupName = npcName;
            }

            // Stay rather than enter is used, so interactability is re-offered every physics step
            // while the player remains inside the radius.
            CollisionHelper.OnTriggerStay(interactTriggerRadius, other => ToggleInteractabilityOnTrigger(other, true));
            CollisionHelper.OnTriggerExit(interactTriggerRadius, other => ToggleInteractabilityOnTrigger(other, false));
        }
        
        /// <summary>
        /// If the duck's distance from the camera is far, the icon shows up smaller,
        /// and vice versa.
        /// </summary>
        public virtual void Update()
        {
            // Scale follows the player's distance to the camera: from 15 on it shrinks 0.05 per
            // unit down to 0.7 (20 gives 0.75, 25 clamps to 0.7); closer it grows 0.1 per unit up
            // to 1.5 (10 gives 1.5).
            var distanceFromCamera = Vector3.Distance(OverworldDuckMovement.instance.rb.position, mainCamera.transform.position);
            if (distanceFromCamera >= 15f)
            {
                defaultOverheadIconScale = Mathf.Clamp(1f - (distanceFromCamera - 15f) * 0.05f, 0.7f, 1f);   
            }
            else
            {
                defaultOverheadIconScale = Mathf.Clamp(1f + (15f - distanceFromCamera) * 0.1f, 1f, 1.5f);
            }
            
            
            // Skipped while AnimateOverheadIcon's tween runs so the per-frame scale does not
            // override it.
            if (!animatingOverheadIcon && overheadIcon != null)
            {
                overheadIcon.SetScaleXYZ(defaultOverheadIconScale);
            }
            
            if (OverworldNpcManager.instance.dialogueInProgress) overheadIcon.gameObject.SetActive(false);
            if (isInteractable) UpdateXScale();
            
            // The walk is started here, but dialogue begins only when the rigidbody is within 0.5
            // of playerDestination; dialogueInProgress is set before StartDialogue so other NPCs
            // stop reacting to input.
            if (canTalk && !PopupManager.popupShowing && !OverworldNpcManager.instance.dialogueInProgress && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                MovePlayerToTalkingPosition();
                OverworldDuckMovement.instance.AutoMovement();
                Co.WaitUntil(() => Vector3.Distance(OverworldDuckMovement.instance.rb.position, playerDestination) < 0.5f)
                    .Then(() =>
                    {
                        if (!canTalk) return;
                        OverworldNpcManager.instance.dialogueInProgress = true;
                        StartDialogue();
                    });
            }

            // Steps to the next sprite, wrapping, each time the timer passes the interval; the
            // return skips that frame's time increment so the timer restarts from zero.
            if (isAnimatingMouth)
            {
                if (timeSinceLastMouthSpriteSwap > timeBetweenMouthSpriteSwaps)
                {
                    activeMouthSpriteIndex = (activeMouthSpriteIndex + 1) % activeMouthSprites.Length;
                    headRenderer.material.SetTexture(mouthRendererPropertyName, activeMouthSprites[activeMouthSpriteIndex]);
                    timeSinceLastMouthSpriteSwap = 0f;
                    return;
                }

                timeSinceLastMouthSpriteSwap += Time.deltaTime;
            }
        }

        /// <summary>
        /// Faces the player by comparing screen x positions. The turn is a squash: y scale rises to
        /// 1.2 times over 0.1, x flips sign at the peak, then y returns over 0.1;
        /// animatingDirectionChange blocks a second turn meanwhile, and cliff grabbers never turn.
        /// </summary>
        void UpdateXScale()
        {
            if (animatingDirectionChange || idleAnimationType == DuckAnimation.IdleType.GrabCliff)
            {
                return;
            }
            
            var shouldFaceRight = CameraFinder.main.WorldToScreenPoint(mainDuckAvatar.transform.position).x > CameraFinder.main.WorldToScreenPoint(npcRig.position).x;

            if (shouldFaceRight != isFacingRight)
            {
                print("Trying to turn");
                animatingDirectionChange = true;
                Mivoza.Co.Animate(0.1f, f =>
                {
                    npcRig.SetScaleY(Mivoza.ExtensionMethods.Lerp(f, initialScale.y, initialScale.y * 1.2f));
                }, Co.Ease.Out)
                    .Then(() =>
                    {
                        npcRig.SetScaleX(shouldFaceRight ? initialScale.x.Abs() : -initialScale.x.Abs());
                        isFacingRight = shouldFaceRight;
                    })
                    .Animate(0.1f,
                        f =>
                        {
                            npcRig.SetScaleY(Mivoza.ExtensionMethods.Lerp(f, initialScale.y * 1.2f, initialScale.y));
                        }, Co.Ease.In)
                    .Then(() => { animatingDirectionChange = false; });
            }
        }

        /// <summary>
        /// Non-duck rigs are billboarded; for ducks the icon's up direction comes from the avatar's
        /// front container. The icon goes to the screen projection of the point overheadIconOffset
        /// above the rig, and its first child bobs via Float.
        /// </summary>
        void LateUpdate()
        {
            if (this is not OverworldNpcDuck)
            {
                npcRig.Billboard(true);   
            }
            var child = this is OverworldNpcDuck
                ? npcRig.GetComponent<Avatar>().front.container.transform
                : npcRig;

            if (overheadIcon == null)
            {
                return;
            }
            overheadIcon.position = mainCamera.WorldToScreenPoint(npcRig.position + child.up * overheadIconOffset);
            overheadIcon.GetChild(0).Float(Vector3.zero, 10, 4, -1);
        }

        /// <summary>
        /// Chooses a NavMesh point beside the NPC, starts the player walking there via
        /// SetDestination (which also receives onPathCreated) and records it in playerDestination.
        /// </summary>
        public void MovePlayerToTalkingPosition(Action<List<Vector3>> onPathCreated = null)
        {
            var duckMovement = OverworldDuckMovement.instance;
            if (manuallySetPlayerTalkPosition)
            {
                // Manual mode: the offset nearest the player, snapped to the NavMesh within 1
                // unit.
                var talkOffset = playerTalkOffsets.OrderBy(offset =>
                    Vector3.Distance(duckMovement.rb.position,
                        transform.position + offset)).First();
                
                NavMesh.SamplePosition(transform.position + talkOffset, out var talkHit, 1f, NavMesh.AllAreas);
                
                duckMovement.SetDestination(talkHit.position, onPathCreated);
                playerDestination = talkHit.position + Vector3.up * 0.6f;
                return;
            }
            
            var newPositionOffsets = new List<Vector3>();
            
            // Automatic mode builds six candidates 1.2 units out, two sides by three spreads; (1,
            // 0, 0.5) normalises to about (0.89, 0, 0.45) and scales to (1.07, 0, 0.54). Rotating
            // by the camera's yaw places the two sides left and right of the NPC as seen on
            // screen.
            var offsetRotationMatrix = Matrix4x4.Rotate(Quaternion.Euler(0, CameraFinder.main.transform.eulerAngles.y, 0));

            foreach (var directionZ in new[]
                     {
                         -1,
                         1
                     })
            {
                foreach (var directionX in new[]
                         {
                             -0.5f,
                             0f,
                             0.5f
                         })
                {
                    var directionVector = new Vector3(directionZ, 0f, directionX).normalized * 1.2f;
                    directionVector = offsetRotationMatrix.MultiplyPoint3x4(directionVector);
                    NavMesh.SamplePosition(transform.position + directionVector, out var hit, 2f, NavMesh.AllAreas);
                    newPositionOffsets.Add(hit.position);
                }
            }

            // Candidates are tried nearest first; the loop moves on until one lies within 0.6 of
            // the NavMesh.
            newPositionOffsets = newPositionOffsets.OrderBy(offset =>
                Vector3.Distance(duckMovement.rb.position, offset)).ToList();

            var index = 0;
            
            var position = newPositionOffsets[0];
            var found = NavMesh.SamplePosition(position, out var navHit, 0.6f, NavMesh.AllAreas);
            while (!found)
            {
                index++;
                position = newPositionOffsets[index];
                found |= NavMesh.SamplePosition(position, out navHit, 0.6f, NavMesh.AllAreas);
            }

            duckMovement.SetDestination(navHit.position, onPathCreated);
            playerDestination = navHit.position + Vector3.up * 0.6f;
        }

        /// <summary>
        /// Takes over the camera, hides all overhead icons, registers with OverworldNpcManager,
        /// then tweens the camera over 0.5, turns both characters to face each other and after a
        /// further 0.2 s opens the dialogue box.
        /// </summary>
        public void StartDialogue()
        {
            if (!canTalk) return;

            isTalking = true;
            var worldCamera = mainCamera.GetComponent<WorldCamera>();
            worldCamera.SaveState();
            worldCamera.enabled = false;

            if (increaseNearClipPlane)
            {
                mainCamera.nearClipPlane = 6;
            }
            
            // Hides icons on every interactable NPC so none float over the conversation.
            foreach (var npc in FindObjectsOfType<OverworldNpc>())
            {
                if (npc.isInteractable) npc.AnimateOverheadIcon(false);
            }
            isInteractable = false;
            
            Vector3 diff = OverworldDuckMovement.instance.rb.position - npcRig.position;
            
            // Flipping diff keeps the cross vector pointing along the camera's forward, so
            // subtracting it below places the camera on the side it already views from.
            if(Vector3.Dot(Vector3.Cross(diff, Vector3.up), mainCamera.transform.forward) < 0f)
            {
                diff = -diff;
            }
            
            var centre = (OverworldDuckMovement.instance.rb.position + npcRig.position) / 2f;
            var cross = Vector3.Cross(diff, Vector3.up).normalized;
            
            var initialCameraPosition = mainCamera.transform.position;

            var endCameraPosition = highDialogueCamera ? centre - cross * 4f + Vector3.up * 5f : centre - cross * 7f + Vector3.up * 2.5f;
            
            var startCameraRotation = mainCamera.transform.rotation;
            // The rotation aims at the midpoint before the extra 1.25 lift, so the raised camera
            // keeps that heading and the pair sits lower in the frame.
            var endCameraRotation = Quaternion.LookRotation(centre - endCameraPosition);

            endCameraPosition += Vector3.up * 1.25f;

            var dialogueFileSuffix = OverworldNpcManager.GetDialogueFileSuffixForNpc(scriptLookupName.Replace(" ", ""));
            
            var activeVoiceClips = voiceClips;
            
            // Only race ducks switch clip sets; everyone else uses voiceClips even when a suffixed
            // script is loaded.
            if (IsRaceDuck())
            {
                if (dialogueFileSuffix == "_rematch")
                {
                    activeVoiceClips = voiceClipsRematch;
                }
                if (dialogueFileSuffix == "_defeated")
                {
                    activeVoiceClips = voiceClipsDefeated;
                }   
            }

            OverworldNpcManager.instance.StartDialogue(this);
            
            Co.Animate(0.5f, f =>
            {
                mainCamera.transform.position = Mivoza.ExtensionMethods.Lerp(f, initialCameraPosition, endCameraPosition);
                mainCamera.transform.rotation = Mivoza.ExtensionMethods.Lerp(f, startCameraRotation, endCameraRotation);
            }, Co.Ease.InOut).Then(() =>
            {
                // The player faces southwest when the NPC is on the left half of the screen and
                // southeast otherwise, swimming in place if in water.
                var newDirection = CameraFinder.main.WorldToViewportPoint(npcRig.position).x < 0.5f
                    ? DuckAnimation.Direction.SouthWest
                    : DuckAnimation.Direction.SouthEast;
                
                isFacingRight = newDirection == DuckAnimation.Direction.SouthEast;
                
                if (OverworldDuckMovement.instance.inWater)
                {
                    OverworldDuckMovement.instance.duckAnimation.Swim(newDirection, facingNorth: false, toBreathe: false);
                }
                else
                {
                    OverworldDuckMovement.instance.duckAnimation.Idle(newDirection, DuckAnimation.IdleType.Breathe);
                }
            
                // The NPC takes the opposite facing to the player's, so the two face each other.
                if (idleAnimationType != DuckAnimation.IdleType.GrabCliff) npcRig.SetScaleX(!isFacingRight ? initialScale.x.Abs() : -initialScale.x.Abs());
            }).Wait(0.2f).Then(() =>
            {
                // NPC anchor is 0.1 + overheadIconOffset - 1.2 above the rig, which is 0.1 with
                // the default offset; the player anchor is 0.4 above the rigidbody. The boolean
                // passed to Show tells Dialogue whether the player is right of the NPC on screen.
                Dialogue.npcScreenPosition = mainCamera.WorldToScreenPoint(npcRig.position + Vector3.up * (0.1f + overheadIconOffset - 1.2f));
                Dialogue.playerScreenPosition = mainCamera.WorldToScreenPoint(OverworldDuckMovement.instance.rb.position + Vector3.up * 0.4f);

                Dialogue.SetName(npcName);
                Dialogue.SetTextStyle(Dialogue.TextStyle.Normal);
                Dialogue.speakerHighlightColour = dialogueHighlightColour;
                Dialogue.Show(SerialisedDialogue.ConvertToInstructions(dialogueTextAsset),
                    CameraFinder.main.WorldToViewportPoint(OverworldDuckMovement.instance.rb.position).x > CameraFinder.main.WorldToViewportPoint(npcRig.position).x,
                    activeVoiceClips);
            });
        }

        /// <summary>
        /// Ignored during a scene transition. Mood and near clip reset at once; talking state,
        /// camera control and icons come back only after WorldCamera.Return finishes, and the
        /// camera is re-enabled only if it still exists.
        /// </summary>
        public void StopDialogue()
        {
            if (Mivoza.Transition.transitioning) return;
            mood = defaultMood;
            mainCamera.nearClipPlane = 0.05f;
            var worldCamera = mainCamera.GetComponent<WorldCamera>();
            worldCamera.Return(() =>
            {
                OverworldNpcManager.instance.StopSpeakingAnimation();
                isTalking = false;
                if (!Unity.VisualScripting.UnityObjectUtility.IsUnityNull(worldCamera))
                {
                    worldCamera.enabled = true;   
                }	
                foreach (var npc in FindObjectsOfType<OverworldNpc>())
                {
                    if (npc.isInteractable) npc.AnimateOverheadIcon(true);
                }
                print("Stop hiding");
                OverworldHUD.instance.StopHiding();
            });
        }

        private Co.Routine overheadIconRoutine;

        public void AnimateOverheadIcon(bool animatingIn)
        {
            if (overheadIcon == null) return;
            
            // Showing is blocked during dialogue, and a call matching the icon's current active
            // state returns, so repeated calls do nothing.
            animatingIn &= !OverworldNpcManager.instance.dialogueInProgress;
            
            if (overheadIcon.gameObject.activeSelf == animatingIn) {
                return;
            }

            // In: scale 0 up to the default (end is default minus 0). Out: the default down to 0
            // (default minus default).
            var startScale = animatingIn ? 0f : defaultOverheadIconScale;
            var endScale =  defaultOverheadIconScale - startScale;
            overheadIcon.gameObject.transform.localScale = Vector3.one * startScale;

            overheadIcon.gameObject.SetActive(true);
            animatingOverheadIcon = true;
            // Stopping the previous tween keeps an in and an out animation from fighting over the
            // scale.
            overheadIconRoutine?.Stop();
            if (animatingIn) {
                overheadIconRoutine = Co.Animate(0.4f, f => {
                    var elasticProgress = Co.GetCurve(Co.Ease.OutElastic).Evaluate(f);
                    // Scale overshoots with an elastic curve while alpha, evaluated at twice the
                    // progress, is fully opaque by the halfway point.
                    var fadeProgress = Co.GetCurve(Co.Ease.Out).Evaluate(f * 2);
                    overheadIcon.localScale = Vector3.one * elasticProgress.LerpUnclamped(startScale, endScale);
                    overheadIcon.GetComponent<CanvasGroup>().alpha = fadeProgress;
                }, Co.Ease.Linear).Then(() => {
                    animatingOverheadIcon = false;
                    overheadIcon.gameObject.SetActive(animatingIn);
                });
            }
            else {
                overheadIconRoutine = Co.Animate(0.2f, f => {
                    overheadIcon.localScale = Vector3.one * Mivoza.ExtensionMethods.Lerp(f, startScale, endScale);
                    overheadIcon.GetComponent<CanvasGroup>().alpha = 1f - f;
                }, Co.Ease.In).Then(() => {
                    animatingOverheadIcon = false;
                    overheadIcon.gameObject.SetActive(animatingIn);
                });
            }
        }

        /// <summary>
        /// Used by OverworldMainDuck's selection; toggles icon and highlight together.
        /// </summary>
        public void SetInteractability(bool interactable)
        {
            isInteractable = interactable;
            AnimateOverheadIcon(interactable);
            if (interactable) AddNpcHighlight();
            else RemoveNpcHighlight();
        }

        void ToggleInteractabilityOnTrigger(Collider other, bool interactable)
        {
            // Only the Player-tagged collider counts, and changes are ignored during dialogue so
            // the talking NPC is not deselected.
            if (!other.gameObject.CompareTag("Player")) return;
            if (OverworldNpcManager.instance.dialogueInProgress) return;
            if (interactable)
            {
                OverworldMainDuck.instance.TrySetInteractableNpc(this);
            }
            else
            {
                OverworldMainDuck.instance.ResetInteractableNpcIfEqual(this);
            }
        }

        /// <summary>
        /// Recomputed on each access from the current mood, so a mood change takes effect on the
        /// next sprite swap.
        /// </summary>
        private Texture2D[] activeMouthSprites => GetActiveMouthSprites();

        Texture2D[] GetActiveMouthSprites()
        {
            switch (mood)
            {
                case OverworldNpcMood.Happy:
                    return happyMouthSprites;
                case OverworldNpcMood.Sad:
                    return sadMouthSprites;
                default:
                    return neutralMouthSprites;
            }
        }

        /// <summary>
        /// Sets holdHighlight, which makes OnMouseExit keep the highlight and icon until
        /// StopHoldingHighlight.
        /// </summary>
        public void HoldHighlight()
        {
            holdHighlight = true;
            AddNpcHighlight();
        }

        public void StopHoldingHighlight()
        {
            holdHighlight = false;
            RemoveNpcHighlight();
        }
        
        /// <summary>
        /// Both hooks do nothing here; subclasses supply the visual.
        /// </summary>
        protected virtual void AddNpcHighlight()
        {
        }

        protected virtual void RemoveNpcHighlight()
        {
        }

        public void OnMouseEnter()
        {
            AnimateOverheadIcon(true);
            AddNpcHighlight();
        }

        public void OnMouseExit()
        {
            // Leaving with the mouse keeps the icon while the player is in range or the highlight
            // is held.
            if (canTalk || holdHighlight) return;
            AnimateOverheadIcon(false);
            RemoveNpcHighlight();
        }

        /// <summary>
        /// +1 when facing right, -1 otherwise, for subclasses to multiply x offsets by.
        /// </summary>
        protected int xScaleDirection => isFacingRight ? 1 : -1;

        /// <summary>
        /// Mirrors the candidate logic of MovePlayerToTalkingPosition in the editor: yellow spheres
        /// for manual offsets, green for the six automatic candidates.
        /// </summary>
        protected virtual void OnDrawGizmos()
        {
            GizmosExtensions.DrawLabel(npcName, transform.position + Vector3.up * 1.5f, 16, "white");
            
            if (manuallySetPlayerTalkPosition)
            {
                Gizmos.color = Color.yellow;
                foreach (var offset in playerTalkOffsets)
                {
                    NavMesh.SamplePosition(transform.position + offset, out var newPositionHit, 1f, NavMesh.AllAreas);
                    Gizmos.DrawSphere(newPositionHit.position, 0.1f);
                }

                return;
            }
            
            var offsetRotationMatrix = Matrix4x4.Rotate(Quaternion.Euler(0, CameraFinder.main.transform.eulerAngles.y, 0));
            Gizmos.color = Color.green;
            foreach (var directionZ in new[]
            {
                -1,
                1
            })
            {
                foreach (var directionX in new[]
                {
                    -0.5f,
                    0f,
                    0.5f
                })
                {
                    var directionVector = new Vector3(directionZ, 0f, directionX).normalized * 1.2f;
                    directionVector = offsetRotationMatrix.MultiplyPoint3x4(directionVector);
                    NavMesh.SamplePosition(transform.position + directionVector, out var hit, 2f, NavMesh.AllAreas);
                    Gizmos.DrawSphere(hit.position, 0.1f);
                }
            }
        }
    }
}
