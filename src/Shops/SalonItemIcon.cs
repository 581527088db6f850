/*
 * One salon shop tile. Initialise stores the id and price and shows one of three modes: hair and
 * eyes render a preview avatar through a camera into a 512×512 render texture owned by the tile,
 * and colour tints a plain Image. The texture is released before re-initialising and on destroy.
 * Initialise must run before AddOnClickListener and ChangeEyeColour, since it sets the button and
 * the model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Shops
{
    public class SalonItemIcon : MonoBehaviour
    {
        public int itemId { get; private set; }
        public int itemPrice { get; private set; }

        public GameObject hairIcon;
        public GameObject colourIcon;
        public GameObject eyesIcon;

        public GameObject modelBody;
        public GameObject modelWing;
        public GameObject modelHead;

        public Camera modelRenderCam;

        Button button;
        Avatar model;
        SalonManager.ItemType itemType;
        /// <summary>
        /// Created by Initialise and released by ReleaseRenderTexture.
        /// </summary>
        RenderTexture renderTexture;

        public void Initialise(SalonManager.ItemType type, int id, int price, Duck.Appearance defaultAppearance = null)
        {
            itemType = type;

            itemId = id;
            itemPrice = price;

            button = GetComponent<Button>();
            model = GetComponentInChildren<Avatar>();
            model.blinkingEnabled = false;

            GetComponentInChildren<TextMeshProUGUI>().text = price.ToString() + "<sprite=8>";

            // Create render texture
            ReleaseRenderTexture();
            // The earlier release keeps repeat calls to Initialise from leaving the previous
            // texture allocated; hair and eyes share this one texture.
            renderTexture = new RenderTexture(512, 512, 32);
            modelRenderCam.targetTexture = renderTexture;
            hairIcon.GetComponentInChildren<RawImage>().texture = renderTexture;
            eyesIcon.GetComponentInChildren<RawImage>().texture = renderTexture;

            hairIcon.SetActive(false);
            colourIcon.SetActive(false);
            eyesIcon.SetActive(false);

            // Starts from a Copy() of the given appearance, or of the avatar's own when none is
            // given, with the salon's selected body colour.
            var modelAppearance = (defaultAppearance ?? model.appearance).Copy();
            modelAppearance.bodyColourId = SalonManager.instance.GetSelectedColourId();

            if (type == SalonManager.ItemType.Hair)
            {
                var rect = hairIcon.GetComponentInChildren<RawImage>().rectTransform;
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 400);
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400);

                hairIcon.SetActive(true);
                modelAppearance.hairId = itemId;
                model.SetAppearance(modelAppearance);
            }

            if (type == SalonManager.ItemType.Colour)
            {
                colourIcon.SetActive(true);
                colourIcon.GetComponentInChildren<Image>().color = ColourPalette.GetColour(ColourPalette.Palette.BodyColours, id);
                model.SetAppearance(modelAppearance);
            }

            if (type == SalonManager.ItemType.Eyes)
            {
                var rect = eyesIcon.GetComponentInChildren<RawImage>().rectTransform;
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 400);
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 400);

                eyesIcon.SetActive(true);
                modelAppearance.eyeId = itemId;
                modelAppearance.hairId = 0;
                model.SetAppearance(modelAppearance);
            }
        }

        void ReleaseRenderTexture()
        {
            // Setting the field to null afterwards makes repeat calls return here.
            if (renderTexture == null) return;
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = null;
        }

        void OnDestroy()
        {
            ReleaseRenderTexture();
        }

        public void AddOnClickListener(Action<SalonItemIcon> action)
        {
            // Passes this icon to the action, so one handler can serve every tile.
            button.onClick.AddListener(() => action(this));
        }

        public void ChangeEyeColour(int newEyeColourId)
        {
            model.appearance.eyeColourId = newEyeColourId;
            model.SetAppearance(model.appearance);
        }

        /// <summary>
        /// Leaves only the eyes visible by hiding the body and wing and clearing the head's body
        /// colour and beak; ShowNonEyeParts restores white and beak 0. Beak textures arrive through
        /// callbacks.
        /// </summary>
        public void HideNonEyeParts()
        {
            modelBody.SetActive(false);
            modelWing.SetActive(false);
            modelHead.GetComponent<SkinnedMeshRenderer>().material.SetColor("_Body_Color", Color.clear);
            GraphicsCache.GetClearTexture(clearTexture => modelHead.GetComponent<SkinnedMeshRenderer>().material.SetTexture("_Beak", clearTexture));
        }

        public void ShowNonEyeParts()
        {
            modelBody.SetActive(true);
            modelWing.SetActive(true);
            modelHead.GetComponent<SkinnedMeshRenderer>().material.SetColor("_Body_Color", Color.white);
            GraphicsCache.GetBeak(0, texture => modelHead.GetComponent<SkinnedMeshRenderer>().material.SetTexture("_Beak", texture));
        }
    }
}
