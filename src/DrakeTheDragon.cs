/*
 * Runs the dragon NPC that guards a cave. It shows an outline highlight and a blinking, talking
 * face, and plays a cutscene when the player comes near or interacts. While the cave is locked,
 * walking into a trigger starts the cutscene at once; after unlocking, only a click or Select
 * within 3 units starts it. The cutscene walks the duck to a dialogue spot and moves the camera,
 * then plays timed lines or an end-of-game popup. EndDialogue then restores the camera, walks the
 * duck away and brings back the HUD. The talking flag is the only link between the dialogue timing
 * and the mouth animation in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Overworld;
using Random = UnityEngine.Random;

public class DrakeTheDragon : MonoBehaviour
{
    public GameObject avatar;
    public SpriteRenderer closedEyes;
    public SpriteRenderer openMouth;
    public Rigidbody rb;
    /// <summary>
    /// Blocks the cave entrance on the NavMesh; its state is read from the save only once, in
    /// Start.
    /// </summary>
    public UnityEngine.AI.NavMeshObstacle dragonCaveDoorBlock;
    public GameObject dialogueTrigger;
    public Vector3 playerDialogueTargetInput;
    /// <summary>
    /// Where the duck is walked to when dialogue ends while the cave is still locked.
    /// </summary>
    public Vector3 pushBackTargetInput;
    public Vector3 dialogueCameraPosition;
    public Vector3 dialogueCameraRotationEuler;
    public Color dialogueHighlightColour;
    public Color fireDuckDialogueHighlightColour;
    /// <summary>
    /// Indexed by DialogueLine.voiceClipIndex for dragon lines; the line arrays use indices up to
    /// 6, so this list needs seven clips.
    /// </summary>
    public List<VoiceClip> voiceClips;
    /// <summary>
    /// Indexed the same way for lines marked isPlayer, which also use indices up to 6.
    /// </summary>
    public List<VoiceClip> fireDuckVoiceClips;
    
    /// <summary>
    /// Set by mouse enter and exit on the NPC layer; entering is ignored while any dialogue runs.
    /// </summary>
    private bool hovered;
    private float timeSinceBlink;
    private float timeSinceMouthOpen;
    /// <summary>
    /// Blink interval in whole seconds, 2, 3 or 4, because the int overload of Random.Range
    /// excludes its maximum.
    /// </summary>
    private float timeToNextBlink;
    private float timeToNextMouthOpen;
    /// <summary>
    /// True only while a dragon line is being spoken; Update flaps the mouth while it is set and
    /// forces it shut otherwise.
    /// </summary>
    private bool talking;

    /// <summary>
    /// Snaps the inspector point to the nearest NavMesh position within 2 units over all areas
    /// (mask -1); it is recomputed on every read, including by the editor gizmos.
    /// </summary>
    private Vector3 playerDialogueTarget
    {
        get
        {
            UnityEngine.AI.NavMeshHit hit;
            UnityEngine.AI.NavMesh.SamplePosition(playerDialogueTargetInput, out hit, 2f, -1);
            return hit.position;
        }
    }
    private Vector3 pushBackTarget
    {
        get
        {
            UnityEngine.AI.NavMeshHit hit;
            UnityEngine.AI.NavMesh.SamplePosition(pushBackTargetInput, out hit, 2f, -1);
            return hit.position;
        }
    }
    /// <summary>
    /// True only once the cave is unlocked and the duck is under 3 units from the dragon. It gates
    /// the highlight, clicking and the Select key, so a locked cave relies on the trigger collider
    /// instead.
    /// </summary>
    private bool inManualDialogueRange
    {
        get
        {
            return SaveData.profile.hasUnlockedDragonCave && Vector3.Distance(Overworld.OverworldDuckMovement.instance.rb.position, transform.position) < 3f;
        }
    }

    /// <summary>
    /// Shown at the first meeting. The first line's start callback records hasSpokenToDragon, so
    /// every later trigger picks begoneLine. The four lines start 4 seconds apart, so the sequence
    /// ends 15 seconds after it begins.
    /// </summary>
    private DialogueLine[] noEntryLines = new DialogueLine[]
    {
        new DialogueLine("Grrr...", 6, () =>
        {
            SaveData.profile.hasSpokenToDragon = true;
        }),
        new DialogueLine("RAAAH!!", 5, () =>
        {
            CameraShaker.ShakeLarge();
            RumbleManager.Loud();
        }),
        new DialogueLine("You... are *not welcome* here", 1),
        new DialogueLine("BEGONE!", 5, () =>
        {
            CameraShaker.ShakeSmall();
            RumbleManager.Regular();
        })
    };
    
    /// <summary>
    /// The cave is unlocked by the end callback of the last line, 3 seconds after that line
    /// appears. Lines passed true for isPlayer are spoken by the player's duck.
    /// </summary>
    private DialogueLine[] fireDuckEntryLines = new DialogueLine[]
    {
        new DialogueLine("Grrr...", 6),
        new DialogueLine("RAA... *Rank?*", 5, () =>
        {
            CameraShaker.ShakeSmall();
            RumbleManager.Fast();
        }),
        new DialogueLine("It's *Frank...* you know that...", 0, null, null, true),
        new DialogueLine("Hm... you look rather *rank* to me", 4),
        new DialogueLine("I hope you are here to *make amends,* feathered one", 0),
        new DialogueLine("Surely, you regret *taking my Volcano from me?*", 3),
        new DialogueLine("Yes... back then, I was *bitter with defeat*", 1, null, null, true),
        new DialogueLine("I... acted *rashly*", 2, null, null, true),
        new DialogueLine("But now... I have *moved away from here*", 3, null, null, true),
        new DialogueLine("The *Volcano* can be yours once again... on *one condition*", 4, null, null, true),
        new DialogueLine("Yes! Yes, anything, old friend!", 5),
        new DialogueLine("You must allow me and my *Flock* to *enter your Cave whenever we desire*", 5, null, null, true),
        new DialogueLine("The *challenges within* will grow us into even stronger racers", 6, null, null, true),
        new DialogueLine("But of course... I cannot wait to see my old *Volcano* once again...", 2),
        new DialogueLine("Ye-RAAAAAHH!!", 0, () =>
        {
            CameraShaker.ShakeLarge();
            RumbleManager.Loud();
        }, () => 
        {
            SaveData.profile.hasUnlockedDragonCave = true;
        }),
    };
    
    private DialogueLine[] openLines = new DialogueLine[]
    {
        new DialogueLine("RAAAHH!!", 5, () =>
        {
            CameraShaker.ShakeLarge();
            RumbleManager.Loud();
        }),
        new DialogueLine("Welcome... old friend", 1),
        new DialogueLine("Please, make yourself at home in my *Cave...*", 2),
        new DialogueLine("But, do not be disheartened if the *challenges within* prove insurmountable...", 5)
    };
    
    private DialogueLine[] begoneLine = new DialogueLine[]
    {
        new DialogueLine("BEGONE!", 5, () =>
        {
            CameraShaker.ShakeSmall();
            RumbleManager.Regular();
        }),
    };

    /// <summary>
    /// One spoken line: its text, an index into the speaker's clip list, and optional callbacks
    /// fired when the line appears and 3 seconds later when it is cleared. isPlayer picks the
    /// speaker position, clip list, name and colour, and leaves the dragon's mouth still.
    /// </summary>
    class DialogueLine
    {
        public string line;
        public int voiceClipIndex;
        public Action onLineStart;
        public Action onLineEnd;
        public bool isPlayer;
        
        public DialogueLine(string line, int voiceClipIndex = 0, Action onLineStart = null, Action onLineEnd = null, bool isPlayer = false)
        {
            this.line = line;
            this.voiceClipIndex = voiceClipIndex;
            this.onLineStart = onLineStart;
            this.onLineEnd = onLineEnd;
            this.isPlayer = isPlayer;
        }
    }

    private void Start()
    {
        // The nav obstacle blocks the cave only while it is locked.
        dragonCaveDoorBlock.enabled = !SaveData.profile.hasUnlockedDragonCave;
        
        // Hover is refused during dialogue, so the outline does not come back over a running
        // cutscene.
        rb.OnMouseEnter(() =>
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress)
            {
                return;
            }
            
            hovered = true;
        }, "NPC".GetLayerMask());
        
        rb.OnMouseExit(() => hovered = false, "NPC".GetLayerMask());
        
        // A click counts only when no dialogue is running and the duck is within manual range.
        rb.OnMouseUpAsAButton(() => 
        {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress || !inManualDialogueRange)
            {
                return;
            }

            TriggerDragonCutscene();
        }, "NPC".GetLayerMask());

        // Automatic start for a locked cave: any collider tagged Player entering the trigger
        // starts the cutscene.
        dialogueTrigger.OnTriggerEnter((other) =>
        {
            if (other.gameObject.CompareTag("Player") && !SaveData.profile.hasUnlockedDragonCave)
            {
                TriggerDragonCutscene();
            }
        });

        closedEyes.enabled = false;
        openMouth.enabled = false;
        talking = false;
        timeSinceMouthOpen = 0;
        timeSinceBlink = 0;
        timeToNextBlink = Random.Range(2, 5);
        timeToNextMouthOpen = Random.Range(0.05f, 0.25f);
    }

    private void Update()
    {
        // The outline shows on hover or when the duck is in manual range, but never during
        // dialogue.
        var showHighlight = (hovered || inManualDialogueRange) && !Overworld.OverworldNpcManager.instance.dialogueInProgress;
        
        // Select is read on key release, matching OnMouseUpAsAButton for clicks.
        if (inManualDialogueRange && !Overworld.OverworldNpcManager.instance.dialogueInProgress && GameInputManager.GetKeyUp(GameInputManager.Control.Select))
        {
            TriggerDragonCutscene();
        }
        
        ToggleHighlight(showHighlight);
    
        timeSinceBlink += Time.deltaTime;
        
        // The eyes close for 0.2 seconds and then reopen. The next interval is drawn when the
        // blink starts, so blinks begin 2 to 4 seconds apart.
        if (timeSinceBlink > timeToNextBlink)
        {
            timeSinceBlink = 0;
            timeToNextBlink = Random.Range(2, 5);
            
            closedEyes.enabled = true;
            
            Co.Wait(0.2f).Then(() =>
            {
                closedEyes.enabled = false;
            });
        }

        if (talking)
        {
            timeSinceMouthOpen += Time.deltaTime;
            
            // Toggles the mouth after each 0.05 to 0.25 second interval, giving an irregular
            // open-shut flap while talking is set.
            if (timeSinceMouthOpen > timeToNextMouthOpen)
            {
                timeSinceMouthOpen = 0;
                timeToNextMouthOpen = Random.Range(0.05f, 0.25f);
                
                openMouth.enabled = !openMouth.enabled;
            }
        }
        else
        {
            openMouth.enabled = false;
        }
    }

    /// <summary>
    /// Runs in stages chained by callbacks. It hides the HUD, puts the duck under automatic
    /// movement and walks it to playerDialogueTarget. On arrival it disables WorldCamera and blends
    /// the camera over 0.5 seconds to the dialogue pose, then picks what to show.
    /// </summary>
    private void TriggerDragonCutscene()
    {
        OverworldHUD.instance.Hide();

        OverworldDuckMovement.instance.ToggleMovement(false, true);
        
        OverworldDuckMovement.instance.ToggleMovement(true, true);
        OverworldDuckMovement.instance.AutoMovement();
                        
        OverworldDuckMovement.instance.SetDestinationAndPerformAction(playerDialogueTarget, () =>
        {
            var startCameraPosition = CameraFinder.main.transform.position;
            var startCameraRotation = CameraFinder.main.transform.rotation;
            
            WorldCamera.instance.enabled = false;
            
            Co.Animate(0.5f, f =>
            {
                CameraFinder.main.transform.position = f.Lerp(startCameraPosition, dialogueCameraPosition);
                CameraFinder.main.transform.rotation = f.Lerp(startCameraRotation, Quaternion.Euler(dialogueCameraRotationEuler));
            }).Then(() =>
            {
                OverworldDuckMovement.instance.duckAnimation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
                
                // hasSpokenToDragon chooses between the full refusal and the single begone line.
                var lines = SaveData.profile.hasSpokenToDragon ? begoneLine : noEntryLines;
                
                // If the main duck's home area is the volcano interior, an end-of-game popup with
                // the total play time replaces the dialogue, and its button runs EndDialogue.
                if (SaveData.profile.mainDuck.homeArea == WorldMap.Area.VolcanoInterior)
                {
                    var time = TimeSpan.FromSeconds(SaveData.profile.gameTime);
                    // Seconds are followed by milliseconds in a smaller size. For a gameTime of
                    // 3725.5 the TimeSpan is 1 h 2 min 5 s 500 ms, giving
                    // "1:2:5.<size=25>500</size>". Hours come from TotalHours floored, so play
                    // past a day shows 25 rather than wrapping to 1.
                    var milliseconds = time.Seconds + ".<size=25>" + time.Milliseconds + "</size>";
                    var timeString = string.Format("{0}:{1}:{2}", Mathf.FloorToInt((float) time.TotalHours), time.Minutes, milliseconds);
                    
                    PopupManager.AddToQueue(new SingleButtonNoTitle
                    {
                        buttonLabel = "Cool!",
                        buttonAction = EndDialogue,
                        message = "*Thank you for playing Duck Life 9!*\n\r\n\rYou've reached the end of the game - and it only took you *" + timeString + "*\n\r\n\r*Drake* is still getting his cave ready for you, so keep an eye out for future game updates."
                    });
                }
                else
                {
                    ShowDialogue(lines);
                }
            });
        });
    }
    
    private void ToggleHighlight(bool active)
    {
        // Sets the _OutlineWidth float on the material of the first SpriteRenderer under avatar: 1
        // shows the outline, 0 hides it. Update calls this every frame.
        avatar.GetComponentInChildren<SpriteRenderer>().material.SetFloat("_OutlineWidth", active ? 1 : 0);
    }

    /// <summary>
    /// Schedules every line up front rather than waiting on each one. Line i appears at 4*i
    /// seconds, stays 3 seconds and is then cleared, leaving a 1-second gap before the next.
    /// </summary>
    private void ShowDialogue(DialogueLine[] lines)
    {
        // Music dips from 1 to 0.5 over 0.5 seconds; EndDialogue raises it back the same way.
        Co.Animate(0.5f, f =>
        {
            Music.Dip(f.Lerp(1, 0.5f));
        });
        
        // Blocks hover, clicks, Select and the highlight until EndDialogue clears it.
        OverworldNpcManager.instance.dialogueInProgress = true;
        Dialogue.canExit = false;

        for (var i = 0; i < lines.Length; i++)
        {
            var line = lines[i];

            // Position and clip are captured here, after the camera blend has finished, and are
            // not updated while the lines play.
            var speakerPosition = line.isPlayer ? OverworldDuckMovement.instance.rb.position : avatar.transform.position;
            var speakerPositionScreen = CameraFinder.main.WorldToScreenPoint(speakerPosition);
            var voiceClip = line.isPlayer ? fireDuckVoiceClips[line.voiceClipIndex] : voiceClips[line.voiceClipIndex];

            Dialogue.SetName(line.isPlayer ? "Fire Duck" : "Drake the Dragon");
            Dialogue.speakerHighlightColour = line.isPlayer ? fireDuckDialogueHighlightColour : dialogueHighlightColour;
            
            Co.Wait(4 * i)
                .Then(() =>
                {
                    line.onLineStart?.Invoke();
                    voiceClip.Play();
                    
                    Dialogue.ShowSimple(line.line, new Vector2(0, 0.3f), 800, speakerPositionScreen);

                    if (!line.isPlayer)
                    {
                        talking = true;
                        
                        // The mouth flaps for a time interpolated between 0.5 and 1.5 seconds by
                        // length/30; a 15-character line gives 0.5, so about 1 second. Resetting
                        // the timers makes the next line's first toggle wait a fresh 0.05 to 0.25
                        // seconds.
                        Co.Wait((line.line.Length / 30f).Lerp(0.5f, 1.5f)).Then(() =>
                        {
                            talking = false;
                            timeSinceMouthOpen = 0;
                            timeToNextMouthOpen = Random.Range(0.05f, 0.25f);
                        });
                    }
                })
                .Wait(3)
                .Then(() =>
                {
                    line.onLineEnd?.Invoke();
                    
                    Dialogue.EndImmediately();
                    
                    // Compared by reference with the array's last element, so only the final line
                    // ends the dialogue.
                    if (line == lines[lines.Length - 1])
                    {
                        EndDialogue();
                    }
                });
        }
    }

    /// <summary>
    /// Reverses the cutscene: music back to full over 0.5 seconds, dialogue flag cleared and
    /// WorldCamera re-enabled. The duck is then walked under automatic movement, and on arrival the
    /// HUD returns and movement is toggled off and on as at the start.
    /// </summary>
    private void EndDialogue()
    {
        Co.Animate(0.5f, f =>
        {
            Music.Dip(f.Lerp(0.5f, 1));
        });
        
        OverworldNpcManager.instance.dialogueInProgress = false;
        
        WorldCamera.instance.enabled = true;
        OverworldDuckMovement.instance.AutoMovement();
        
        // With the cave unlocked the duck stays at the dialogue spot; otherwise it is pushed back
        // to pushBackTarget.
        var targetPosition = SaveData.profile.hasUnlockedDragonCave ? playerDialogueTarget : pushBackTarget;
        
        OverworldDuckMovement.instance.SetDestinationAndPerformAction(targetPosition, () =>
        {
            OverworldHUD.instance.StopHiding();
            OverworldDuckMovement.instance.ToggleMovement(false, true);
            OverworldDuckMovement.instance.ToggleMovement(true, true);
        });
    }

    /// <summary>
    /// Editor markers: green for the dialogue spot and yellow for the push-back spot, both after
    /// NavMesh snapping.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(playerDialogueTarget, 0.1f);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(pushBackTarget, 0.1f);
    }
}
