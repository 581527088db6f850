// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip (plain: nothing plays, so loopPointReached is never raised).
#pragma warning disable CS0067
namespace UnityEngine.Video
{
    public partial class VideoClip : Object { }

    public partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public void Play() { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
    }
}
