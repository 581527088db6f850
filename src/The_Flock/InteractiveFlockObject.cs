/*
 * Base for flock objects that one duck walks to and uses. It keeps the assigned duck and a
 * usability flag, and defers to the base builder logic while the object is a building site. Clicks
 * and AI requests both go through DuckInteractionSetup. That method rejects unusable objects,
 * assigns builders, or passes DuckInteract as the callback for moving a duck to the work
 * positions. DuckInteract does nothing here, so subclasses supply the behaviour. GetObjectState
 * and SetObjectState are save hooks that subclasses override.
 */
using System;
using UnityEngine;
using Mivoza;

namespace The_Flock
{
    public class InteractiveFlockObject : FlockObject
    {
        public DuckAI assignedDuck;
        /// <summary>
        /// Set true in Awake. canInteract also requires that the object is not picked up.
        /// </summary>
        protected bool isUsable;

        public override bool canInteract => isUsable && !isPickedUp;

        protected override void Awake()
        {
            base.Awake();

            isUsable = true;
        }


        /// <summary>
        /// AI use takes the same path as a directed click, with directed false by default.
        /// </summary>
        public override void AIDuckInteract(DuckAI duckAI, bool directed = false, int extraData = -1)
        {
            DuckInteractionSetup(duckAI, directed, extraData);
        }

        /// <summary>
        /// Returns -1 when no duck is assigned.
        /// </summary>
        public int GetAssignedDuckId() => assignedDuck ? assignedDuck.GetDuck().id : -1;
        /// <summary>
        /// During construction the duck goes to the base builder slot, and assignedDuck is left as
        /// it is.
        /// </summary>
        public override void SetAssignedDuck(DuckAI duckAI)
        {
            if (isBuildingSiteActive)
                base.SetAssignedDuck(duckAI);
            else
                assignedDuck = duckAI;
        }

        public bool IsMatchingDuck(DuckAI duckAI)
        {
            return assignedDuck == duckAI;
        }

        /// <summary>
        /// Base unassign runs during construction or while the site still has a builder.
        /// assignedDuck is cleared in every case.
        /// </summary>
        public override void UnAssignDuck()
        {
            if (isBuildingSiteActive || (buildingSite && buildingSite.buildingSiteDuck))
                base.UnAssignDuck();
            assignedDuck = null;
        }

        /// <summary>
        /// Empty hook passed as the movement callback in DuckInteractionSetup.
        /// </summary>
        protected virtual void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
        {
        }

        /// <summary>
        /// Asking about the duck already assigned returns false. Otherwise returns true whenever
        /// any duck is assigned.
        /// </summary>
        public override bool HasAssignedDuck(DuckAI duckAI = null)
        {
            if (isBuildingSiteActive)
                return base.HasAssignedDuck(duckAI);

            if (duckAI && assignedDuck == duckAI)
                return false;

            return assignedDuck;
        }

        /// <summary>
        /// Default saved state is 0 and the current game time. Overrides pack their own int and
        /// timestamp.
        /// </summary>
        public virtual ValueTuple<int, float> GetObjectState()
        {
            return new ValueTuple<int, float>(0, SaveData.profile.gameTime);
        }

        public virtual void SetObjectState(int value, float timeSinceLastOpen)
        {
        }


        /// <summary>
        /// Only acts in the Idle state. A building site opens the construction menu one unit above
        /// the object. Otherwise the menu shows Edit, plus Upgrade when IsUpgradable, and Edit
        /// opens one unit up.
        /// </summary>
        public override void Click()
        {
            if (TheFlockManager.instance.state != TheFlockManager.State.Idle)
                return;


            if (isBuildingSiteActive)
                OpenConstructionEditMenu(transform.position + Vector3.up);
            else
            {
                var openMenuOptions = new (string, Action)[]
                {
                    ("Edit", () => OpenEditMenu(transform.position + Vector3.up))
                };

                if (IsUpgradable())
                    openMenuOptions = new (string, Action)[]
                    {
                        ("Edit", () => OpenEditMenu(transform.position + Vector3.up)),
                        ("Upgrade", OpenUpgradeMenuItem)
                    };

                ContextMenu.Show(transform.position, name, openMenuOptions);
            }
        }

        // DIRECT DUCK CLICK

        public override void DirectDuckClick()
        {
            // if duck is currently using the object, make him stop using it
            if (assignedDuck)
            {
                // Any assigned duck is sent moving before the new direction is handled, whether or
                // not it is using the object.
                assignedDuck.movement.StartMoving(false);
            }

            if (isBuildingSiteActive)
            {
                base.DirectDuckClick();
            }
            else
                DuckInteractionSetup(TheFlockManager.instance.focussedDuck, true);
        }

        /// <summary>
        /// Unusable objects make the duck think a complaint and walk off, except
        /// InteractiveDecoration, which always proceeds. Building sites take the duck as a builder.
        /// Otherwise the duck moves to the work positions with DuckInteract as the callback,
        /// passing the same directed flag and extraData.
        /// </summary>
        protected virtual void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
        {
            // if non interactable but interactive decoration (cause sometimes animations dont count as interactive)
            if (!canInteract && !(this is InteractiveDecoration))
            {
                if (duckAI as TalkativeAIDuck is { } aiDuck)
                {
                    aiDuck.HaveThought(TalkativeAIDuck.ThoughtType.Cross,
                        "How can I interact with something like this?");
                }

                // Non-talkative ducks skip the thought but still walk away.
                duckAI.movement.StartMoving(true);
                return;
            }

            if (isBuildingSiteActive)
            {
                AssignDuckToConstruction(duckAI, directed);
            }
            else
                duckAI.movement.StartMoving(GetWorkPositions(), directed, (() => { DuckInteract(duckAI, directed, extraData); }), this, extraData);
        }

        /// <summary>
        /// During construction, returns the builder from the base instead of assignedDuck.
        /// </summary>
        public override DuckAI GetAssignedDuck()
        {
            return isBuildingSiteActive ? base.GetAssignedDuck() : assignedDuck;
        }

        public override void MouseEnter()
        {
            GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
        }

        public override void MouseExit()
        {
            GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
        }

        public bool IsAssignedDuckImportant()
        {
            if (!assignedDuck)
                return false;
            // If the task was direct clicked, the duck should be considered 'important'
            if (assignedDuck.taskManager.currentTask.wasDirected)
                return true;

            return false;
        }
    }
}
