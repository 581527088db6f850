/*
 * Drives the duck's fishing at whichever spot last registered itself, in two modes. In net mode, a
 * swing that lands while a fish is mid-jump catches it. In rod mode, the rod is cast, the spot
 * runs nibbles and bites, and a press during a bite starts a button-mashing fight. Update reads
 * input each frame and moves between the canFish, fishing and fighting flags; StartFishing runs
 * once the duck has walked to the spot, and StopFishing restores movement and music. Timed steps
 * run as chained Co sequences, LateUpdate keeps the line drawn from rod tip to hook, and the
 * FishingSpot is told to cast, hook, catch or stop at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

namespace FishingBeach
{
    public class FishingManager : MonoBehaviour
    {
        /// <summary>
        /// Single static reference set in Awake; spots reach the manager through it to Register and
        /// Deregister.
        /// </summary>
        public static FishingManager instance;

        /// <summary>
        /// Set by a spot's trigger entry through Register and cleared by Deregister; Update
        /// dereferences it throughout a session, so it has to stay set while fishing.
        /// </summary>
        [HideInInspector]
        public FishingSpot activeSpot;

        public Transform addFishIconPopupLocation;

        public LineRenderer fishingRodLine;
        public Transform fishingRodTip;
        public Transform fishingRodHookEnd;

        public AnimationCurve fishJumpAnimationCurve;
        public AnimationCurve fishBiteAnimationCurve;

        public List<Sprite> fishSprites;

        public AudioClip fishingNetSwing;
        public AudioClip fishingRodReel;
        public AudioClip fishingHookLand;

        /// <summary>
        /// True for 0.6 s after a net swing; only the Select-key swing path checks it.
        /// </summary>
        bool netSwingInProgress;

        public bool fishing { get; private set; }
        /// <summary>
        /// Cleared when a rod fish is landed or pulled out, and set again by StopFishing; a new
        /// session can only start while it is true, and the spot waits on it before restarting
        /// jumping fish.
        /// </summary>
        public bool canFish { get; private set; }

        DuckAnimation duckAnimation => Overworld.OverworldDuckMovement.instance.duckAnimation;
        Avatar duckAvatar => Overworld.OverworldDuckMovement.instance.avatar;

        /// <summary>
        /// True from the start of a rod cast until its sequence ends; while set, StopFishing
        /// returns early and rod input is ignored.
        /// </summary>
        bool rodCasting;

        /// <summary>
        /// Net poses face south-east when the avatar's x scale is positive, south-west otherwise.
        /// </summary>
        DuckAnimation.Direction duckDirection => duckAvatar.transform.localScale.x > 0 ? DuckAnimation.Direction.SouthEast : DuckAnimation.Direction.SouthWest;

        void Awake()
        {
            instance = this;
            activeSpot = null;
            netSwingInProgress = false;
            canFish = true;
        }

        void Start()
        {
            // After the rod pull-out animation finishes, StopFishing hands movement back to the
            // duck and sets canFish again.
            duckAnimation.fishingRodPullOutComplete += StopFishing;
        }

        public bool fighting { get; private set; }
        /// <summary>
        /// Seconds of mashing needed to land the hooked fish, taken from the fish id at the bite.
        /// </summary>
        float timeToMash;
        float timeSpentMashing;
        /// <summary>
        /// Reset to 0 on each press; once it passes 0.33 s the fish escapes.
        /// </summary>
        float timeSinceLastMashInput;
        GameObject hookedFish;

        public GameObject hookedFishPrefab;
        public GameObject jumpingFishPrefab;

        void Update()
        {
            // While fighting, the return at the end of this block skips all other input. Mashing
            // time grows every frame whether or not a press comes; presses only have to arrive
            // less than 0.33 s apart. Example: a fish with id 3 is landed after 3 s with no gap
            // over 0.33 s.
            if(fighting) {
                RumbleManager.LoudBuzz();
                // Landing: the hook reels from the fish marker to one unit below the tip in 0.8 s
                // and holds for 0.7 s. The hooked fish object is then removed and the hook rises
                // to the tip in 0.3 s. After 0.2 s more the catch is recorded, and 2.5 s later
                // StopFishing restores control; canFish stays false until then.
                if (timeSpentMashing > timeToMash) {
                    SFX.StopClip(fishingRodReel);
                    duckAnimation.FishingRodCatch();
                    fishing = false;
                    fighting = false;
                    canFish = false;
                    fishingRodLine.gameObject.SetActive(false);
                    // Setting the spot's rod state back to None stops LateUpdate from snapping the
                    // hook to the marker, so the reel-in animation below controls it.
                    activeSpot.StopFishing();

                    Co.Animate(0.8f, f => {
                        fishingRodHookEnd.position = f.Lerp(activeSpot.hookedFishPositionMarker.transform.position, fishingRodTip.position + Vector3.down);
                        UpdateFishingRodLine();
                    }, Co.Ease.Linear)
                    .Animate(0.7f, f => {
                        fishingRodHookEnd.position = fishingRodTip.position + Vector3.down;
                        UpdateFishingRodLine();
                    }, Co.Ease.Linear)
                    .Then(() => Destroy(hookedFish))
                    .Animate(0.3f, f => {
                        fishingRodHookEnd.position = f.Lerp(fishingRodTip.position + Vector3.down, fishingRodTip.position);
                        UpdateFishingRodLine();
                    }, Co.Ease.Linear)
                    .Then(() => fishingRodLine.gameObject.SetActive(false))
                    .Wait(0.2f)
                    .Then(() => {
                        activeSpot.CatchFish();
                        duckAvatar.Happy(1f);
                    })
                    .Wait(2.5f)
                    .Then(StopFishing);
                } else if (timeSinceLastMashInput > 0.33f) {
                    fighting = false;
                    FishingRodPullOut();
                } else {
                    if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse)) timeSinceLastMashInput = 0;
                    else timeSinceLastMashInput += Time.deltaTime;
                    UpdateFishingRodLine();
                    timeSpentMashing += Time.deltaTime;
                }
                return;
            }
            
            // Camera fishing mode follows the fishing flag on every frame outside a fight.
            WorldCamera.instance.fishingMode = fishing;

            if (fishing)
            {
                // The camera aims at the midpoint between the duck and the spot.
                WorldCamera.instance.fishingTargetPos = (Overworld.OverworldMainDuck.instance.avatar.transform.position + activeSpot.transform.position) / 2;
                duckAnimation.speed = 1;
                // Cancel or any movement input ends the session, though StopFishing ignores it
                // while a rod cast is still running.
                if(GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.HorizontalMain() != 0 || GameInputManager.VerticalMain() != 0)
                    StopFishing();
            
                // A single mouse ray of up to 100 units against the terrain and fishing-spot
                // layers decides what a net click means.
                bool hit = Physics.Raycast(CameraFinder.main.ScreenPointToRay(Input.mousePosition), out var hitInfo, 100, LayerMask.GetMask("Terrain", "FishingSpot"));
                // In net mode, clicking terrain quits and clicking the spot swings.
                if (activeSpot.type == FishingSpot.FishingSpotType.Net && GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && hit && hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("Terrain"))
                    StopFishing();
                else if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && hit && hitInfo.collider.gameObject.layer == LayerMask.NameToLayer("FishingSpot") && activeSpot.type == FishingSpot.FishingSpotType.Net)
                {
                    // Limits swings to one per 1.2 s; this return leaves Update entirely, so the
                    // rod and start checks are skipped for this frame too.
                    if (Time.timeSinceLevelLoad < timeLastSwungNet + 1.2f) return;
                    timeLastSwungNet = Time.timeSinceLevelLoad;

                    SFX.PlayClip(fishingNetSwing);

                    duckAnimation.speed = 1;
                    duckAnimation.FishingNetSwing(duckDirection);

                    netSwingInProgress = true;

                    Co.Wait(0.6f).Then(() => netSwingInProgress = false);
                    // The catch check runs 0.1 s into the swing and succeeds only if the spot's
                    // fish is in the middle part of its jump at that moment.
                    Co.Wait(0.1f).Then(() =>
                    {
                        if (activeSpot.fishJumping)
                        {
                            activeSpot.CatchFish();
                        }
                    });
                }

                // Keyboard path for the same net swing; it is also blocked while the previous
                // swing's 0.6 s window is open.
                if (activeSpot.type == FishingSpot.FishingSpotType.Net && !netSwingInProgress && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
                {
                    if (Time.timeSinceLevelLoad < timeLastSwungNet + 1.2f) return;
                    timeLastSwungNet = Time.timeSinceLevelLoad;

                    SFX.PlayClip(fishingNetSwing);

                    duckAnimation.speed = 1;
                    duckAnimation.FishingNetSwing(duckDirection);

                    netSwingInProgress = true;
                    
                    Co.Wait(0.6f).Then(() => netSwingInProgress = false);
                    Co.Wait(0.1f).Then(() =>
                    {
                        if (activeSpot.fishJumping)
                        {
                            activeSpot.CatchFish();
                        }
                    });
                }

                // Rod input is read only once the cast has landed.
                if (activeSpot.type == FishingSpot.FishingSpotType.Rod && !rodCasting)
                {
                    UpdateFishingRodLine();
                    if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
                    {
                        // Shows the hook sprite again, since the cast sequence hides it when the
                        // hook lands.
                        fishingRodHookEnd.GetComponentInChildren<SpriteRenderer>().enabled = true;
                        // A press during a bite hooks the fish and starts the fight; a press while
                        // waiting or during a nibble pulls the rod out empty.
                        if (activeSpot.rodFishingState == FishingSpot.RodFishingState.Bite)
                        {
                            SFX.PlayClip(fishingRodReel);
                            duckAnimation.FishingRodFighting();
                            // The fish id is also the mashing time in seconds, so id 0 is landed
                            // about one frame into the fight and id 4 after 4 s.
                            timeToMash = activeSpot.currentFish.id;
                    
                            timeSpentMashing = 0;
                            timeSinceLastMashInput = 0;

                            activeSpot.HookFishWithRod();

                            InstantiateHookedFish();
                            
                            fighting = true;
                        }
                        else
                        {
                            FishingRodPullOut();
                        }
                    }
                }
            }

            // Outside a session, Select while a spot is registered walks the duck to the spot's
            // fishing position and starts fishing on arrival.
            if (canFish && !fishing && activeSpot)
            {
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
                {
                    Overworld.OverworldDuckMovement.instance.SetDestinationAndPerformAction(activeSpot.GetFishingPosition(), StartFishing);
                }
            }
        }

        void LateUpdate()
        {
            // During rod fishing after the cast, the hook end tracks 0.2 units below the spot's
            // circling marker; during a cast, or while the state is None, the Co animations place
            // it instead.
            if (fishing && !rodCasting && activeSpot.rodFishingState != FishingSpot.RodFishingState.None)
                fishingRodHookEnd.position = activeSpot.hookedFishPositionMarker.transform.position - Vector3.up * 0.2f;

            // The line is redrawn from rod tip to hook end every frame, whether or not it is
            // shown.
            fishingRodLine.SetPositions(new[] { fishingRodTip.position, fishingRodHookEnd.position });
        }

        public void Register(FishingSpot spot)
        {
            activeSpot = spot;
        }

        /// <summary>
        /// Clears the spot only if it is still the active one, so leaving an older spot's trigger
        /// after entering a newer one keeps the newer registration.
        /// </summary>
        public void Deregister(FishingSpot spot)
        {
            if (activeSpot == spot) activeSpot = null;
        }

        public void StartFishing() {
            Overworld.OverworldDuckMovement.instance.ToggleMovement(false, true);
            // Music dips from full to half over 0.5 s; StopFishing raises it back the same way.
            Co.Animate(0.5f, f => Music.Dip(f.Lerp(1, 0.5f)), Co.Ease.Linear);
            duckAnimation.speed = 1;

            fishing = true;
            activeSpot.overheadIcon.Hide();

            if (activeSpot.type == FishingSpot.FishingSpotType.Net) {
                duckAnimation.FishingNetWaiting(duckDirection);
            }
            else if (activeSpot.type == FishingSpot.FishingSpotType.Rod) {
                // Casts north-east if the spot lies to the right of the duck's rigidbody in x,
                // otherwise north-west.
                var castDir = activeSpot.transform.position.x - Overworld.OverworldDuckMovement.instance.rb.position.x > 0 ? DuckAnimation.Direction.NorthEast : DuckAnimation.Direction.NorthWest;
                rodCasting = true;
                duckAnimation.FishingRodCast(castDir);
                fishingRodLine.gameObject.SetActive(false);
                // Cast timeline: 0.5 s wind-up, swing sound, then 0.2 s before the line appears at
                // the tip. The hook then rises 3 units over 0.3 s while covering 80% of the
                // horizontal distance to the marker. Over the next 0.4 s it falls to the marker's
                // height and covers the last 20%. At 1.4 s the spot starts its bite timers and rod
                // input opens.
                Co.Wait(0.5f)
                .Then(() => SFX.PlayClip(fishingNetSwing))
                .Wait(0.2f)
                .Then(() => {
                    fishingRodLine.gameObject.SetActive(true);
                    fishingRodHookEnd.position = fishingRodTip.position;
                })
                .Animate(0.3f, f => {
                    fishingRodHookEnd.position = new Vector3(
                        Mathf.Lerp(fishingRodTip.position.x, activeSpot.hookedFishPositionMarker.transform.position.x, f * 0.8f),
                        Mathf.Lerp(fishingRodTip.position.y, fishingRodTip.position.y + 3, f),
                        Mathf.Lerp(fishingRodTip.position.z, activeSpot.hookedFishPositionMarker.transform.position.z, f * 0.8f));
                    UpdateFishingRodLine();
                }, Co.Ease.Out)
                .Animate(0.4f, f => {
                    fishingRodHookEnd.position = new Vector3(
                        Mathf.Lerp(fishingRodTip.position.x, activeSpot.hookedFishPositionMarker.transform.position.x, 0.8f + f * 0.2f),
                        Mathf.Lerp(fishingRodTip.position.y + 3, activeSpot.hookedFishPositionMarker.transform.position.y, f),
                        Mathf.Lerp(fishingRodTip.position.z, activeSpot.hookedFishPositionMarker.transform.position.z, 0.8f + f * 0.2f));
                }, Co.Ease.In)
                .Then(() => {
                    fishingRodHookEnd.GetComponentInChildren<SpriteRenderer>().enabled = false;
                    activeSpot.CastComplete();
                    rodCasting = false;
                });
                
                // A separate timer plays the landing sound at 1.2 s, shortly before the cast
                // sequence ends at 1.4 s.
                Co.Wait(1.2f).Then(() => SFX.PlayClip(fishingHookLand));
                // Called at once so the spot stops jumping fish and stays in state None for the
                // whole cast.
                activeSpot.CastIntoSpot();
            }
        }

        /// <summary>
        /// Only shows or hides the line object; its positions are set in LateUpdate.
        /// </summary>
        void UpdateFishingRodLine(bool active = true) => fishingRodLine.gameObject.SetActive(active);

        /// <summary>
        /// Shared by both net-swing paths to enforce the 1.2 s cooldown.
        /// </summary>
        float timeLastSwungNet;

        /// <summary>
        /// The hooked fish is parented to this manager, is initialised with the current fish id,
        /// and follows the hook end every frame through its HookedFish component.
        /// </summary>
        void InstantiateHookedFish() {
            hookedFish = Instantiate(hookedFishPrefab, transform);
            var hookedFishComponent = hookedFish.AddComponent<HookedFish>();
            hookedFishComponent.Init(activeSpot.currentFish.id);
            
            hookedFish.Update(() => hookedFishComponent.UpdateHookedFish(fishingRodHookEnd.position));
        }

        /// <summary>
        /// Empty pull-out or escaped fish: the hook returns from the marker to the tip in 0.55 s
        /// and the line is hidden. canFish stays false until the pull-out animation event calls
        /// StopFishing.
        /// </summary>
        void FishingRodPullOut() {
            duckAnimation.FishingRodPullOut();
            SFX.StopClip(fishingRodReel);
            fishing = false;
            canFish = false;
            Destroy(hookedFish);

            Co.Animate(0.55f, f => {
                fishingRodHookEnd.position = Vector3.Lerp(activeSpot.hookedFishPositionMarker.transform.position, fishingRodTip.position, f);
                UpdateFishingRodLine();
            }, Co.Ease.In)
            .Then(() => fishingRodLine.gameObject.SetActive(false));

            activeSpot.StopFishing();
        }

        void StopFishing() {
            // Returns during a cast so the cast sequence can finish and clear rodCasting; Cancel
            // or movement mid-cast therefore has no effect.
            if (rodCasting) return;
            Overworld.OverworldDuckMovement.instance.ToggleMovement(true, true);
            Co.Animate(0.5f, f => Music.Dip(f.Lerp(0.5f, 1)), Co.Ease.Linear);
            activeSpot.StopFishing();
            fishingRodLine.gameObject.SetActive(false);
            fishing = false;
            fighting = false;
            canFish = true;
        }
    }
}
