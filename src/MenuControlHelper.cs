/*
 * Singleton that tracks the left mouse button for menus. While the button is held, it turns mouse
 * movement into a per-frame drag vector on the world XZ plane. A click counts only if no drag
 * happened between press and release.
 */
using UnityEngine;
using Mivoza;

public class MenuControlHelper : MonoBehaviour
{
    public static MenuControlHelper instance;

    /// <summary>
    /// Set true on press, cleared once a drag is seen, and read on the release frame.
    /// </summary>
    bool mouseClickValid;
    Vector3 originalDragPosition;

    Vector3 dragVector;

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if(GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse))
        {
            mouseClickValid = true;
            originalDragPosition = Input.mousePosition;
        }
        if(GameInputManager.GetKey(GameInputManager.Control.LeftMouse))
        {
            // This reads the drag vector from the previous frame, before it is recomputed below.
            if(MouseDragged())
            {
                mouseClickValid = false;
            }
            // The mouse delta since the last frame is turned into viewport units, so a move across
            // the full screen width gives 1.
            var dragVectorNormal = CameraFinder.main.ScreenToViewportPoint(originalDragPosition - Input.mousePosition);
            float depth = GetMouseClickPosition().distance;

            // Screen Y maps to world Z, and the result is scaled by the raycast hit distance. A
            // missed raycast gives distance 0, which makes the vector zero.
            dragVector = new Vector3(dragVectorNormal.x, 0, dragVectorNormal.y) * depth;
            // The reference resets each frame, so the vector holds only this frame's movement.
            originalDragPosition = Input.mousePosition;
        }
        else
        {
            dragVector = Vector3.zero;
            // On the release frame the flag is left as it was, so MouseClicked can still see a
            // drag.
            if(!GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse))
            {
                mouseClickValid = true;
            }
        }
    }

    static RaycastHit GetMouseClickPosition()
    {
        Physics.Raycast(CameraFinder.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hitData, Mathf.Infinity);
        return hitData;
    }

    public bool MouseClicked()
    {
        // This is true only on the release frame, and only if no drag happened since the press.
        return GameInputManager.GetKeyUp(GameInputManager.Control.LeftMouse) && mouseClickValid;
    }

    public bool MouseDragged()
    {
        return dragVector.magnitude > 0.00001f;
    }
}
