/*
 * Base class for flock interactables that a DuckAI can use. Every virtual member is a no-op or a
 * neutral default: it can always be interacted with, has no assigned duck, reports the Other need
 * and takes zero construction time. Subclasses override only what they support.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class AIDuckInteractable : FlockInteractable
{
    public TalkativeAIDuck.ThoughtType thoughtType;
    public bool hasThoughtType;
    
    public virtual bool canInteract => true;

    public virtual void AIDuckInteract(DuckAI duckAI, bool directed = false, int extraData = -1)
    {
    }

    public virtual void SetReturnObject(AIDuckInteractable aiDuckInteractable, DuckAI duckAI)
    {
    }

    public virtual bool HasAssignedDuck(DuckAI duckAI = null)
    {
        return false;
    }

    public virtual DuckAI GetAssignedDuck()
    {
        return null;
    }
    
    public virtual FlockNeed GetFlockNeed()
    {
        return FlockNeed.Other;
    }

    public virtual void UnAssignDuck()
    {
    }

    public virtual void SetAssignedDuck(DuckAI duckAI)
    {
    }

    public virtual float GetConstructionTime()
    {
        return 0;
    }
}
