/*
 * Runs the mine cart minigame. Start queues the intro popup and wires up the collision and trigger
 * callbacks. Update turns either player input or a zone's target speed into braking, which swaps
 * the wheel friction material and drives the dust, the camera field of view and the duck
 * animations. The zero-speed zone plays the chest reward once and then moves to the Crystal Desert
 * scene. Any crash goes through Die, which breaks the cart joints and reloads the scene; Update
 * also reloads after three idle seconds.
 */
using Overworld;
using UnityEngine;
using Mivoza;

public class CrystalMines : MonoBehaviour
{
    public DuckAnimation duckAnimation;

    public Rigidbody2D[] wheels;
    public Rigidbody2D frontCart;
    public Rigidbody2D midCart;
    public Rigidbody2D endCart;

    public HingeJoint2D[] connectors;

    public ParticleSystem[] smashParticles;

    public PhysicsMaterial2D wheelMaterial, brakingMaterial;

    public Collider2D leftLoop, rightLoop;
    public Collider2D loopTrigger;

    public Collider2D zone5mph, zone0mph;

    public Rigidbody2D duckRb;

    float fovVelocity;
    /// <summary>
    /// Stays at -1 until a speed zone is entered; any value above -1 makes Update ignore player
    /// input.
    /// </summary>
    float targetSpeed = -1;

    public Curve ceiling;

    private void Start()
    {
        PopupManager.AddToQueue(new MiniGameIntro()
            {showCountDown = true, title = "CRYSTAL MINES", controls = "Hold <sprite=1> to brake\nLet go to roll forward", instructions = "Don't crash the mine cart!"});
        
        
        duckAnimation.avatar.SetWaterLine(-999999);


        // Only one loop collider is active at a time. The right one starts off, and the loop
        // trigger disables the left one, enables the right one and swings the flap from 0 to 128
        // degrees over 0.3 s.
        rightLoop.enabled = false;
        loopTrigger.gameObject.OnTriggerEnter2D(t =>
        {
            leftLoop.enabled = false;
            rightLoop.enabled = true;

            Co.Animate(0.3f, (f) => { flap.SetRotation(f.Lerp(0.0f, 128.0f)); }, Co.Ease.InOut);
        });
        zone5mph.gameObject.OnTriggerEnter2D(t => { targetSpeed = 10; });
        zone0mph.gameObject.OnTriggerEnter2D(t =>
        {
            targetSpeed = 0;
            // The ending flag lets the reward sequence start only once, even if the zone is
            // entered again; targetSpeed is still set to 0 on every entry.
            if (ending)
            {
                return;
            }

            ending = true;

            Co.Wait(2f).Then(() => { SFX.PlayClip(chestSound); }).Animate(0.5f,
                (f) => { chestLid.localEulerAngles = Vector3.right * f.LerpUnclamped(0, -45); },
                Co.Ease.OutElastic);
            Co.Wait(3f).Then(() =>
                {
                    Inventory.AddItem(new SpecialItem(10), - 1);
                    PopupManager.AddToQueue(new NewThing().InitItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.CrystalDesert)));
                    
                    SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenMiniGame = true;
                }).WaitUntil(() => !PopupManager.popupShowing)
                    .Then(() =>
                    {
                        OverworldMainDuck.CacheLocation(new Vector3(-2.4f,1.32f,-16.4f), "Crystal Desert", DuckAnimation.Direction.SouthEast);
                        Transition.ToScene("Crystal Desert");
                    });
        });

        frontCart.velocity = Vector2.right;

        foreach (var wheel in wheels)
        {
            wheel.velocity = Vector2.right;
            wheel.OnCollisionEnter2D((other) =>
            {
                // Only impacts whose closing speed along the contact normal exceeds 2 make a
                // sound. Volume maps relative speeds of 2 to 15 onto 0 to 1, so a hit at 8.5 plays
                // at about half volume.
                if (Vector2.Dot(other.relativeVelocity, other.GetContact(0).normal) > 2)
                {
                    SFX.PlayClip(new SFX.Clip()
                    {
                        clip = movementSounds.Random(),
                        volume = other.relativeVelocity.magnitude.Remap(2,15,0,1),
                        pitch = Random.Range(.9f,1.1f)
                    });
                }
            });
        }


        duckRb.OnCollisionEnter2D((collision2D) =>
        {
            if (collision2D.gameObject.CompareTag("Player")) return;
            bonkParticles.transform.position = collision2D.GetContact(0).point;
            bonkParticles.Play();
            Die();
        });

        frontCart.OnTriggerEnter2D((trigger) =>
        {
            if (trigger.gameObject.CompareTag("Obstacle"))
            {
                Die();
            }
        });
    }

    private void Die()
    {
        // Further hits during the 1.5 s before the reload do nothing.
        if (dead) return;
        dead = true;
        foreach (var connector in connectors)
        {
            connector.enabled = false;
        }
        duckAnimation.avatar.Hurt(2);


        Co.Wait(1.5f).Then(() => { Mivoza.Transition.ToScene(Game.sceneName); });

        foreach (var smashParticle in smashParticles)
        {
            smashParticle.Play();
        }

        SFX.PlayClip(breakSound);
    }

    bool wasBraking = true;

    private void Update()
    {
        bool braking = GameInputManager.VerticalMain().Abs() > 0.5f || GameInputManager.GetKey(GameInputManager.Control.SelectOrLeftMouse);

        if (targetSpeed > -1)
        {
            // Inside a zone the cart brakes while it is faster than targetSpeed and is pushed up
            // to that speed, in its current direction, while slower. With a target of 10, a cart
            // at 6 is set to 10 and a cart at 12 brakes. A stopped cart normalizes to zero, so it
            // stays stopped.
            braking = frontCart.velocity.magnitude > targetSpeed;
            
            if (frontCart.velocity.magnitude < targetSpeed)
            {
                frontCart.velocity = frontCart.velocity.normalized * targetSpeed;
            }
        }
        
        foreach (var wheel in wheels)
        {
            wheel.sharedMaterial = braking ? brakingMaterial : wheelMaterial;

            if (braking && !wasBraking)
            {
                wheel.GetComponentInChildren<ParticleSystem>().Play();
            }

            if (!braking && wasBraking)
            {
                wheel.GetComponentInChildren<ParticleSystem>().Stop();
            }

            var em = wheel.GetComponentInChildren<ParticleSystem>().emission;

            // Dust emission is twice the wheel speed, so a speed of 4 gives 8 per second. It drops
            // to 0 when no Terrain lies within 0.3 below the wheel.
            float dustRate = wheel.velocity.magnitude*2; 
            if (Physics2D.RaycastAll(wheel.position, Vector2.down, 0.3f, LayerExtensions.GetLayerMask("Terrain")).Length < 1)
            {
                dustRate = 0;
            }

            em.rateOverTime = dustRate;

        }


        // The field of view widens by one degree per unit of front cart speed, so a speed of 15
        // aims at 75, eased with a 0.2 s smoothing time.
        float targetFov = 60 + frontCart.velocity.magnitude;

        
        CameraFinder.main.fieldOfView = Mathf.SmoothDamp(CameraFinder.main.fieldOfView, targetFov, ref fovVelocity, 0.2f);

        
        // wasBraking starts true, so the first frame without braking plays MineGo.
        if (braking && !wasBraking)
        {
            print("playing break animation");
            duckAnimation.animator.CrossFadeInFixedTime("MineBrake", 0.1f);
        }

        if (!braking && wasBraking)
        {
            print("playing go animation");
            duckAnimation.animator.CrossFadeInFixedTime("MineGo", 0.1f);
        }

        duckAnimation.avatar.rotationOffset = -midCart.rotation;

        wasBraking = braking;

        // Braking or the ending sequence counts as activity, so the idle restart below only fires
        // after 3 s of coasting slower than 1.
        if (frontCart.velocity.magnitude > 1 | braking | ending)
        {
            timeLastMoved = Time.timeSinceLevelLoad;
        }

        if (Time.timeSinceLevelLoad > timeLastMoved + 3)
        {
            Transition.ToScene(Game.sceneName);
        }

        // Keeps this object at or below the ceiling curve by clamping its height to the y of the
        // closest curve point, which is searched with z set to 0.
        var targetY = ceiling.GetClosestPoint(transform.position.WithZ(0)).y;

        if (targetY < transform.position.y)
        {
            transform.SetPosY(targetY);
        }

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Pause) || GameInputManager.GetKeyDown(GameInputManager.Control.Quit))
        {
            PauseMenu.OpenWithRetryButton("Would you like to exit the mini game?", "Crystal Desert");
        }
    }

    bool ending = false;
    public Curve curve;

    public Transform chestLid, flap, headBone;
    public AudioClip chestSound;
    public Transform[] cartShadows;
    public Transform[] cartBodies;
    public AudioClip[] movementSounds;

    public AudioClip thudSound;
    public AudioClip breakSound;

    Vector3 lookPoint;
    public AudioClip brakeSound;

    float distanceUntilSound = 0;

    private void LateUpdate()
    {
        lookPoint = curve.Evaluate(curve.GetClosestNormalisedDistance(headBone.position) + 0.03f);
        var angle = (headBone.position - lookPoint).ToAngle();

        // The offset goes through the middle cart's transform, so the duck follows that cart's
        // rotation and scale.
        duckAnimation.transform.position = midCart.transform.position + midCart.transform.TransformVector(new Vector3(0, 0.307f,0.1f));
    }

    void FixedUpdate()
    {
        // Each shadow sits 0.5 below the cart body at the same index, so cartBodies needs at least
        // as many entries as cartShadows.
        for (int i = 0; i < cartShadows.Length; i++)
        {
            cartShadows[i].position = cartBodies[i].position + Vector3.down * 0.5f;
        }
    }

    bool dead;

    float timeLastMoved;

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(lookPoint,1);
        
        Gizmos.DrawLine(lookPoint,headBone.position);
    }

    public ParticleSystem bonkParticles;
}
