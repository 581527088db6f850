/*
 * Cooking pot building that changes its sprite and collider height to match its level, and shows a
 * Cook, Edit and optional Upgrade menu when clicked. Update polls the inherited level and calls
 * UpdateGraphic only when it differs from the cached upgradeLevel. Clicks do nothing unless the
 * flock manager is idle, and go to the base class while a building site is active.
 */
using System;
using UnityEngine;
using Mivoza;

public class CookingPot : TwoDFlockObject
{
    /// <summary>
    /// Starts at -1 so the first Update always sees a change and applies the graphic once.
    /// </summary>
    private int upgradeLevel = -1;

    /// <summary>
    /// Indexed by level minus one, so level 1 uses element 0 and level must stay between 1 and the
    /// array length.
    /// </summary>
    public SpriteHolder[] levelSprites;
    public BoxCollider boxCollider;

    [Serializable]
    public class SpriteHolder
    {
        public Sprite sprite;
        public float yHeight;
        public float boxHeight;
    }

    public override bool canInteract
    {
        get
        {
            return isBuildingSiteActive;
        }
    }

    private void Update()
    {
        if(level == upgradeLevel) return;
        upgradeLevel = level;
        UpdateGraphic(upgradeLevel);
    }
    public void UpdateGraphic(int level)
    {
        UnityEngine.Debug.Log("Changed cooking pot level");
        image.sprite = levelSprites[level - 1].sprite;
        image.gameObject.transform.localPosition =
            image.gameObject.transform.localPosition.WithY(levelSprites[level - 1].yHeight);
        
        // Sets the collider centre to the vector from the collider's transform to the sprite, so
        // it follows the yHeight applied just above.
        boxCollider.center = image.gameObject.transform.position - boxCollider.transform.position;
        boxCollider.size = boxCollider.size.WithY(levelSprites[level-1].boxHeight);
        
    }

    public override FlockNeed GetFlockNeed()
    {
        return FlockNeed.Hunger;
    }

    public override void Click()
    {
        if(TheFlockManager.instance.state != TheFlockManager.State.Idle) return;
        if (isBuildingSiteActive)
        {
            base.Click();
            return;
        }

        (string, Action)[] toShow = new (string, Action)[]
        {
            ("Cook", () =>
            {
                PopupManager.AddToQueue(new CookingUI());
            }),
            ("Edit", () =>
            {
                OpenEditMenu(transform.position+Vector3.up, true);
            })
            
        };
        if (IsUpgradable())
        {
            toShow = new (string, Action)[]
            {
                ("Cook", () =>
                {
                    PopupManager.AddToQueue(new CookingUI());

                }),
                ("Edit", () =>
                {
                    OpenEditMenu(transform.position+Vector3.up, true);
                }),
                ("Upgrade", OpenUpgradeMenuItem)
            };
        }
        ContextMenu.Show(transform.position, this.name, toShow);
    }
}
