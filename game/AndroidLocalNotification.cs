/*
 * Schedules Android local notifications by calling static methods on a Java plugin class and keeps
 * every ID it issues in a JSON list stored in PlayerPrefs. The constructor loads that list,
 * GenerateID picks a random ID not already in it, and SendNotification passes the ID to the plugin
 * before adding and saving it. CancelNotification cancels through the plugin, then removes the ID
 * and saves again, so the stored list tracks what is still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Schedules Android local notifications through a Java plugin and persists issued IDs in
/// PlayerPrefs so they can be cancelled later.
/// </summary>
class AndroidLocalNotification
{
    class NotificationID
    {
		/// <summary>
		/// Json.NET writes and reads this list under the field name ID; the capacity of 10 is only
		/// an initial size.
		/// </summary>
		public List<int> ID;

		public NotificationID()
		{
			ID = new List<int>(10);
		}
    }

    public enum NotificationExecuteMode
    {
        Inexact,
        Exact,
        ExactAndAllowWhileIdle,
    }

    string mainActivityClassName;

	string fullClassName;

	AndroidJavaClass pluginClass;

	System.Random rand;

    NotificationID IDs;
    
	#region NotificationMethod
	public AndroidLocalNotification()
	{
		fullClassName = "net.agasper.unitynotification.UnityNotificationManager";

		mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity";

		pluginClass = new AndroidJavaClass(fullClassName);

        // Seeded from the current second, so only 60 distinct sequences exist; the duplicate check
        // in GenerateID covers collisions with stored IDs.
        rand = new System.Random(System.DateTime.Now.Second);

        //load data
        string ids = UnityEngine.PlayerPrefs.GetString("notificationIDs");

        if (String.IsNullOrEmpty(ids))
        {
            IDs = new NotificationID();
        }
        else
        {
            IDs = Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationID>(ids);
        }
    }

    private int GenerateID()
    {
		int ID;
        bool isDuplicate;

        do
        {
            // The upper bound is exclusive, so int.MaxValue is never produced.
            ID = rand.Next(int.MinValue, int.MaxValue);

            isDuplicate = false;

            // Linear scan per candidate, so each generation costs time proportional to the number
            // of stored IDs.
            foreach (int number in IDs.ID)
            {
                if (ID == number)
                {
                    isDuplicate = true;
                }
            }
        } while (isDuplicate);

		return ID;
    }

    public void SendNotification(long delay, string title, string message)
    {
        // Shorthand with a grey background, sound, vibration and lights on, and no big icon.
        SendNotification(delay, title, message, Color.grey,
            true, true, true, string.Empty, NotificationExecuteMode.ExactAndAllowWhileIdle);
    }

    public void SendNotification(long delay, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
        NotificationExecuteMode executeMode = NotificationExecuteMode.ExactAndAllowWhileIdle)
    {
        int ID = GenerateID();
        
        // delay is multiplied by 1000 before passing, e.g. 60 becomes 60000. The colour is packed
        // as 0xRRGGBB, e.g. r=255, g=128, b=0 gives 16744448.
        pluginClass.CallStatic("SetNotification", new object[]
                {
				    ID, delay * 1000, title, message, message,
                    sound?1:0, vibrate?1:0, lights?1:0, "app_icon", "notify_icon_small",
                    bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, (int)executeMode,
                    mainActivityClassName
                });

        // The ID is stored only after CallStatic returns, so a throwing plugin call leaves nothing
        // recorded.
        IDs.ID.Add(ID);

        UnityEngine.PlayerPrefs.SetString("notificationIDs", Newtonsoft.Json.JsonConvert.SerializeObject(IDs));
    }

    public void CancelNotification(int id)
    {
		pluginClass.CallStatic("CancelNotification", new object[] { id});

        // Removing an unknown ID changes nothing, but the plugin call and the save still run.
        IDs.ID.Remove(id);

        UnityEngine.PlayerPrefs.SetString("notificationIDs", Newtonsoft.Json.JsonConvert.SerializeObject(IDs));
    }

    public void CancelAllNotification()
    {
        // Copied first because CancelNotification removes from IDs.ID while looping.
        int[] arrID = IDs.ID.ToArray();

        foreach (int id in arrID)
        {
            CancelNotification(id);
        }
    }
	#endregion
}
