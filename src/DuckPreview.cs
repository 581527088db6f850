/*
 * Shows one duck as an entry in a list. Init stores the duck and its sort slot, sets the name,
 * derives all tints from the body colour, and requests the avatar texture a frame later. Update
 * slides the entry to the y position for its slot, spins the background, enlarges the entry while
 * it is selected, and shows the school cover while the duck is training.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;
using TMPro;

public class DuckPreview : MonoBehaviour {

    public TextMeshProUGUI nameLabel;
    public RawImage avatar;
    public Image title;
    public Image avatarBg;
    public Image avatarGradient;
    public RectTransform container;
    [SerializeField]
    internal int sortOrder;
    internal Duck duck;
    public GameObject schoolCover;
    float velocity;
    float scaleVelocity;

    public void Init(Duck duck, int sortOrder) {
        this.duck = duck;
        this.sortOrder = sortOrder;
        this.nameLabel.text = duck.name;
        // The avatar stays invisible until its texture arrives.
        avatar.SetAlpha(0);

        Co.WaitOneFrame().Then(() => {
            // The Unity object check skips the request if this entry was destroyed during the
            // waited frame.
            if (this) {
                AvatarImage.GetDuckFullBody(duck.appearance, texture => {
                    avatar.texture = texture;
                    avatar.SetAlpha(1);
                }, 256);
            }
        });

        title.color = GetTitleBgColour(duck);
        // Index 1 is the second Image found in the container and its children, which may include
        // the container itself.
        container.GetComponentsInChildren<Image>()[1].color = title.color;
        nameLabel.color = title.color;
        avatarBg.color = 0.25f.Lerp(duck.appearance.bodyColour, Color.black);
        avatarBg.transform.GetChild(0).GetComponent<Image>().color = 0.4f.Lerp(duck.appearance.bodyColour, Color.black);
        avatarGradient.color = 0.35f.Lerp(duck.appearance.bodyColour, Color.black);
        // Copying the material means the outline colour changes only this entry.
        avatar.material = new Material(avatar.material);
        avatar.material.SetColor("_OutlineColor", 0.5f.Lerp(duck.appearance.bodyColour, Color.white));

        // The list snaps to this entry only when selection came with a stick or key axis beyond
        // 0.2.
        GetComponent<ButtonMivoza>().onSelect = () => {
            if (GameInputManager.VerticalMain().Abs() > 0.2f || GameInputManager.HorizontalMain().Abs() > 0.2f) {
                DuckChooser.instance.SnapTo(GetComponent<RectTransform>(), false);
            }
        };
    }

    private Color GetTitleBgColour(Duck duck) {
        Color col = duck.appearance.bodyColour;

        // Very light colours are darkened, e.g. a channel sum of 3.0 for white drops r, g and b to
        // 0.8 each.
        if (col.r + col.g + col.b > 2.5f) {
            col += new Color(-0.2f, -0.2f, -0.2f);
        }

        return col;
    }

    private Color GetAvatarBgColour(Duck duck) {
        return 0.25f.Lerp(duck.appearance.bodyColour, Color.white);
    }

    protected void Update() {
        // Example: a container height of 100 and sortOrder 2 give -(120) * 2 - 6 = -246.
        float posY = -(container.sizeDelta.y + 20) * sortOrder - 6;

        transform.SetLocalPosY(Mathf.SmoothDamp(transform.localPosition.y, posY, ref velocity, 0.1f));
        // Turns 20 degrees per real-time second, so it ignores the time scale.
        avatarBg.transform.SetRotation(Time.realtimeSinceStartup * 20);

        // Popout effect on select
        float targetScale = EventSystem.current.currentSelectedGameObject == this.gameObject ? 1.05f : 1f;

        transform.localScale = Vector3.one * Mathf.SmoothDamp(transform.localScale.x, targetScale, ref scaleVelocity, 0.05f);
		schoolCover.SetActive(duck.isTrainingInSchool);
    }

	public void ShakeSchoolCover() {
        TextMeshProUGUI schoolText = schoolCover.GetComponentInChildren<TextMeshProUGUI>();

        // Over one second the text fades linearly from red to white.
        Co.Animate(1f, f => {
            schoolText.color = f.Lerp(Color.red, Color.white);
        }, Co.Ease.Linear);

        Co.Animate(1f, f => {
            // The shake has an amplitude of 20 that shrinks linearly to 0 as f reaches 1.
            schoolText.transform.SetLocalPosX(20 * Mathf.Sin(f * 20) * (1 - f));
        }, Co.Ease.Linear);
	}
}
