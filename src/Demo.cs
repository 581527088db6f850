/*
 * Sets the demo flag, then loads the next scene in build order.
 */
using UnityEngine;

public class Demo : MonoBehaviour
{
    public static bool isDemo;
    void Start()
    {
        isDemo = true;
        Application.LoadLevel(Application.loadedLevel + 1);
    }
}
