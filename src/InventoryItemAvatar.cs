/*
 * Shows a small portrait of the duck an item is equipped on, polling the item every frame. The
 * portrait scales in once equipped and scales out when the item is unequipped or moves to another
 * duck. If the item moves, the next Show after the hide finishes picks up the new duck. Init must
 * run before the first Update, which reads item.
 */
using UnityEngine.UI;
using UnityEngine;
using Mivoza;

public class InventoryItemAvatar : MonoBehaviour
{
    public Image border;
    public Image bg;
    public RawImage duckImage;
    bool showing;
    EquippableItem item;
    Duck duck;
    void Awake()
    {

    }

    public void Init(EquippableItem equippableItem)
    {
        item = equippableItem;
        showing = false;
        transform.SetScaleXYZ(0);
        // The material is copied so that setting the outline colour affects only this avatar.
        duckImage.material = new Material(duckImage.material);
    }

    void Update()
    {
        CheckForChanges();

        if (!showing && item.isEquipped) Show();
    }

    void Show()
    {
        gameObject.Activate();
        showing = true;
        transform.SetScaleXYZ(0);

        duck = SaveData.profile.flockDucks.Find((d) => d.id == item.equippedDuckId);

        

        // The border is the body colour mixed halfway toward white and the background halfway
        // toward black. The outline matches the border.
        border.color = 0.5f.Lerp(duck.appearance.bodyColour, Color.white);
        bg.color = 0.5f.Lerp(duck.appearance.bodyColour, Color.black);
        duckImage.materialForRendering.SetColor("_OutlineColor", border.color);


        // The headshot arrives through a callback, so the scale-in waits until the texture is set.
        AvatarImage.GetDuckHeadShot(duck.appearance.Copy(), (texture) =>
        {
            duckImage.texture = texture;
            
            Co.Animate(0.2f, (f) => transform.SetScaleXYZ(f), Co.Ease.Out);
        });
    }

    public void CheckForChanges()
    {
        if (!item.isEquipped && showing)
        {
            Hide();
        }
        // If the item is now equipped on a different duck, the avatar hides. Once the hide
        // finishes and showing is false, Update calls Show again, which looks up the new duck.
        if (duck != null && duck.id != item.equippedDuckId && showing)
        {
            Hide();
        }
    }

    void Hide()
    {
        // CheckForChanges keeps calling Hide every frame until the animation ends, so this guard
        // keeps a single shrink running.
        if (hiding) return;
        hiding = true;
        Co.Animate(0.2f, (f) => transform.SetScaleXYZ(1 - f), Co.Ease.In)
            .Then(() =>
            {
                showing = false;
                hiding = false;
            });
    }

    bool hiding;
}
