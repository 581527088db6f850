/*
 * Fires a single fireball along this object's local z axis once the player's duck gets within 10
 * units of it in z. The fireball travels from -10 to +10 in 0.8 seconds, spinning about a random
 * axis. At the end it spawns smoke, rumbles loudly and stops where it is.
 */
using UnityEngine;
using Mivoza;

public class FireballSmasher : MonoBehaviour
{
    public Transform fireball;

    float speed;
    float rotationSpeed;
    float timeStarted;
    Vector3 rotationAxis;
    public AudioClip soundEffect;

    void Start()
    {
        speed = 5;
        rotationAxis = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        rotationSpeed = Random.Range(100f, 200f);
        if(Random.value > 0.5f)
        {
            rotationSpeed *= -1;
        }

        fireball.localPosition = Vector3.forward * -10;
    }

    #region Update
    
    bool smashed, started;
    void Update()
    {
        // The trigger reads FinalRace.instance, so a FinalRace must be present; the start time is
        // stored once.
        if(FinalRace.instance.duckRb.position.z > transform.position.z - 10 && !started)
        {
            started = true;
            timeStarted = Time.timeSinceLevelLoad;
            SFX.PlayClipOnObject(soundEffect, fireball.gameObject, distance: 40);
        }

        if(smashed) return;
        if(!started) return;

        // Elapsed seconds are multiplied by 5/4, so time reaches 1 after 0.8 seconds.
        float time = (Time.timeSinceLevelLoad - timeStarted) / 2 / 2 * speed;
        const int start = -10;
        fireball.localPosition = Vector3.forward * time.Lerp(start, 10);
        fireball.localRotation = Quaternion.AngleAxis(Time.timeSinceLevelLoad * rotationSpeed, rotationAxis);

        if(time > 1)
        {
            print("TIME: " + (Time.timeSinceLevelLoad - timeStarted));
            smashed = true;
            ResourcesCache.Instantiate("Smoke Particles").transform.position = fireball.transform.position;
            RumbleManager.Loud();
        }
    }
    #endregion

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.TransformPoint(Vector3.back * 10), transform.TransformPoint(Vector3.forward * 10));
    }
}
