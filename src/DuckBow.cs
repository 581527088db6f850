/*
 * Drives the duck's bow. Update eases the aim angle from vertical input, times reloads and spawns
 * arrows, while LateUpdate poses the wing and finger joints and redraws the aim line, which also
 * sets the launch speeds the next shot uses. While DuckMovementArchery forces a run, the bow stops
 * aiming and rides the finger tip at a fixed offset. Fired arrows are tracked so that a zone can
 * clear them all at once, and each arrow can ask to be shrunk away on its own.
 */
using UnityEngine;
using System.Collections.Generic;
using Mivoza;

public class DuckBow : MonoBehaviour
{
    public static DuckBow instance;

    [RangeAttribute(1, 70)]
    public int maxPosition = 10;
    [RangeAttribute(1, 50)]
    public int accuracyDivider = 5;

    public float arrowSpeed = 30;
    public float gravity = 9.81f;
    public float reloadSpeed = 2;

    public LineRenderer lineRenderer;
    public Rigidbody rigidbody;
    public GameObject arrowPrefab;

    public GameObject arrow;

    public GameObject bentString,flatString;

    [Space(10)]
    public GameObject wingJoint, linkedWingjoint, fingerJoint, fingerEnd, elbowJoint;

    float minAngle = -13f, maxAngle = 17f;
    float turnSpeed = 50f;

    internal bool shootDisabled;
    bool reloading;
    /// <summary>
    /// Also decides in LateUpdate whether the aim line is drawn.
    /// </summary>
    private bool canShoot => !shootDisabled && !reloading;

    /// <summary>
    /// arrowParents is a scene root, so fired arrows do not follow the bow; joint is the parent
    /// that HandleBowAngle rotates.
    /// </summary>
    GameObject arrowParents, joint;

    List<GameObject> spawnedArrows;

    float xSpeed, ySpeed;
    float reloadTimer;
    Quaternion baseRotation;
    Transform joinParentTransform;
    Vector3 targetAngle, targetSpeed;
    float bowAngle, targetBowAngle;

    float timeLastMoved;

    float velocity;

    public AudioClip bowFire;
    public AudioClip[] twangs;

    private Vector3 offset;
    private Vector3 originalPosition;

    void Awake()
    {
        instance = this;
        arrowParents = new GameObject("ArrowParent");
        spawnedArrows = new List<GameObject>();
        joint = transform.parent.gameObject;
        originalPosition = transform.localPosition;
        ResetOffset();
    }

    public void ResetOffset()
    {
        // Stores the bow's gap to the finger tip; ArcheryManager calls this before a forced run so
        // LateUpdate keeps that gap.
        offset = transform.position - fingerEnd.transform.position;
    }

    void Update()
    {
        // While time is stopped, input, reloading and posing are all skipped.
        if (Time.timeScale == 0)
            return;

        HandleBowAngle();

        arrow.SetActive(!reloading);

        if (reloading)
        {
            SetBentStringActive(false);
            reloadTimer += Time.deltaTime;
            // reloadSpeed is a wait in seconds: with 2, the bow is ready two seconds after a shot.
            if (reloadTimer > reloadSpeed)
            {
                reloadTimer = 0;
                reloading = false;
            }
        }
        else
            SetBentStringActive(true);

        

        if (canShoot && GameInputManager.GetKeyDown(GameInputManager.Control.Shoot))
        {
            GameObject newArrow = Instantiate(arrowPrefab, lineRenderer.transform.position, gameObject.transform.rotation, arrowParents.transform);
            // xSpeed and ySpeed come from the last HandleTrajectory in LateUpdate, so a shot uses
            // the speeds the aim line was showing.
            newArrow.GetComponent<Arrow>().Fire(xSpeed, ySpeed, gravity);
            spawnedArrows.Add(newArrow);
            reloading = true;

            Mivoza.SFX.PlayClip(bowFire, false).pitch = Random.Range(0.95f, 1.05f);
            Mivoza.SFX.PlayClip(twangs.Random(), transform.position);
        }
    }

    void LateUpdate()
    {
        if (Time.timeScale == 0)
            return;

        wingJoint.transform.position = linkedWingjoint.transform.position;

        if (DuckMovementArchery.instance.forceRun)
        {
            transform.position = fingerEnd.transform.position + offset;
        }
        else
        {
            transform.localPosition = originalPosition;
            fingerEnd.transform.position = fingerJoint.transform.position;
            var dir = wingJoint.transform.position - fingerEnd.transform.position;
            wingJoint.transform.forward = dir.normalized;

            // A fixed extra rotation applied after the wing is pointed at the finger tip.
            wingJoint.transform.rotation *= Quaternion.Euler(-20, 0, -90);

            // The elbow sits halfway between the finger tip and the wing joint.
            elbowJoint.transform.position = fingerEnd.transform.position + dir * 0.5f;

            if (canShoot)
                HandleTrajectory();
            else
                lineRenderer.positionCount = 0;
        }
        
    }

    private void SetBentStringActive(bool value)
    {
        flatString.SetActive(!value);
        bentString.SetActive(value);
    }

    void HandleBowAngle()
    {
        if (DuckMovementArchery.instance.forceRun)
            return;

        // Turning ramps from 0 to full speed over 0.2 s of held input, because timeLastMoved marks
        // the last idle frame: after 0.1 s held, the bow turns at half speed.
        float speed = ((Time.timeSinceLevelLoad - timeLastMoved) * 5).Min(1);

        if (GameInputManager.VerticalMain().Abs() > 0.01f)
        {
            // Only the sign of the input is used, so a partial tilt turns as fast as a full one;
            // positive input lowers the angle.
            targetBowAngle -= turnSpeed * Time.deltaTime * speed * GameInputManager.VerticalMain().SignInt();
        }
        else
        {
            timeLastMoved = Time.timeSinceLevelLoad;
        }


        targetBowAngle = targetBowAngle.Clamp(minAngle, maxAngle);

        // The clamped target is reached with 0.05 s smoothing and written to the parent joint's z
        // angle.
        bowAngle = Mathf.SmoothDampAngle(bowAngle, targetBowAngle, ref velocity,0.05f);
        Vector3 newRotation = CollisionHelper.WithZ(joint.transform.localEulerAngles, bowAngle);

        joint.transform.localEulerAngles = newRotation;


    }

    Co.Routine arrowTrailRoutine;

    void HandleTrajectory()
    {
        if (lineRenderer.positionCount == 0)
        {
            // Stops any fade still running before starting a new one.
            if (arrowTrailRoutine != null && arrowTrailRoutine.running)
                arrowTrailRoutine.Stop();

            lineRenderer.endColor = lineRenderer.endColor.WithAlpha(0);

            arrowTrailRoutine = Co.Animate(0.25f, (f) => {

                lineRenderer.endColor = lineRenderer.endColor.WithAlpha(f);

            }, Co.Ease.Linear);
        }

        Vector3 angles = gameObject.transform.eulerAngles;
        // Launch speed is split linearly by the bow's world z angle: at 0 all of arrowSpeed is
        // vertical, at 65 all of it is horizontal, and at 26 with speed 30 it is 12 across and 18
        // up.
        xSpeed = angles.z.InverseLerp(0, 65) * arrowSpeed;
        ySpeed = angles.z.InverseLerp(65, 0) * arrowSpeed;

        Vector3 start = lineRenderer.transform.position;
        lineRenderer.positionCount = maxPosition;
        for (int s = 0; s < maxPosition; s++)
        {
            Vector3 newPos;
            newPos = new Vector3();
            float time = (s / (float)accuracyDivider);
            newPos.x = Arrow.CalculateXPosition(start.x, xSpeed, time);
            newPos.y = Arrow.CalculateYPosition(start.y, ySpeed, time, gravity);
            newPos.z = start.z;
            lineRenderer.SetPosition(s,newPos);
        }
    }

    public void RemoveArrow(GameObject arrowToRemove)
    {
        spawnedArrows.Remove(arrowToRemove);
        Vector3 originalScale = arrowToRemove.transform.localScale;

        // The arrow is taken off the list at once, so RemoveAllArrows will not also animate it,
        // and it shrinks to nothing over one second before being destroyed.
        Co.Animate(1f, (f) => {

            arrowToRemove.transform.localScale = f.Lerp(originalScale, Vector3.zero);

        }, Co.Ease.Linear).Then(() => {
            Destroy(arrowToRemove);
        });
    }

    public void RemoveAllArrows()
    {
        foreach (GameObject arrow in spawnedArrows)
        {
            Co.Animate(0.5f, (f) => {

                arrow.transform.SetScaleXYZ(1 - f);

            }, Co.Ease.Linear).Then(() => {
                Destroy(arrow);
            });
        }

        // A new list rather than Clear; each running animation keeps its own arrow reference.
        spawnedArrows = new List<GameObject>();
    }

}
