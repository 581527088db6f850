/*
 * Moves the flock scene camera each frame around a focus point and a zoom value. A state chooses
 * what drives the focus point: in free mode it is mouse drag, keys, gamepad axes and screen-edge
 * scrolling; in the focus states it is a target transform; stairs and the beach cave use fixed
 * views; and the interior has its own depth and yaw. Update then damps zoom, pitch, yaw and the
 * focus point, and places the camera back along its forward axis from that point. It uses unscaled
 * time, so the camera keeps moving while time is paused. Outside the interior, the focus point is
 * held inside a list of camera bounds that grows as areas unlock.
 */
using UnityEngine;
using System.Collections.Generic;
using Mivoza;

public class FlockCamera : MonoBehaviour
{
    /// <summary>
    /// DefaultDuck shares Free's value, so comparing against either matches the same state.
    /// </summary>
    public enum State
    {
        Free,
        Focus,
        Interior,
        Stairs,
        Tutorial,
        FishingBeachCave,
        FocusBuilding,
        Unlocking,
        DefaultDuck = Free
    }

    public State state = State.Free;

    /// <summary>
    /// World point the camera aims at. Update rewrites it from input or the current state before
    /// smoothing toward it.
    /// </summary>
    internal Vector3 cursorPosition = new Vector3(10, 1.25f, -20);

    /// <summary>
    /// Clamp01 keeps it in 0..1 whenever the player zooms. It is passed as the first argument to
    /// Lerp with 10 and 40 to get the camera distance.
    /// </summary>
    internal float zoom = 0.5f;

    /// <summary>
    /// Scales the camera distance outside the interior only.
    /// </summary>
    public float zoomMultiplier = 1f;

    public Transform focusObject; // objects that the camera will focus on and always center at it
    public Transform fishingBeachCave;

    internal bool buildMode = false;

    /// <summary>
    /// Drag offsets are multiplied by Lerp of zoom between these two values.
    /// </summary>
    float dragSpeedClose = 10;
    float dragSpeedFar = 40;

    /// <summary>
    /// With this default, y is 100.5, above the isInside threshold of 100, so the interior view
    /// counts as inside.
    /// </summary>
    internal Vector3 interiorFocusPosition = new Vector3(5,100.5f,-20);

    float rotationX = 30;
    float targetRotationX = 30;

    //This is used to lessen or increase camera sensitivity for keyboard input.
    [Range(0.0f,1.0f)]
    public float cameraSpeedMultiplier = 1f;
    
    [System.Serializable]
    public class CameraBounds
    {
        public Bounds bounds;
    }

    /// <summary>
    /// Only bounds added to cameraBounds limit the focus point. All three fields are also drawn as
    /// gizmos.
    /// </summary>
    public CameraBounds initialBounds, riverBounds, thornsBounds; //this decides where the camera will move

    /// <summary>
    /// Order matters for BoundsContains, which reports the first bounds that contain a point.
    /// </summary>
    private List<CameraBounds> cameraBounds;

    public static FlockCamera instance;

    private void Awake()
    {
        // The last FlockCamera to wake becomes instance.
        instance = this;

        cameraBounds = new List<CameraBounds>();
        cameraBounds.Add(initialBounds);
        // The river area is allowed once the swimming trainer is unlocked or in the flock; the
        // thorns area is allowed once brambles are unlocked.
        SaveData.OverworldCharacterStatus trainerStatus = SaveData.GetCharacterStatus(SaveData.OverworldCharacter.SwimmingTrainer);
        if (trainerStatus == SaveData.OverworldCharacterStatus.Unlocked || trainerStatus == SaveData.OverworldCharacterStatus.InFlock)
        {
            cameraBounds.Add(riverBounds);
        }

        if (SaveData.profile.theFlock.bramblesUnlocked)
        {
            cameraBounds.Add(thornsBounds);
        }
    }

    /// <summary>
    /// SmoothDamp velocity for smoothFocusPosition. The other velocity fields pair with their own
    /// damped values in the same way.
    /// </summary>
    Vector3 velocity; //this is how fast the camera moves

    Vector3 smoothFocusPosition;
    Vector3 startMousePosition;
    Vector3 startFocusPosition;

    float zoomVelocity;
    float smoothZoom;
    /// <summary>
    /// Zoom recorded on each free-mode frame and restored by ReturnToFreeCamera.
    /// </summary>
    float lastFreeZoom;


    private void Start()
    {
        smoothFocusPosition = GetFocusPosition();
        smoothZoom = zoom;

        float dist = Mivoza.ExtensionMethods.Lerp(smoothZoom, 10, 40) * zoomMultiplier;
        // Places the camera on its forward line at the starting distance, so the first frame
        // begins at the focus point without damping.
        transform.position = smoothFocusPosition - transform.forward * dist; //this gets rid of whatever angle it currently is at
    }

    public bool isInside
    {
        get
        {
            return GetFocusPosition().y > 100;
        }
    }

    public void FocusDuck(Transform duckTransform)
    {
        // Focus requests are ignored indoors, leaving the interior view in control.
        if (state == State.Interior)
        {
            return;
        }

        focusObject = duckTransform;
        state = State.Focus;
    }

    public void FocusBuilding(Transform buildingTransform)
    {
        if (state == State.Interior)
        {
            return;
        }
        focusObject = buildingTransform;
        state = State.FocusBuilding;
    }

    public void FocusUnlock()
    {
        // Unlocking keeps the current focus point; Update then only sets pitch 30, yaw 0 and zoom
        // 0.75.
        state = State.Unlocking;
    }

    public void UnlockVines()
    {
        // Adds without checking for an existing entry. Containment and closest-point results are
        // the same for each copy, so repeats do not change them.
        cameraBounds.Add(thornsBounds);
    }

    //Check if contains position
    public bool BoundsContains(Vector3 position, out CameraBounds containedBounds)
    {
        // containedBounds stays null whenever false is returned.
        containedBounds = null;

        foreach (var bounds in cameraBounds)
        {
            if (bounds.bounds.Contains(position))
            {
                containedBounds = bounds;
                return true;
            }
        }

        return false;
    }

    public Vector3 ClosestPointInBounds(Vector3 position)
    {
        // Starting at 9999 means bounds farther away than that are never chosen. With none closer,
        // or an empty list, the input is returned unchanged. Bounds.ClosestPoint returns the point
        // itself, at distance 0, when it is inside.
        float closestDistance = 9999;
        Vector3 closest = position;

        foreach (var bounds in cameraBounds)
        {
            Vector3 closestInBounds = bounds.bounds.ClosestPoint(position);
            float distance = Vector3.Distance(position, closestInBounds);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = closestInBounds;
            }
        }

        return closest;
    }

    public void FocusStairs()
    {
        state = State.Stairs;
    }

    public void FocusFishingBeachCave()
    {
        state = State.FishingBeachCave;
    }

    public void ReturnToFreeCamera(float minimumZoom = 0, bool resetPosition = false, bool quick = false)
    {
        buildMode = false;

        // Leaving a focus state while the focus point is indoors returns to the interior view at
        // zoom 0.5 instead. In that case minimumZoom and resetPosition are ignored.
        if (isInside && (state == State.Focus || state == State.FocusBuilding))
        {
            state = State.Interior;
            zoom = 0.5f;
            return;
        }

        // Restores the last free zoom, passed through Max with minimumZoom.
        zoom = Mivoza.ExtensionMethods.Max(lastFreeZoom, minimumZoom);
        state = State.Free;

        if (resetPosition)
        {
            cursorPosition = new Vector3(10, 1.25f, -20);
            // quick skips Update's damping by snapping smoothFocusPosition and the camera to the
            // reset point. The distance uses the current smoothZoom, not the restored zoom.
            if (quick)
            {
                Debug.Log("QUICK move");
                //fix for free cam focus point not being basec on cursor position
                smoothFocusPosition = cursorPosition;
                float dist = Mivoza.ExtensionMethods.Lerp(smoothZoom, 10, 40) * zoomMultiplier;
                transform.position = smoothFocusPosition - transform.forward * dist; //this gets rid of whatever angle it currently is at
                Debug.Log("TransofrmSet");
            }
        }
    }

    public void EnterBuildMode()
    {
        // buildMode is set after the call because ReturnToFreeCamera clears it. Only the first
        // entry resets the state and zoom.
        if (!buildMode)
        {
            ReturnToFreeCamera(0.5f, false);
        }
        buildMode = true;
    }

    public void MoveToInterior()
    {
        // Also snaps smoothFocusPosition, so the camera jumps indoors rather than gliding in from
        // outside.
        smoothFocusPosition = interiorFocusPosition;
        zoom = 0.5f;
        state = State.Interior;
        cursorPosition = interiorFocusPosition;
    }

    public void ResetInteriorPosition()
    {
        interiorFocusPosition = new Vector3(5, 100.5f, -20);
    }

    private bool disableArrowKeys
    {
        get
        {
            return HUD.isMenuOpen;
        }
    }

    Vector3 keyboardVelocity;
    Vector3 keyboardTargetPosition;

    float rotationY = 0f;
    float rotationYVelocity = 0f;
    float smoothRotationY = 0f;

    float rotationXSpeed;

    public bool disableControls = false;

    public float indoorZ; // this is used to save the camera position if it goes indoors

    internal bool lockZoom = false;

    /// <summary>
    /// Returns the zoom in use before locking, so a later UnlockZoom can restore it. lockZoom
    /// blocks indoor dragging, keys and scrolling; free-mode zoom does not check it.
    /// </summary>
    public float LockZoom(float value = 0)
    {
        float prevZoom = zoom;
        zoom = value;
        lockZoom = true;
        return prevZoom;
    }

    public void UnlockZoom(float value)
    {
        zoom = value;
        lockZoom = false;
    }

    void Update()
    {
        if (GameInputManager.AnyGamePadPress(true, out KeyCode? key, out int axisPressed))
        {
            Debug.Log("key " + key + " axis " + axisPressed);
        }

        // While a popup shows, nothing moves or damps, and damping resumes from the same values
        // afterwards.
        if (PopupManager.popupShowing)
        {
            return;
        }

        // Kept so KeepOnScreen can undo a cursor move that leaves the screen.
        var prevCursor = cursorPosition;

        // gamepad has its own cursor and can't select random things off screen (trees etc)
        var useRaycastFocusPoint = !GameInputManager.usingGamepad;

        if (useRaycastFocusPoint)
        {
            // With a mouse, the cursor is reset each frame to the bounds-limited focus point, so
            // drags and key moves start from inside the bounds.
            cursorPosition = GetFocusPosition();
        }

        // Only states that set yaw this frame get it; all others damp back toward 0.
        rotationY = 0f; //needs to be reset all the time

        // Fixed views overwrite cursor, pitch, yaw and zoom on every frame while the state holds.
        if (state == State.Stairs)
        {
            cursorPosition = new Vector3(-1, 2, -18);
            targetRotationX = 20;
            rotationY = -10;
            zoom = 0.2f;
        }
        if (state == State.FishingBeachCave)
        {
            cursorPosition = new Vector3(70, 4 , -13);
            targetRotationX = 20;
            rotationY = 10;
            zoom = 0.5f;
        }
        if (state == State.Unlocking)
        {
            targetRotationX = 30;
            rotationY = 0;
            zoom = 0.75f;
        }

        if (state == State.Interior)
        {
            if (DuckMenu.showing)
            {
                // Returning here also skips damping and placement, so the camera holds still while
                // the duck menu is open.
                return;
            }
            // indoorZ restarts from the base depth each frame, so drag and key input only offset
            // it for the current frame; a drag offsets it by at most 1.
            indoorZ = interiorFocusPosition.z;

            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && !lockZoom)
            {
                startMousePosition = CameraFinder.viewportMousePosition;
                startFocusPosition = GetFocusPosition();
            }
            if (GameInputManager.GetKey(GameInputManager.Control.LeftMouse) && !lockZoom)
            {
                Vector3 diff = (startMousePosition - CameraFinder.viewportMousePosition) * Mivoza.ExtensionMethods.Lerp(zoom, dragSpeedClose, dragSpeedFar);
                // Horizontal drag becomes yaw, clamped to ±10 degrees. Its sign flips for drags
                // that started at or below y 0.5.
                rotationY = Mivoza.ExtensionMethods.Clamp(diff.x * (startMousePosition.y > 0.5f ? 1 : -1), -10, 10);

                indoorZ += Mivoza.ExtensionMethods.Clamp(diff.y, -1, 1);
            }
            else if (!disableArrowKeys && !lockZoom)
            {
                //Sets camera to focus to keyboard input if any arrow keys are being used.
                if (GameInputManager.usingGamepad)
                {
                    var axis = GameInputManager.GetNormalizedAxisMain();
                    var axisSecondary = GameInputManager.GetNormalizedAxisSecondary();

                    cursorPosition.x += axis.x * 0.1f;
                    cursorPosition.y += axis.y * 0.1f;

                    // Secondary stick x maps to yaw between -10 and 10, and its y offsets depth.
                    // The main stick moves the cursor in x and y.
                    rotationY = Mivoza.ExtensionMethods.Lerp(Mivoza.ExtensionMethods.InverseLerp(axisSecondary.x, -1, 1), -10, 10);

                    indoorZ += axisSecondary.y;
                }
                else
                {
                    var axis = GameInputManager.GetNormalizedAxisMain();

                    rotationY = Mivoza.ExtensionMethods.Lerp(Mivoza.ExtensionMethods.InverseLerp(axis.x, -1, 1), -10, 10);

                    indoorZ += axis.y;
                }


            }
            if (!lockZoom)
            {
                // For example, zoom 0.5, scroll 1 and a 0.016 s frame give 0.484.
                zoom = Mathf.Clamp01(zoom - Input.mouseScrollDelta.y * Time.unscaledDeltaTime); // zooming
                zoom = Mivoza.ExtensionMethods.Min(zoom, 0.2f);
            }
        }

        // Free-mode input also stops while a context menu shows or controls are disabled.
        if (state == State.Free && !PopupManager.popupShowing && !ContextMenu.isShowing && !disableControls)
        {
            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse))
            {
                startMousePosition = CameraFinder.viewportMousePosition;
                startFocusPosition = GetFocusPosition();
            }
            if (GameInputManager.GetKey(GameInputManager.Control.LeftMouse))
            {
                Vector3 diff = (startMousePosition - CameraFinder.viewportMousePosition) * Mivoza.ExtensionMethods.Lerp(zoom, dragSpeedClose, dragSpeedFar);
                // Drag x maps to world x and drag y to world z, measured from the focus point at
                // the start of the drag.
                cursorPosition = startFocusPosition + new Vector3(diff.x, 0, diff.y);
            }
            else if (!disableArrowKeys)
            {

                //Sets camera to focus to keyboard input if any arrow keys are being used.
                float keyboardSpeed = Time.unscaledDeltaTime * Mivoza.ExtensionMethods.Lerp(zoom,4,15);
                // Unscaled time keeps key movement working when timeScale is 0.
                var axis = GameInputManager.GetNormalizedAxisMain();
                cursorPosition.x += axis.x * keyboardSpeed * cameraSpeedMultiplier;
                cursorPosition.z += axis.y * keyboardSpeed * cameraSpeedMultiplier;
            }
            // Zoom input is ignored while the flock manager is animating.
            if (TheFlockManager.instance.state != TheFlockManager.State.Animating)
            {
                zoom = Mathf.Clamp01(zoom - GameInputManager.Zoom() * Time.unscaledDeltaTime);  // zooming            
            }
            

            //edge of screen movement should only be used if we're using a mouse
            if (buildMode && !GameInputManager.usingGamepad)
            {
                Vector3 mousePos = Input.mousePosition;
                var width = Screen.width;
                var height = Screen.height;
                // For example, mouse x 100 on a 1920-wide screen gives 0.052, below 0.2, so the
                // cursor drifts left. Corners move on both axes.
                float x = mousePos.x / width;
                float y = mousePos.y / height;

                float edgeMoveSpeed = Time.unscaledDeltaTime * Mivoza.ExtensionMethods.Lerp(zoom,7,15);
                if (x < 0.2f)
                {
                    cursorPosition += Vector3.left * edgeMoveSpeed;                    
                }
                if (x > 0.8f)
                {
                    cursorPosition += Vector3.right * edgeMoveSpeed;                    
                }
                if (y < 0.2f)
                {
                    cursorPosition += Vector3.back * edgeMoveSpeed;                    
                }
                if (y > 0.8f)
                {
                    cursorPosition += Vector3.forward * edgeMoveSpeed;                    
                }
            }
            lastFreeZoom = zoom;            
        }

        if (state == State.Focus)
        {
            // Focus aims 1.25 above the target and forces zoom 0, while FocusBuilding keeps the
            // current zoom. focusObject must be set in both states.
            cursorPosition = focusObject.position + Vector3.up * 1.25f; //this makes it focus on the duck
            zoom = 0;
        }

        if (state == State.FocusBuilding)
        {
            cursorPosition = focusObject.position + Vector3.up * 1.25f;
        }

        // smoothTime is 0.1 s, and the 999 speed cap is high enough that it hardly limits the
        // motion.
        smoothZoom = Mathf.SmoothDamp(smoothZoom, zoom, ref zoomVelocity, 0.1f, 999, Time.unscaledDeltaTime);

        if (state == State.Free || state == State.Focus)
        {
            float rot = Mivoza.ExtensionMethods.Remap(smoothZoom, 0, 0.25f, 20, 30);

            if (buildMode)
            {
                rot = Mivoza.ExtensionMethods.Remap(smoothZoom, 0.5f, 1, 30, 40);
            }
            // If Remap yields NaN, the previous pitch target is kept.
            if (!float.IsNaN(rot))
            {
                targetRotationX = rot;
            }
            
        }

        if(state == State.Interior)
        {
            targetRotationX = Mivoza.ExtensionMethods.Remap(smoothZoom, 0, 0.2f, 10, 20);
        }

        smoothRotationY = Mathf.SmoothDampAngle(smoothRotationY, rotationY, ref rotationYVelocity, 0.1f, 999, Time.unscaledDeltaTime);

        // Only free and interior views are kept on screen; fixed and focus views may place the
        // cursor anywhere.
        if (state == State.Free || state == State.Interior)
        {
            KeepOnScreen(prevCursor);
        }

        rotationX = Mathf.SmoothDampAngle(rotationX, targetRotationX, ref rotationXSpeed, 0.1f, 999, Time.unscaledDeltaTime);
       
        transform.eulerAngles = new Vector3(rotationX, smoothRotationY, 0);

        // Damps toward GetFocusPosition rather than cursorPosition, so the bounds limit applies to
        // where the camera looks.
        smoothFocusPosition = Vector3.SmoothDamp(smoothFocusPosition, GetFocusPosition(), ref velocity, 0.1f, 999, Time.unscaledDeltaTime); //This is used to final-adjust the cam.

        // The interior uses a 30-degree field of view; every other state uses 10.
        CameraFinder.main.fieldOfView = state == State.Interior ? 30 : 10;
        float dist = Mivoza.ExtensionMethods.Lerp(smoothZoom, 10, 40) * (state == State.Interior ? 1 : zoomMultiplier);
        // Subtracting forward times distance keeps the focus point on the camera's view axis,
        // whatever the rotation.
        var pos = smoothFocusPosition - transform.forward * dist; //this gets rid of whatever angle it currently is at
        transform.position = pos;

        if (GameInputManager.usingGamepad)
        {
            //move the cursor
            var cursorScreenPosition = (Vector2)CameraFinder.main.WorldToScreenPoint(cursorPosition);

            // The gamepad cursor is drawn where cursorPosition projects onto the screen.
            GamepadCursor.instance.MoveCursor(cursorScreenPosition);
        }
    }

    private void KeepOnScreen(Vector3 oldPosition)
    {
        // If either axis falls outside the screen, the whole move is undone, not just that axis.
        var cursorScreenPosition = (Vector2)CameraFinder.main.WorldToScreenPoint(cursorPosition);

        if (cursorScreenPosition.x < 0 || cursorScreenPosition.x > Screen.width)
        {
            cursorPosition = oldPosition;
        }

        if (cursorScreenPosition.y < 0 || cursorScreenPosition.y > Screen.height)
        {
            cursorPosition = oldPosition;
        }
    }

    Vector3 GetFocusPosition()
    {
        // Indoors, the focus comes from interiorFocusPosition with indoorZ as depth; elsewhere it
        // comes from cursorPosition.
        Vector3 position = state == State.Interior ? CollisionHelper.WithZ(interiorFocusPosition, indoorZ) : cursorPosition;        

        if (state != State.Interior && !BoundsContains(position, out _ ))
        {
            var boundsPoint = ClosestPointInBounds(position);
            // A point outside all bounds moves to the nearest bounds point, keeping its original
            // height.
            position = CollisionHelper.WithY(boundsPoint, position.y);
        }

        return position;
    }

    public RaycastHit MousePositionRaycast(int layerMask = 1, bool useLayerMask = true)
    {
        // Aims from the mouse, or from the gamepad cursor's transform position when a gamepad is
        // in use.
        var ray = CameraFinder.main.ScreenPointToRay(!GameInputManager.usingGamepad ? Input.mousePosition : GamepadCursor.instance.transform.position);

        RaycastHit hit;

        if (useLayerMask)
        {
            // The default mask 1 tests layer 0 only. When nothing is hit, hit stays at its default
            // and hit.collider is null.
            Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
        }
        else
        {
            Physics.Raycast(ray, out hit, Mathf.Infinity);
        }


        return hit;
    }

    public RaycastHit GetKeyboardClickPosition(int layerMask = 1, bool useLayerMask = true)
    {
        RaycastHit hit;
        if (useLayerMask)
        {
            // Casts a sphere of radius 2 from the camera along its view, so objects near the view
            // centre still count as hits.
            Physics.SphereCast(transform.position, 2, transform.forward, out hit, Mathf.Infinity, layerMask);
        }
        else
        {
            Physics.SphereCast(transform.position, 2, transform.forward, out hit, Mathf.Infinity);
        }

        //ATTEMPT DEBUG RAYS
        Vector3 sphereCastLeft = transform.position - transform.right;
        Vector3 sphereCastRight = transform.position + transform.right;
        Vector3 sphereCastUp = transform.position + transform.up;
        Vector3 sphereCastDown = transform.position - transform.up;

        // Draws five 25-unit lines that last 3 seconds and are visible in the Scene view.
        Debug.DrawLine(sphereCastLeft, sphereCastLeft + (25) * transform.forward, Color.red, 3.0f);
        Debug.DrawLine(sphereCastRight, sphereCastRight + (25) * transform.forward, Color.red, 3.0f);
        Debug.DrawLine(sphereCastUp, sphereCastUp + (25) * transform.forward, Color.red, 3.0f);
        Debug.DrawLine(sphereCastDown, sphereCastDown + (25) * transform.forward, Color.red, 3.0f);
        Debug.DrawLine(transform.position, transform.position + (25) * transform.forward, Color.red, 3.0f);

        return hit;
    }

    public RaycastHit GetMiddleCameraPoint()
    {
        RaycastHit hit;
        // Uses Unity's default raycast layers, since no mask is passed.
        Physics.Raycast(transform.position, transform.forward, out hit, Mathf.Infinity);

        return hit;
    }

    public void AddThornsBounds()
    {
        // Has the same effect as UnlockVines.
        cameraBounds.Add(thornsBounds);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red.WithAlpha(0.25f);
        // Extents times two gives the full size. All three bounds are drawn whether or not they
        // are unlocked.
        Gizmos.DrawCube(initialBounds.bounds.center, initialBounds.bounds.extents * 2);

        Gizmos.color = Color.blue.WithAlpha(0.25f);
        Gizmos.DrawCube(riverBounds.bounds.center, riverBounds.bounds.extents * 2);

        Gizmos.color = Color.magenta.WithAlpha(0.25f);
        Gizmos.DrawCube(thornsBounds.bounds.center, thornsBounds.bounds.extents * 2);
    }
}
