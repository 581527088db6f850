/*
 * Loops a spinning fireball along this object's local z axis, from a start offset to +10, playing
 * a sound each time the loop restarts. Each shooter picks a random phase, speed, spin axis and
 * direction in Start. The finalRace variant runs faster, starts at -20 and grows in size at the
 * start of each pass.
 */
using UnityEngine;
using Mivoza;

public class FireballShooter : MonoBehaviour
{
    public Transform fireball;

    float seed;
    float speed;
    float rotationSpeed;
    Vector3 rotationAxis;
    public bool finalRace;
    public AudioClip soundEffect;

    void Start()
    {
        // The random starting phase keeps neighbouring shooters out of step.
        seed = Random.value * 2;
        time = seed;
        speed = Random.Range(1f, 2f);
        if(finalRace)
            speed = Random.Range(2f, 3f);

        rotationAxis = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        rotationSpeed = Random.Range(100f, 200f);
        if(Random.value > 0.5f)
        {
            rotationSpeed *= -1;
        }
    }

    float time;
    // Update is called once per frame
    void Update()
    {
        // time advances by speed/4 per second, so one pass takes 4/speed seconds; for example,
        // speed 2 gives a 2-second loop.
        time += (Time.deltaTime / 2 / 2) * speed;
        if (time > 1)
        {
            time -= 1;
            SFX.PlayClipOnObject(soundEffect, fireball.gameObject, distance: 40);
        }
        int start = -10;
        if(finalRace) 
            start = -20; 
        fireball.localPosition = Vector3.forward * time.Lerp(start, 10);
        fireball.localRotation = Quaternion.AngleAxis(Time.timeSinceLevelLoad * rotationSpeed, rotationAxis);

        if (finalRace)
        {
            // Width and height grow from 0 to full over the first tenth of each pass.
            fireball.SetScaleXY(time.InverseLerp(0, 0.1f));
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.TransformPoint(Vector3.back * 10), transform.TransformPoint(Vector3.forward * 10));
    }
}
