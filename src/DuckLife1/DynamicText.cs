using UnityEngine;

namespace DuckLife1
{
    public class DynamicText : MonoBehaviour
    {
    }
}
