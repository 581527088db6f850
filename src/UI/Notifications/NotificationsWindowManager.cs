/*
 * Fills the full notifications window from the pushed stack in the save profile, one row per
 * notification in stack order, top first, and marks each as viewed. Clear All slides the visible
 * rows off screen, empties the pushed stack and saves, then fades in the empty-list text.
 * UpdateNavigation links the rows' buttons into a vertical chain for controller navigation,
 * starting at the Close button.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace UI.Notifications
{
public class NotificationsWindowManager : MonoBehaviour
{
	public GameObject notificationsViewNotificationPrefab;

	public Image fullNotificationsViewBackPanel;

	public TMPro.TextMeshProUGUI fullNotificationsViewTitle;

	public GameObject fullNotificationsViewViewport;

	public GameObject fullNotificationsViewNotificationsContainer;

	public GameObject fullNotificationsViewScrollbar;

	public Button fullNotificationViewClearAllButton;

	public Button fullNotificationViewCloseButton;

	public TMPro.TextMeshProUGUI fullNotificationsViewNoNotificationsText;

	public List<Image> scrollbarImages;

	private Image backgroundImage;

	private Image fadeImage;

	/// <summary>
	/// OpenNotificationsWindow runs before the profile's stack is read, so newly due notifications
	/// and the re-sorted stack are included.
	/// </summary>
	public void Populate()
	{
		// Images are picked by child index: the first image, and the third when inactive ones are
		// included.
		backgroundImage = GetComponentsInChildren<Image>()[0];
		fadeImage = GetComponentsInChildren<Image>(includeInactive: true)[2];
		fullNotificationViewClearAllButton.onClick.AddListener(OnClearAllButtonClick);
		fullNotificationViewCloseButton.onClick.AddListener(OnCloseButtonClick);
		NotificationsManager.instance.OpenNotificationsWindow();
		Stack<NotificationData> pushedNotifications = SaveData.profile.pushedNotifications;
		HUD.RemoveAlertFromButton(HUD.ButtonType.Alerts);
		GetComponentInChildren<ScrollRect>(includeInactive: true).enabled = true;
		// Removes rows left from earlier contents before rebuilding.
		fullNotificationsViewNotificationsContainer.GetComponentsInChildren<Notification>(includeInactive: true).ForEach(delegate(Notification t)
		{
			Object.Destroy(t.gameObject);
		});
		// Stack order, top first; each row receives its index i.
		NotificationData[] array = pushedNotifications.ToArray();
		for (int i = 0; i < pushedNotifications.Count; i++)
		{
			NotificationData notificationData = array[i];
			Object.Instantiate(notificationsViewNotificationPrefab, fullNotificationsViewNotificationsContainer.transform).GetComponent<Notification>().PopulateWithData(notificationData, i);
			notificationData.viewed = true;
		}
		fullNotificationsViewNoNotificationsText.gameObject.SetActive(!pushedNotifications.Any());
		Co.Wait(0.2f).Then(delegate
		{
			fullNotificationsViewScrollbar.GetComponent<Scrollbar>().value = 1f;
		});
		UpdateNavigation();
	}

	private void OnClearAllButtonClick()
	{
		// Clears the stack in place, then points the profile at the manager's collections.
		AnimateOutAllNotifications(animateInNoNotificationsText: true);
		NotificationsManager.instance.ClearPushedNotifications();
		NotificationsManager.instance.CopyNotificationsToSaveData();
	}

	private void OnCloseButtonClick()
	{
		PopupManager.Close(false);
	}

	private void AnimateOutAllNotifications(bool animateInNoNotificationsText = false)
	{
		Notification[] array = fullNotificationsViewNotificationsContainer.GetComponentsInChildren<Notification>(includeInactive: true);
		// Skips leading rows whose y is at least Screen.height + 100, then drops rows at y -100 or
		// lower, so only rows near the screen animate.
		int offscreenCount = array.TakeWhile((Notification notification) => !((float)Screen.height > notification.transform.position.y - 100f)).Count();
		array = array.Skip(offscreenCount).ToArray();
		array = array.Where((Notification notification) => !(notification.transform.position.y + 100f <= 0f)).ToArray();
		Vector3[] startPositions = array.Select((Notification n) => n.transform.position).ToArray();
		// At most 9 rows animate, with delays in reverse: with 4 rows the first waits 0.6s and the
		// fourth starts at once, each falling one screen height over 0.5s.
		for (int j = 1; j <= Mathf.Min(9, array.Length); j++)
		{
			int delayIndex = Mathf.Min(9, array.Length) - j;
			Notification notification2 = array[j - 1];
			Vector3 startPosition = startPositions[j - 1];
			Co.Wait(0.2f * (float)delayIndex).Animate(0.5f, delegate(float x)
			{
				notification2.transform.position = startPosition - Vector3.up * ((float)Screen.height * x);
			}, Co.Ease.In).Unscaled();
		}
		// Waits 0.5 + 0.2 × n seconds, past the slowest fall (1.3s for 4 rows), then destroys
		// every row, skipped ones included.
		Co.Wait(0.5f + 0.2f * (float)Mathf.Min(9, array.Length)).Then(delegate
		{
			fullNotificationsViewNotificationsContainer.GetComponentsInChildren<Notification>(includeInactive: true).ForEach(delegate(Notification t)
			{
				Object.Destroy(t.gameObject);
			});
		}).If(() => animateInNoNotificationsText)
			.Then(delegate
			{
				// The empty-list text starts transparent, is shown, then fades in over 0.3s before
				// navigation is rebuilt.
				fullNotificationsViewNoNotificationsText.color = fullNotificationsViewNoNotificationsText.color.WithAlpha(0f);
				fullNotificationsViewNoNotificationsText.gameObject.SetActive(value: true);
			})
			.Animate(0.3f, delegate(float s)
			{
				fullNotificationsViewNoNotificationsText.color = fullNotificationsViewNoNotificationsText.color.WithAlpha(s);
			}, Co.Ease.Linear)
			.Wait(0.5f)
			.Then(UpdateNavigation)
			.Unscaled();
	}

	/// <summary>
	/// Each row's main button links up to the row above, or to Close for the first row, and down to
	/// the row below, or nothing for the last.
	/// </summary>
	private void UpdateNavigation()
	{
		Notification[] componentsInChildren = fullNotificationsViewNotificationsContainer.GetComponentsInChildren<Notification>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Button btn = componentsInChildren[i].GetComponentInChildren<Button>();
			Button button = ((i == 0) ? fullNotificationViewCloseButton : componentsInChildren[i - 1].GetComponentInChildren<Button>());
			Button btn2 = ((i < componentsInChildren.Length - 1) ? componentsInChildren[i + 1].GetComponentInChildren<Button>() : null);
			btn.SetSelectOnUp(button);
			btn.SetSelectOnDown(btn2);
			// Info and action buttons share those up and down links and point right to the main
			// button, which points left to info.
			componentsInChildren[i].notificationInfoButton.SetSelectOnUp(button);
			componentsInChildren[i].notificationInfoButton.SetSelectOnDown(btn2);
			componentsInChildren[i].notificationActionButton.SetSelectOnUp(button);
			componentsInChildren[i].notificationActionButton.SetSelectOnDown(btn2);
			componentsInChildren[i].notificationInfoButton.SetSelectOnRight(btn);
			componentsInChildren[i].notificationActionButton.SetSelectOnRight(btn);
			btn.SetSelectOnLeft(componentsInChildren[i].notificationInfoButton);
		}
		// With rows present, Close and Clear All lead down to the first row; Close takes focus
		// either way.
		if (componentsInChildren.Length != 0)
		{
			fullNotificationViewCloseButton.SetSelectOnDown(componentsInChildren[0].GetComponentInChildren<Button>());
			fullNotificationViewClearAllButton.SetSelectOnDown(componentsInChildren[0].GetComponentInChildren<Button>());
		}
		fullNotificationViewCloseButton.Select();
	}
}
}
