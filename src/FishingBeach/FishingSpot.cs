/*
 * Runs one fishable spot: a trigger registers it with the FishingManager when the player enters
 * carrying the matching special item, and Update simulates the water each frame. Outside a rod
 * session, it periodically rolls a weighted random fish and plays a jumping-fish animation that a
 * net swing can catch mid-air. In a rod session, the manager calls CastIntoSpot, CastComplete,
 * HookFishWithRod, then CatchFish and StopFishing, with CatchFish skipped if the fish escapes.
 * Meanwhile Update steps a None, RodIn, Nibble, Bite state machine on timers. The hook marker
 * circles the spot and dips on nibbles and bites, and its circling speed also signals a hooked
 * fish, which turns the overhead icon into a blinking mash prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Mivoza;
using Random = UnityEngine.Random;

namespace FishingBeach
{
    public class FishingSpot : MonoBehaviour
    {
        public Collider interactTrigger;
        public DrawHighlight highlight;

        public enum FishingSpotType { Net, Rod }
        public FishingSpotType type;

        /// <summary>
        /// Catch-table entry: type is the fish id, which must be 0 to 4 because it indexes
        /// five-entry arrays, and weightedProbability is its share of the total weight.
        /// </summary>
        [System.Serializable]
        public struct FishingSpotFishStat
        {
            // ReSharper disable first InconsistentNaming
            public int type;
            public float weightedProbability;
        }
        public List<FishingSpotFishStat> catchableFish;

        /// <summary>
        /// True only from 30% to 70% of the 1.25 s jump, about 0.375 s to 0.875 s; the manager's
        /// net swing checks it 0.1 s after swinging.
        /// </summary>
        public bool fishJumping { get; private set; }

        // Editor
        public Vector3 fishingPositionOffset;
        public GameObject hookedFishPositionMarker;
        public AnimationCurve fishJumpAnimationX;
        public AnimationCurve fishJumpAnimationY;

        //Sounds
        public AudioClip fishNibble;
        public AudioClip fishBite;
        public AudioClip fishCatch;

        /// <summary>
        /// Only their sprites are used; the mash prompt swaps the overhead icon's sprite between
        /// them.
        /// </summary>
        public GameObject mashIconParent;
        public GameObject mashIconOn;
        public GameObject mashIconOff;

        public OverheadIcon overheadIcon;

        /// <summary>
        /// Set by RollForFish on each jump or bite and cleared after a catch; CatchFish and the
        /// manager read its id.
        /// </summary>
        public Fish currentFish { get; private set; }

        DuckAnimation duckAnimation => Overworld.OverworldDuckMovement.instance.duckAnimation;

        //Fields
        bool insideTrigger = false;
        /// <summary>
        /// Enables the jumping-fish timer; cleared by CastIntoSpot and set again once the manager
        /// allows fishing.
        /// </summary>
        bool jumpingFish = true;

        float timeToNextFishJump;
        float timeSinceLastFishJump;

        //JUMPING FISH VARIABLES
        int currentJumpingFishId;
        GameObject jumpingFishObject;

        void Start()
        {
            // Set fields
            insideTrigger = false;
            jumpingFish = true;
            // Base circling speed of the hook marker; HookFishWithRod raises it to 6, and anything
            // above 5 means a fish is hooked.
            hookedFishMoveSpeed = 3;

            // The first jump comes 5 to 10 s after start.
            timeToNextFishJump = Random.Range(5.0f, 10f);
            timeSinceLastFishJump = 0;

            // Entry counts only for an object tagged Player that holds the spot's required item;
            // the icon id requested below matches the item id checked by useable.
            interactTrigger.gameObject.OnTriggerEnter((other) => {
                if (other.gameObject.CompareTag("Player") && useable)
                {
                    insideTrigger = true;
                    highlight.WhiteHighlight();
                    FishingManager.instance.Register(this);

                    GraphicsCache.GetSpecialItemIcon(type == FishingSpotType.Net ? 18 : 1,
                        texture =>
                        {
                            // The icon arrives asynchronously, so any icon already shown is hidden
                            // before the new one replaces it.
                            if (overheadIcon) overheadIcon.Hide();
                            overheadIcon = OverheadIcon.Show(transform.position + new Vector3(0, 0.5f, -0.3f),
                                texture.ToSprite());
                        }
                    );
                }
            });
            interactTrigger.gameObject.OnTriggerExit((other) => {
                if (other.gameObject.CompareTag("Player") && useable)
                {
                    insideTrigger = false;
                    highlight.RemoveWhiteHighlight();
                    FishingManager.instance.Deregister(this);
                    if (overheadIcon) overheadIcon.Hide();
                }
            });

            // Each frame the marker is placed on a circle of radius 0.3 in the local XZ plane at
            // angle speed × time; one lap takes about 2.1 s at speed 3 and about 1.05 s at speed
            // 6.
            hookedFishPositionMarker.Update(() => hookedFishPositionMarker.transform.localPosition = new Vector3(Mathf.Cos(hookedFishMoveSpeed * Time.time) * 0.3f, 0f,
                Mathf.Sin(hookedFishMoveSpeed * Time.time) * 0.3f));
            
            mashIconParent.SetActive(false);
            // The mash prompt starts on its lit frame, ready to alternate every 0.1 s.
            timeToMashIconChange = 0.1f;
            mashIconOn.Activate();
            mashIconOff.Deactivate();
        }

        bool mashIconIsOn = true;

        /// <summary>
        /// The spot is usable only while the inventory holds special item 18 for a net spot or 1
        /// for a rod spot.
        /// </summary>
        public bool useable => Inventory.ContainsItem(new SpecialItem(type == FishingSpotType.Net ? 18 : 1));
        
        void Update()
        {
            print(1);
            // if has fishing equipment
            {
                if (FishingManager.instance.fishing && useable) {
                    highlight.RemoveWhiteHighlight();
                    insideTrigger = false;
                }

            }

            // Jumping Fish
            if(jumpingFish) {
                // When the random interval runs out, a fish is rolled, the interval is reset to 5
                // to 10 s, and a jumping fish spawns at the spot playing the animation named for
                // that type.
                if (timeSinceLastFishJump > timeToNextFishJump) {
                    // GET THE FISH that they will jump
                    var fishPicked = RollForFish();

                    timeSinceLastFishJump = 0;
                    timeToNextFishJump = Random.Range(5.0f, 10f);

                    jumpingFishObject = Instantiate(FishingManager.instance.jumpingFishPrefab);
                    // The animation state is picked by type index, so catchable types must lie in
                    // 0 to 4.
                    jumpingFishObject.GetComponent<Animator>().Play(new[] { "Runt", "Welp", "Blighter", "Lunker", "Whopper" }[fishPicked.type]);
                    jumpingFishObject.transform.position = transform.position;

                    Co.Wait(1.25f).Then(() => {
                        Destroy(jumpingFishObject);
                    });

                    Co.Animate(1.25f, f => {
                        // A net catch can destroy the fish first, so the update stops touching it;
                        // a destroyed Unity object compares equal to false.
                        if (jumpingFishObject == false) return;
                        fishJumping = f > 0.3f && f < 0.7f;
                        // The sprite child copies the camera's rotation so it faces the view.
                        jumpingFishObject.transform.GetChild(0).localRotation = CameraFinder.main.transform.rotation;
                    }, Co.Ease.Linear).Then(() => {
                        Destroy(jumpingFishObject);
                        fishJumping = false;
                    });
                }

                timeSinceLastFishJump += Time.deltaTime;
            }
          
            // Rod state machine: when the timer runs out, a nibble fires if any remain, otherwise
            // a bite. Example: with nibblesUntilBite at 2, nibbles fire at counts 2 and 1, spaced
            // 1 to 2 s apart, then a bite at 0. The count then drops to -1, is rerolled to 0 to 3,
            // and the next event waits 2 to 3 s.
            if (rodFishingState != RodFishingState.None) {
                if (timeToNextNibbleOrBite <= 0f) {
                    rodFishingState = nibblesUntilBite > 0 ? RodFishingState.Nibble : RodFishingState.Bite;
                    if (rodFishingState == RodFishingState.Nibble) Nibble();
                    else Bite();

                    nibblesUntilBite--;
                    if (nibblesUntilBite < 0) {
                        nibblesUntilBite = Random.Range(0, 4);
                        timeToNextNibbleOrBite = Random.Range(2f, 3f);
                    } else {
                        timeToNextNibbleOrBite = Random.Range(1f, 2f);
                    }
                }
                timeToNextNibbleOrBite -= Time.deltaTime;
            }

            // Above 5 means a fish is hooked, and the overhead icon flips between the on and off
            // mash sprites every 0.1 s.
            if (hookedFishMoveSpeed > 5) {
                timeToMashIconChange -= Time.deltaTime;
                if (timeToMashIconChange < 0) {
                    mashIconIsOn = !mashIconIsOn;
                    timeToMashIconChange = 0.1f;
                    overheadIcon.icon.sprite = mashIconIsOn ? mashIconOn.GetComponent<SpriteRenderer>().sprite : mashIconOff.GetComponent<SpriteRenderer>().sprite;
                }
            }
        }

        void LateUpdate() {
            // The highlight object is shown only while white highlighting is on.
            highlight.gameObject.SetActive(highlight.whiteHighlighting);
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(GetFishingPosition(), 0.2f);

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(transform.position, 0.75f);
        }

        /// <summary>
        /// Finds the nav-mesh point nearest to the spot plus its offset, searching with no distance
        /// limit; the manager walks the duck there before fishing starts.
        /// </summary>
        public Vector3 GetFishingPosition() {
            NavMesh.SamplePosition(transform.position + fishingPositionOffset, out var hit, Mathf.Infinity, NavMesh.AllAreas);
            return hit.position;
        }

        /// <summary>
        /// Called as the rod cast begins: it halts jumping fish and clears the rod state so no
        /// nibble timer runs during the cast.
        /// </summary>
        public void CastIntoSpot() {
            jumpingFish = false;
            rodFishingState = RodFishingState.None;
            timeToMashIconChange = 0.2f;
            mashIconOn.Activate();
            mashIconOff.Deactivate();
        }

        /// <summary>
        /// Called when the cast lands: 0 to 3 nibbles will come before the first bite, and the
        /// first event follows 2 to 4 s later.
        /// </summary>
        public void CastComplete() {
            rodFishingState = RodFishingState.RodIn;

            nibblesUntilBite = Random.Range(0, 4);
            timeToNextNibbleOrBite = Random.Range(2f, 4f);
        }

        /// <summary>
        /// Returns to RodIn and pushes the next event far off so no nibble or bite fires during the
        /// fight; speed 6 speeds up the marker and starts the blinking mash icon.
        /// </summary>
        public void HookFishWithRod() {
            rodFishingState = RodFishingState.RodIn;
            timeToNextNibbleOrBite = 9999;
            hookedFishMoveSpeed = 6;
            overheadIcon.icon.sprite = mashIconOn.GetComponent<SpriteRenderer>().sprite;
        }

        /// <summary>
        /// Records the catch for currentFish, which must be set. The item popup appears at the
        /// jumping fish for a net, or one unit above the spot for a rod.
        /// </summary>
        public void CatchFish() {
            if (overheadIcon) overheadIcon.Hide();
            
            Overworld.OverworldMainDuck.instance.avatar.Happy();

            print("CATCH FISH");

            SFX.PlayClip(fishCatch);

            var itemType = new[] {
                ItemGained.ItemType.Runt,
                ItemGained.ItemType.Welp,
                ItemGained.ItemType.Blighter,
                ItemGained.ItemType.Lunker,
                ItemGained.ItemType.Whopper
            }[currentFish.id];

            var itemPosition = type == FishingSpotType.Net ? jumpingFishObject.transform.GetChild(0).position : transform.position + Vector3.up;
            ItemGained.Create(1, itemType, itemPosition, true, 2f);

            // The caught-fish list keeps each id only once.
            if (!SaveData.profile.fishCaught.Contains(currentFish.id)) SaveData.profile.fishCaught.Add(currentFish.id);
            Inventory.AddItem(currentFish);
            SaveData.profile.AddFishingId(currentFish.id);
            // Ids 2, 3 and 4 each set their own caught flag.
            if(currentFish.id == 2)
                SaveData.profile.caughtBlighter = true;
            if(currentFish.id == 3)
                SaveData.profile.caughtLunker = true;
            if(currentFish.id == 4)
                SaveData.profile.caughtWhopper = true;
            // Cleared so the next jump or bite has to roll a new fish.
            currentFish = null;

            if (type == FishingSpotType.Net) {
                print("NET");
                var smoke = ResourcesCache.Instantiate("Smoke Particles Small");
                smoke.transform.position = jumpingFishObject.transform.GetChild(0).position;
                smoke.transform.SetScaleXYZ(0.75f);
                Destroy(jumpingFishObject);
                fishJumping = false;
            }
        }

        /// <summary>
        /// Resets the spot for the next session and re-highlights it for the player still standing
        /// there. Jumping fish resume only once the manager's canFish is true again, which after a
        /// rod session happens when the landing or pull-out finishes.
        /// </summary>
        public void StopFishing() {
            if (overheadIcon) overheadIcon.Hide();
            rodFishingState = RodFishingState.None;
            insideTrigger = true;
            hookedFishMoveSpeed = 3;
            highlight.WhiteHighlight();
            Co.WaitUntil(() => FishingManager.instance.canFish).Then(() =>
            {
                jumpingFish = true;
            });
        }
        
        /// <summary>
        /// Weighted pick: a threshold is drawn between 0 and the total weight, and the first entry
        /// whose running sum reaches it wins. Example: weights 1 and 3 (total 4) with a roll of 2.5
        /// give running sums of 1 then 4, so the second entry is picked. Entry 0 is read up front,
        /// so the table needs at least one entry; the pick also becomes currentFish.
        /// </summary>
        FishingSpotFishStat RollForFish() {
            float randomFishingProbabilityThreshold = Random.Range(0, catchableFish.Sum(fish => fish.weightedProbability));

            float thresholder = 0;
            FishingSpotFishStat pickedFish = catchableFish[0];
            for (var i = 0; i < catchableFish.Count; i++) {
                thresholder += catchableFish[i].weightedProbability;
                if (thresholder >= randomFishingProbabilityThreshold) {
                    pickedFish = catchableFish[i];
                    break;
                }
            }

            currentFish = new Fish(pickedFish.type, 1);

            return pickedFish;
        }

        public enum RodFishingState { None, RodIn, Nibble, Bite }
        public RodFishingState rodFishingState { get; private set; }

        GameObject CreateJumpingFish(FishingSpotFishStat fishStat) {
            var fishingJumpInitObject = Instantiate(FishingManager.instance.jumpingFishPrefab);

            GameObject fishObject = Instantiate(new GameObject(), transform);
            var spriteRend = fishObject.AddComponent<SpriteRenderer>();
            spriteRend.sprite = FishingManager.instance.fishSprites[fishStat.type];
            fishObject.transform.localPosition = Vector3.down;
            fishObject.transform.SetScaleXYZ(0.5f);

            fishObject.Update(() => fishObject.transform.forward = CameraFinder.main.transform.position - fishObject.transform.position);

            return fishObject;
        }

        int nibblesUntilBite = 0;

        float timeToNextNibbleOrBite;
        float hookedFishMoveSpeed;

        float timeToMashIconChange;
        
        void Nibble() {
            RumbleManager.Buzz();
            SFX.PlayClip(fishNibble);
            duckAnimation.FishingRodNibble();
            // Over 1 s the marker's height follows (f - 0.5)² - 0.25, dipping from 0 to -0.25 at f
            // = 0.5 and back to 0; x and z are read back from the current position so only height
            // changes here. The state then returns to RodIn.
            Co.Animate(1, f => {
                hookedFishPositionMarker.transform.localPosition = new Vector3(
                    hookedFishPositionMarker.transform.localPosition.x,
                    (f - 0.5f) * (f - 0.5f) - 0.25f,
                    hookedFishPositionMarker.transform.localPosition.z);
            }, Co.Ease.Out).Then(() => rodFishingState = RodFishingState.RodIn);
        }

        void Bite() {
            RumbleManager.Loud();
            SFX.PlayClip(fishBite);
            // A bite rolls the fish that will be hooked; the manager uses its id as the mashing
            // time.
            var fish = RollForFish();

            GraphicsCache.GetBlockedObjectiveIcon(9, temp => {
                if (overheadIcon) overheadIcon.Hide();
                overheadIcon = OverheadIcon.Show(transform.position + Vector3.up, temp.ToSprite());
            });
            duckAnimation.FishingRodBite();
            // Height follows (f - 0.5)² × 3 - 0.75 along the manager's bite curve, dipping to
            // -0.75 at f = 0.5, three times deeper than a nibble. A press hooks the fish only
            // until this 1 s animation ends and sets the state back to RodIn.
            Co.Animate(1, f => {
                hookedFishPositionMarker.transform.localPosition = new Vector3(
                     hookedFishPositionMarker.transform.localPosition.x,
                     (f - 0.5f) * (f - 0.5f) * 3 - 0.75f,
                     hookedFishPositionMarker.transform.localPosition.z);
            }, FishingManager.instance.fishBiteAnimationCurve).Then(() => {
                rodFishingState = RodFishingState.RodIn;
                // The bite icon is hidden only if no fish was hooked in the meantime; if one was,
                // it stays up as the blinking mash prompt.
                if (overheadIcon && hookedFishMoveSpeed <= 5) overheadIcon.Hide();
            });
        }
    }
}
