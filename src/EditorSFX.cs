/*
 * Static audio helpers whose method bodies are empty, so calls have no effect.
 */
using UnityEngine;

public static class EditorSFX
{
    public static void PlayClip(AudioClip clip, int startSample = 0, bool loop = false)
    {
    }

    public static void StopAllClips()
    {
    }
}
