// Stand-in for Easy Decal's decal component (plain: nothing is projected).
using UnityEngine;

namespace ch.sycoforge.Decal
{
    public partial class EasyDecal : MonoBehaviour
    {
        public void Reset() { }
    }
}
