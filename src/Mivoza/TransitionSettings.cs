using UnityEngine;

namespace Mivoza
{
    public class TransitionSettings : ScriptableObject
    {
    }
}
