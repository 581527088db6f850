// Stand-in for UnityEngine.Rendering's Volume, VolumeProfile, VolumeComponent and VolumeParameter (plain: keep what is set).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public partial class VolumeComponent : ScriptableObject { }

    public abstract partial class VolumeParameter { }

    public partial class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }
    }

    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components { get; } = new List<VolumeComponent>();
    }

    // A volume starts with an empty profile.
    public partial class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; } = new VolumeProfile();
    }
}
