/*
 * A trainer that shows a fixed warning bubble near the duck. Each frame the bubble scales and
 * fades with a value smoothed toward 1 while the duck is close and toward 0 otherwise, and it
 * resizes to fit its text.
 */
using UnityEngine;
using Mivoza;

public class DougFinal : InGameTrainer
{
    public Rigidbody duck;
    public override void Start()
    {
        animator.Play("IdleBob");
        
        bubbleText.text = "You're going the wrong way!";
        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(30, 30);
    }

    public override void Update()
    {
        var pos = duck.position;

        // A squared distance under 5 means the duck is within about 2.24 units.
        showingBubble = (pos - transform.position).sqrMagnitude < 5;


        f = Mathf.SmoothDamp(f, showingBubble ? 1 : 0, ref velocity, 0.1f);
        
        bubbleContainer.SetScaleXYZ(f);


        bubbleContainer.GetComponent<CanvasGroup>().alpha = f;

        bubbleContainer.sizeDelta = bubbleText.textBounds.size + new Vector3(50, 50);
    }
}
