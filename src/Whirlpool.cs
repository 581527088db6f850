/*
 * A trigger volume that captures race ducks. When a live duck enters, it plays a sound, marks the
 * duck dead, freezes its physics and spirals its avatar into the centre over two seconds while it
 * sinks and shrinks. The animation then sets sucked. The static instance points to the most
 * recently awakened whirlpool.
 */
using UnityEngine;
using Mivoza;

public class Whirlpool : MonoBehaviour
{
	public AudioClip suckSound;

    public static Whirlpool instance;

	private void Start()
	{
    }

	private void Update()
	{
	}

	private void Awake()
	{
		instance = this;
	}

    public bool sucked;

	private void OnTriggerEnter(Collider other)
	{
        if (other.transform.GetComponentInParent<RaceDuck>() is RaceDuck duck)
        {
            // The dead flag stops repeated trigger contacts from restarting the spiral.
            if (duck.dead) return;

            SFX.PlayClip(suckSound);

            duck.dead = true;
            // Making the body kinematic stops physics from fighting the position writes in the
            // animation.
            duck.rigidbody.isKinematic = true;

            var delta = duck.avatar.transform.position.WithY(0) - transform.position.WithY(0);
            var startDistance = delta.magnitude;
            var startAngle = -Vector3.Angle(delta, Vector3.right);
            var startY = duck.avatar.transform.position.y;

            duck.avatar.Concentrating(99f);

            Co.Animate(2, f => {
                // Adding 1000 degrees gives about 2.8 turns (1000/360), while the radius shrinks
                // linearly to zero.
                var curDir = f.Lerp(startAngle, startAngle + 1000).AngleToVector();
                var curDist = f.Lerp(startDistance, 0);

                duck.avatar.transform.position = transform.position + new Vector3(curDir.x, 0, curDir.y) * curDist;
                duck.avatar.transform.SetPosY(f.Lerp(startY, startY - 1.75f));
                // The negative x scale mirrors the avatar as it shrinks from 1 to 0; sin(f*50)
                // wobbles the rotation by ±10 over about eight cycles.
                duck.avatar.transform.localScale = new Vector3(-1, 1, 1) * f.Lerp(1, 0);
                duck.avatar.rotationOffset = Mathf.Sin(f * 50) * 10;
            }, Co.Ease.In)
            .Then(() =>
            {
                sucked = true;
            });
        }
	}
}
