/*
 * Flies a fired arrow along a closed-form parabola in the x-y plane, keeping its z, and on contact
 * either scores a target or sticks into the struck object; an arrow that has stopped removes
 * itself through DuckBow after timeToDisappear. DuckBow also uses the static formulas to draw its
 * aim line, so the preview and the flight follow the same curve.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public float timeToDisappear = 5;

    float time;
    float xSpeed, ySpeed;
    float disappearTimer;
    float gravity;

    Vector3 velocity;
    Vector3 position;

    bool fire;
    /// <summary>
    /// True until Fire, so an unfired arrow never runs its disappear timer; set again once removal
    /// is requested, so RemoveArrow is called only once.
    /// </summary>
    bool justSpawned;
    bool hitTarget;
    /// <summary>
    /// Child of the struck object, so a stuck arrow follows that object as it moves.
    /// </summary>
    GameObject hitPointParent;
    private Rigidbody rigidbody;

    public AudioClip woodThud;

    void Awake()
    {
        justSpawned = true;
        rigidbody = GetComponent<Rigidbody>();
    }

    public void Fire(float xSpeed, float ySpeed, float gravity)
    {
        this.xSpeed = xSpeed;
        this.ySpeed = ySpeed;
        this.gravity = gravity;

        time = 0;

        fire = true;
        justSpawned = false;
        position = transform.position;
    }

    void FixedUpdate()
    {
        if(fire)
        {
            time += Time.fixedDeltaTime;
            Vector3 currentPos = transform.position;
            // Position is recomputed from the launch point and elapsed time rather than stepped
            // from the last frame: with ySpeed 10 and gravity 9.81, after one second the arrow is
            // 10 - 4.905 = 5.095 above its start.
            currentPos.x = CalculateXPosition(position.x, xSpeed, time);
            currentPos.y = CalculateYPosition(position.y, ySpeed, time, gravity);

            velocity.x = CalculateXVelocity(xSpeed);
            velocity.y = CalculateYVelocity(ySpeed, time, gravity);

            // The extra 90 degree turn about x makes transform.up point along the velocity, which
            // the ray below uses as the direction of travel.
            transform.rotation = Quaternion.LookRotation(velocity, Vector3.right) * Quaternion.Euler(90, 0, 0);
            Debug.DrawRay(transform.position, transform.up * (velocity.magnitude * Time.fixedDeltaTime), Color.black);
            // The ray covers only this step's travel, so a contact is found before the move is
            // made.
            if (Physics.Raycast(transform.position, transform.up, out RaycastHit hit, velocity.magnitude * Time.fixedDeltaTime))
            {
                Hit(hit.transform.gameObject, hit.point);
            }
            else
            {
                rigidbody.MovePosition(currentPos);
            }
        }
        else if(!justSpawned)
        {
            disappearTimer += Time.fixedDeltaTime;

            if(disappearTimer > timeToDisappear)
            {
                justSpawned = true;
                DuckBow.instance.RemoveArrow(gameObject);
            }
        }

        if(hitPointParent)
        {
            transform.position = hitPointParent.transform.position;
            transform.rotation = hitPointParent.transform.rotation;
        }
    }

    void Hit(GameObject hitObject,Vector3 hitPosition)
    {
        // An arrow scores at most one target.
        if (hitTarget)
            return;

        if(hitObject.TryGetComponent(out ArcheryTarget archeryTarget))
        {
            hitTarget = true;

            Mivoza.ResourcesCache.Instantiate("Smoke Particles Sphere Tiny").transform.position = hitPosition;

            archeryTarget.Hit();
        }
        else if (fire)
        {
            transform.position = hitPosition;

            hitPointParent = new GameObject("HitPoint");
            hitPointParent.transform.position = transform.position;
            hitPointParent.transform.rotation = transform.rotation;
            hitPointParent.transform.parent = hitObject.transform;

			AudioSource source = Mivoza.SFX.PlayClip(woodThud, false);
			source.pitch = Random.Range(0.95f, 1.05f);
			source.volume = 0.4f;
        }

        fire = false;
        // Both branches end the flight and make the body kinematic.
        rigidbody.isKinematic = true;

    }

    public static float CalculateXVelocity(float velocity)
    {
        return velocity;
    }

    public static float CalculateYVelocity(float velocity, float time, float gravity)
    {
        return velocity - gravity * time;
    }

    public static float CalculateXPosition(float xPosition, float velocity, float time)
    {
        return xPosition + velocity * time;
    }

    public static float CalculateYPosition(float yPosition, float velocity, float time, float gravity)
    {
        return yPosition + velocity * time - 0.5f * gravity * (time * time);
    }
}
