using UnityEngine;
using Mivoza;

public class TestMoveAnimation : MonoBehaviour
{
    bool swimming = false;

    // Start is called before the first frame update
    void Start()
    {
        // A very low water line keeps the avatar out of the swimming look.
        GetComponentInChildren<Avatar>().SetWaterLine(-999);
    }

    // Update is called once per frame
    void Update()
    {
        // Looked up every frame, so a swapped child avatar is still found.
        var animation = GetComponentInChildren<DuckAnimation>();

        if (GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            // After the happy expression ends, the callback falls back to the breathing idle in
            // the same direction.
            animation.ExpressionHappy(DuckAnimation.Direction.SouthEast, () =>
            {
                animation.Idle(DuckAnimation.Direction.SouthEast, DuckAnimation.IdleType.Breathe);
            });
        }
    }
}
