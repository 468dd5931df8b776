using UnityEngine;

/// <summary>
/// Schedules the game's reminders as device notifications, through AndroidLocalNotification.
/// </summary>
public static class LocalNotificationManager
{
	private static AndroidLocalNotification _notification;

	public static void Init()
	{
		_notification = new AndroidLocalNotification();
	}

	/// <summary>
	/// message is already localized; it shows after delaySeconds.
	/// </summary>
	public static void ScheduleLocalNotification(string message, int delaySeconds)
	{
		if (_notification == null)
		{
			Init();
		}
		_notification.SendNotification(delaySeconds, Application.productName, message);
	}

	public static void CancelAllLocalNotifications()
	{
		if (_notification == null)
		{
			Init();
		}
		_notification.CancelAllNotification();
	}
}
