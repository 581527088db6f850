/*
 * Kills a race duck that touches the line: it plays a zap, freezes the duck and shows sparks, then
 * flickers between the electrified object and the normal avatar before dropping the duck to the
 * ground.
 */
using UnityEngine;
using Mivoza;

public class PowerLine : MonoBehaviour
{
    public GameObject electrifiedDuck;

    public ParticleSystem sparks;

    public AudioClip zapSound;

    void Start()
    {

    }
    private void Update()
    {

    }
    void OnCollisionEnter(Collision other)
    {
        // Any collider under a RaceDuck counts, so a hit on a child part of the duck also triggers
        // this.
        if (other.transform.GetComponentInParent(out RaceDuck duck))
        {
            SFX.PlayClip(zapSound);
            duck.dead = true;
            // Making the body kinematic stops physics from moving it while the scripted fall runs.
            duck.rigidbody.isKinematic = true;
            duck.avatar.gameObject.Deactivate();
            sparks.transform.position = other.GetContact(0).point;
            sparks.Play(true);
            electrifiedDuck.Activate();
            electrifiedDuck.transform.position = duck.avatar.transform.position;
            electrifiedDuck.transform.Billboard();

            // Flicker timeline: steps of 0.1, 0.05, 0.1, 0.05 and 0.1 s, 0.4 s in total, ending on
            // the normal avatar playing FallForwards.
            Co.Wait(0.1f).Then(() =>
            {
                electrifiedDuck.Deactivate();
                duck.avatar.gameObject.Activate();
            }).Wait(0.05f).Then(() =>
            {
                electrifiedDuck.Activate();
                duck.avatar.gameObject.Deactivate();
            }).Wait(0.1f).Then(() =>
            {
                electrifiedDuck.Deactivate();
                duck.avatar.gameObject.Activate();
            })
            .Wait(0.05f).Then(() =>
            {
                electrifiedDuck.Activate();
                duck.avatar.gameObject.Deactivate();

            }).Wait(0.1f).Then(() =>
            {
                electrifiedDuck.Deactivate();
                duck.avatar.gameObject.Activate();
                duck.avatar.GetComponent<Animator>().Play("FallForwards");

                // Looks for Terrain up to 10 units below. With no hit the duck stays where it is;
                // otherwise it eases over 0.5 s to half a unit above the ground.
                if (Physics.Raycast(duck.avatar.transform.position, Vector3.down, out var hit, 10, LayerExtensions.GetLayerMask("Terrain")))
                {
                    var groundPosition = hit.point;
                    var startPosition = duck.avatar.transform.position;

                    Co.Animate(0.5f, (f) => duck.avatar.transform.position = f.Lerp(startPosition, groundPosition + Vector3.up * 0.5f), Co.Ease.In);
                }
            });
        }
    }


}
