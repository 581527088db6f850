/*
 * Building that can remember, for each duck, another interactable the duck should go back to. When
 * a duck is set up here, it walks to the work positions, and on arrival it is either handed to
 * that remembered object or given work by FindSomethingToDo. Subclasses override
 * FindSomethingToDo, and here it always returns false.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class ItemStorageBuilding : InteractiveFlockObject
{
    /// <summary>
    /// Holds at most one return object per duck, and the entry is removed when it is used.
    /// </summary>
    internal Dictionary<DuckAI, AIDuckInteractable> returnObjects;
    protected override void Awake()
    {
        base.Awake();
        returnObjects = new Dictionary<DuckAI, AIDuckInteractable>();
    }

    public override void SetReturnObject(AIDuckInteractable aiDuckInteractable, DuckAI duckAI)
    {
        Debug.Log("Set return object");
        // Dictionary.Add throws if the duck already has an entry, so the earlier entry must be
        // used up first.
        returnObjects.Add(duckAI, aiDuckInteractable);
    }

    protected override void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
    {
        if(isBuildingSiteActive)
        {
            AssignDuckToConstruction(duckAI, directed);
            return;
        }
        // The duck's movement target is its remembered return object if it has one, otherwise this
        // building.
        duckAI.movement.StartMoving(GetWorkPositions(), directed,  () =>
        {
            DuckInteract(duckAI, directed, extraData);
        }, returnObjects.ContainsKey(duckAI) == false ? this : returnObjects[duckAI], extraData);
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        if (returnObjects.ContainsKey(duckAI))
        {
            // The entry is removed before the return object's interaction starts.
            var ret = returnObjects[duckAI];
            returnObjects.Remove(duckAI);
            ret.AIDuckInteract(duckAI, directed);
            return;
        }
        // A search for work happens only when no extraData was given. If nothing is found, the
        // duck starts moving again.
        if (extraData == -1 && FindSomethingToDo(duckAI, directed, extraData) == false)
        {
            duckAI.movement.StartMoving(false);
        }
    }

    protected virtual bool FindSomethingToDo(DuckAI duckAI, bool directed, int extraData = -1, bool kickOffDuck = false)
    {
        return false;
    }
}
