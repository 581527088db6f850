/*
 * Activates every object in the serialized list when this component awakes.
 */
using Mivoza;
using UnityEngine;

public class PBEnableObjs : MonoBehaviour
{
    [SerializeField] private GameObject[] enableOnAwake;

    private void Awake()
    {
        foreach (var thing in enableOnAwake)
        {
            thing.SetActive(true);
        }
    }
}
