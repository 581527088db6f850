/*
 * Fires an electric wave from the pylon: OnFireEvents are invoked at once, and the wave is spawned
 * in the callback chained after Wait(1), taking this pylon's speed values.
 */
using UnityEngine;
using UnityEngine.Events;
using Mivoza;
using static Mivoza.Co;

public class ElectricPylon : MonoBehaviour
{
    [HideInInspector]
    public float waveSpeed = 2f;
    [HideInInspector]
    public float expandSpeed = 0.7f;
    public GameObject wavePrefab;
    public GameObject coin;
    public UnityEvent OnFireEvents;
    public void FireElectricity()
    {
        OnFireEvents.Invoke();
        Mivoza.Co.Wait(1).Then(() =>
        {
            // The wave is raised 0.527 units and turned 180 degrees about Y, so it travels along
            // the pylon's backward axis.
            var wave = Instantiate(wavePrefab, transform.position + Vector3.up * 0.527f, transform.rotation * Quaternion.Euler(0, -180, 0), transform).GetComponent<ElectricWave>();
            wave.speed = waveSpeed;
            wave.expandSpeed = expandSpeed;
        });
    }
}
