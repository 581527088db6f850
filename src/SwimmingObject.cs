/*
 * Empty marker component that SwimmingObjectManager adds to spawned objects whose prefab lacks it.
 */
using UnityEngine;

public class SwimmingObject : MonoBehaviour
{
}
