/*
 * Lets the player cross a rope between a start and an end object. Clicking the rope, or pressing
 * Select inside either end trigger, calls WalkTightrope, which runs the duck onto the near end and
 * sets balancing so that Update pushes the rigidbody toward the far end every frame. A second
 * chain waits for the midpoint, where the duck pauses nervously for a second. If falling is
 * allowed and the balancing trainer is not found, the duck then drops to fallTarget. Otherwise the
 * first chain ends the crossing near the destination and moves the duck to the nav mesh point
 * beyond it.
 */
namespace Overworld
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.AI;
    using Mivoza;
    using static Mivoza.Co;
    using static Mivoza.ExtensionMethods;

    public class Tightrope : MonoBehaviour
    {
        public GameObject start;
        public GameObject end;
        public Transform fallTarget;
        public bool canFall;

        List<Transform> colliderTransforms;
        List<DrawHighlight> highlighters;
        bool insideTrigger;
        bool paused;
        bool balancing;
        /// <summary>
        /// Lifts the rigidbody 0.57 above a ground point, the same lift used by ShoeCheckBarrier.
        /// </summary>
        Vector3 playerPositionOffset = new Vector3(0, 0.57f, 0);

        OverworldDuckMovement duckMovement => OverworldDuckMovement.instance;
        /// <summary>
        /// Compares the duck's x with the midpoint: left of it counts as starting at start. It is
        /// re-read on every use, so its value flips once the duck passes the middle.
        /// </summary>
        bool startAtBeginning => duckMovement.rb.position.x < midpoint.x;
        Vector3 midpoint => (start.transform.position + end.transform.position) / 2;
        /// <summary>
        /// Set by WalkTightrope to the far end plus the lift; Update reads it every frame while
        /// balancing.
        /// </summary>
        Vector3 destination;

        bool hovered;

        void Awake()
        {
            var collider = GetComponent<Rigidbody>();
            collider.OnMouseEnter(() =>
            {
                if(OverworldNpcManager.instance.dialogueInProgress) return;
                hovered = true;
            }, LayerExtensions.GetLayerMask("NPC"));
            collider.OnMouseExit(() => hovered = false, LayerExtensions.GetLayerMask("NPC"));
            collider.OnMouseUpAsAButton(() =>
            {
                if(OverworldNpcManager.instance.dialogueInProgress) return;
                // Walks the duck to the nearer end and offers a Cross action there.
                var closestTighropeSide = startAtBeginning ? start.transform : end.transform;
                OverworldDuckMovement.instance.SetDestination(closestTighropeSide.position);
                ContextMenu.Show(closestTighropeSide.position, "Tightrope", ("Cross", WalkTightrope));
            }, LayerExtensions.GetLayerMask("NPC"));

            colliderTransforms = GetComponentsInChildren<Collider>().Select(coll => coll.transform).ToList();
            highlighters = GetComponentsInChildren<DrawHighlight>().ToList();

            paused = false;
            balancing = false;

            start.OnTriggerEnter(other =>
            {
                if(!other.gameObject.CompareTag("Player")) return;
                insideTrigger = true;
                GraphicsCache.GetAltSkillIcon(Duck.Skill.Balancing, texture => OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideTrigger, false));
            });

            end.OnTriggerEnter(other =>
            {
                if(!other.gameObject.CompareTag("Player")) return;
                insideTrigger = true;
                GraphicsCache.GetAltSkillIcon(Duck.Skill.Balancing, texture => OverworldHUD.instance.ShowOverheadIcon(texture, () => !insideTrigger, false));
            });

            start.OnTriggerExit(other => { if(other.gameObject.CompareTag("Player")) insideTrigger = false; });
            end.OnTriggerExit(other => { if(other.gameObject.CompareTag("Player")) insideTrigger = false; });
        }

        void Update()
        {
            if(!balancing && insideTrigger && GameInputManager.GetKeyDown(GameInputManager.Control.Select)) { WalkTightrope(); }

            // The rope is highlighted only when the player is near or hovering and not already
            // crossing.
            foreach(DrawHighlight h in highlighters)
                if((insideTrigger || hovered) && !balancing)
                    h.WhiteHighlight();
                else
                    h.RemoveWhiteHighlight();

            if(!balancing)
                return;

            // Unpaused, each second moves 0.3 of the vector from the midpoint to the far end: on a
            // 10-unit rope that is 5 × 0.3 = 1.5 units per second. Paused, the duck drifts 0.05 ×
            // 3 = 0.15 units per second in +x or −x, depending on which side of the midpoint it is
            // on.
            duckMovement.rb.position += paused ?
                Vector3.right * ((startAtBeginning ? 0.05f : -0.05f) * 3 * Time.deltaTime) :
                (destination - playerPositionOffset - midpoint) * (0.3f * Time.deltaTime);
        }

        public void OnDrawGizmos()
        {
            // fallTarget is only drawn when falling is enabled.
            if(canFall) { Gizmos.DrawSphere(fallTarget.position, 0.1f); }
        }

        void WalkTightrope()
        {
            insideTrigger = false;


            // The near end is where the duck starts, and the opposite end is the destination.
            Vector3 sourcePos = startAtBeginning ? start.transform.position : end.transform.position;
            GameObject destinationObj = startAtBeginning ? end : start;
            destination = destinationObj.transform.position + playerPositionOffset;

            // Searches up to 5 units from the far end for a nav mesh point; lifted, that point is
            // where the duck lands after crossing.
            NavMesh.SamplePosition(destination, out var hit, 5f, NavMesh.AllAreas);
            Vector3 otherSide = hit.position + playerPositionOffset;

            Collider startCollider = start.GetComponent<Collider>();
            Collider endCollider = end.GetComponent<Collider>();
            // The end triggers are off during the crossing so walking through them does not set
            // insideTrigger; whichever chain finishes turns them back on.
            startCollider.enabled = false;
            endCollider.enabled = false;

            duckMovement.ToggleMovement(false, true);
            Vector3 duckStartPosition = duckMovement.rb.position;

            // Computed once, so both chains use the trainer status from the moment the crossing
            // starts.
            var cannotBalance = SaveData.GetCharacterStatus(SaveData.OverworldCharacter.BalancingTrainer) == SaveData.OverworldCharacterStatus.NotFound;
            Mivoza.Co.Wait(0.15f).Then(() =>
            {
                duckMovement.duckAnimation.Run(sourcePos - duckStartPosition, DuckAnimation.IdleType.Breathe);
            })
             .Animate(0.3f, f => duckMovement.rb.position = Lerp(f, duckStartPosition, sourcePos + playerPositionOffset), Mivoza.Co.Ease.Linear)
            .Then(() =>
            {
                // Update takes over movement from here; the wait that follows ends within 1 unit
                // of the destination or when the movement state becomes Running.
                balancing = true;
                duckMovement.duckAnimation.Balance(destination - (sourcePos + playerPositionOffset));
            }).WaitUntil(() => Vector3.Distance(duckMovement.rb.position, destination) < 1f || duckMovement.state == OverworldDuckMovement.State.Running).
            Then(() => { Debug.Log("Stop balancing 1"); balancing = false; })
            .Animate(0.3f, f =>
            {
                // Skipped when a fall is due, leaving the duck where the fall chain puts it.
                if(!(cannotBalance && canFall))
                    duckMovement.rb.position = Lerp(f, destination, otherSide + playerPositionOffset);
            }, Mivoza.Co.Ease.Linear)
            .Then(() =>
            {
                duckMovement.ToggleMovement(true, true);
                startCollider.enabled = true;
                endCollider.enabled = true;
            });

            // A second chain runs alongside the first and fires once the duck is within 1 unit of
            // the midpoint.
            WaitUntil(() => Vector3.Distance(duckMovement.rb.position, midpoint) < 1f).
            Then(() =>
            {
                // paused switches Update to the slow drift for the one-second wait.
                paused = true;
                duckMovement.duckAnimation.speed = 3f;
                duckMovement.duckAnimation.avatar.Nervous(1);
            })
            .Wait(1)
            .Then(() =>
            {
                duckMovement.duckAnimation.speed = 1f;
                paused = false;
            })
            .If(() => cannotBalance && canFall)
            .Then(() =>
            {
                // Reached only when the duck cannot balance and falling is allowed; the fall faces
                // the side of the midpoint the duck is on at that moment.
                startCollider.enabled = true;
                endCollider.enabled = true;
                duckMovement.duckAnimation.Fall(startAtBeginning ? DuckAnimation.RIGHT : DuckAnimation.LEFT);
            })
            .Wait(0.2f)
            .AnimateFixed(0.5f, f => duckMovement.rb.position = playerPositionOffset + Lerp(f, midpoint, fallTarget.position), Mivoza.Co.Ease.In)
            .DoForDuration(0.5f, () => duckMovement.rb.position = fallTarget.position)
            .Then(() =>
            {
                // Clearing balancing stops Update's push once the duck has dropped for 0.5 s from
                // the midpoint to fallTarget and been held there another 0.5 s.
                balancing = false;
                duckMovement.ToggleMovement(true, true);
            });
        }
    }
}
