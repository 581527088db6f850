/*
 * Re-applies Billboard each LateUpdate, but in the Flying Pro scene it billboards once in Start
 * and disables the component, which stops LateUpdate.
 */
using UnityEngine;
using Mivoza;

public class PlantObjects : MonoBehaviour
{
    [SerializeField] bool useBillboard = true;

    [SerializeField] AnimationCurve curve;

    GameObject[] ducks;

    void Start()
    {
        if (Game.sceneName == "Flying Pro")
        {
            transform.Billboard();
            enabled = false;
        }
    }

    void LateUpdate()
    {
        transform.Billboard();
    }
}
