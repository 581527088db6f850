/*
 * Decoration that a duck can interact with only while its building site is active and it is not
 * picked up. About every 30 seconds it makes one nearby talkative duck have an amazed thought
 * about it. Hovering the mouse turns on a white highlight on every DrawHighlight in its children.
 */
using System.Linq;
using UnityEngine;
using Mivoza;
public class InteractiveDecoration : Decoration
{
    /// <summary>
    /// Counts up every frame and resets only when a thought is actually given, so after 30 seconds
    /// the check runs each frame until a duck qualifies.
    /// </summary>
    float thoughtTimer = 0;
    const float thoughtTimeMax = 30;
    const float range = 2;

    public override bool canInteract => isBuildingSiteActive && isPickedUp == false;

    void Update()
    {
        thoughtTimer += Time.deltaTime;
        if (thoughtTimer < thoughtTimeMax)
        {
            return;
        }

        // Only talkative ducks within 2 world units of the decoration are considered.
        var talkativeAIDucks = TheFlockManager.instance.duckAIs.OfType<TalkativeAIDuck>().Where(d => Vector3.Distance(d.GetTransform().position, transform.position) <= range).ToList();
        if (talkativeAIDucks.Count == 0)
        {
            return;
        }

        // Close ducks that cannot take a decoration boost are dropped, and the timer keeps
        // running.
        talkativeAIDucks = talkativeAIDucks.Where(x => x.CanHaveDecorationBoost()).ToList();
        if (talkativeAIDucks.Count == 0)
        {
            return;
        }

        thoughtTimer = 0;

        // With a single candidate it is picked directly, and with several one is chosen at random.
        if (talkativeAIDucks.Count == 1)
        {
            talkativeAIDucks[0].HaveThought(TalkativeAIDuck.ThoughtType.Amazed, "Wow " + name + " is a beautiful decoration");
        }
        else
        {
            talkativeAIDucks.Random().HaveThought(TalkativeAIDuck.ThoughtType.Amazed, "Wow " + name + " is a beautiful decoration");
        }
    }

    void OnDrawGizmos()
    {
    }

    public override void MouseEnter()
    {
        foreach (DrawHighlight d in GetComponentsInChildren<DrawHighlight>())
        {
            d.WhiteHighlight();
        }
    }

    public override void MouseExit()
    {
        foreach (DrawHighlight d in GetComponentsInChildren<DrawHighlight>())
        {
            d.RemoveWhiteHighlight();
        }
    }
}
