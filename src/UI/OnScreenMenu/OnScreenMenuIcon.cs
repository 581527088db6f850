/*
 * Builds and drives one on-screen menu icon. Initialise places it, fetches the icon texture
 * asynchronously for both the icon and its highlight copy, wires the click to an action chosen by
 * button type, and shows the highlight on select or hover. The button stays disabled until
 * ToggleIcon shows it. Update keeps the highlight copy matched to the icon every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Mivoza;
using Overworld;

using TMPro;

namespace UI.OnScreenMenu
{

    public class OnScreenMenuIcon : MonoBehaviour
    {
        public GameObject iconObject;
        public GameObject iconHighlightObject;
        public GameObject updateNotifier;
        public RopeAnimationUI ropeAnimation;

        [HideInInspector]
        public OnScreenMenuManager.MenuButton type;
        RawImage icon;
        Button iconButton;
        bool showing;

        /// <summary>
        /// Holds the delayed enable from ToggleIcon so a later toggle can stop it; without this,
        /// hiding within half a second of showing would let the pending callback re-enable a hidden
        /// button.
        /// </summary>
        Co.Routine animation;

        /// <summary>
        /// Must run before Update, since Update reads icon, which is only assigned here.
        /// </summary>
        public void Initialise(OnScreenMenuManager.MenuButton buttonType, Vector3 localPosition)
        {
            icon = iconObject.GetComponent<RawImage>();
            iconButton = iconObject.GetComponent<Button>();

            type = buttonType;

            transform.localPosition = localPosition;

            // The texture arrives in a callback, so icon and highlight get it whenever the cache
            // delivers; both use native size, and the highlight is later scaled to 1.05 so it
            // draws slightly larger than the icon.
            GraphicsCache.GetMenuButtonIcon(buttonType, texture2D =>
            {
                icon.texture = texture2D;
                icon.SetNativeSize();

                RawImage iconHighlight = iconHighlightObject.GetComponent<RawImage>();
                iconHighlight.texture = texture2D;
                iconHighlight.SetNativeSize();
            });

            iconButton.onClick.AddListener(() =>
            {
                GetMenuButtonAction(buttonType).Invoke();
            });

            iconButton.OnSelect(e =>
            {
                iconHighlightObject.SetActive(true);
            });

            iconButton.OnDeselect(e =>
            {
                iconHighlightObject.SetActive(false);
            });

            // Clicks are blocked until ToggleIcon(true) enables the button after its rope
            // animation.
            iconButton.enabled = false;

            iconHighlightObject.transform.SetScaleXYZ(1.05f);

            iconHighlightObject.GetComponentInChildren<TextMeshProUGUI>().text = GetDisplayNameForButton(buttonType);

            iconHighlightObject.SetActive(false);
        }

        /// <summary>
        /// Copies position, rotation and colour from the icon each frame, so anything that moves or
        /// tints the icon moves or tints the highlight with it.
        /// </summary>
        private void Update()
		{
            iconHighlightObject.transform.position = iconObject.transform.position;
            iconHighlightObject.transform.rotation = iconObject.transform.rotation;
            iconHighlightObject.GetComponent<RawImage>().color = icon.color;
        }

		public void ToggleIcon(bool show, bool showUpdateNotifier)
        {
            if (show)
            {
                updateNotifier.SetActive(showUpdateNotifier);
                ropeAnimation.AnimateIn(0.5f, 3);

                // Stops any earlier pending enable so repeated shows never stack callbacks.
                animation?.Stop();
                animation = Co.Wait(0.5f).Then(() =>
                {
                    iconButton.enabled = true;
                });
			}
            else
            {
                animation?.Stop();
                iconButton.enabled = false;
                // Random.value is in 0 to 1, so each icon starts its out-animation after its own 0
                // to 0.2 s delay.
                Co.Wait(Random.value * 0.2f).Then(ropeAnimation.AnimateOut);
            }

            showing = show;
        }

        public void OnHoverEnter()
        {
            iconHighlightObject.SetActive(true);
        }

        public void OnHoverExit()
        {
            iconHighlightObject.SetActive(false);
        }

        /// <summary>
        /// Maps the button type to a closure built once in Initialise; Inventory checks the scene
        /// name when clicked, and any type without a case falls back to a log message.
        /// </summary>
        System.Action GetMenuButtonAction(OnScreenMenuManager.MenuButton button)
        {
            switch (button)
            {
                case OnScreenMenuManager.MenuButton.Inventory:
                    return () =>
                    {
                        if(Game.sceneName == "The Flock")
                        {
							TheFlockManager.instance.OpenInventory();
						}
                        else
                        {
							OverworldManager.instance.OpenInventory();
						}
                    };
                case OnScreenMenuManager.MenuButton.RecruitQueue:
                    return () =>
                    {
						TheFlockManager.instance.OpenRecruitQueue();
					};
                case OnScreenMenuManager.MenuButton.Notifications:
                    return () =>
                    {
                        PopupManager.AddToQueue(new UI.Notifications.NotificationsWindow());
                    };
                case OnScreenMenuManager.MenuButton.Travel:
                    return () =>
                    {
                        Transition.ToScene("World Map");
                    };
			}

            return () =>
            {
                Debug.Log(button.ToString("g") + " button clicked!");
            };
        }

        /// <summary>
        /// Inserts a space before each capital after the first letter and uppercases the result;
        /// e.g. "RecruitQueue" gives "R", then "ecruit", a space before 'Q', "ueue", and finally
        /// "RECRUIT QUEUE".
        /// </summary>
        string GetDisplayNameForButton(OnScreenMenuManager.MenuButton button)
        {
            string nameString = button.ToString("g");

			string output = $"{nameString[0]}";

			for (int v = 1; v < nameString.Length; v++)
			{
				var c = nameString[v];
				if (char.IsUpper(c))
					output += " ";
				output += c;
			}

			return output.ToUpper();
        }
    }
}
