/*
 * Rotates a tile half a turn around Y over the given time. FlipTile returns false while a flip is
 * still animating, and otherwise starts one and returns true.
 */
using UnityEngine;
using JetBrains.Annotations;
using Mivoza;
using static Mivoza.CollisionHelper;

public class TileFlip : MonoBehaviour
{
    public Transform tile;
    bool animating;
    public bool FlipTile(float flipTime, bool flipDirection)
    {
        if (animating) return false;
        
        float oldAngle = tile.eulerAngles.y;
        float newAngle = tile.eulerAngles.y + (flipDirection ? 180 : -180);
        animating = true;
        Mivoza.Co.Animate(flipTime, f => tile.eulerAngles = tile.eulerAngles.WithY(f.Lerp(oldAngle,  newAngle))).Then(() => animating = false);
        return true;
    }
}
