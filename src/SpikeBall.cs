/*
 * Reacts to the first collision with a Player-tagged object by holding an explosion until the time
 * scale rises above 0.5, then plays sound, camera shake and particles, hides the model and
 * disables duck control. It then moves the duck's avatar away from the ball over half a second.
 * The hit flag makes the effect happen once per ball, while the base collision handling still runs
 * on every contact, before any checks.
 */
using SwimmingBeginnerTraining;
using UnityEngine;
using Mivoza;

public class SpikeBall : DangerousObject
{
    private bool hit;
    
    [Header("VFX")]
    public AnimationCurve explosionCurve;
    private ParticleSystem explosionVfx;
    public AudioClip bomb;

    protected override float duckKillDelay => 1.0f;

    protected override void Awake()
    {
        base.Awake();
        
        explosionVfx = GetComponentInChildren<ParticleSystem>();
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        if (!collision.gameObject.CompareTag("Player")) return;
        if (hit) return;
        // Set before the deferred work is queued, so contacts during the wait for time scale
        // cannot queue a second explosion.
        hit = true;

        // Waiting on timeScale holds the effect while the game is frozen, for example at time
        // scale 0.
        Co.WaitUntil(() => Time.timeScale > 0.5f).Then(() =>
        {
            if (bomb)
            {
                SFX.PlayClip(bomb, transform.position).pitch = Random.Range(0.9f, 1.1f);
            }
            
            CameraShaker.Shake();
            explosionVfx.Play();
            GetComponentInChildren<Renderer>().gameObject.SetActive(false);
        
        
            var duck = DuckControl.instance;
            DuckControl.instance.enabled = false;
            // Knock-back offset is the unit vector from ball to duck times 10, plus 5 up; a duck
            // directly on the ball's +x side gives (10, 5, 0).
            var direction = ((duck.rigidbody.position - transform.position).normalized * 10) + Vector3.up * 5;

            Debug.Log($"Duck velocity has been set to: {direction}");

            var duckStartPos = duck.avatar.transform.position;
            var duckEndPos = duck.avatar.transform.position + direction;

            // Made kinematic so the rigidbody stops simulating while the avatar is moved by the
            // tween.
            duck.rigidbody.isKinematic = true;
            Co.Animate(0.5f, (f =>
            {
                duck.avatar.transform.position = ExtensionMethods.Lerp(f, duckStartPos, duckEndPos);
                print("Moving duck from " + duckStartPos + " to " + duckEndPos);
            }), Co.Ease.Linear);
        });
    }
}
