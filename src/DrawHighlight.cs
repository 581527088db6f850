/*
 * Registers this object's renderers with GlobalHighlighter so they are drawn with a chosen
 * highlight type, colour, id and thickness. Renderers are gathered once in Awake. OnEnable
 * subscribes and OnDisable unsubscribes unless manualChange is set, in which case callers drive
 * Subscribe and ChangeId themselves. ChangeId re-registers under a new id. WhiteHighlight moves to
 * id -1 with a white highlight at double thickness, and RemoveWhiteHighlight restores the earlier
 * id.
 */
using System;
using System.Linq;
using Highlighters_URP;
using UnityEngine;

public class DrawHighlight : MonoBehaviour
{
    public bool includeChildRenderers = true;
    public bool useCustomColour = false;
    [ColorUsage(false, true)] public Color customColour;
    [ColorUsage(false, true)] public Color preview;
    public GlobalHighlighter.Colour colour = GlobalHighlighter.Colour.Red;
    public GlobalHighlighter.Type type = GlobalHighlighter.Type.FullOverlay;
    public bool includeInvisible;
    public bool drawSeperately;
    public bool subscribeOnEnable = true;
    public int id;

    [Range(0, 0.2f)] public float thickness = 0.03f;

    public bool manualChange;

    public bool overrideThickness;

    public bool refreshHighlightersOnBecameVisible = false;

    private Renderer[] renderers = new Renderer[0];

    private GlobalHighlighter.LoadedHighlighter loadedHighlighter;

    bool ShowGlowWarning()
    {
        return type == GlobalHighlighter.Type.OuterGlow;
    }
    bool ShowRendererWarning()
    {
        return !GetComponent<Renderer>()&& !includeChildRenderers;
    }
    
    private void ResetId()
    {
        if (!drawSeperately)
        {
            id = 0;
        }
    }
    private void UpdatePreview()
    {
        preview = GlobalHighlighter.colours.First(c => c.Item1 == colour).Item2;
    }

    private void Awake()
    {
        if (includeChildRenderers)
        {
            renderers = GetComponentsInChildren<Renderer>(includeInvisible);
        }
        else
        {
            // The array holds this object's own Renderer, which may be null when the object has
            // none; ShowRendererWarning checks for that case.
            renderers = new[]
            {
                GetComponent<Renderer>()
            };
        }

        // FlockObject-layer objects without CastleStairs skip subscribing on enable and need an
        // explicit Subscribe call.
        if (gameObject.layer == LayerMask.NameToLayer("FlockObject") && !gameObject.GetComponent<CastleStairs>())
        {
            subscribeOnEnable = false;
        }
    }

    Color GetColour(GlobalHighlighter.Colour colour)
    {
        if (useCustomColour) return customColour;
        
        return GlobalHighlighter.colours.First(c => c.Item1 == colour).Item2;
    }

    void OnEnable()
    {
        if (manualChange || !subscribeOnEnable)
            return;

        Subscribe();
    }

    bool subscribed;

    public void Subscribe(bool overrideThickness, float thickness, Color color)
    {
        subscribed = true;

        loadedHighlighter =
            GlobalHighlighter.SubscribeRenderers(renderers, type, id, overrideThickness, thickness, color);

        GlobalHighlighter.instance.ResetHighlighter(loadedHighlighter.highlighter);

        // Negative ids, such as the -1 used by WhiteHighlight, get priority 100.
        if (loadedHighlighter.id < 0)
        {
            loadedHighlighter.highlighter.priority = 100;
        }
    }
    
    public void Subscribe()
    {
        Subscribe(overrideThickness, thickness,GetColour(colour));
    }

    void OnDisable()
    {
        // With manualChange set, the renderers stay registered after disable.
        if (manualChange || !subscribed)
            return;

        Unsubscribe();
    }

    void Unsubscribe()
    {
        subscribed = false;
        GlobalHighlighter.UnsubscribeRenderers(renderers, type, id);
    }

    public void ChangeId(int newId)
    {
        ChangeId(newId, overrideThickness, thickness, GetColour(colour));
    }

    public void ChangeId(int newId, bool overrideThickness, float thickness, Color color)
    {
        // Unsubscribes under the old id before replacing it, since unsubscribing is keyed by type
        // and id.
        Unsubscribe();

        id = newId;
        Subscribe(overrideThickness, thickness, color);
    }


    void OnBecameVisible()
    {
        if (!enabled) return;

        // loadedHighlighter is only set by Subscribe, so it is null if this object becomes visible
        // before any subscribe.
        if (loadedHighlighter == null)
        {
            Debug.Log("Error finding highlighter for " + gameObject.name, gameObject);
            return;
        }

        var m = HighlightsManagerURP.instance;
        var h = loadedHighlighter.highlighter;

        m.UpdateRenderers(h);

        if (refreshHighlightersOnBecameVisible)
        {
            print("Chest just because visible. Resetting highlighters");
            GlobalHighlighter.instance.ResetHighlighter(loadedHighlighter.highlighter);
        }
    }

    public void RefreshHighlighter()
    {
        GlobalHighlighter.instance.ResetHighlighter(loadedHighlighter.highlighter);
    }

    public bool whiteHighlighting { get; private set; }

    int oldId;

    public void WhiteHighlight()
    {
        // Repeat calls return early, so oldId keeps the id from before the first call. For
        // example, id 3 becomes -1 with oldId 3, and a second call leaves oldId at 3.
        if (whiteHighlighting)
            return;

        whiteHighlighting = true;

        oldId = id;

        ChangeId(
            -1,
            true,
            thickness * 2,
            Color.white
        );
    }

    public void RemoveWhiteHighlight()
    {
        if(!whiteHighlighting)
            return;
        
        whiteHighlighting = false;

        // The earlier id is restored only while the id is still negative; if ChangeId has moved it
        // elsewhere in the meantime, that id is kept.
        if (id < 0)
        {
            ChangeId(
                oldId,
                overrideThickness,
                thickness,
                GetColour(colour)
            );
        }
    }
}
