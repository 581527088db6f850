/*
 * Drives a plane along a curve from an inspector slider, easing its position, rotation, scale and
 * a child's local rotation between start and end values. In play mode, setting play advances the
 * slider on its own.
 */
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class TestAdPlaneScene : MonoBehaviour
{
    public Transform plane;
    public Curve curve;
    [Range(0, 1)] public float i;

    [Range(0, 1)] public float scaleAtBeginning = 1;
    [Range(0, 1)] public float scaleAtEnd = 1;

    public Vector3 rotationAtBeginning;
    public Vector3 rotationAtEnd;

    public bool play;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The slider passes through Remap with 0.5–1 mapped to 0–1, then an ease-out curve; both
        // values feed every interpolation below.
        float _i = i.Remap(0.5f, 1, 0, 1);
        _i = Co.GetCurve(Co.Ease.Out).Evaluate(_i);
        print(_i);
        plane.position = curve.Evaluate(_i);
        plane.rotation = curve.EvaluateRotation(_i);
        plane.SetScaleXYZ(Mivoza.ExtensionMethods.Lerp(_i, scaleAtBeginning, scaleAtEnd));

        plane.GetChild(0).localEulerAngles = Mivoza.ExtensionMethods.Lerp(_i, rotationAtBeginning, rotationAtEnd);
        // Uses the raw slider, not the eased value, so this object's x goes from 150 at 0 to 100
        // at 1.
        transform.SetPosX(Mivoza.ExtensionMethods.Lerp(i, 150f, 100f));

        if (Application.isPlaying)
        {
            if (play)
            {
                // Takes 14 seconds to move i from 0 to 1; the Range attribute limits only the
                // inspector, so i keeps growing past 1 in code.
                i += Time.deltaTime / 14f;
            }
        }
    }
}
