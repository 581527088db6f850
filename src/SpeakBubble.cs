/*
 * Canvas bubble whose offset centres thought bubbles and shifts speech bubbles half a unit right,
 * while its inner part floats every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class SpeakBubble : CanvasObject
{
    public Image image;
    public Image backgroundImage;
    public Transform inner;

    public bool thought;

    void Start()
    {
        offset = new Vector3(thought ? 0 : 0.5f, 0.2f);
    }

    void LateUpdate()
    {
        inner.Float(Vector3.zero, 10, 4);
    }
}
