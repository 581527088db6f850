using UnityEngine;

public class BackgroundScaler : MonoBehaviour
{
    private SpriteRenderer background;
    private Vector2 sizeInWorld;
    private const float Offset = 0.01f;

    void Awake()
    {
        // Get Sprite
        background = GetComponent<SpriteRenderer>();

        // Uses the first camera Unity lists, not necessarily Camera.main.
        var cam = Camera.allCameras[0];

        // Get "measurements" of world space (specifically how many units the camera sees) using ScreenToWorldSpace          
        var upperRight = cam.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
        var bottomLeft = cam.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));
        var upperLeft  = cam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        // Visible width and height of the screen in world units.
        sizeInWorld = new Vector2(upperRight.x - upperLeft.x, bottomLeft.y - upperLeft.y);

        // Scale image if world is bigger than the picture
        if (background.bounds.size.y < sizeInWorld.y)
        {
            // Visible height 10 and sprite height 8 give at least 1.25 + 0.01 = 1.26; the larger of both ratios is used.
            transform.localScale *= Mathf.Max(sizeInWorld.y / background.bounds.size.y, sizeInWorld.x / background.bounds.size.x) + Offset;
        }
        else if (background.bounds.size.x < sizeInWorld.x)
        {
            transform.localScale *= (sizeInWorld.x / background.bounds.size.x) + Offset;
        }
    }
}
