using UnityEngine;

namespace DuckLife1
{
    public class CountdownCode : MonoBehaviour
    {
    }
}
