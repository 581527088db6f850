/*
 * Drives an on-screen cursor for gamepad input. Awake caches the RectTransform and child image and
 * publishes the static instance. Update shows the image only when ShouldHide is false. MoveCursor
 * places the cursor and then clamps its anchored position to a fixed screen box.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class GamepadCursor : MonoBehaviour
{
    public static GamepadCursor instance;
    private Image image;

    internal RectTransform gamepadCursor;
    public Vector2 anchoredPosition => gamepadCursor.anchoredPosition;

    void Awake()
    {
        gamepadCursor = GetComponent<RectTransform>();
        image = GetComponentInChildren<Image>();
        instance = this;
    }

    public static bool ShouldHide()
    {
        // The cursor is hidden when no gamepad is in use, when a popup, context menu or HUD menu
        // is open, or when the flock's duck menu is in any state other than Close or Direct.
        return !GameInputManager.usingGamepad
               || PopupManager.popupShowing
               || ContextMenu.isShowing
               || HUD.isMenuOpen
               || (TheFlockManager.instance && TheFlockManager.instance.GetDuckMenu().currentState != DuckMenu.MenuState.Close &&
                   TheFlockManager.instance.GetDuckMenu().currentState != DuckMenu.MenuState.Direct);
    }

    void Update()
    {
        if (ShouldHide())
        {
            image.gameObject.SetActive(false);
            return;
        }
        image.gameObject.SetActive(true);
    }

    public void MoveCursor(Vector2 newPosition)
    {
        transform.position = newPosition;

        var pos = gamepadCursor.anchoredPosition;
        gamepadCursor.anchoredPosition = ClampToScreen(pos);
    } 

    public Vector2 ClampToScreen(Vector2 position)
    { 
        var cursorSize = gamepadCursor.sizeDelta / 2;

        // The bounds form a fixed box of ±960 by ±540 in anchored units.
        float minX = -960;
        float maxX = 960;

        float minY = -540;
        float maxY = 540;
            
        // Only the right and bottom limits are inset by half the cursor size: with a 40 by 40
        // cursor, x is held to [-960, 940] and y to [-520, 540].
        return new Vector2(
            Mathf.Clamp(position.x, minX, maxX - cursorSize.x), 
            Mathf.Clamp(position.y, minY+ cursorSize.y, maxY));
    }
}
