/*
 * Lets the player hop across stepping stones between two end triggers. Awake raycasts down from
 * the first child transforms to build four ground points and wires the first two child rigidbodies
 * as end triggers that show a jump icon. Jump is reached by the Select key inside a trigger or
 * from the click menu. It either makes the duck think, when the jumping trainer is not found, or
 * schedules one timed hop per path segment, reversing the path when the duck is right of the third
 * point. The end triggers stay disabled until all hops are done.
 */
namespace Overworld
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Mivoza;
    using static Mivoza.Co;

    public class SteppingStones : MonoBehaviour
    {
        public bool flattenY;

        /// <summary>
        /// Four ground points in child order; Jump copies them before reversing, so this stored
        /// order never changes.
        /// </summary>
        List<Vector3> path;
        List<Transform> stones;
        bool pathReversed;
        bool insideTrigger;
        List<DrawHighlight> highlighters;
        bool thoughtIconActive;

        /// <summary>
        /// One hop takes 0.2 prep + 0.5 jump + 0.1 landing wait = 0.8 seconds, the stepDuration
        /// used to stagger hops.
        /// </summary>
        const float jumpDuration = 0.5f;
        const float prepDuration = 0.2f;
        const float waitDuration = 0.1f;

        bool hovered;
        bool failedToJump;
        bool atBottom;

        OverworldDuckMovement duckMovement => OverworldDuckMovement.instance;
        float stepDuration => jumpDuration + prepDuration + waitDuration;

        void OnMouseEnter() => hovered = true;
        void OnMouseExit() => hovered = false;
        void OnMouseUpAsButton()
        {
            // Clicks are ignored during dialogue or while a popup shows.
            if(failedToJump || OverworldNpcManager.instance.dialogueInProgress || PopupManager.popupShowing)
                return;

            ContextMenu.Show(transform.position, "Stepping Stones", ("Jump", Jump));
            ContextMenuBase.instance.followWorldPosition = false;
        }

        void Awake()
        {
            highlighters = GetComponentsInChildren<DrawHighlight>().ToList();
            pathReversed = false;


            // Relies on child order: the first two rigidbodies found are the end triggers, index 0
            // the forward side and index 1 the reversed side.
            Rigidbody rb0 = GetComponentsInChildren<Rigidbody>()[0];
            Rigidbody rb1 = GetComponentsInChildren<Rigidbody>()[1];

            rb0.OnTriggerEnter(other =>
            {
                if(other.gameObject.CompareTag("Player"))
                {
                    pathReversed = false;
                    insideTrigger = true;
                    // The icon hides itself once insideTrigger goes false; the last argument is
                    // whether the jumping trainer is still not found.
                    GraphicsCache.GetAltSkillIcon(Duck.Skill.Jumping, texture => 
                        OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideTrigger, 
                        SaveData.GetCharacterStatus(SaveData.OverworldCharacter.JumpingTrainer) == SaveData.OverworldCharacterStatus.NotFound));
                }
            });

            rb1.OnTriggerEnter(other =>
            {
                if(other.gameObject.CompareTag("Player"))
                {
                    pathReversed = true;
                    insideTrigger = true;
                    GraphicsCache.GetAltSkillIcon(Duck.Skill.Jumping, texture =>
                        OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideTrigger,
                        SaveData.GetCharacterStatus(SaveData.OverworldCharacter.JumpingTrainer) == SaveData.OverworldCharacterStatus.NotFound));
                }
            });

            rb0.OnTriggerExit(other =>
            {
                if(other.gameObject.CompareTag("Player"))
                {
                    insideTrigger = false;
                }
            });

            rb1.OnTriggerExit(other =>
            {
                if(other.gameObject.CompareTag("Player"))
                {
                    insideTrigger = false;
                }
            });

            stones = GetComponentsInChildren<Collider>().Skip(1).Take(3).Select(collider => collider.transform).ToList();
            path = GetComponentsInChildren<Transform>().Take(5).Select(t =>
            {
                // Casts straight down from 5 units above each transform over 10 units, then lifts
                // the hit point by 0.6 so the duck stands on the stone.
                Physics.Raycast(t.position + (Vector3.up * 5f), Vector3.down, out var hit, 10f, 8);
                return hit.point + (Vector3.up * 0.6f);
            }).ToList();

            // remove parent transform
            path.RemoveAt(0);
        }

        void Update()
        {
            if(insideTrigger && GameInputManager.GetKeyDown(GameInputManager.Control.Select)) { Jump(); }

            foreach(DrawHighlight h in highlighters)
            {
                // Highlights while the player is in a trigger or hovering; the colour check avoids
                // reapplying white every frame.
                if((insideTrigger || hovered) && h.colour != GlobalHighlighter.Colour.White)
                    h.WhiteHighlight();
                else if(!insideTrigger && !hovered)
                    h.RemoveWhiteHighlight();
            }
        }

        void Jump()
        {
            insideTrigger = false;

            // Without the jumping trainer found, the duck only plays a think animation toward the
            // path and no hop happens.
            if(SaveData.GetCharacterStatus(SaveData.OverworldCharacter.JumpingTrainer) == SaveData.OverworldCharacterStatus.NotFound)
            {
                OverworldDuckMovement.instance.duckAnimation.Think(pathReversed ? DuckAnimation.LEFT : DuckAnimation.RIGHT);
                return;
            }

            // plays through the stepping stones

            // make a copy of the path so we don't modify it
            var jumpPath = new List<Vector3>();
            jumpPath.AddRange(path);

            // The side is recomputed from the duck's x at jump time, overriding what the triggers
            // set: right of the third point means the path is hopped backwards, facing left.
            pathReversed = OverworldDuckMovement.instance.rb.position.x > path[2].x;
            var direction = pathReversed ? DuckAnimation.LEFT : DuckAnimation.Direction.NorthEast;
            if(pathReversed)
                jumpPath.Reverse();

            duckMovement.ToggleMovement(false, true);
            Vector3 duckStartPos = duckMovement.rb.position;

            // Starts at 1 so each call hops from point i-1 to i; four points give three hops,
            // scheduled at 0, 0.8 and 1.6 seconds.
            for(int i = 1; i < jumpPath.Count; i++) AnimateStep(i, jumpPath, duckStartPos, direction);

            insideTrigger = false;

            ((Component)GetComponentsInChildren<Rigidbody>()[0]).GetComponent<Collider>().enabled = false;
            ((Component)GetComponentsInChildren<Rigidbody>()[1]).GetComponent<Collider>().enabled = false;

            // Example: four points give 3 × 0.8 = 2.4 seconds, after which the end triggers come
            // back on and, five frames later, movement is restored.
            float finishTime = (jumpPath.Count - 1) * stepDuration;
            Mivoza.Co.Wait(finishTime).Then(() =>
            {
                ((Component)GetComponentsInChildren<Rigidbody>()[0]).GetComponent<Collider>().enabled = true;
                ((Component)GetComponentsInChildren<Rigidbody>()[1]).GetComponent<Collider>().enabled = true;
            })
            .WaitForFrames(5)
            .Then(() => duckMovement.ToggleMovement(true, true));
        }

        void AnimateStep(int i, List<Vector3> jumpPath, Vector3 duckStartPos, DuckAnimation.Direction direction)
        {
            // make adjustments to path coordinates based on source and target indices
            Vector3 sourcePos = jumpPath[i - 1];
            // flattenY keeps every hop at the duck's starting height instead of the stone heights.
            if(flattenY)
                sourcePos += Vector3.up * (duckStartPos.y - sourcePos.y);

            Vector3 destinationPos = jumpPath[i];
            if(flattenY)
                destinationPos += Vector3.up * (duckStartPos.y - destinationPos.y);

            // Each hop waits (i-1) steps, so hops run one after another even though all are
            // scheduled at once.
            Co.Wait((i - 1) * stepDuration).Then(() =>
            {
                duckMovement.duckAnimation.speed = 5;
                duckMovement.duckAnimation.JumpPrep(direction, true);
            }).Wait(prepDuration).Then(() =>
            {
                duckMovement.duckAnimation.speed = 2;
                duckMovement.duckAnimation.Jump(direction, true, true);
            })
            .Animate(jumpDuration, f =>
            {
                // The arc height 1 - (2f-1)² is 0 at f = 0 and f = 1 and peaks at 1 when f = 0.5,
                // added on top of the straight line between stones.
                Vector3 adjustDestination = ExtensionMethods.Lerp(f, sourcePos, destinationPos) + Vector3.up * (1 - (((2 * f) - 1) * ((2 * f) - 1)));
                duckMovement.rb.position = adjustDestination;
            }, Co.Ease.InOut)
            .Then(() =>
            {
                duckMovement.duckAnimation.Land(direction);
            })
            .Wait(waitDuration)
            .Then(() =>
            {
                // Movement is restored after the last hop here, in addition to the timer in Jump.
                if(i == jumpPath.Count - 1) duckMovement.ToggleMovement(true, true);
            });
        }

        public void OnDrawGizmos()
        {
            // path is built in Awake, so nothing is drawn in edit mode before play.
            if(path == null || !path.Any()) return;
            Gizmos.color = Color.magenta;
            foreach(Vector3 v in path)
                Gizmos.DrawSphere(v, 0.5f);
        }
    }
}
