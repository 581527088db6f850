/*
 * Places a caught fish sprite on the fishing hook whenever UpdateHookedFish is given the hook
 * position, turning it toward the camera. While the fish fights it flips back and forth.
 */
using UnityEngine;
using Mivoza;
using FishingBeach;

public class HookedFish : MonoBehaviour
{
    public void Init(int fishIndex)
    {
        var fishImage = GetComponentInChildren<SpriteRenderer>();
        fishImage.sprite = FishingManager.instance.fishSprites[fishIndex];

        // Shifts the sprite along local x by half its width, so with a centred pivot one end sits
        // on the hook.
        fishImage.transform.localPosition = CollisionHelper.WithX(fishImage.transform.localPosition, fishImage.size.x / 2);
    }

    public void UpdateHookedFish(Vector3 hookPosition)
    {
        transform.position = hookPosition;
        transform.forward = CameraFinder.main.transform.position - transform.position;
        
        if (FishingManager.instance.fighting)
        {
            // (6·t) mod 2π is above π for half of each 1.05-second cycle, so the x scale flips
            // about every 0.52 seconds.
            transform.localScale = CollisionHelper.WithX(Vector3.one, 6f * Time.time % (Mathf.PI * 2) > Mathf.PI ? 1 : -1);
        }
        else
        {
            transform.localScale = Vector3.one;
            transform.rotation *= Quaternion.Euler(Vector3.forward * 270);
        }
    }
}
