/*
 * Stores a list of colours as an asset; the static lookups load one such asset per Palette value
 * from Resources by name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class ColourPalette : ScriptableObject
{
    public enum Palette
    {
        BodyColours,
        CostumeColours,
        EyeColours,
        HatColours,
        ShoeColours,
        TattooColours
    };

    /// <summary>
    /// Indexed by the Palette value's integer, so both lists must stay in the same order; the asset
    /// is loaded again on every lookup.
    /// </summary>
    static string[] paletteNames = new string[] {
        "Body Colours",
        "Costume Colours",
        "Eye Colours",
        "Hat Colours",
        "Shoe Colours",
        "Tattoo Colours"
    };

    public List<Color> colours;

    public static Color GetColour(Palette palette, int id)
    {
        ColourPalette p = Resources.Load<ColourPalette>(paletteNames[(int)palette]);
        return p.colours[id];
    }

    public static int GetPaletteSize(Palette palette)
    {
        ColourPalette p = Resources.Load<ColourPalette>(paletteNames[(int)palette]);
        return p.colours.Count;
    }
}
