/*
 * Scales the top and bottom transforms on Y over a half-second ease-in animation, then chains a
 * second half-second ease-out animation that scales the left and right transforms on Y.
 */
using UnityEngine;
using static Mivoza.Co;
using static Mivoza.ExtensionMethods;

public class ShutdownAnimation : MonoBehaviour
{
    public Transform top;
    public Transform bottom;
    public Transform left;
    public Transform right;


    void Start()
    {
    }

    void Update()
    {
    }

    public void Shutdown()
    {
        Animate(0.5f, f =>
        {
            top.SetScaleY(f);
            bottom.SetScaleY(f);
        }, Ease.In)
        .Animate(0.5f, f =>
        {
            left.SetScaleY(f);
            right.SetScaleY(f);
        }, Ease.Out);
    }
}
