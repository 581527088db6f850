/*
 * Pushes a wave along its forward axis each frame and widens it by stretching the middle piece and
 * stretching and sliding the side pieces outward, all scaled by Time.deltaTime, until lifeTime
 * runs out.
 */
using UnityEngine;
using UnityEngine.Events;
using Mivoza;

public class ElectricWave : MonoBehaviour
{
    public float speed = 0.1f;
    public float lifeTime = 0.1f;
    public float expandSpeed = 1.5f;
    public UnityEvent collisionAction;
    public GameObject left;
    public GameObject middle;
    public GameObject right;

    void Update()
    {
        transform.position += transform.forward * speed * Time.deltaTime;

        middle.transform.SetScaleX(middle.transform.localScale.x + 0.01f * expandSpeed * Time.deltaTime);
        left.transform.SetScaleX(left.transform.localScale.x + 0.002f * expandSpeed * Time.deltaTime);
        right.transform.SetScaleX(right.transform.localScale.x + 0.002f * expandSpeed * Time.deltaTime);
        // The side pieces move apart at 0.005 × expandSpeed per second; at the pylon's 0.7 each
        // shifts 0.0035 local units per second.
        left.transform.SetLocalPosX(left.transform.localPosition.x - 0.005f * expandSpeed * Time.deltaTime);
        right.transform.SetLocalPosX(right.transform.localPosition.x + 0.005f * expandSpeed * Time.deltaTime);

        // ElectricPylon sets speed and expandSpeed but not lifeTime, so the prefab's value decides
        // how long a wave lasts.
        lifeTime -= Time.deltaTime;
        if (lifeTime <= 0)
        {
            Destroy(gameObject);
        }
    }
}
