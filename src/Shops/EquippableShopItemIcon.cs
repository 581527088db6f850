/*
 * Drives one shop item icon. Update tracks mouse hover or the UI selection, outlines and slightly
 * enlarges the selected icon, and forwards clicks to onClick. The shop supplies it with an item
 * and a material or sprite, and hides or shows it on purchase and restock.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;

namespace Shops {
public class EquippableShopItemIcon : MonoBehaviour {
    public System.Action onPointerEnter;
    public System.Action onClick;
    public Button selectable;

    private MeshRenderer icon;
    private Collider meshCollider;
    internal ShopItem item;
    public Vector3 baseScale = new Vector3(1, 1, 1);
    public int id { get { return item.id; } }

    float velocity = 0;
    void Start() {
        icon = GetComponent<MeshRenderer>();
        meshCollider = GetComponent<Collider>();
        if (icon != null) {
            // Copies the material so border changes affect only this icon.
            icon.material = new Material(icon.material);
        }
        selectable.onClick.AddListener(OnClick);

        OutlineHelper.RenderInFrontOfTransparents();
    }

    void Update() {
        if (IsMouseOverIcon()) {
            // Fires on every frame while hovered, not once per entry.
            onPointerEnter?.Invoke();
            selectable.Select();
            if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse)) {
                OnClick();
            }
        }
        var selected = EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject == selectable.gameObject;
        if (icon == null) {
            // Icons without a mesh show their sprite highlight instead and skip the scale
            // animation below.
            transform.parent.GetComponentInChildren<SpriteRenderer>().enabled = selected || IsMouseOverIcon();
            return;
        } else {
            if (icon != null) {
                icon.material.SetInt("_ShowBorder", selected ? 1 : 0);
                icon.material.SetFloat("_OutlineWidth", 0.04f);
            }
        }
        transform.forward = Vector3.forward;
        if (item is Shoe) {
            baseScale = new Vector3(1, 0.8f, 1);
        }
        // Reads back localScale.x as the current factor, which works because both baseScale values
        // set here have an x of 1; it eases toward 1.05 when selected.
        transform.localScale = baseScale * Mathf.SmoothDamp(transform.localScale.x, selected ? 1.05f : 1f, ref velocity, 0.05f);
        if (item != null && item is Shoe) {
            transform.parent.SetScaleY(1.5f);
        }
    }

    public void SetItem(ShopItem itemValue) {
        item = itemValue;
    }

    public void SetIconMaterial(Material material) {
        if (Unity.VisualScripting.UnityObjectUtility.IsUnityNull(icon)) {
            // The renderer may not be cached yet if this runs before Start.
            icon = GetComponent<MeshRenderer>();
        }
        icon.material = material;
        gameObject.SetActive(true);
    }

    public void SetIconSprite(Sprite sprite) {
        GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public void Purchase() {
        gameObject.SetActive(false);
    }

    public void Restock() {
        gameObject.SetActive(true);
    }

    bool hovered;
    public void OnClick() {
        // id reads item.id, so an item must be set, and onClick must be assigned before a click on
        // a non-negative id.
        if (id >= 0) {
            onClick();
        }
    }

    private void OnMouseEnter() {
        hovered = true;
    }

    private void OnMouseExit() {
        hovered = false;
    }

    public bool IsMouseOverIcon() {
        // Gamepad users never count as hovering, which leaves selection to the event system.
        return hovered && !GameInputManager.usingGamepad;
    }
}
}
