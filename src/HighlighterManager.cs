/*
 * Holds the scene's highlighter references and re-validates them by ID on request. It also builds
 * renderer lists from objects marked with HighlighterFinder.
 */
using Highlighters;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HighlighterManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null before that runs, and if several instances exist the last
    /// one to wake replaces the others.
    /// </summary>
    public static HighlighterManager instance;
    public Highlighter plankHighlighter;
    public Highlighter bridgeBlocks;
    public Highlighter fans;

    void Awake()
    {
        instance = this;
    }

    public void RefreshPlanks()
    {
        Highlighter.HighlighterValidate(plankHighlighter.ID);
    }

    public void RefreshBridgeBlocks()
    {
        Highlighter.HighlighterValidate(bridgeBlocks.ID);
    }

    public void RefreshFans()
    {
        Highlighter.HighlighterValidate(fans.ID);
    }

    /// <summary>
    /// Re-validates the planks, bridge blocks and fans highlighters, in that order.
    /// </summary>
    public void RefreshAll()
    {
        RefreshPlanks();
        RefreshBridgeBlocks();
        RefreshFans();
    }

    public static List<HighlighterRenderer> FindRenderers(GameObject objectToSearch)
    {
        // Unity's default GetComponentsInChildren covers the object itself and its active
        // descendants. Each marker's sibling Renderer is wrapped with the argument 1, and markers
        // on inactive children are skipped.
        return objectToSearch.GetComponentsInChildren<HighlighterFinder>().Select(x => new HighlighterRenderer(x.GetComponent<Renderer>(), 1)).ToList();
    }
}
