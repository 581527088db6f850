/*
 * A component with no members of its own, adding no behaviour.
 */
using UnityEngine;

public class RaceFireDuck : MonoBehaviour
{
}
