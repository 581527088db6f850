/*
 * Gives a child SpriteRenderer a random sprite from the list on Start and again whenever
 * UpdateSprite is called.
 */
using UnityEngine;
using Mivoza;

public class SpriteSwapper : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    public Sprite[] sprites;
    void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }
    void Start()
    {
        spriteRenderer.sprite = sprites.Random();
    }

    public void UpdateSprite()
    {
        // Looks the renderer up again instead of using the one cached in Awake.
        GetComponentInChildren<SpriteRenderer>().sprite = sprites.Random();
    }
}
