/*
 * Declares an empty component marked obsolete.
 */
using UnityEngine;

[System.Obsolete]
public class FlockPathNew : MonoBehaviour
{
}
