/*
 * Holds one public GameObject reference and has no behaviour of its own.
 */
using UnityEngine;

public class TrapDoor : MonoBehaviour
{
    public GameObject trapDoorRotationObject;
}
