/*
 * Shows one tattoo-shop item as a clickable icon. Initialise stores the type, id and price, writes
 * the price label, and renders an Avatar model through a camera into a new 512×512 render texture
 * shown in a RawImage. Only the Tattoo type turns the icon on and applies the tattoo to the model.
 * The texture is released on re-initialisation and on destroy. AddOnClickListener needs Initialise
 * first, because the button is only looked up there.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using Mivoza;

namespace Shops
{
    public class TattooShopItemIcon : MonoBehaviour
    {
        public int itemId { get; private set; }
        public int itemPrice { get; private set; }

        public GameObject tattooIcon;
        public GameObject modelBody;
        public GameObject modelWing;
        public GameObject modelHead;

        public Camera modelRenderCam;

        private Button button;
        private Avatar model;
        private TattooShopManager.ItemType itemType;
        private RenderTexture modelRenderTexture;

        public void Initialise(TattooShopManager.ItemType type, int id, int price)
        {
            itemType = type;
            itemId = id;
            itemPrice = price;

            button = GetComponent<Button>();
            model = GetComponentInChildren<Avatar>();
            // With blinking off, the rendered icon does not catch the model mid-blink.
            model.blinkingEnabled = false;

            GetComponentInChildren<TextMeshProUGUI>().text = price.ToString() + "<sprite=8>";

            // Frees any texture from an earlier Initialise before creating a new one with a 32-bit
            // depth buffer.
            ReleaseModelRenderTexture();
            modelRenderTexture = new RenderTexture(512, 512, 32);
            modelRenderCam.targetTexture = modelRenderTexture;
            tattooIcon.GetComponentInChildren<RawImage>().texture = modelRenderTexture;
            // Stays hidden unless the switch below matches Tattoo.
            tattooIcon.SetActive(false);

            Duck.Appearance appearance = model.appearance;
            switch (type)
            {
                case TattooShopManager.ItemType.Tattoo:
                    var rectTransform = tattooIcon.GetComponentInChildren<RawImage>().rectTransform;
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 400f);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400f);
                    tattooIcon.SetActive(true);
                    appearance.tattooId = itemId;
                    modelBody.SetActive(true);
                    modelWing.SetActive(true);
                    GraphicsCache.GetBeak(0, texture =>
                    {
                        modelHead.GetComponent<SkinnedMeshRenderer>().material.SetTexture("Beak", texture);
                    });
                    model.SetAppearance(appearance);
                    break;
            }
        }

        public void AddOnClickListener(Action<TattooShopItemIcon> action)
        {
            // Every call adds another listener, and each one receives this icon.
            button.onClick.AddListener(() => { action.Invoke(this); });
        }

        private void OnDestroy()
        {
            ReleaseModelRenderTexture();
        }

        private void ReleaseModelRenderTexture()
        {
            if (modelRenderTexture == null)
                return;
            // The Unity null check skips a destroyed camera, and the camera is detached only if it
            // still targets this texture.
            if (modelRenderCam != null && modelRenderCam.targetTexture == modelRenderTexture)
                modelRenderCam.targetTexture = null;
            modelRenderTexture.Release();
            Destroy(modelRenderTexture);
            // Cleared so that a second call returns early.
            modelRenderTexture = null;
        }
    }
}
