/*
 * Pairs a character with one of its voice clips, plays that clip, and picks clips automatically by
 * dialogue line length. Clips are loaded from a Resources folder named after the Character value,
 * so enum names must match folder names. The editor helpers step through, preview and rate the
 * length of clips in that folder. GetAutoClip uses a caller-owned list of used clips, so repeats
 * only happen once every clip has been used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mivoza;
[Serializable]
public class VoiceClip
{
    public enum Character
    {
        Bear,
        Bird,
        Cat,
        Chameleon,
        Dog,
        Dragon,
        DuckA,
        DuckB,
        DuckC,
        DuckD,
        DuckE,
        Eagle,
        FireDuck,
        Frog,
        Monkey,
        Mouse,
        Owl,
        Parrot,
        Peacock,
        Penguin,
        Snake,
        Tiger,
        Fruitflop,
        Rosebud,
        DuckF,
    }

    public Character character;
    [ContextMenuItem("Check dialogue line", nameof(CheckLine))]
    public AudioClip clip;

    public AudioSource Play()
    {
        float volume = SaveData.settings.voiceVolume;
        // Dog lines play at 70% of the saved voice volume.
        if(character == Character.Dog)
            volume *= 0.7f;
        AudioSource audioSource = SFX.PlayClip(clip);
        audioSource.volume = volume;
        return audioSource;
    }
    /// <summary>
    /// Unlike Play(), this overload does not set a volume and returns nothing.
    /// </summary>
    public void Play(Vector3 worldPosition) => SFX.PlayClip(clip, worldPosition);
    
    #region Editor
    private string GetLengthString()
    {
        if(!clip)
            ChangeCharacter();
        AudioClip[] clips = Resources.LoadAll<AudioClip>(character.ToString()).OrderBy(c => c.length).ToArray();
        // This is the clip's rank as a fraction of the length-sorted clips. For example, index 4
        // of 10 gives 0.4, which is labelled Medium.
        float index = Array.IndexOf(clips, clip) / clips.Length.ToFloat();
        string lengthString = clip.length.ToString("0.00");
        lengthString += "s ";
        string durationString;
        if(index < 0.33f)
            durationString = "(Short)";
        else if(index < 0.66f)
            durationString = "(Medium)";
        else
            durationString = "(Long)";
        return lengthString + durationString;
    }
    private void PrevClipEditor()
    {
        AudioClip[] clips = Resources.LoadAll<AudioClip>(character.ToString());
        int index = Array.IndexOf(clips, clip);
        index--;
        // Adding the length before taking the modulo wraps index -1 to the last clip (-1 + 5 = 4),
        // because C# % keeps a negative sign.
        index = (index + clips.Length) % clips.Length;
        clip = clips[index];
    }
    private void PlayClipEditor() => EditorSFX.PlayClip(clip);
    private void StopClipEditor() => EditorSFX.StopAllClips();
    private void NextClipEditor()
    {
        AudioClip[] clips = Resources.LoadAll<AudioClip>(character.ToString());
        int index = Array.IndexOf(clips, clip);
        index++;
        // Stepping past the last clip wraps back to index 0.
        index = index % clips.Length;
        clip = clips[index];
    }

    private void ChangeCharacter() => clip = Resources.LoadAll<AudioClip>(character.ToString())[0];
    #endregion

    public static VoiceClip GetAutoClip(Character character, int lineLength, int minLineLength, int maxLineLength, List<AudioClip> usedClips)
    {
        AudioClip[] clips = Resources.LoadAll<AudioClip>(character.ToString()).Where(c => !usedClips.Contains(c)).OrderBy(c => c.length).ToArray();
        if(clips.Length == 0)
        {
            // All clips are used up, so the list is cleared and the call retried, which lets clips
            // repeat.
            usedClips.Clear();
            return GetAutoClip(character, lineLength, minLineLength, maxLineLength, usedClips);
        }
        // Longer lines map to later slots in the clips sorted by length. Capping at 0.9999 keeps
        // the index below Length: with 8 clips, a lerp of 1 gives 7.99, which floors to 7.
        float lerp = ExtensionMethods.InverseLerp(lineLength, minLineLength, maxLineLength);
        if(lerp >= 1)
            lerp = 0.9999f;
        AudioClip clip = clips[(lerp * clips.Length).FloorToInt()];
        // Recording the pick in the caller's list makes the next call with that list skip this
        // clip.
        usedClips.Add(clip);
        return new VoiceClip{character = character, clip = clip};
    }
    
    public void CheckLine() => Debug.Log("CheckLine");
}
