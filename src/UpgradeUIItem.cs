/*
 * Drives one card in the upgrade scroll list. CreateUI fills in the name, sets the level-dependent
 * icon number for tools and cooking-pot upgrades, starts the async icon load and then calls
 * RefreshUI. RefreshUI can be called again later to restyle the card for a new state, level or
 * object. Each frame, Update eases the card's scale and vertical offset, reports selection to
 * UpgradeManager, scrolls the shine texture and pulses the alert. These animations use unscaled
 * time, so they keep running when the time scale is zero.
 */
using System;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

public class UpgradeUIItem : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI level;
    public TextMeshProUGUI alertState;
    public GameObject alert;
    public GameObject shine;

    [Space]
    public Sprite blue;
    public Sprite gold;
    public Sprite green;
    public Sprite grey;
    public Sprite purple;
    public Material wellMaterial;

    [HideInInspector]
    internal Image image;
    [HideInInspector]
    internal UpgradeItem upgradeItem;
    [HideInInspector]
    internal FlockObjectScriptable flockObjectScriptable;
    [HideInInspector]
    internal UpgradeManager.UpgradeItemState itemState;
    [JetBrains.Annotations.CanBeNull]
    [HideInInspector]
    internal FlockObject flockObject;
    [HideInInspector]
    public ButtonMivoza buttonMivoza;

    //Animation
    public bool isSelected;
    float sizeVelocity;
    float velocity;
    public Material greyscaleMaterial;
    public CanvasGroup canvasGroup;

    [System.Serializable]
    public class Glimmer
    {
        public Transform transform;
        /// <summary>
        /// Set on the first call and never cleared, so further external calls return at once and
        /// cannot start a second loop.
        /// </summary>
        bool animating = false;

        /// <summary>
        /// Each pass places the sparkle at a random point within ±400 by ±90 and hides it at scale
        /// 0. After a 0.1–0.3 s pause it scales by f times a random size of 0.3–0.8 under the Hump
        /// ease over 0.3–0.5 s. It then calls itself with recursion set, which passes the guard.
        /// </summary>
        public void Animate(bool recursion = false)
        {
            if (animating && !recursion) return;

            animating = true;
            transform.localPosition = new Vector3(UnityEngine.Random.Range(-400, 400), UnityEngine.Random.Range(-90, 90));
            transform.SetScaleXYZ(0);
            float size = UnityEngine.Random.Range(0.3f, 0.8f);
            Co.Wait(UnityEngine.Random.Range(0.1f, 0.3f)).Animate(UnityEngine.Random.Range(0.3f, 0.5f), f =>
            {
                transform.SetScaleXYZ(f * size);
            }, Co.Ease.Hump).Then(() =>
            {
                Animate(true);
            });
        }
    }

    public Transform glimmerContainer;
    public Glimmer[] glimmers;
    bool wasSelected = false;

    /// <summary>
    /// Target y for the SmoothDamp in Update; set through SetVerticalOffset.
    /// </summary>
    float verticalOffset = 0f;

    public Transform inside;

    void Awake()
    {
        // GetComponentInChildren also checks this object itself. The found image stays hidden
        // until the icon callback in CreateUI shows it.
        image = GetComponentInChildren<Image>();
        image.gameObject.SetActive(false);

        inside.SetScaleXYZ(isSelected ? 1 : 0.95f);

        // Gives each card its own copy of the shine material, so the per-card texture offset set
        // in Update does not alter the shared asset.
        shine.GetComponent<Image>().material = new Material(shine.GetComponent<Image>().material);
        canvasGroup.alpha = 0;

        // The object is captured so the deferred fade can test whether the card was destroyed
        // during the one-frame wait.
        var nullChecker = this.gameObject;
        Co.WaitOneFrame().Then(() =>
        {
            if (nullChecker)
            {
                // Cards fade in one after another by sibling position: the fifth child (index 4)
                // starts 0.2 s late, then fades over 0.2 s in unscaled time.
                Co.Wait(transform.GetSiblingIndex() * 0.05f).Animate(0.2f, f =>
                {
                    canvasGroup.alpha = f;
                }).Unscaled();
            }
        });

        inside.GetComponent<ButtonMivoza>().onSelect = () =>
        {
            // Waits for the left mouse to be released. It snaps only if the list is nearly still
            // (velocity ≤ 2), so a fling in progress is not cut off.
            Co.WaitUntil(() => !GameInputManager.GetKey(GameInputManager.Control.LeftMouse)).Then(() =>
            {
                if (UpgradeManager.instance.scrollRect.velocity.magnitude <= 2)
                {
                    UpgradeManager.instance.SnapTo(GetComponent<RectTransform>());
                }
            });
        };
    }
    /// <summary>
    /// Resets the shared styling first (yellow outline shown, alert hidden, shine only for
    /// upgrade-available or buy states, icon material cleared) so a previous state's look does not
    /// carry over. The switch then applies the state-specific parts.
    /// </summary>
    public void RefreshUI(int inLevel, bool hideAlert, UpgradeManager.UpgradeItemState inItemState = UpgradeManager.UpgradeItemState.Hidden, FlockObject inFlockObject = null)
    {
        itemState = inItemState;
        flockObject = inFlockObject;

        // Housing cards show the scriptable's id as their level instead of the passed level.
        if (flockObjectScriptable.menuCategory == UpgradeManager.UpgradeUICategory.Housing)
        {
            level.text = string.Format("Level {0}", flockObjectScriptable.id);
        }
        else
        {
            level.text = flockObjectScriptable.canPurchaseMany ? "" : "Level " + inLevel.ToString();
        }
        // Overrides both branches above: a level of 0 always reads "Not Owned".
        if (inLevel == 0) level.text = "Not Owned";
        alertState.gameObject.SetActive(true);                                          //Show yellow outline anyway
        alert.SetActive(false);
        alertState.color = "FDF155".HexToColor();
        shine.SetActive(itemState == UpgradeManager.UpgradeItemState.UpgradeAvailable || itemState == UpgradeManager.UpgradeItemState.AvailableToBuy);
        icon.material = null;

        switch (itemState)
        {
            case UpgradeManager.UpgradeItemState.Hidden:
                alertState.gameObject.SetActive(false);
                break;
            case UpgradeManager.UpgradeItemState.UpgradeAvailable:
                alert.SetActive(!hideAlert);
                alertState.text = "Upgrade available";

                // Well objects get the purple sprite, the well material and the glimmer loop
                // instead of green.
                image.sprite = inFlockObject is Well ? purple : green;
                if (inFlockObject is Well)
                {
                    image.material = wellMaterial;
                    glimmerContainer.gameObject.Activate();
                    foreach (Glimmer g in glimmers) g.Animate();
                }
                break;
            case UpgradeManager.UpgradeItemState.AvailableToBuy:
                alert.SetActive(!hideAlert);
                alertState.text = "Available to buy";
                image.sprite = gold;
                break;
            case UpgradeManager.UpgradeItemState.NotEnoughMaterials:
                alertState.text = "Missing materials";
                alertState.color = Color.white;
                image.sprite = grey;
                icon.material = greyscaleMaterial;
                break;
            case UpgradeManager.UpgradeItemState.UpgradeLocked:
                alertState.text = "Upgrade locked";
                alertState.color = Color.white;
                image.sprite = grey;
                icon.material = greyscaleMaterial;
                break;
        }
    }
    /// <summary>
    /// A null scriptable keeps the one already assigned, so a card can be rebuilt without passing
    /// it again.
    /// </summary>
    public void CreateUI(string inItemName, int inLevel, UpgradeItem inUpgradeItem, bool hideAlert, FlockObjectScriptable inFlockObjectScriptable = null, UpgradeManager.UpgradeItemState inItemState = UpgradeManager.UpgradeItemState.Hidden, FlockObject inFlockObject = null)
    {
        itemName.text = inItemName;
        alertState.gameObject.SetActive(true);
        upgradeItem = inUpgradeItem;
        flockObjectScriptable = inFlockObjectScriptable == null ? flockObjectScriptable: inFlockObjectScriptable;

        if (upgradeItem is ToolsUpgrade c)
        {
            c.upgradeNumber = inLevel;
            // Scriptable id 0 gets a 135° rotation and a 150 size; any other id gets -45° and 210.
            icon.transform.SetRotation(flockObjectScriptable.id == 0 ? 135 : -45);
            icon.rectTransform.sizeDelta = Vector2.one * (flockObjectScriptable.id == 0 ? 150 : 210);
        }

        if (upgradeItem is CookingPotUpgrade d)
        {
            d.upgradeNumber = inLevel;
        }

        upgradeItem.GetIcon(sprite =>
        {
            // The icon load can finish after the card has been destroyed, so the callback checks
            // Unity's destroyed-object null first.
            if (!icon.IsUnityNull())
            {
                image.gameObject.SetActive(true);
                icon.sprite = sprite;
            }
        });

        RefreshUI(inLevel, hideAlert, inItemState, inFlockObject);
    }

    /// <summary>
    /// Returns 0 when there is no live object or the item can be bought many times; otherwise
    /// returns the object's own level.
    /// </summary>
    public int GetLevel()
    {
        if (flockObject.IsUnityNull() || flockObjectScriptable.canPurchaseMany) return 0;
        return flockObject.GetLevel(true);
    }

    private void Update()
    {
        // Selected cards ease to full scale and others to 0.95 with a 0.1 s smoothing time.
        // Unscaled delta keeps this moving while the game is paused.
        float tilt = isSelected ? 1f : 0.95f;
        inside.SetScaleXYZ( Mathf.SmoothDamp(inside.localScale.x, tilt, ref sizeVelocity, 0.1f, 9999, Time.unscaledDeltaTime));
        inside.SetLocalPosY(Mathf.SmoothDamp(inside.localPosition.y, verticalOffset, ref velocity, 0.1f, 9999, Time.unscaledDeltaTime));

        // Edge detection: OnSelected runs only on the frame the card goes from unselected to
        // selected.
        if (isSelected != wasSelected)
        {
            wasSelected = isSelected;
            if (isSelected == true)
            {
                OnSelected();
            }
        }

        // Selection through the event system (keyboard, pad or click) is forwarded to the manager,
        // which is expected to set isSelected; until then this repeats each frame.
        if (EventSystem.current.currentSelectedGameObject == buttonMivoza.gameObject && !isSelected)
        {
            UpgradeManager.instance.ScrollRectItemClicked(this);
        }

        // The phase repeats every 6 seconds and is shifted by the card's vertical position, so
        // cards at different heights wipe at different times.
        var shinePos = (Time.unscaledTime + transform.localPosition.y * 0.009063636f) % 6;

        shine.GetComponent<Image>().materialForRendering.SetTextureOffset("_ShineWipeTex", Vector2.right * shinePos.Lerp(-1.25f, 1));

        // Same ±0.1 pulse as the tabs, with the phase shifted by sibling index so alerts do not
        // throb together.
        alert.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5 - transform.GetSiblingIndex()) * 0.1f);

        if (isSelected == true)
        {
            // While the tutorial is showing, the Select key does not move focus to the build
            // button.
            if (Tutorial.showTutorial) return;
            if(GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                UpgradeManager.instance.upgradeBuildButton.Select();
            }
        }
    }

    void OnSelected()
    {
    }

    public void SetVerticalOffset(int i)
    {
        verticalOffset = i;
    }
}
