/*
 * A swinging hammer obstacle in running training. Each hammer starts at a random phase and swings
 * at a speed scaled by difficulty, with the angle set by an animation curve. Once per swing, at
 * the strike point, it plays a sound, particles, camera shake and rumble, all scaled by distance
 * to the duck. A Player collision near the strike spot crushes the duck and ends the game two
 * seconds later.
 */
using UnityEngine;
using Mivoza;
using RunningBeginnerTraining;

public class HammerObject : MonoBehaviour
{
    float hammerTime;
    float speed;
    public Transform hammer;
    bool hit;
    public AnimationCurve hammerCurve;
    public AudioClip hitSound;
    bool isOffScreen;
    public void Init(float difficulty)
    {
        // A random starting phase keeps several hammers from swinging in step.
        hammerTime = Random.value;
        // Difficulty 0 gives a speed between 1 and 2. Difficulty 1 gives a speed between 2 and 4.
        speed = Random.Range(difficulty.Lerp(1, 2), difficulty.Lerp(2, 4));

        CollisionHelper.OnCollisionEnter(hammer.gameObject, c =>
        {
            if (c.gameObject.CompareTag("Player"))
            {
                // The strike spot is the local point (-3, 0.5, 0). Only a duck within 1 unit of it
                // is crushed, so touching the handle elsewhere does nothing.
                var duckCenter = transform.TransformPoint(-3, 0.5f, 0);

                if (Vector3.Distance(c.rigidbody.position, duckCenter) < 1)
                {
                    CrushDuck();
                }
            }
        });
    }

    private void OnBecameInvisible()
    {
        isOffScreen = true;
    }

    private void OnBecameVisible()
    {
        isOffScreen = false;
    }

    private void Update()
    {
        // After a strike, a hammer that is off screen freezes until it becomes visible again.
        if(hit && isOffScreen)
        {
            return;
        }

        // A full cycle takes 5 / speed seconds, so speed 2 swings once every 2.5 seconds.
        hammerTime += Time.deltaTime * speed * 0.2f;
        hammer.localEulerAngles = Vector3.forward * hammerCurve.Evaluate(hammerTime % 1).Lerp(90, 0);

        // Phase above 0.74 is the strike window. The hit latch runs the effects once per cycle and
        // is cleared when the phase wraps below.
        if (hammerTime % 1 > 0.74f)
        {
            if (hit)
            {
                return;
            }
            hit = true;

            // The sound plays only while the game is playing and not transitioning. The particles
            // and shake happen regardless.
            if (TrainingGame.instance.playing && !Transition.transitioning)
            {
                var audioSource = SFX.PlayClipOnObject(hitSound, hammer.gameObject);

                if(audioSource != null)
                {
                    audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                }
            }

            GetComponentInChildren<ParticleSystem>().Play();

            var distance = Vector3.Distance(DuckControl.instance.rigidbody.position, transform.TransformPoint(-3, 0.5f, 0));
            // Shake power falls off linearly with distance. At distance 4 it is 0.6 with regular
            // rumble, at 8 it is 0.2 with quiet rumble, and at 10 or more there is neither.
            if (distance < 10)
            {
                var power = (10 - distance) / 10;

                CameraShaker.Shake().SetPower(power).SetRotationPower(0).SetDuration(0.1f);

                if (distance < 6)
                {
                    RumbleManager.Regular();
                }
                else
                {
                    RumbleManager.Quiet();
                }
            }
        }
        else
        {
            hit = false;
        }
    }

    /// <summary>
    /// Turns off control and animation and shows only the forwards view, laid flat with closed eyes
    /// from the parent HammerObstacle. It also stops the camera, then reports a loss after 2
    /// seconds.
    /// </summary>
    void CrushDuck()
    {
        DuckControl.instance.enabled = false;

        var avatar = DuckControl.instance.avatar;
        avatar.enabled = false;
        avatar.duckAnimation.enabled = false;
        avatar.GetComponent<Animator>().enabled = false;

        avatar.front.container.Deactivate();
        avatar.back.container.Deactivate();
        avatar.backwards.container.Deactivate();

        avatar.forwards.container.Activate();
        avatar.forwards.container.transform.localEulerAngles = new Vector3(-90, -180, 0);
        avatar.forwards.head.material.SetTexture("_Eyes", transform.GetComponentInParent<HammerObstacle>().closedDuckEyes);

        ((RunningBeginner)TrainingGame.instance).moveCamera = false;

        Co.Wait(2).Then(() =>
        {
            TrainingGame.instance.GameOver(false);
        });
    }
}
