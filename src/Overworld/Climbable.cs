/*
 * Lets the player climb between a bottom and a top trigger object along fixed waypoints, but only
 * once the climbing trainer is no longer NotFound in the save data. Awake wires trigger and mouse
 * callbacks that set the shared insideClimbTrigger and hovered flags. Update turns those flags
 * into highlighting and Select-key climbs, and Climb runs a chained Co animation that walks in,
 * climbs and steps off. The climbing flag and the disabled trigger colliders keep a second climb
 * from starting until the chain's final step restores them. A failed attempt sets failedToClimb,
 * which suppresses interaction until the trainer is found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;

namespace Overworld
{
    public class Climbable : MonoBehaviour
    {
        public string obstacleName = "Vines";
        public GameObject bottom;
        public GameObject top;
        public float climbDuration = 2f;

        private OverworldDuckMovement duckMovement => OverworldDuckMovement.instance;
        List<DrawHighlight> highlighters;
        bool insideClimbTrigger;
        bool thoughtIconActive;
        bool climbing;
        Vector3 wallStartToEnd;
        float progress;

        bool hovered;
        public Transform upperContextMenuLocation;
        public Transform lowerContextMenuLocation;
        bool failedToClimb;
        public DuckAnimation.Direction climbDirection;
        public Vector3 topPosition;
        public Vector3 bottomPosition;
        public Vector3 topEndPosition;
        public Vector3 bottomEndPosition;

        void Awake()
        {
            highlighters = GetComponentsInChildren<DrawHighlight>().ToList();
            insideClimbTrigger = false;
            climbing = false;
            // Unlike the top trigger, the bottom one stays silent while the trainer is NotFound,
            // so only the top end shows the overhead icon to an untrained player.
            bottom.OnTriggerEnter(other => {
                if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
                    return;
                if (other.gameObject.CompareTag("Player"))
                {
                    insideClimbTrigger = true;
                    GraphicsCache.GetAltSkillIcon(Duck.Skill.Climbing, texture => {
                        // The icon goes away once the predicate sees insideClimbTrigger false; the
                        // last argument passes whether the climbing trainer is still NotFound.
                        OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideClimbTrigger, SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) == SaveData.OverworldCharacterStatus.NotFound);
                    });
                }
            });
            top.OnTriggerEnter(other => {
                if (other.gameObject.CompareTag("Player"))
                {
                    insideClimbTrigger = true;
                    GraphicsCache.GetAltSkillIcon(Duck.Skill.Climbing, texture => {
                        OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideClimbTrigger, SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) == SaveData.OverworldCharacterStatus.NotFound);
                    });
                }
            });
            // Both ends share one flag, so leaving either trigger clears it.
            bottom.OnTriggerExit(other => {
                if (other.gameObject.CompareTag("Player"))
                {
                    insideClimbTrigger = false;
                }
            });
            top.OnTriggerExit(other => {
                if (other.gameObject.CompareTag("Player"))
                {
                    insideClimbTrigger = false;
                }
            });

            var rb = GetComponent<Rigidbody>();
            rb.OnMouseEnter(() => { if (OverworldNpcManager.instance.dialogueInProgress) return; hovered = true; }, LayerExtensions.GetLayerMask("NPC"));
            rb.OnMouseExit(() => { hovered = false; }, LayerExtensions.GetLayerMask("NPC"));
            // Clicks are ignored during dialogue and after a failed attempt; the menu opens at the
            // lower anchor when the duck is below this object, else at the upper one.
            rb.OnMouseUpAsAButton(() =>
            {
                if (OverworldNpcManager.instance.dialogueInProgress) return;
                if (failedToClimb) return;
                var transform = upperContextMenuLocation;
                if (atBottom)
                    transform = lowerContextMenuLocation;
                ContextMenu.Show(transform.position, "Vines", ("Climb", Climb));
            }, LayerExtensions.GetLayerMask("NPC"));
        }

        void Update()
        {
            if (insideClimbTrigger && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                Climb();
            }

            // Learning the trainer clears an earlier failure, so the vines become usable again.
            if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) != SaveData.OverworldCharacterStatus.NotFound)
            {
                failedToClimb = false;
            }

            // While failed, both flags are forced off every frame, which removes the highlight and
            // keeps Select from calling Climb again.
            if (failedToClimb)
            {
                hovered = false;
                insideClimbTrigger = false;
            }
            
            foreach (var highlighter in highlighters) {
                if ((insideClimbTrigger || hovered) && !climbing) {
                    highlighter.WhiteHighlight();
                    continue;
                }
                
                highlighter.RemoveWhiteHighlight();
            }
        }

        void FixedUpdate()
        {
            // Moves the rigidbody along wallStartToEnd at 5 units per second and adds to progress
            // the fraction of that vector's length covered this step.
            if (climbing)
            {
                duckMovement.rb.position = duckMovement.rb.position + wallStartToEnd.normalized * (5f * Time.fixedDeltaTime);
                progress += (5f * Time.fixedDeltaTime) / wallStartToEnd.magnitude;
            }
        }
        
        /// <summary>
        /// Compares heights only: any duck position lower than this object's origin counts as the
        /// bottom side.
        /// </summary>
        bool atBottom => duckMovement.rb.position.y < transform.position.y;

        void OnDrawGizmos()
        {
            // Draws the route Climb follows, from topEnd to top to bottom to bottomEnd, lowered
            // half a unit.
            Gizmos.color = Color.yellow;
            Vector3 offset = Vector3.down * 0.5f;
            Gizmos.DrawSphere(topEndPosition + offset, 0.1f);
            Gizmos.DrawLine(topEndPosition + offset, topPosition + offset);
            Gizmos.DrawSphere(topPosition + offset, 0.1f);
            Gizmos.DrawLine(topPosition + offset, bottomPosition + offset);
            Gizmos.DrawSphere(bottomPosition + offset, 0.1f);
            Gizmos.DrawLine(bottomPosition + offset, bottomEndPosition + offset);
            Gizmos.DrawSphere(bottomEndPosition + offset, 0.1f);
        }

        void Climb()
        {
            // Untrained: the duck thinks facing away from the vines, and only the first attempt
            // queues the popup half a second later; repeats just replay the think animation.
            if (SaveData.GetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
            {
                duckMovement.duckAnimation.Think(-transform.forward);
                if (!failedToClimb)
                {
                    failedToClimb = true;
                    Co.Wait(0.5f).Then(() => {
                        PopupManager.AddToQueue(new SingleButtonNoTitle() {
                            message = "You need to learn climbing before you can climb these vines!",
                            buttonLabel = "Okay",
                        });
                    });
                }
                return;
            }
            Debug.Log("duck rb pos y: " + duckMovement.rb.position.y);
            Debug.Log("vine pos y: " + transform.position.y);
            // Clearing the flag stops Update from calling Climb again on the next Select press.
            insideClimbTrigger = false;
            if (!climbing && duckMovement.state != OverworldDuckMovement.State.Disabled) {
                climbing = true;
                // Trigger colliders stay off for the whole climb so passing through the far end
                // does not set insideClimbTrigger; the final step turns them back on.
                this.bottom.GetComponent<Collider>().enabled = false;
                this.top.GetComponent<Collider>().enabled = false;
                duckMovement.ToggleMovement(false, false);
                Debug.Log("At bottom: " + atBottom);
                // All four choices read atBottom before the duck moves, so they agree: from below
                // the duck goes bottomPosition, topPosition, topEndPosition running in
                // climbDirection; from above the route and direction reverse.
                var startClimbPosition = atBottom ? bottomPosition : topPosition;
                var endClimbPosition = atBottom ? topPosition : bottomPosition;
                var endPosition = atBottom ? topEndPosition : bottomEndPosition;
                var runDirection = atBottom ? climbDirection : DuckAnimation.OppositeDirection(climbDirection);


                duckMovement.duckAnimation.Run(runDirection, () => true);
                duckMovement.duckAnimation.ForceLastAnimation();
                var startPosition = duckMovement.rb.position;
                // Half the vector to the start point; its magnitude, capped at 0.5, is the walk-in
                // time, so a duck 0.6 units away takes 0.3 s and one 3 units away takes 0.5 s.
                var moveToVineDelay = (startPosition - startClimbPosition) / 2;
                Co.Animate(Mathf.Min(moveToVineDelay.magnitude, 0.5f), f => {
                    duckMovement.rb.position = f.Lerp(startPosition, startClimbPosition);
                    duckMovement.duckAnimation.Run(runDirection);
                }, Co.Ease.Linear)
                .Then(() => {
                    duckMovement.duckAnimation.Climb(climbDirection);
                }).Animate(climbDuration, f => {
                    // Each frame the lerped point is pushed 0.6 units along the direction from
                    // that point toward the camera.
                    duckMovement.rb.position = f.Lerp(startClimbPosition, endClimbPosition)
                                                + CameraFinder.DirectionToCamera(f.Lerp(startClimbPosition, endClimbPosition)) * 0.6f;
                    duckMovement.duckAnimation.Climb(climbDirection);
                }, Co.Ease.Linear).Then(() => {
                    duckMovement.duckAnimation.Run(runDirection);
                }).Animate(0.5f, f => {
                    // The last step always takes 0.5 s, whatever the distance to the landing
                    // waypoint.
                    duckMovement.rb.position = f.Lerp(endClimbPosition, endPosition);
                }, Co.Ease.Linear).Then(() => {
                    // Only now is the duck released and the triggers re-armed, so another climb
                    // cannot start before this one lands.
                    duckMovement.ToggleMovement(true);
                    this.bottom.GetComponent<Collider>().enabled = true;
                    this.top.GetComponent<Collider>().enabled = true;
                    climbing = false;
                });
            }
        }
    }
}
