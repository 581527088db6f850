/*
 * Holds lists of top and bottom colour pairs as assets. The static helpers load one such asset
 * from Resources by palette enum value, then read a colour or the list size from it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class GradientPalette : ScriptableObject
{
    [System.Serializable]
    public class GradientColours
    {
        public Color topColour;
        public Color bottomColour;
    }

    public List<GradientColours> gradients;

    public Color GetColour(int id, bool top)
    {
        if (!top)
        {
            return gradients[id].bottomColour;
        }

        return gradients[id].topColour;
    }

    static string[] paletteNames = new string[]
    {
        "Body Colours",
        "Costume Colours",
        "Eye Colours",
        "Hat Colours",
        "Shoe Colours",
        "Tattoo Colours",
    };

    public static Color GetColour(ColourPalette.Palette palette, int id, bool top)
    {
        // The palette enum value indexes paletteNames, so value 0 loads "Body Colours"; the asset
        // is loaded on every call.
        return Resources.Load<GradientPalette>(paletteNames[(int)palette]).GetColour(id, top);
    }

    public static int GetPaletteSize(ColourPalette.Palette palette)
    {
        return Resources.Load<GradientPalette>(paletteNames[(int)palette]).gradients.Count;
    }
}
