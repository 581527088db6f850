using UnityEngine;

/// <summary>
/// The duck at the start line who waves the racers off.
/// </summary>
public class Referee : MonoBehaviour
{
    public void BeginCountdown()
    {
        GetComponentInChildren<DuckAnimation>().RefereeStart(DuckAnimation.Direction.South);
    }
}
