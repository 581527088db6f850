using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Simple flock object that forwards its mouse events to unity events
/// </summary>
public class TaskCharacterFlockObject : InteractiveFlockObject
{
    public UnityEvent onClick;
    public UnityEvent showHighlight;
    public UnityEvent hideHighlight;

    protected override void Awake()
    {
        base.Awake();
        // Not usable, so ducks are never sent here on their own; it only reacts to the mouse.
        isUsable = false;
    }

    public override void Click()
    {
        onClick.Invoke();
    }

    public override void MouseEnter()
    {
        showHighlight.Invoke();
    }

    public override void MouseExit()
    {
        hideHighlight.Invoke();
    }
}
