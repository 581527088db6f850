/*
 * Each frame, turns the main input axes into a flat X/Z direction for the DuckMovementBasic
 * singleton and calls Jump while the jump control reports pressed. While disableControls is set,
 * it sends a zero direction instead and skips jumping.
 */
using UnityEngine;

public class DuckControlBasic : MonoBehaviour
{
    public static DuckControlBasic instance;
    [HideInInspector]public bool disableControls;
    DuckMovementBasic duckMovement { get { return DuckMovementBasic.instance; } }

    private void Start()
    {
        // Only the first instance registers. Later ones still run Update but are not the
        // singleton.
        if (instance == null)
            instance = this;
    }

    void Update()
    {
        if (disableControls)
        {
            // A zero vector is pushed every frame while disabled, not just once.
            duckMovement.MoveInDirection(Vector3.zero);
            return;
        }

        float horizontalInput = GameInputManager.HorizontalMain();
        float verticalInput = GameInputManager.VerticalMain();
        duckMovement.MoveInDirection(new Vector3(horizontalInput, 0, verticalInput));

        if (GameInputManager.GetKey(GameInputManager.Control.Jump))
        {
            duckMovement.Jump();
        }
    }
}
