/*
 * Relays each AnimationStarted call to the listeners wired to the OnAnimationStarted UnityEvent.
 */
using UnityEngine;

public class OnAnimationStartedEventSend : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent OnAnimationStarted;

    public void AnimationStarted()
    {
        OnAnimationStarted.Invoke();
    }
}
