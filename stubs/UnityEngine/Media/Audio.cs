// Stand-in for UnityEngine.Audio's AudioMixer and AudioMixerGroup (plain: no exposed parameters).
namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        public bool SetFloat(string name, float value) => false;
    }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
