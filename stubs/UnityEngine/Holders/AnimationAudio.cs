// Stand-in for UnityEngine's Animator, animation assets, AudioSource, AudioClip and AudioListener (plain: keep what is set; nothing plays).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class Motion : Object { }

    public partial class AnimationClip : Motion
    {
        public float length { get; set; }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    // Always the default state: no name hash, time 0.
    public partial struct AnimatorStateInfo
    {
        public float normalizedTime => 0f;
        public int nameHash => 0;
        public bool IsName(string name) => false;
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly HashSet<int> triggers = new HashSet<int>();

        public float speed { get; set; } = 1f;
        public float playbackTime { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A stable hash per name (FNV-1a of the characters).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        /// <summary>
        /// Play and the CrossFade methods do nothing, so no state ever changes.
        /// GetCurrentAnimatorStateInfo keeps returning the default.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { }
        /// <summary>
        /// A trigger stays set until ResetTrigger is called. Unity clears a trigger automatically
        /// when a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetLayerWeight(int layerIndex, float weight) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
    }

    public partial class AudioClip : Object
    {
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public void Play() { }
        public void Stop() { }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
