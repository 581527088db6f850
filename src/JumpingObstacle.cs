/*
 * Carries a single public hitDirection vector and defines no behaviour of its own.
 */
using UnityEngine;

public class JumpingObstacle : MonoBehaviour
{
    public Vector3 hitDirection;
}
