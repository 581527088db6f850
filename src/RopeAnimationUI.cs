using UnityEngine;

public class RopeAnimationUI : MonoBehaviour
{
}
