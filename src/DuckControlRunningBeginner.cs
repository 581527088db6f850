/*
 * Reads the four direction keys as -1, 0 or 1 values and passes them to the
 * DuckMovementRunningBeginner singleton. Left and right run along slopeDirection, and forward and
 * back go straight into Z. While disableControls is set, only a zero vector is sent.
 */
using UnityEngine;

public class DuckControlRunningBeginner : MonoBehaviour
{
    public static DuckControlRunningBeginner instance;

    public Vector2 slopeDirection = new Vector2(1, 0);

    [HideInInspector]
    public bool disableControls;

    DuckMovementRunningBeginner duckMovement { get { return DuckMovementRunningBeginner.instance; } }

    private void Start()
    {
        if (instance == null)
            instance = this;
    }

    void Update()
    {
        if (disableControls)
        {
            duckMovement.PlayerInput(Vector3.zero);
            return;
        }

        // Right wins when both keys are held, so Right plus Left gives 1. Forward likewise wins
        // over Back.
        int horizontalInput = GameInputManager.GetKey(GameInputManager.Control.Right) ? 1 : GameInputManager.GetKey(GameInputManager.Control.Left) ? -1 : 0;
        int verticalInput = GameInputManager.GetKey(GameInputManager.Control.Forward) ? 1 : GameInputManager.GetKey(GameInputManager.Control.Back) ? -1 : 0;

        // Example: slopeDirection (0.8, 0.6) with Left held gives (-0.8, -0.6, verticalInput). The
        // default (1, 0) moves purely along X.
        Vector2 direction = slopeDirection * horizontalInput;
        duckMovement.PlayerInput(new Vector3(direction.x, direction.y, verticalInput));
    }
}
