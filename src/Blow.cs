/*
 * Pushes the player along this fan's forward axis while they stay inside its trigger, marks the
 * duck as in the fans, spins the blade transform and plays a looping hum.
 */
using RunningBeginnerTraining;
using UnityEngine;
using Mivoza;

public class Blow : MonoBehaviour
{
    public float blowSpeed;
    public Transform fanBlades;
    public AudioClip sound;

    private void Start()
    {
        // A random 0.1–0.2 s delay and a random pitch keep neighbouring fans from sounding in
        // lockstep.
        Co.Wait(Random.Range(.1f, .2f)).Then(() =>
        {
            var clip = SFX.PlayLoopingClipOnObject(sound, gameObject, 45);
            clip.pitch = Random.Range(.9f, 1.1f);
        });
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Inside physics callbacks deltaTime is the fixed step, so blowSpeed acts as velocity
            // gained per second in the stream.
            Vector3 force = gameObject.transform.forward * blowSpeed * Time.deltaTime;
            DuckControl.instance.rigidbody.AddForce(force, ForceMode.VelocityChange);
            DuckControl.instance.inFans = true;
        }
    }

    private void Update()
    {
        fanBlades.localEulerAngles += Vector3.forward * (Time.deltaTime * 500);
    }
}
