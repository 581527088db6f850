/*
 * Keeps notifications alive across scenes as a singleton spawned from a Resources prefab before
 * the first scene loads. Notifications wait in an unpushed list with a push time, then move onto a
 * pushed stack once shown or once the notifications window opens; CopyNotificationsToSaveData
 * points the save profile at both collections. Each frame in a listed scene it queues
 * condition-driven notifications, re-queues scheduled regular ones whose check time has passed,
 * and shows at most one due notification as a popup. A sunrise listener queues a daily crystal
 * feather report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Mivoza;

namespace UI.Notifications
{
public class NotificationsManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; later copies destroy their own GameObject.
	/// </summary>
	public static NotificationsManager instance;

	public GameObject notificationPopup;

	public Color notificationsHighlightColour;

	public FlockBuildingDataFinder flockBuildingDataFinder;

	/// <summary>
	/// Checked again every frame because this object survives scene loads.
	/// </summary>
	public List<string> scenesToShowNotifications;

	/// <summary>
	/// Gates the popup: Update clears it after showing one, and only SetNotificationsActive(true)
	/// sets it again after that.
	/// </summary>
	[HideInInspector]
	public bool notificationPopupsActive;

	private bool inNotificationScene;

	private Stack<NotificationData> pushedNotifications;

	private List<NotificationData> unpushedNotifications;

	private int secondsBetweenRegularNotifications = 600;

	public AudioClip soundEffect;

	private float currentGameTime => SaveData.profile.gameTime;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	public static void Init()
	{
		UnityEngine.Object.DontDestroyOnLoad(UnityEngine.Object.Instantiate(Resources.Load<GameObject>("NotificationsManager")));
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		if (instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		notificationPopupsActive = false;
		pushedNotifications = new Stack<NotificationData>();
		unpushedNotifications = new List<NotificationData>();
		if (SaveData.profile.pushedNotifications != null)
		{
			SaveData.profile.pushedNotifications.ForEach(delegate(NotificationData notif)
			{
				pushedNotifications.Push(notif);
			});
		}
		unpushedNotifications.AddRange(SaveData.profile.unpushedNotifications);
		notificationPopupsActive = true;
		inNotificationScene = scenesToShowNotifications.Contains(SceneManager.GetActiveScene().name);
		// The popup's first child Button opens the full notifications window through the popup
		// queue.
		notificationPopup.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.AddListener(delegate
		{
			PopupManager.AddToQueue(new NotificationsWindow());
		});
		notificationPopup.transform.SetScaleXYZ(0.6f);
		notificationPopup.SetActive(false);
	}

	private void Start()
	{
		TimeManager.instance.onDayPartChange.AddListener(delegate(TimeManager.DayPart newTime)
		{
			if (newTime == TimeManager.DayPart.Sunrise)
			{
				Co.WaitForFrames(5).Then(delegate
				{
					// Today's total is read before the reset, so the report covers the day just
					// ended.
					float totalCrystalFeathersGeneratedToday = SaveData.profile.totalCrystalFeathersGeneratedToday;
					SaveData.profile.ResetCrystalFeathersGeneratedToday();
					float maxCrystalFeatherGeneration = SaveData.GetMaxCrystalFeatherGeneration();
					// The ratio picks the report: exactly 0 is unhappy, up to 0.5 mostly happy, up
					// to 0.9 happy, above that very happy; e.g. 30 of 60 gives 0.5, mostly happy.
					float ratio = totalCrystalFeathersGeneratedToday / maxCrystalFeatherGeneration;
					if (ratio == 0f)
					{
						PushNotificationImmediately(NotificationData.NotificationType.CrystalFeatherUnhappy);
					}
					else if (ratio <= 0.5f)
					{
						PushNotificationImmediately(NotificationData.NotificationType.CrystalFeatherMostlyHappy, totalCrystalFeathersGeneratedToday.ToString());
					}
					else if (ratio <= 0.9f)
					{
						PushNotificationImmediately(NotificationData.NotificationType.CrystalFeatherHappy, totalCrystalFeathersGeneratedToday.ToString());
					}
					else
					{
						PushNotificationImmediately(NotificationData.NotificationType.CrystalFeatherVeryHappy, totalCrystalFeathersGeneratedToday.ToString());
					}
				});
			}
		});
	}

	private void Update()
	{
		inNotificationScene = scenesToShowNotifications.Contains(SceneManager.GetActiveScene().name);
		// No work while popups are gated off, outside listed scenes, or while TimeManager has time
		// disabled.
		if (!notificationPopupsActive || !inNotificationScene || TimeManager.instance.timeDisable)
		{
			return;
		}
		// These checks run every frame; PushNotificationImmediately skips a type that already has
		// a schedule entry, and types in NotificationData.regularPushTypes get one when queued,
		// which stops them being re-queued each frame.
		if (RegularNotificationStillRelevant(NotificationData.NotificationType.FlockHungry))
		{
			PushNotificationImmediately(NotificationData.NotificationType.FlockHungry);
		}
		if (RegularNotificationStillRelevant(NotificationData.NotificationType.FlockToilet))
		{
			PushNotificationImmediately(NotificationData.NotificationType.FlockToilet);
		}
		if (RegularNotificationStillRelevant(NotificationData.NotificationType.FlockSad))
		{
			PushNotificationImmediately(NotificationData.NotificationType.FlockSad);
		}
		if (RegularNotificationStillRelevant(NotificationData.NotificationType.DuckPassesOut))
		{
			PushNotificationImmediately(NotificationData.NotificationType.DuckPassesOut);
		}
		if (RegularNotificationStillRelevant(NotificationData.NotificationType.FarmingPatchNoToolShed))
		{
			PushNotificationImmediately(NotificationData.NotificationType.FarmingPatchNoToolShed);
		}
		// Snapshot taken before the regular pass appends to unpushedNotifications, so those
		// entries wait a frame; reversed so the newest item is tried first, and being a copy it
		// lets items leave the real list inside the loop.
		List<NotificationData> list = new List<NotificationData>();
		if (unpushedNotifications != null && unpushedNotifications.Count > 0)
		{
			list.AddRange(unpushedNotifications);
		}
		list.Reverse();
		// Edits go to a copy so the profile's schedule is not changed while ForEach walks it.
		List<SaveData.Profile.RegularNotificationPush> regularPushes = new List<SaveData.Profile.RegularNotificationPush>();
		regularPushes.AddRange(SaveData.profile.regularlyPushedNotificationTypes);
		SaveData.profile.regularlyPushedNotificationTypes.ForEach(delegate(SaveData.Profile.RegularNotificationPush regularPush)
		{
			// A due entry whose condition still holds is replaced by one 600 seconds later and a
			// notification is queued; e.g. check time 1200 at game time 1250 moves the check to
			// 1850. An entry whose condition no longer holds stays and still blocks that type.
			if (!(currentGameTime < regularPush.timeToCheck))
			{
				if (RegularNotificationStillRelevant(regularPush.type))
				{
					regularPushes.Remove(regularPush);
					unpushedNotifications.Add(NotificationData.FromType(regularPush.type).WithPushTime(currentGameTime));
					regularPushes.Add(new SaveData.Profile.RegularNotificationPush(regularPush.type, currentGameTime + (float)secondsBetweenRegularNotifications));
				}
			}
		});
		SaveData.profile.regularlyPushedNotificationTypes = regularPushes;
		for (int i = 0; i < list.Count; i++)
		{
			NotificationData notificationData = list[i];
			// Each due item visited adds an alert to the HUD Alerts button, even when no popup can
			// be shown.
			if (currentGameTime < notificationData.pushTime)
			{
				continue;
			}
			HUD.AddAlertToButton(HUD.ButtonType.Alerts);
			// Only one popup per frame; clearing the flag stops further popups until it is set
			// again.
			if (notificationPopupsActive)
			{
				notificationPopupsActive = false;
				Debug.Log("showing notification popup...");
				notificationPopup.SetActive(value: true);
				Notification component = notificationPopup.GetComponent<Notification>();
				component.transform.localPosition = component.transform.localPosition.WithX(0f);
				// The sound plays only when PopupWithData returns true.
				if (component.PopupWithData(notificationData))
				{
					SFX.PlayClip(soundEffect, usePitch: false);
					component.newlyViewedNotifier.SetActive(value: false);
				}
				// Moves the shown item from unpushed to pushed, then saves the references.
				unpushedNotifications?.Remove(notificationData);
				notificationData.pushed = true;
				if (pushedNotifications == null)
				{
					pushedNotifications = new Stack<NotificationData>();
				}
				pushedNotifications.Push(notificationData);
				CopyNotificationsToSaveData();
				break;
			}
		}
	}

	/// <summary>
	/// Stops the popup, gates further popups and moves every due notification onto the sorted
	/// pushed stack; the window calls this before reading the profile.
	/// </summary>
	public void OpenNotificationsWindow()
	{
		notificationPopup.GetComponent<Notification>().StopPopupAnimation();
		notificationPopupsActive = false;
		PushNotificationsAndUpdateStatuses();
	}

	public void SetNotificationsActive(bool active)
	{
		notificationPopupsActive = active;
		if (!active)
		{
			notificationPopup.GetComponent<Notification>().StopPopupAnimation();
		}
	}

	public void PushNotificationImmediately(NotificationData.NotificationType notificationType, params string[] args)
	{
		// A type with a schedule entry is left to the regular pass in Update.
		if (SaveData.profile.regularlyPushedNotificationTypes.Any((SaveData.Profile.RegularNotificationPush kvp) => kvp.type == notificationType))
		{
			return;
		}
		NotificationData notificationData = NotificationData.FromType(notificationType, args);
		if (unpushedNotifications == null)
		{
			unpushedNotifications = new List<NotificationData>();
			unpushedNotifications.AddRange(SaveData.profile.unpushedNotifications ?? new List<NotificationData>());
		}
		// Push time is now, so Update treats it as due on its next pass.
		unpushedNotifications.Add(notificationData.WithPushTime(currentGameTime));
		// Regular types get a check time 600 seconds ahead; e.g. queued at 100, checked again at
		// 700.
		if (NotificationData.regularPushTypes.Contains(notificationType))
		{
			SaveData.profile.regularlyPushedNotificationTypes.Add(new SaveData.Profile.RegularNotificationPush(notificationType, SaveData.profile.gameTime + (float)secondsBetweenRegularNotifications));
		}
		CopyNotificationsToSaveData();
	}

	/// <summary>
	/// Queues a notification that Update shows once game time reaches gameTime.
	/// </summary>
	public void PushNotificationAtGameTime(float gameTime, NotificationData.NotificationType notificationType, params string[] args)
	{
		NotificationData item = NotificationData.FromType(notificationType, args);
		unpushedNotifications.Add(item.WithPushTime(gameTime));
		CopyNotificationsToSaveData();
	}

	/// <summary>
	/// Clears in place, so the profile sees the empty stack while it holds this same stack.
	/// </summary>
	public void ClearPushedNotifications()
	{
		pushedNotifications.Clear();
	}

	/// <summary>
	/// Replaces both collections and clears the schedule, then points the profile at the new empty
	/// ones.
	/// </summary>
	public void FlushAllNotifications()
	{
		pushedNotifications = new Stack<NotificationData>();
		unpushedNotifications = new List<NotificationData>();
		SaveData.profile.regularlyPushedNotificationTypes.Clear();
		CopyNotificationsToSaveData();
	}

	private void PushNotificationsAndUpdateStatuses()
	{
		List<NotificationData> list = new List<NotificationData>();
		list.AddRange(unpushedNotifications ?? new List<NotificationData>());
		list.Reverse();
		foreach (NotificationData item in list)
		{
			if (currentGameTime >= item.pushTime)
			{
				unpushedNotifications.Remove(item);
				item.pushed = true;
				if (pushedNotifications == null)
				{
					pushedNotifications = new Stack<NotificationData>();
				}
				pushedNotifications.Push(item);
			}
		}
		// Sorted ascending by push time; the Stack constructor pushes in that order, so times 10,
		// 30, 20 give a stack enumerated as 30, 20, 10.
		NotificationData[] array = (from notification in pushedNotifications?.ToArray() ?? new NotificationData[0]
			orderby notification.pushTime
			select notification).ToArray();
		pushedNotifications = new Stack<NotificationData>(array);
		CopyNotificationsToSaveData();
	}

	/// <summary>
	/// Assigns references, so later in-place changes show in the profile until either field is
	/// given a new collection.
	/// </summary>
	public void CopyNotificationsToSaveData()
	{
		SaveData.profile.pushedNotifications = pushedNotifications;
		SaveData.profile.unpushedNotifications = unpushedNotifications;
	}

	public void RefreshSaveProfile()
	{
		if (pushedNotifications != null && unpushedNotifications != null)
		{
			pushedNotifications.Clear();
			SaveData.profile.pushedNotifications.ForEach(delegate(NotificationData notif)
			{
				pushedNotifications.Push(notif);
			});
			unpushedNotifications.Clear();
			unpushedNotifications.AddRange(SaveData.profile.unpushedNotifications);
		}
	}

	/// <summary>
	/// Returns false when the flock has no ducks, and counts only flock objects not under
	/// construction.
	/// </summary>
	private bool RegularNotificationStillRelevant(NotificationData.NotificationType notificationType)
	{
		List<Duck> list = SaveData.profile.flockDucks;
		if (list.Count == 0)
		{
			return false;
		}
		IEnumerable<FlockObjectSerialized> source = SaveData.profile.theFlock.serialisedFlockObjects.Where((FlockObjectSerialized obj) => !obj.isUnderConstruction);
		switch (notificationType)
		{
		case NotificationData.NotificationType.DuckNoPlaceToSleep:
			// True when ducks are at least as many as finished Housing objects with id below 5;
			// e.g. 3 ducks and 3 such objects gives true.
			return list.Count >= source.Count((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Housing && obj.id < 5);
		case NotificationData.NotificationType.FlockHungry:
			return list.Any((Duck duck) => duck.attributes.hunger < 0.15f);
		case NotificationData.NotificationType.DuckPassesOut:
			return list.Any((Duck duck) => duck.attributes.sleepiness == 0f);
		case NotificationData.NotificationType.FlockToilet:
			// True when some duck's toilet value is below 0.15 and no finished Misc object with id
			// 3 exists.
			if (list.Any((Duck duck) => duck.attributes.toilet < 0.15f))
			{
				return !source.Any((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Misc && obj.id == 3);
			}
			return false;
		case NotificationData.NotificationType.FlockSad:
			return list.Any((Duck duck) => duck.mood == TalkativeAIDuck.ThoughtPositivity.Negative);
		case NotificationData.NotificationType.ToiletBrokenNoJanitor:
			// True when a finished Misc object with id 3 has objectState 1 and no finished Misc
			// object with id 1 exists.
			if (source.Any((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Misc && obj.id == 3 && obj.objectState == 1))
			{
				return !source.Any((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Misc && obj.id == 1);
			}
			return false;
		case NotificationData.NotificationType.FarmingPatchNoToolShed:
			// True when a finished Farming object with id 0 exists but none with id 1.
			if (source.Any((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Farming && obj.id == 0))
			{
				return !source.Any((FlockObjectSerialized obj) => obj.category == UpgradeManager.UpgradeUICategory.Farming && obj.id == 1);
			}
			return false;
		default:
			return false;
		}
	}
}
}
namespace UI.Notifications
{
/// <summary>
/// Popup for the full list: sets prefabName before base.Show, then fills the window through
/// NotificationsWindowManager.Populate.
/// </summary>
public class NotificationsWindow : PopupManager.Popup
{
	public override void Show()
	{
		prefabName = "NotificationsWindow";
		base.Show();
		window.GetComponent<NotificationsWindowManager>().Populate();
		window.Update(delegate
		{
		});
	}
}
}
