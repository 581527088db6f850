/*
 * Fires a reused projectile on a timer. Start randomizes the timer's phase, and Update plays the
 * firing animation each time the timer reaches fireFrequency. FireProjectile hides the held prop
 * for a second and creates the ammo as a child only once, then reuses it. It places the ammo at
 * spawnLocation, pops it to full size and slides it along local X for three seconds. Init must
 * supply the collision plane before a shot whose ammo has particles.
 */
using UnityEngine;
using Mivoza;
using UnityEngine.Serialization;


namespace ClimbingPro
{   
    public class Weapon : MonoBehaviour
    {
        internal float fireFrequency;
        float timer;
        public Animator animator;
        public Motion motion;
        public Vector3 spawnLocation;
        [FormerlySerializedAs("spawnObject")]
        public GameObject ammo;
        public GameObject objectToHide;
        public float itemSpeed;
        public bool flipX;
        public ParticleSystem smoke;

        internal bool backSide;

        Transform collisionPlane;
        GameObject spawnedAmmo;
        Co.Routine shootRoutine;
        public AudioClip fireSound;

        private void Start()
        {
            // A random starting phase keeps weapons with the same frequency from firing together.
            timer = Random.Range(0f, fireFrequency);
        }

        public void Init(Transform collisionPlane)
        {
            this.collisionPlane = collisionPlane;
        }

        private void Update()
        {
            timer += Time.deltaTime;

            if (timer >= fireFrequency)
            {
                // The timer goes back to zero, so time past the threshold is dropped.
                timer = 0;
                animator.Play(motion.name);
            }

        }

        public void FireProjectile()
        {
            if (objectToHide)
            {
                objectToHide.SetActive(false);
            }
            var src = SFX.PlayClipOnObject(fireSound, gameObject, 20f, 1f);
            src.pitch = Random.Range(0.9f, 1.1f);
            // After a second the prop returns, growing from scale 0 to 1 over 0.1 seconds.
            Co.Wait(1).Then(delegate
            {
                if (objectToHide)
                {
                    objectToHide.SetActive(true);
                    objectToHide.transform.SetScaleXYZ(0);
                    Co.Animate(0.1f, delegate (float f)
                    {
                        objectToHide.transform.SetScaleXYZ(f);
                    }, Co.Ease.Out);
                }
            });
            // The ammo is instantiated only on the first shot. Later shots move the same object,
            // so each weapon has at most one projectile.
            if (!spawnedAmmo)
            {
                spawnedAmmo = Instantiate(ammo, transform);
                var drawHighlight = spawnedAmmo.GetComponentInChildren<DrawHighlight>();
                if (drawHighlight && !drawHighlight.subscribeOnEnable)
                {
                    // The new highlight takes its id from the hidden prop's highlight.
                    drawHighlight.id = objectToHide.GetComponentInChildren<DrawHighlight>().id;
                    drawHighlight.Subscribe();
                }
            }
            // Stopping the previous movement keeps two routines from moving the reused ammo at
            // once.
            shootRoutine?.Stop();


            spawnedAmmo.GetComponent<Ammo>().backSide = backSide;
            var particle = spawnedAmmo.GetComponent<Ammo>().particleSystem;
            if (particle)
            {
                var collision = particle.collision;
                collision.enabled = true;
                collision.type = ParticleSystemCollisionType.Planes;
                collision.AddPlane(collisionPlane);
            }
            spawnedAmmo.transform.localPosition = spawnLocation;

            // A quiet rumble plays when the ammo spawns within 3.5 vertical units of the player's
            // avatar.
            if ((DuckControl.instance.avatar.transform.position.y - spawnedAmmo.transform.position.y).Abs() < 3.5f)
            {
                RumbleManager.QuietBuzz();
            }

            // The ammo grows from zero to its original X scale over 0.2 seconds, applied to all
            // three axes.
            var originalScale = spawnedAmmo.transform.localScale.x;
            spawnedAmmo.transform.SetScaleXYZ(0);
            Co.Animate(0.2f, delegate (float f)
            {
                spawnedAmmo.transform.SetScaleXYZ(f * originalScale);
            }, Co.Ease.Linear);

            // Moves the ammo itemSpeed units per second along local X, reversed when flipX is set,
            // for three seconds.
            shootRoutine = Co.DoForDuration(3, delegate
            {
                if (spawnedAmmo)
                {
                    spawnedAmmo.transform.localPosition += Vector3.right * (itemSpeed * (flipX ? -1 : 1) * Time.deltaTime);
                }
            });
        }

        public void FireParticles()
        {
            if (smoke)
            {
                smoke.Play();
            }
        }

    }
}
