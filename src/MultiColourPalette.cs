/*
 * A ScriptableObject holding a colour list per item, with static helpers that load one such asset
 * from Resources by palette kind and read from it. The palette enum value indexes paletteNames, so
 * the enum order must match that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu]
public class MultiColourPalette : ScriptableObject
{
	/// <summary>
	/// Resource asset names, where index i serves palette enum value i.
	/// </summary>
	static string[] paletteNames = new[]
	{
		"Body Colours", "Costume Colours", "Eye Colours", "Hat Colours", "Shoe Colours", "Tattoo Colours"
	};

	public List<ColourPalette> colourPalettes;

	/// <summary>
	/// On a bad item or colour index it logs both indices and rethrows, so the caller still
	/// receives the exception.
	/// </summary>
	public Color GetColour(int itemId, int colourId)
	{
		try
		{
			return colourPalettes[itemId].colours[colourId];
		}
		catch (Exception e)
		{
			Debug.Log($"Could not get colour for item {itemId} and colour {colourId}");
			Console.WriteLine(e);
			throw;
		}
	}

	public static Color GetColour(global::ColourPalette.Palette palette, int itemId, int colourId)
	{
		return Resources.Load<MultiColourPalette>(paletteNames[(int)palette]).GetColour(itemId, colourId);
	}

	public static Color[] GetAllColours(global::ColourPalette.Palette palette, int itemId)
	{
		// Each static helper loads the asset through Resources.Load on every call; this one
		// returns a new array copy of the list.
		return Resources.Load<MultiColourPalette>(paletteNames[(int)palette]).colourPalettes[itemId].colours.ToArray();
	}

	public static int GetPaletteSize(global::ColourPalette.Palette palette, int itemId)
	{
		return Resources.Load<MultiColourPalette>(paletteNames[(int)palette]).colourPalettes[itemId].colours.Count;
	}

	[Serializable]
	public class ColourPalette
	{
		public List<Color> colours;

		/// <summary>
		/// Replaces this palette's list with the colours of the first TestCostumeColours found in
		/// the loaded scene.
		/// </summary>
		public void SuckColoursFromScene()
		{
			colours = UnityEngine.Object.FindObjectOfType<TestCostumeColours>().colours.ToList();
		}
	}
}
