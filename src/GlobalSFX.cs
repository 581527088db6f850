/*
 * Loads a fixed set of sound clips through Addressables at startup and stores each under its name
 * once its load completes. Named properties return the clips; until a clip arrives, its property
 * logs a message and returns null. allLoaded reports when every load has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class GlobalSFX
{
    public static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    static string[] clipNames = new string[]
    {
        "SELECT",
        "SELECT SUCCESS",
        "LEVEL UP",
        "XP",
        "BUILDING",
        "BUILDING FALL APART",
        "QUACK1",
        "QUACK2"
    };

    /// <summary>
    /// Incremented in each completion callback and compared with the name count by allLoaded.
    /// </summary>
    static int loadedCount = 0;

    /// <summary>
    /// Each property reads clipNames by position, so reordering the names changes which clip it
    /// returns.
    /// </summary>
    public static AudioClip select => GetClip(clipNames[0]);
    public static AudioClip selectSuccess => GetClip(clipNames[1]);
    public static AudioClip levelGained => GetClip(clipNames[2]);
    public static AudioClip xpGained => GetClip(clipNames[3]);
    public static AudioClip building => GetClip(clipNames[4]);
    public static AudioClip buildingFallApart => GetClip(clipNames[5]);
    public static AudioClip quack1 => GetClip(clipNames[6]);
    public static AudioClip quack2 => GetClip(clipNames[7]);


    [RuntimeInitializeOnLoadMethod]
    static void LoadSfx()
    {
        foreach (string sfxName in clipNames)
        {
            // The clip name doubles as the Addressables key.
            var loadedHandle = Addressables.LoadAssetAsync<AudioClip>(sfxName);
            loadedHandle.Completed += (handle) =>
            {
                clips.Add(sfxName, handle.Result);
                loadedCount++;
            };
        }
    }

    static AudioClip GetClip(string clipName)
    {
        if (!clips.ContainsKey(clipName))
        {
            Debug.Log("GlobalSFX - Clip " + clipName + " is not loaded");
            return null;
        }

        return clips[clipName];
    }

    public static bool allLoaded => loadedCount == clipNames.Length;
}
