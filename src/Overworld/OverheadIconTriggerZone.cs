/*
 * Base for zones that show an overhead HUD icon while the player stands in any of the zone's child
 * triggers. Subclasses provide the icon texture and a condition that, once true, destroys the
 * zone. The zone counts how many child triggers hold the player, so overlapping children show the
 * icon once and hide it only when the last one is left.
 */
namespace Overworld;

using UnityEngine;
using Mivoza;

public abstract class OverheadIconTriggerZone : MonoBehaviour
{
    public bool withQuestionMark;
    protected Texture2D iconTexture;
    /// <summary>
    /// Number of child triggers the player is in now; the icon is visible while it is above zero.
    /// </summary>
    int triggersInside;

    protected abstract bool NeverShowIf();
    protected abstract void SetIconTexture();

    protected virtual void Start()
    {
        if (NeverShowIf())
        {
            Destroy(gameObject);
        }
        triggersInside = 0;
        SetIconTexture();
        ExtensionMethods.GetChildren(transform).ForEach(child =>
        {
            CollisionHelper.OnTriggerEnter(child.gameObject, coll =>
            {
                if (coll.gameObject.CompareTag("Player"))
                {
                    ++triggersInside;
                    // The icon is shown only on the step from 0 to 1; entering a second
                    // overlapping child does not add another.
                    if (triggersInside == 1)
                    {
                        OverworldHUD.instance.ShowOverheadIcon(
                            iconTexture,
                            () => triggersInside <= 0,
                            withQuestionMark
                        );
                    }
                }
            });
            CollisionHelper.OnTriggerExit(child.gameObject, coll =>
            {
                if (coll.gameObject.CompareTag("Player"))
                {
                    --triggersInside;
                }
            });
        });
    }

    void Update()
    {
        if (NeverShowIf())
        {
            // Zeroing the count makes the icon's predicate true, so an icon still on screen goes
            // away along with the zone.
            triggersInside = 0;
            Destroy(gameObject);
        }
    }
}
