/*
 * Carries the player across a chasm between two trigger ends, landing on the NavMesh near the
 * opposite landing zone. Entering either end records the side in pathReversed. If the flying
 * trainer is still NotFound it may show an overhead icon, otherwise it opens a Fly menu. Fly runs
 * a take-off animation, then Update moves the duck toward destinationPosition while flying is set,
 * and a WaitUntil chain ends the flight within 0.2 units of it. Both end colliders are disabled
 * from take-off until ten frames after landing.
 */
using UnityEngine;
using UnityEngine.AI;
using Mivoza;

namespace Overworld
{
    public class FlyZone : MonoBehaviour
    {
        public GameObject start;
        public GameObject end;
        public GameObject startLandingZone;
        public GameObject endLandingZone;
        public bool showQuestionMarkPopup = true;

        bool pathReversed;
        bool inUse;
        bool flying;
        bool playerInsideFlyTrigger;
        Vector3 destinationPosition;
        private Collider playerCollider;

        private OverworldDuckMovement duckMovement => OverworldDuckMovement.instance;

        void Awake() {
            pathReversed = false;
            inUse = false;
            flying = false;
            playerInsideFlyTrigger = false;
            // Entering at start sets pathReversed false and entering at end sets it true; nothing
            // is recorded while already flying.
            start.OnTriggerEnter(other => {
                if (other.gameObject.CompareTag("Player") && !flying) {
                    playerCollider = other;
                    pathReversed = false;
                    playerInsideFlyTrigger = true;
                    if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.FlyingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
                    {
                        if (showQuestionMarkPopup)
                        {
                            GraphicsCache.GetAltSkillIcon(Duck.Skill.Flying, texture => {
                                OverworldHUD.instance.ShowOverheadIcon(texture, () => !playerInsideFlyTrigger, true);
                            });
                        }
                    }
                    else
                    {
                        // The menu sits one unit above the midpoint of the two ends and has no
                        // close button, so leaving the trigger is what closes it.
                        ContextMenu.ShowWithoutCloseButton((start.transform.position + end.transform.position) / 2f + Vector3.up, "Chasm", ("Fly", () => Fly(other, true)));
                    }
                }
            });
            end.OnTriggerEnter(other => {
                if (other.gameObject.CompareTag("Player") && !flying)
                {
                    playerCollider = other;
                    pathReversed = true;
                    playerInsideFlyTrigger = true;
                    if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.FlyingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
                    {
                        if (showQuestionMarkPopup)
                        {
                            GraphicsCache.GetAltSkillIcon(Duck.Skill.Flying, texture => {
                                OverworldHUD.instance.ShowOverheadIcon(texture, () => !playerInsideFlyTrigger, true);
                            });
                        }
                    }
                    else
                    {
                        ContextMenu.ShowWithoutCloseButton((start.transform.position + end.transform.position) / 2f + Vector3.up, "Chasm", ("Fly", () => Fly(other, false)));
                    }
                }
            });
            start.OnTriggerExit(other => {
                if (other.gameObject.CompareTag("Player")) {
                    playerInsideFlyTrigger = false;
                    ContextMenu.CloseMenu();
                }
            });
            end.OnTriggerExit(other => {
                if (other.gameObject.CompareTag("Player")) {
                    playerInsideFlyTrigger = false;
                    ContextMenu.CloseMenu();
                }
            });
        }

        void Update()
        {
            if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.FlyingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
                return;
            if (playerInsideFlyTrigger && !ContextMenu.isShowing && !flying)
            {
                // If the menu closed while the player is still inside, it reopens after one
                // second, with the conditions checked again when the wait ends.
                Co.Wait(1f).Then(() => { if (playerInsideFlyTrigger && !flying && !ContextMenu.isShowing) ContextMenu.ShowWithoutCloseButton((start.transform.position + end.transform.position) / 2f + Vector3.up, "Chasm", ("Fly", () => Fly(OverworldDuckMovement.instance.rb.GetComponent<Collider>(), !pathReversed))); });
            }
            if (playerInsideFlyTrigger && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                Fly(playerCollider, !pathReversed);
            }
            if (flying)
            {
                // Moves at 5 units per second straight toward the destination until the landing
                // step in Fly clears flying.
                duckMovement.rb.position += (destinationPosition - duckMovement.rb.position).normalized * (Time.deltaTime * 5f);
            }
        }

        void Fly(Collider other, bool startAtBeginning) {
            if (duckMovement.state == OverworldDuckMovement.State.Disabled || !other.gameObject.CompareTag("Player")) return;
            // Untrained: the duck thinks toward the screen side of the crossing, found from the
            // sign of the crossing direction along the camera's right axis.
            if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.FlyingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
            {
                var direction = end.transform.position - start.transform.position;
                if (!startAtBeginning)
                    direction = -direction;
                var cameraTransform = CameraFinder.main.transform;
                var xMove = Vector3.Dot(cameraTransform.right, direction) > 0;
                var thinkDirection = xMove ? DuckAnimation.Direction.Right : DuckAnimation.Direction.Left;
                duckMovement.duckAnimation.Think(thinkDirection);
                return;
            }
            duckMovement.ToggleMovement(false);
            playerInsideFlyTrigger = false;
            inUse = true;
            // Flips only when the caller's direction equals pathReversed; the triggers pass (true,
            // false) and (false, true), so entering at start keeps false and lands at
            // endLandingZone.
            if (startAtBeginning == pathReversed) pathReversed = !pathReversed;
            // Takes the point on the target zone's collider closest to the duck and snaps it to
            // the nearest NavMesh position within 5 units on any area; the destination is 0.6
            // units above that.
            NavMesh.SamplePosition((pathReversed ? startLandingZone : endLandingZone).GetComponent<Collider>().ClosestPoint(duckMovement.rb.position), out NavMeshHit meshHit, 5f, -1);
            destinationPosition = meshHit.position + Vector3.up * 0.6f;
            var screenPos = CameraFinder.main.WorldToScreenPoint(duckMovement.rb.position);
            var screenDiff = CameraFinder.main.WorldToScreenPoint(destinationPosition) - screenPos;
            bool screenXMove = screenDiff.x > 0;
            bool screenYMove = screenDiff.y > 0;
            // Picks the flight pose from screen-space movement: up and right gives Up, up and left
            // gives UpLeft, otherwise Right or Left.
            DuckAnimation.Direction animationDirection = screenYMove ? screenXMove ? DuckAnimation.Direction.Up : DuckAnimation.Direction.UpLeft : screenXMove ? DuckAnimation.Direction.Right : DuckAnimation.Direction.Left;
            Debug.Log($"Fly direction: {animationDirection}");
            Co.Wait(0.15f).Then(() =>
            {
                // The second argument is whether flying skill points reach 500.
                duckMovement.duckAnimation.TakeOff(animationDirection, SaveData.profile.mainDuck.stats.flying.skillPoints >= 500f);
            }).Animate(0.5f, f => {
                // The duck only rises, at 4 units per second, in the second half of the 0.5 s
                // take-off.
                if (f > 0.5f)
                    duckMovement.rb.position += Vector3.up * (4f * Time.deltaTime);
            }, Co.Ease.In).Then(() =>
            {
                flying = true;
                duckMovement.duckAnimation.Fly(animationDirection, SaveData.profile.mainDuck.stats.flying.skillPoints >= 500f, true);
            });
            // These run at once, before the take-off chain, so neither trigger fires during the
            // flight.
            start.GetComponent<Collider>().enabled = false;
            end.GetComponent<Collider>().enabled = false;
            // Landing: once within 0.2 units of the destination and one frame later, the duck
            // idles facing its velocity and regains control; the colliders return ten frames after
            // that.
            Co.WaitUntil(() => Vector3.Distance(duckMovement.rb.position, destinationPosition) < 0.2f).WaitForFrames(1).Then(() =>
            {
                duckMovement.duckAnimation.Idle(duckMovement.rb.velocity.GetDirection(2f), DuckAnimation.IdleType.Breathe);
                duckMovement.ToggleMovement(true);
                inUse = false;
                flying = false;
            }).WaitForFrames(10).Then(() =>
            {
                start.GetComponent<Collider>().enabled = true;
                end.GetComponent<Collider>().enabled = true;
            });
        }
    }
}
