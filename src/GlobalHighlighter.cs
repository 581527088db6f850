/*
 * Keeps one shared set of outline highlighters, each keyed by a highlight type and an integer id,
 * on a single GameObject that is created when first needed. Preload builds and configures a
 * Highlighter component, and SubscribeRenderers or UnsubscribeRenderers change its renderer list.
 * Changes are not applied at once: UpdateRenderer schedules a Setup one frame later and records
 * the highlighter in a per-frame list, so it is scheduled at most once per frame; LateUpdate
 * clears that list. ResetHighlighter queues components that LateUpdate sets up before a single
 * global reset.
 */
using Highlighters;
using Highlighters_URP;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

public class GlobalHighlighter : MonoBehaviour
{
    private static GlobalHighlighter _instance;
    public static GlobalHighlighter instance
    {
        get
        {
            // A destroyed instance also fails Unity's object test, so a new GameObject and
            // component are created in its place.
            if (!_instance)
            {
                _instance = new GameObject("Global Highlighter").AddComponent<GlobalHighlighter>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Every highlighter created by Preload, one per type and id pair; lookups scan this list in
    /// order.
    /// </summary>
    public List<LoadedHighlighter> loadedHighlighters = new List<LoadedHighlighter>();
    /// <summary>
    /// Components queued by ResetHighlighter, set up and then cleared in LateUpdate.
    /// </summary>
    List<Highlighter> highlightersToReset = new List<Highlighter>();

    public static (Colour id, Color colour)[] colours = new (Colour id, Color colour)[]
{
        (Colour.Blue, new Color(0.07f, 0.07f, 0.15f)),
        (Colour.Red, new Color(0.13f, 0.05f, 0.05f)),
        (Colour.Yellow, new Color(0.15f, 0.1f, 0.02f)),
        (Colour.Purple, new Color(0.29f, 0.048f, 0.25f)),
        (Colour.Green, new Color(0.01f, 0.23f, 0.02f)),
        (Colour.CrystalLilac, new Color(0.7f, 0.53f, 0.93f)),
        (Colour.White, new Color(1f, 1f, 1f)),
        (Colour.LightBlue, new Color(0.47f, 0.91f, 0.83f)),
        (Colour.DarkGreen, new Color(0.02f, 0.11f, 0.02f)),
        (Colour.PinetreeBrown, new Color(0.101f, 0.015f, 0.007f)),
        (Colour.DarkestGrey, new Color(0.05f, 0.05f, 0.05f)),
        (Colour.DarkPurple, new Color(0.14f, 0.024f, 0.12f)),
        (Colour.SandCastleYellow, new Color(0.3f, 0.12f, 0.06f, 1f)),
        (Colour.GoldMember, new Color(1.3f, 0.24f, 0f, 1f)),
        (Colour.DarkRed, new Color(0.065f, 0.025f, 0.025f)),
        (Colour.PumpkinOrange, new Color(0.55f, 0.048f, 0.012f)),
        (Colour.SnowdropBlue, new Color(0.18f, 0.59f, 0.63f)),
        (Colour.VolcanoPurple, new Color(0.04f, 0.032f, 0.06f)),
        (Colour.LovePink, new Color(0.4f, 0.07f, 0.37f)),
        (Colour.DangerRed, new Color(0.25f, 0f, 0.004f)),
        (Colour.Teal, new Color(0.1f, 0.15f, 0.18f)),
        (Colour.CloudCityBlue, new Color(0.0f, 0.324f, 0.425f)),
};

    /// <summary>
    /// Highlighters already scheduled for a deferred setup this frame; cleared at the start of each
    /// LateUpdate so later frames can schedule them again.
    /// </summary>
    static List<LoadedHighlighter> highlightersToBeUpdated = new List<LoadedHighlighter>();

    public class LoadedHighlighter
    {
        public int id;
        public Highlighter highlighter;
        public Type type;
        public Colour colour;

        // Each renderer added here can have its own outline colour and thickness override
        public void AddRenderers(Renderer[] renderers, bool overrideThickness, float thickness, Color colour)
        {
            // The predicate uses Unity's object test, so null or destroyed renderers are skipped.
            foreach (Renderer renderer in renderers.Where(r => r))
            {
                // The material count is passed in, and this renderer's thickness override and
                // colour are stored with it.
                HighlighterRenderer newHighlighterRenderer = new HighlighterRenderer(renderer, renderer.sharedMaterials.Length)
                {
                    overrideMeshThickness = overrideThickness,
                    meshThickness = thickness,
                    colour = colour
                };
                highlighter.Renderers.Add(newHighlighterRenderer);
            }
        }

        public void RemoveRenderers(Renderer[] renderers)
        {
            // Rebuilds the list without any entry whose renderer appears in the given array;
            // renderers not already in the list are ignored.
            highlighter.Renderers = highlighter.Renderers.Where(r => !renderers.Contains(r.renderer)).ToList();
        }
    }

    public enum Colour
    {
        Blue,
        Red,
        Yellow,
        Purple,
        Green,
        DarkGreen,
        CrystalLilac,
        White,
        LightBlue,
        PinetreeBrown,
        DarkestGrey,
        DarkPurple,
        SandCastleYellow,
        GoldMember,
        DarkRed,
        PumpkinOrange,
        SnowdropBlue,
        VolcanoPurple,
        LovePink,
        DangerRed,
        Teal,
        CloudCityBlue,
    }



    public enum Type
    {
        Mesh,
        OuterGlow,
        FullOverlay
    }

    /// <summary>Create a global highlighter for use later. Does nothing if one with this type and id already exists.</summary>
    public static void Preload(Type highlighterType, int id = 0)
    {
        // A repeated request for the same type and id returns here without creating anything.
        if (instance.loadedHighlighters.Any(h => h.type == highlighterType && h.id == id))
        {
            return;
        }

        // Each highlighter is a separate component on the singleton's GameObject.
        Highlighter highlighter = instance.gameObject.AddComponent<Highlighter>();
        highlighter.Settings.DepthMask = DepthMask.OutlineAndBody;
        // Mesh gets only an outline thickness; OuterGlow and FullOverlay both take the else branch
        // and share the same glow and blur settings.
        if (highlighterType == Type.Mesh)
        {
            highlighter.Settings.MeshOutlineThickness = 0.035f;
        }
        else
        {
            highlighter.Settings.UseOuterGlow = true;
            highlighter.Settings.BoxBlurSize = 0.01f;
            highlighter.Settings.BlurRenderScale = 1f;
            highlighter.Settings.BlurIterations = 9f;
            highlighter.Settings.BlurIntensity = 6f;
            highlighter.Settings.BlurIntensityMultiplier = 65f;
            highlighter.Settings.BlurAdaptiveThickness = 1f;
            highlighter.Settings.CameraDistanceMultiplier = 20f;
        }

        instance.loadedHighlighters.Add(new LoadedHighlighter() { id = id, highlighter = highlighter, type = highlighterType });

        // Registration with the URP manager is deferred by one frame after the component is added.
        Mivoza.Co.WaitOneFrame().Then(() =>
        {
            HighlightsManagerURP.instance.AddHighlighter(highlighter);

            // Need to toggle it to make it initialise
            highlighter.Settings.UseMeshOutline = true;
            Highlighter.HighlightersNeedReset();
        });
    }

    /// <summary>Once all Preloaded, you can add or remove renderers freely as the highlighter is only set up again on the next frame</summary>
    public static LoadedHighlighter SubscribeRenderers(Renderer[] renderers, Type type, int id, bool overrideThickness, float thickness, Color colour)
    {
        // An unknown pair is created on demand; after the first second of a level a warning is
        // printed because building it then is costly.
        if (!instance.loadedHighlighters.Any(h => h.type == type && h.id == id))
        {
            if (Time.timeSinceLevelLoad > 1f)
            {
                print("WARNING - you are adding a new highlighter type without having preloaded it. This will cause lag");
            }

            Preload(type, id);
        }

        // A match exists here because the pair was ensured just above.
        LoadedHighlighter loaded = instance.loadedHighlighters.Find(h => h.type == type && h.id == id);
        loaded.AddRenderers(renderers, overrideThickness, thickness, colour);

        // Schedules setup for next frame; three subscribes to the same highlighter in one frame
        // schedule a single Setup.
        UpdateRenderer(loaded);

        return loaded;
    }


    private void LateUpdate()
    {
        // Clearing here lets UpdateRenderer schedule each highlighter again on later frames.
        highlightersToBeUpdated.Clear();

        foreach (Highlighter highlighter in highlightersToReset)
        {
            highlighter.Setup();
        }

        // One global reset covers the whole batch instead of one per queued highlighter.
        if (highlightersToReset.Count > 0)
        {
            Highlighter.HighlightersNeedReset();
            highlightersToReset.Clear();
        }
    }

    // Refresh all the highlights (needed only if you move camera and are too lazy to update renderers with new settings)
    public static void Refresh()
    {
        if (instance.loadedHighlighters.Count == 0)
        {
            return;
        }

        // Only the first loaded highlighter is set up, followed by the reset flag shared by all
        // highlighters.
        instance.loadedHighlighters[0].highlighter.Setup();
        Highlighter.HighlightersNeedReset();
    }



    static void UpdateRenderer(LoadedHighlighter loadedHighlighter)
    {
        // Skipped if already scheduled this frame, so many calls collapse into one deferred Setup
        // and UpdateRenderers.
        if (!highlightersToBeUpdated.Contains(loadedHighlighter))
        {
            Mivoza.Co.WaitOneFrame().Then(() => 
            {
                loadedHighlighter.highlighter.Setup();
                HighlightsManagerURP.instance.UpdateRenderers(loadedHighlighter.highlighter);
            });

            highlightersToBeUpdated.Add(loadedHighlighter);
        }
    }


    public static void UnsubscribeRenderers(Renderer[] renderers, Type type, int id)
    {
        // Find returns null when no highlighter exists for this type and id, and the method then
        // does nothing.
        LoadedHighlighter loaded = instance.loadedHighlighters.Find(h => h.type == type && h.id == id);

        if (loaded.IsUnityNull())
        {
            return;
        }

        loaded.RemoveRenderers(renderers);

        UpdateRenderer(loaded);
    }

    public void ResetHighlighter(Highlighter highlighter)
    {
        // Duplicates are not filtered, so the same component can be set up more than once in
        // LateUpdate.
        highlightersToReset.Add(highlighter);
    }
}
