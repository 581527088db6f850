/*
 * Runs a lift platform that carries the player between its scene-placed bottom position and
 * platformTopPositionLocal once its elevatorId is in the saved unlock list. Proximity is measured
 * each frame from the player's rigidbody instead of with colliders, and both the Select key and
 * the click menu's Use item lead to Interact. Interact either rides the lift, plays the
 * gem-insertion cutscene when the bag holds the right item, or shows a hint popup. The useable
 * flag, read through animating, blocks new rides while TriggerElevator's Co chain runs, and
 * platformUp tracks which end the platform is at.
 */
using System;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

namespace Overworld
{
    public class CloudElevator : MonoBehaviour
    {
        public GameObject platform;
        public GameObject crystal;
        public GameObject cutsceneGemParticles;
        public ParticleSystem crystalUnlockParticles;
        public float triggerDistance = 3f;
        public int elevatorId;
        public bool goldenGem;
        public Vector3 platformTopPositionLocal;
        public Vector2 topExitDirection;
        public Vector2 bottomExitDirection;

        /// <summary>
        /// Captured in Start from the platform's scene placement, so the platform must sit at its
        /// bottom stop in the scene.
        /// </summary>
        private Vector3 platformBottomPositionLocal;
        private bool platformUp;
        private bool useable;
        private bool insideTrigger;
        private bool hovered;
        private DrawHighlight highlighter;

        public Bounds upperAreaBounds;

        /// <summary>
        /// The crystal object doubles as the unlock state: Start activates it from save data and
        /// the gem cutscene activates it.
        /// </summary>
        private bool unlocked => crystal.activeSelf;

        private Vector3 playerPosition => OverworldDuckMovement.instance.rb.position;

        /// <summary>
        /// Golden lifts consume a different inventory item id.
        /// </summary>
        int gemItemId => goldenGem ? 22 : 3;

        void Start()
        {
            var rb = platform.GetComponent<Rigidbody>();
            rb.OnMouseEnter(() =>
            {
                if (OverworldNpcManager.instance.dialogueInProgress) return;
                if (animating) return;
                hovered = true;
            }, LayerExtensions.GetLayerMask("NPC"));
            rb.OnMouseExit(() => { hovered = false; }, LayerExtensions.GetLayerMask("NPC"));
            rb.OnMouseUpAsAButton(() =>
            {
                if (OverworldNpcManager.instance.dialogueInProgress) return;
                ContextMenu.Show(platform.transform.position, "Cloud Lift", ("Use", Interact));
            }, LayerExtensions.GetLayerMask("NPC"));
            platformBottomPositionLocal = platform.transform.localPosition;
            // The platform starts on whichever level holds the duck's cached position, so it waits
            // beside the player on load.
            platformUp = upperAreaBounds.Contains(OverworldMainDuck.cachedPosition);
            useable = true;
            highlighter = platform.GetComponent<DrawHighlight>();
            crystal.SetActive(SaveData.profile.cloudElevatorsUnlocked.Contains(elevatorId));
            cutsceneGemParticles.SetActive(false);
            if (platformUp)
                platform.transform.localPosition = platformTopPositionLocal;
        }

        void Update()
        {
            // Adds the white highlight only if it is not already applied and no dialogue runs;
            // removal needs both the proximity and hover flags off.
            if ((insideTrigger || hovered) && !highlighter.whiteHighlighting && !OverworldNpcManager.instance.dialogueInProgress)
                highlighter.WhiteHighlight();
            else if (!insideTrigger && !hovered)
                highlighter.RemoveWhiteHighlight();
            
            // While a ride runs, proximity tracking and Select handling are skipped.
            if (!useable) return;
            
            float distance = Vector3.Distance(playerPosition, platform.transform.position);
            // Entering needs distance < triggerDistance and leaving needs >=, so with the default
            // 3 a player at exactly 3 units counts as outside; walking out also closes any open
            // menu.
            if (!insideTrigger && distance < triggerDistance)
            {
                insideTrigger = true;
            }
            else if (insideTrigger && distance >= triggerDistance)
            {
                insideTrigger = false;
                ContextMenuBase.CloseMenu();
            }

            if (insideTrigger && !OverworldNpcManager.instance.dialogueInProgress && !PopupManager.popupShowing)
            {
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
                {
                    // Interact runs one frame later and only if no dialogue started in between.
                    Co.WaitForFrames(1).If(() => !OverworldNpcManager.instance.dialogueInProgress).Then(Interact);
                }
            }
            
            if (insideTrigger)
            {
                var results = new RaycastHit[10];
                Physics.RaycastNonAlloc(CameraFinder.main.ScreenPointToRay(Input.mousePosition), results, Mathf.Infinity, ~0, QueryTriggerInteraction.Collide);
            }
        }

        void Interact()
        {
            // Order of checks: an unlocked lift rides, a locked one with the gem in the bag
            // unlocks, otherwise a hint popup freezes movement and hides the HUD until its button
            // is pressed.
            if (animating) return;
            if (unlocked)
            {
                insideTrigger = false;
                TriggerElevator();
                return;
            }

            if (Inventory.ContainsItem(new (gemItemId)))
            {
                PlayInsertGemAnimation();
                return;
            }

            OverworldDuckMovement.instance.ToggleMovement(false);
            OverworldHUD.instance.Hide();
            var message = goldenGem
                ? "This lift isn't working, and there's a slot in the base for a golden gem..."
                : "This lift isn't working, and there's a gem-shaped slot in the base...";
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = message,
                buttonLabel = "Hmm...",
                buttonAction = () =>
                {
                    OverworldDuckMovement.instance.ToggleMovement(true);
                    OverworldHUD.instance.StopHiding();
                }
            });
        }

        void PlayInsertGemAnimation()
        {
            // The gem is taken and the unlock saved before any animation plays.
            Inventory.RemoveItems(new (gemItemId), 1);
            SaveData.profile.cloudElevatorsUnlocked.Add(elevatorId);
            insideTrigger = false;
            // Setting dialogueInProgress blocks the hover, click and Select paths for the length
            // of the cutscene.
            OverworldNpcManager.instance.dialogueInProgress = true;
            OverworldDuckMovement.instance.ToggleMovement(false);
            OverworldHUD.instance.Hide();
            crystal.SetActive(true);
            Vector3 originalCrystalPos = crystal.transform.position;
            Vector3 cutsceneCrystalPos = cutsceneGemParticles.transform.position;
            cutsceneGemParticles.SetActive(true);
            Co.Animate(2f, f =>
            {
                // f runs from 0 to 1 over 2 s, so the crystal bobs up to 0.2 units either way
                // through 15 radians, about 2.4 cycles, at the particles' position.
                crystal.transform.position = cutsceneCrystalPos + Vector3.up * (Mathf.Sin(f * 15f) * 0.2f);
            }, Co.Ease.Linear).Then(() =>
            {
                SFX.PlayClip(gemSound, false);
                crystalUnlockParticles.Play();
                cutsceneGemParticles.SetActive(false);
                crystal.transform.position = originalCrystalPos;
            }).Wait(1f).Then(() =>
            {
                PopupManager.AddToQueue(new SingleButtonNoTitle()
                {
                    message = "Placing a *Gem* from your *Bag* into the *lift* has unlocked it - time to find out where it goes!",
                    buttonLabel = "Great!",
                    buttonAction = () =>
                    {
                        OverworldHUD.instance.StopHiding();
                        OverworldDuckMovement.instance.ToggleMovement(true);
                        OverworldNpcManager.instance.dialogueInProgress = false;
                        // Restoring insideTrigger lets Select ride the now unlocked lift without
                        // stepping away and back.
                        insideTrigger = true;
                    },
                });
            });;
        }

        bool animating => !useable;

        public AudioClip hoverSound;
        public AudioClip gemSound;
        void TriggerElevator()
        {
            // Endpoints and exit direction are picked from platformUp before it is flipped below:
            // going down uses the bottom exit, going up the top exit.
            Vector3 platformStartPositionLocal = platformUp ? platformTopPositionLocal : platformBottomPositionLocal;
            Vector3 platformEndPositionLocal = platformUp ? platformBottomPositionLocal : platformTopPositionLocal;
            Vector2 exitDirection = platformUp ? bottomExitDirection : topExitDirection;
            Vector3 playerStartPosition = playerPosition;
            Vector3 platformToPlayer = playerPosition - platform.transform.position;
            
            OverworldDuckMovement.instance.ToggleMovement(false);
            insideTrigger = false;
            useable = false;
            hovered = false;
            
            platformUp = !platformUp;
            
            // After the flip, true means heading up, so the player stands 1 unit above the
            // platform on the way up and 0.8 on the way down.
            float finalPlayerYOffset = platformUp ? 1f : 0.8f;
            float startRotation = platform.transform.eulerAngles.y;
            Vector3 center = platform.transform.position + Vector3.up * finalPlayerYOffset;
            // Places the player about 0.75 units from the raised platform centre on the side they
            // approached from, then fixes the height; golden lifts add another 0.5 units.
            Vector3 playerEndPosition = (center + (playerStartPosition - center).normalized * 0.75f).WithY(platform.transform.position.y + finalPlayerYOffset);
            Vector3 platformPlayerOffset = playerEndPosition - platform.transform.position;
            if (goldenGem)
                platformPlayerOffset += Vector3.up * 0.5f;
            print("centre: " + center + " playerEndPosition: " + playerEndPosition + " platformplayeroffset: " + platformPlayerOffset);

            Co.Wait(0.15f).Then(() =>
            {
                OverworldDuckMovement.instance.duckAnimation.Run(platform.transform.position + Vector3.up * finalPlayerYOffset - playerStartPosition, DuckAnimation.IdleType.Breathe, 2f);
            }).Animate(0.3f, f =>
            {
                // The hop arc 1 - (2f - 1)^2 is 0 at f = 0 and f = 1 and peaks at f = 0.5, lifting
                // the player 0.5 units mid-jump.
                OverworldDuckMovement.instance.rb.position = f.Lerp(playerStartPosition, playerEndPosition) + (1f - (2f * f - 1f) * (2f * f - 1f)) * 0.5f * Vector3.up;
            }, Co.Ease.Linear).Then(() =>
            {
                OverworldDuckMovement.instance.duckAnimation.Run(Vector3.zero, DuckAnimation.IdleType.Breathe, 2f);
                platformToPlayer = OverworldDuckMovement.instance.rb.position - platform.transform.position;
                SFX.PlayClip(hoverSound, false);
            }).Animate(3f, f =>
            {
                OverworldDuckMovement.instance.duckAnimation.Run(Vector3.zero, DuckAnimation.IdleType.Breathe, 2f);
                platform.transform.localPosition = f.Lerp(platformStartPositionLocal, platformEndPositionLocal);
                platform.transform.eulerAngles = Vector3.up * f.Lerp(startRotation, startRotation + 180f);
                print(platformPlayerOffset);
                // Rotating the offset by 60 degrees per second of frame time keeps the player
                // circling with the platform, roughly 180 degrees over the 3 s ride to match its
                // half turn.
                platformPlayerOffset = Quaternion.AngleAxis(Time.deltaTime * 60f, Vector3.up) * platformPlayerOffset;
                // The player is pinned to the moving platform each frame instead of being carried
                // by physics.
                OverworldDuckMovement.instance.rb.position = platform.transform.position + platformPlayerOffset;
            }, Co.Ease.InOut).Then(() =>
            {
                OverworldDuckMovement.instance.duckAnimation.Run(new (exitDirection.x, 0, exitDirection.y), DuckAnimation.IdleType.Breathe, 2f);
            }).Animate(0.3f, f =>
            {   
                // Steps the player off by the full exitDirection vector, mapped onto the XZ plane,
                // over 0.3 s.
                OverworldDuckMovement.instance.rb.position = f.Lerp(platform.transform.position + platformPlayerOffset, platform.transform.position + platformPlayerOffset + new Vector3(exitDirection.x, 0, exitDirection.y)) + (1f - (2f * f - 1f) * (2f * f - 1f)) * 0f * Vector3.up;
            }, Co.Ease.Linear).Then(() =>
            {
                // Only here does the lift accept another ride and the player regain control.
                useable = true;
                OverworldDuckMovement.instance.ToggleMovement(true);
            });
        }

        public void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            // Shows the proximity radius, both exit directions and the upper-area box used at
            // Start.
            Gizmos.DrawWireSphere(platform.transform.position, triggerDistance);
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(platform.transform.position, platform.transform.position + new Vector3(bottomExitDirection.x, 0f, bottomExitDirection.y));
            Gizmos.DrawLine(platform.transform.position + platformTopPositionLocal, platform.transform.position + platformTopPositionLocal + new Vector3(topExitDirection.x, 0f, topExitDirection.y));

            Gizmos.color = Color.yellow.WithAlpha(0.5f);
            Gizmos.DrawCube(upperAreaBounds.center, upperAreaBounds.size);
        }
    }
}
