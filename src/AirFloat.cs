/*
 * Gives each balloon a random hue at full saturation and brightness on start. Every frame it then
 * applies the Float helper to this transform with the configured translation and rotation limits.
 */
using UnityEngine;
using Mivoza;

public class AirFloat : MonoBehaviour
{
    public GameObject[] balloons;
    public float maxTranslation = 0.2f;
    public float maxRotation = 4f;

    void Update()
    {
        transform.Float(Vector3.zero, maxTranslation, maxRotation, -1);
    }

    void Start(){
        foreach(GameObject b in balloons){
            Color newColor = Color.HSVToRGB(Random.Range(0f, 1f), 1f, 1f);
            b.GetComponent<Renderer>().material.SetColor("_Color", newColor);
        }

    }
}
