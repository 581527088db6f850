/*
 * Runs in edit mode as well as play mode, placing the main camera on the attached Curve at value
 * (0 to 1), then adding rotationOffset in Euler degrees to the curve's rotation.
 */
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class CameraRails : MonoBehaviour
{
    public Vector3 rotationOffset;

    private Curve curve;
    [Range(0, 1)] public float value;

    void Start()
    {
        curve = GetComponent<Curve>();
    }

    void Update()
    {
        CameraFinder.main.transform.position = curve.Evaluate(value);
        CameraFinder.main.transform.rotation = curve.EvaluateRotation(value);
        CameraFinder.main.transform.eulerAngles += rotationOffset;
    }
}
