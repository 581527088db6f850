/*
 * Holds an inspector-assigned array of objects that other scripts read by index.
 */
using UnityEngine;

public class GameObjectStorage : MonoBehaviour
{
    public GameObject[] gameObjects;
}
