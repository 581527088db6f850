/*
 * Moves its transform between two captured poses by a 0–1 slider, in play mode or, when
 * previewInEditMode is set, in edit mode.
 */
using UnityEngine;
using Mivoza;

[ExecuteInEditMode]
public class TestPanCamera : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 endPosition;

    public Quaternion startRotation;
    public Quaternion endRotation;

    [Range(0, 1)]
    public float i;

    public bool previewInEditMode;

    public bool play;

    /// <summary>
    /// Captures the current pose as the start so it can be placed in the scene first.
    /// </summary>
    public void SuckStart()
    {
        startPosition = this.transform.position;
        startRotation = this.transform.rotation;
    }

    public void SuckEnd()
    {
        endPosition = this.transform.position;
        endRotation = this.transform.rotation;
    }

    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // In edit mode nothing moves unless previewInEditMode is set, so the transform can be
        // placed freely.
        if (!Application.isPlaying && !previewInEditMode) return;

        this.transform.position = i.Lerp(startPosition, endPosition);
        this.transform.rotation = i.Lerp(startRotation, endRotation);

        if (play)
        {
            // Three seconds take i from 0 to 1; nothing here stops it growing past 1.
            i += Time.deltaTime / 3f;
        }
    }
}
