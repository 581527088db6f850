/*
 * Runs the overworld heads-up display as a static singleton. It places a single overhead icon
 * above the player, hides itself during NPC dialogue, and opens the duck chooser behind a fading
 * dark cover. ShowOverheadIcon sets the icon image and a close condition that Update polls every
 * frame. When that condition or the pause flag is true, Update shrinks the icon, deactivates it
 * and resets the condition to always false. Start reads OverworldDuckMovement.instance to cache
 * the player avatar, so that instance must already exist.
 */
using System;
using Mivoza;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OverworldHUD : HUD
{
    public static OverworldHUD instance;

    public Transform speechBubbleContainer;

    public GameObject playerOverheadIcon;

    public GameObject smokeParticles;

    private Func<bool> playerOverheadIconCloseIf;
    private Co.Routine playerOverheadIconAnimation;

    private Avatar playerAvatar;

    public ButtonMivoza darkCover;

    private void Awake()
    {
        instance = this;
        
        overworldPanel.Activate();
        flockPanel.Deactivate();
    }

    private void Start()
    {
        base.Start();
        
        playerAvatar = Overworld.OverworldDuckMovement.instance.avatar;

        playerOverheadIcon.SetActive(false);
        // With an always-false default, only pausing can start the shrink until ShowOverheadIcon
        // supplies a real condition.
        playerOverheadIconCloseIf = () => false;

        darkCover.onClick.AddListener(() =>
        {
            DuckChooser.instance.Close();
        });
    }

    public void Update()
    {
        base.Update();

        // Every frame, the icon follows a point 1.5 units above the avatar, converted to screen
        // coordinates.
        playerOverheadIcon.transform.position = CameraFinder.main.WorldToScreenPoint(playerAvatar.transform.position + Vector3.up * 1.5f);

        if (playerOverheadIconCloseIf() || Overworld.OverworldManager.instance.paused)
        {
            // A shrink starts only when no animation is running, so the 0.3 shrink is not
            // restarted each frame while the condition stays true. A grow animation that is still
            // running also delays the shrink until it ends.
            if (playerOverheadIconAnimation == null || !playerOverheadIconAnimation.running)
            {
                playerOverheadIconAnimation = Co.Animate(0.3f, f =>
                {
                    playerOverheadIcon.transform.SetScaleXYZ(1f - f);
                }, Co.Ease.Out).Then(() =>
                {
                    playerOverheadIcon.SetActive(false);
                    playerOverheadIconCloseIf = () => false;
                });
            }
        }
        

        if (Overworld.OverworldNpcManager.instance.dialogueInProgress)
        {
            Hide();
        }
    }

    private void LateUpdate()
    {
        playerOverheadIcon.transform.GetChild(0).Float(-1);
    }

    public void ShowOverheadIcon(Texture2D texture, Func<bool> closeIf, bool withQuestionMark = false)
    {
        // The array includes inactive children. Index 1 is the icon image, and index 2 is toggled
        // below as the question mark.
        var rawImage = playerOverheadIcon.GetComponentsInChildren<RawImage>(true)[1];
        rawImage.texture = texture;
        rawImage.SetNativeSize();
        
        // The native-size image is scaled so its longer side becomes 70 while its proportions are
        // kept. For example, a 140x70 texture becomes 70x35.
        var scale = 70f / Mathf.Max(rawImage.rectTransform.rect.height, rawImage.rectTransform.rect.width);
        rawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rawImage.rectTransform.rect.width * scale);
        rawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rawImage.rectTransform.rect.height * scale);
        rawImage.rectTransform.ForceUpdateRectTransforms();
        
        playerOverheadIcon.GetComponentsInChildren<RawImage>(true)[2].gameObject.SetActive(withQuestionMark);
        
        playerOverheadIconCloseIf = closeIf;
        
        playerOverheadIcon.transform.SetScaleXYZ(0);
        playerOverheadIcon.SetActive(true);
        // Stopping a running shrink keeps its completion step from deactivating the icon and
        // overwriting the new close condition.
        playerOverheadIconAnimation?.Stop();
        playerOverheadIconAnimation = Co.Animate(0.3f, f =>
        {
            playerOverheadIcon.transform.SetScaleXYZ(f);
        }, Co.Ease.In);
    }

    public void SwapDuckButton()
    {
        DuckChooser.Open(Vector3.zero, DuckChooser.AnimationType.Slide, 940).
            InitEquippedItems(SaveData.profile.flockDucks.ToArray(), SwapDuck, true);

        darkCover.gameObject.Activate();
        darkCover.image.SetAlpha(0);
        Co.Animate(0.3f, f =>
        {
            darkCover.image.SetAlpha(f);
        }, Co.Ease.Linear);
        
        // Back or Cancel closes the chooser while it exists. Once DuckChooser.instance is gone,
        // the chain stops hiding the HUD, calls CloseButton and fades the cover out over 0.3
        // before deactivating it.
        Co.DoUntil(() => !DuckChooser.instance, () =>
        {
            if (GameInputManager.GetKeyDown(GameInputManager.Control.Back) ||
                GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
            {
                
                DuckChooser.instance.Close();
            }
        }).Then(StopHiding).Then(CloseButton).Animate(0.3f, f =>
        {
            darkCover.image.SetAlpha(1 - f);
        }, Co.Ease.Linear).Then(() =>
        {
            darkCover.gameObject.Deactivate();
        });
    }

    private void SwapDuck(Duck duck)
    {
        print("Swap duck");
        // The chosen duck is written to the save profile and applied to the avatar at once. Smoke
        // then spawns at the rigidbody's position.
        SaveData.profile.mainDuck = duck;
        Overworld.OverworldDuckMovement.instance.avatar.SetAppearance(duck.appearance);

        Instantiate(smokeParticles).transform.position = Overworld.OverworldDuckMovement.instance.rb.position;;
    }
}
