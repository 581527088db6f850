/*
 * Plays a list of sprites once on an Image, one frame per physics step, then destroys its own
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class CookbookPageTurnAnimation : MonoBehaviour
{
    public int activeFrame { get { return currentSpriteIndex + 1; } }

    List<Sprite> animationSprites;

    bool playing;
    int currentSpriteIndex;

    void FixedUpdate()
    {
        if (!playing)
        {
            return;
        }

        currentSpriteIndex++;

        if(currentSpriteIndex >= animationSprites.Count)
        {
            Destroy(gameObject);
            return;
        }

        GetComponent<Image>().sprite = animationSprites[currentSpriteIndex];
    }

    public void StartAnimation(List<Sprite> sprites)
    {
        animationSprites = sprites;
        // The index starts at -1 so the first step shows frame 0: with three sprites the steps
        // show 0, 1 and 2, the fourth destroys the object, and activeFrame reads 1 to 3 in the
        // meantime.
        currentSpriteIndex = -1;

        playing = true;
        // The list needs at least one sprite.
        GetComponent<Image>().sprite = animationSprites[0];
    }
}
