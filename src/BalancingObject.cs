/*
 * Controls one level piece in the balancing game. It counts trigger overlaps to tell whether its
 * current placement is valid and tints its material while it is not. It hooks hover and click
 * handlers that depend on the game level and the moves left. It breaks with sound and particles
 * when clicked or when it hits an object tagged Respawn. Placement runs through
 * BalancingBeginner's MouseDown, MouseDragged and MouseUp, and ObjectDestroyed is told about each
 * break. Duck pieces take their rigidbody from a child and are retagged instead of destroyed.
 */
using Highlighters;
using UnityEngine;
using Mivoza;

public class BalancingObject : MonoBehaviour
{
    [HideInInspector] public bool isValid;
    public bool isDuck = false;
    public bool isGolden = false;
    public bool isRock = false;
    public Renderer renderer;
    [HideInInspector] public AnimationCurve animationCurve;

    [HideInInspector] public Vector3 movementSpeed;
    public AudioClip hitSound;
    public AudioClip[] breakSounds;

    internal float smoothSpeed { get; set; }

    /// <summary>
    /// Counts overlaps from the first frame, so Start can read whether the piece spawned inside
    /// something.
    /// </summary>
    private int enterTriggerCount = 0;
    /// <summary>
    /// Validity and highlight react to triggers only after Start finishes its setup; the flag is
    /// cleared again when the piece is placed.
    /// </summary>
    private bool checkValidity = false; 
    /// <summary>
    /// Set when the piece breaks, so later collisions are ignored.
    /// </summary>
    private bool isDead = false;
    private bool shrunk = false;
    private Rigidbody2D rigidbody;
    private ParticleSystem particleSystem;

    private Vector3 originalPosition;
    private Vector3 originalScale;
    private Vector3 originalRotation;

    private static bool outOfMoves => TrainingGame.GetInstance<BalancingBeginner>().movesLeftCount <= 0;

    public float timeSpawned;
    private void Awake()
    {
        timeSpawned = Time.time;
        smoothSpeed = 0;
    }

    void Start()
    {
        if (!isDuck)
            rigidbody = GetComponent<Rigidbody2D>();
        else
            rigidbody = GetComponentInChildren<Rigidbody2D>();
        isValid = true;
        // Ducks keep no original transform and get no mouse handlers or validity checks.
        if (isDuck) return;

        originalPosition = gameObject.transform.localPosition;
        if (!shrunk)
        {
            originalScale = gameObject.transform.localScale;
            originalRotation = gameObject.transform.eulerAngles;
        }

        // Rocks cannot be hovered, clicked or validated.
        if (isRock)
            return;

         MouseEvents.OnMouseEnter(rigidbody, () => 
        {
            if(!outOfMoves && TrainingGame.instance.gameLevel > 0)
                CursorEnter();
        });
        MouseEvents.OnMouseExit(rigidbody, CursorExit);
        if(TrainingGame.instance.gameLevel > 0)
            MouseEvents.OnMouseUpAsAButton(rigidbody, ObjectClicked);

        if (BalancingBeginner.instance.gameLevel == 0)
            Co.Wait(1f).Then(Highlighters.Highlighter.HighlightersNeedReset);

        if (BalancingBeginner.instance)
        {
            switch (BalancingBeginner.instance.gameLevel)
            {
                case 1:
                case 0:
                    // On levels 0 and 1, if MouseDown refuses the piece, setup stops here and
                    // checkValidity stays false.
                    if (!BalancingBeginner.instance.MouseDown(this))
                        return;
                    break;
            }
        }

        checkValidity = true;
        // A piece that spawned overlapping something starts out invalid and highlighted.
        isValid = enterTriggerCount == 0;
        if (enterTriggerCount == 0)
            DisableHighlight();
        else
            EnableHighlight();
    }

    public void ObjectClicked()
    {
        if (outOfMoves)
            return;
        DestroyObject(true, true);
    }
    
    public void CursorEnter()
    {
        var highlight = GetComponentInChildren<DrawHighlight>();
        highlight?.WhiteHighlight();
    }

    public void CursorExit()
    {
        var highlight = GetComponentInChildren<DrawHighlight>();
        highlight?.RemoveWhiteHighlight();
    }

    public void Update()
    {
        // While the body is not dynamic, it reports itself to MouseDragged every frame.
        if(rigidbody.bodyType != RigidbodyType2D.Dynamic)
            BalancingBeginner.instance.MouseDragged(this);

        if (GameInputManager.GetKeyDown(GameInputManager.Control.SelectOrLeftMouse))
        {
            if (!isValid) return;
            checkValidity = false;
            BalancingBeginner.instance.MouseUp(this);
            // If the piece is still invalid after MouseUp, it slides back to the local position
            // saved in Start.
            if (!isValid)
                ResetPosition();
            DisableHighlight();
        }
    }

    public void ResetPosition()
    {
        // The start position is captured once, so the 0.5 s lerp runs from a fixed point.
        Vector3 currentPosition = gameObject.transform.localPosition;
        void OnUpdate(float f)
        {
            transform.localPosition = ExtensionMethods.Lerp(f, currentPosition, originalPosition);
        }
        Co.Animate(0.5f,
            OnUpdate,
            animationCurve);
    }

    public void Fall()
    {
        print("fall");
        // Hands the piece over to physics and unfreezes the camera.
        rigidbody.bodyType = RigidbodyType2D.Dynamic;
        TrainingGame.GetInstance<BalancingBeginner>().freezeCamera = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The count changes even before checkValidity is set, so with two overlaps one exit leaves
        // it at 1 and the piece stays invalid.
        enterTriggerCount++;
        if (!checkValidity || isDuck) return;
        isValid = false;
        EnableHighlight();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        enterTriggerCount--;
        if (!checkValidity || isDuck || enterTriggerCount != 0) return;
        isValid = true;
        DisableHighlight();
    }

    private void EnableHighlight()
    {
        if (isDuck)
            return;
        // renderer.material gives this renderer its own material instance, so other pieces keep
        // their look.
        renderer.material.SetInt("_EnableHighlight", 1);
        renderer.material.SetFloat("_fernel", 0.1f);
    }

    private void DisableHighlight()
    {
        if (isDuck)
            return;
        renderer.material.SetInt("_EnableHighlight", 0);
        renderer.material.SetFloat("_fernel", 0);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (isDead)
            return;

        if (other.gameObject.CompareTag("Respawn"))
        {
            DestroyObject(true, false);
            // Below level 3, a duck touching the floor also reports the first contact point.
            if (isDuck && TrainingGame.instance.gameLevel < 3)
                TrainingGame.GetInstance<BalancingBeginner>().TrainerHitFloor(other.GetContact(0).point);
            return;
        }

        // Impacts slower than 2 make no sound; the volume grows with speed, so a speed of 6 gives
        // 0.4.
        if(other.relativeVelocity.magnitude > 2f)
            SFX.PlayClip(new SFX.Clip(){clip = hitSound,volume = other.relativeVelocity.magnitude / 15f, pitch = Random.Range(0.9f,1.1f)});
    }

    public void DestroyObject(bool callBack, bool mouseClick)
    {
        //The quick-fix to the problem of clicking a lolipop and having it turn to a background.
        if (Time.time < timeSpawned + 0.5f)
            return;
        Debug.Log(gameObject.name);
        if (breakSounds == null || breakSounds.Length == 0)
            SFX.PlayClip(new SFX.Clip(){clip = hitSound, volume = 1f, pitch = Random.Range(0.9f, 1.1f)});
        else if (breakSounds.Length == 1)
            SFX.PlayClip(breakSounds.Random()).pitch = Random.Range(0.8f, 1.2f);
        else
            SFX.PlayClip(breakSounds.Random()).pitch = Random.Range(0.8f, 1.2f);
        isDead = true;
        if (!isDuck)
        {
            RumbleManager.Fast();
            // The particle system is copied out with no parent, so it keeps playing after this
            // object is destroyed.
            var newParticleObject = Instantiate(gameObject.GetComponentInChildren<ParticleSystem>().gameObject, null, true);
            newParticleObject.transform.position = gameObject.GetComponentInChildren<ParticleSystem>().transform.position;
            Vector3 _scale = transform.localScale;
            var _shape = newParticleObject.GetComponentInChildren<ParticleSystem>().shape;
            Vector3 _shapeScale = _shape.scale;
            // The copy's shape is scaled by the piece's scale; for example a shape of (1,1,1) on a
            // piece scaled (2,0.5,1) becomes (2,0.5,1).
            _shapeScale.Scale(_scale);
            _shape.scale = _shapeScale;
            newParticleObject.transform.rotation = transform.rotation;
            newParticleObject.GetComponentInChildren<ParticleSystem>().Play();
            Destroy(gameObject);
        }
        else
        {
            // Ducks are not destroyed; the Respawn tag is set on them instead.
            gameObject.tag = "Respawn";
        }
        if (callBack)
            BalancingBeginner.instance.ObjectDestroyed(this, mouseClick);
    }
}
