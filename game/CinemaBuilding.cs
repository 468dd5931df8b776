/*
 * Tracks a city's single cinema boost, which is saved with the city through opt-in Json fields,
 * and publishes its remaining seconds as CinemaTimeChanged chats. A CinemaBoost chat either
 * extends a running boost or builds and starts a new one and subscribes to the one-second tick.
 * Ticks, offline time and day jumps each republish the time. SetInfo must run after loading to
 * restart a saved running boost and register the chat channels.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class CinemaBuilding : IParticipant
{
	[JsonProperty]
	private Boost cinemaBoost;

	/// <summary>
	/// Not serialized; SetInfo sets it again from the saved remaining time.
	/// </summary>
	private bool inTickMode;

	public int remainingTime
	{
		get
		{
			// Truncated to whole seconds, and 0 when no boost has been made yet.
			return cinemaBoost != null ? (int)cinemaBoost.remainingTime : 0;
		}
	}

	internal void SetInfo()
	{
		if(remainingTime > 0)
		{
			inTickMode = true;
			cinemaBoost.Start(OnFinishedTime);
		}
		RegisterInChatRoom();
	}

	internal void VideoWatched ()
	{
		ChatRoom.Chat(new ChatEventArgs(ChatType.BoostHappened) { boostValue = BoostBuilder.Instantiate(BoostType.CinemaBoost) });
	}

	internal void NoVideoToWatch()
	{
		GUIManager.instance._watchVideoFinishedView.Open();
	}

	/// <summary>
	/// Only a disk save unregisters every channel and schedules a local notification for the
	/// remaining seconds.
	/// </summary>
	private void SaveGame(bool saveInDisk)
	{
		if (saveInDisk)
		{
			ChatRoom.UnRegisterFromAllChannels (this); 
			if(remainingTime > 0)
			{
				LocalNotificationManager.ScheduleLocalNotification(LocalizationManager.instance.GetString ("Local_Notification_Cinema"), remainingTime);
			}
		}
	}


	private void CountOfflineTime(double passedTime)
	{
		if(cinemaBoost == null) // if we havent watch video till now
			return;

		cinemaBoost.PassedTime(passedTime);
		OnTimeChanged();
	}

	private void Tick()
	{
		// When time reaches zero, the tick is dropped but one last chat still publishes 0.
		if(remainingTime <= 0)
		{
			ChatRoom.UnRegister(this, ChatType.OneSecTick);
			inTickMode = false;
		}

		OnTimeChanged();
	}

	private void OnTimeChanged()
	{
		ChatEventArgs args = new ChatEventArgs();
		args.chatType = ChatType.CinemaTimeChanged;
		args.intValue = remainingTime;

		ChatRoom.Chat(args);
	}

	/// <summary>
	/// Ends and discards the boost, then leaves the listed channels.
	/// </summary>
	private void OnResetCity()
	{
		if(cinemaBoost != null)
		{
			cinemaBoost.End();
			cinemaBoost = null;
		}

		ChatRoom.UnRegister(this, ChatType.SaveGame);
		ChatRoom.UnRegister(this, ChatType.ResetCity);
		ChatRoom.UnRegister(this, ChatType.OfflineTime);
		ChatRoom.UnRegister(this, ChatType.BoostHappened);
		ChatRoom.UnRegister(this, ChatType.DaysJumpHappened);
	}

	/// <summary>
	/// Ignores other boost types. A running boost is updated with the incoming one. Otherwise a
	/// fresh boost is built from the type alone, and the tick is subscribed only if it is not
	/// already active.
	/// </summary>
	private void OnBoost(Boost boostValue)
	{
		if(boostValue.GetBoostType() != BoostType.CinemaBoost)
		{
			return;
		}
		else if(cinemaBoost != null && cinemaBoost.remainingTime > 0)
		{
			cinemaBoost.UpdateBoost(boostValue);
		}
		else
		{
			cinemaBoost = BoostBuilder.Instantiate(boostValue.GetBoostType());
			cinemaBoost.Start(OnFinishedTime);
			if(!inTickMode)
			{
				ChatRoom.Register(this, ChatType.OneSecTick);
				inTickMode = true;
			}
		}

		// Announced after either path with the resulting remaining time.
		ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShowVideoSuccessfullView, intValue = remainingTime });
	}

	private void OnFinishedTime(Boost finishedBoost)
	{
		
	}

	private void OnDaysJump(double amountOfTime)
	{
		CountOfflineTime(amountOfTime);
	}

	#region IParticipant implementation

	public string GetName()
	{
		return "CinemaBuilding";
	}


	public void ReceivedChat (ChatEventArgs receivedArgs)
	{
		if(receivedArgs.chatType == ChatType.OneSecTick)
		{
			Tick();
		}
		else if(receivedArgs.chatType == ChatType.OfflineTime)
		{
			CountOfflineTime(receivedArgs.doubleValue);
		}
		else if(receivedArgs.chatType == ChatType.SaveGame)
		{
			SaveGame(receivedArgs.boolValue);
		}
		else if(receivedArgs.chatType == ChatType.ResetCity)
		{
			OnResetCity();
		}
		else if(receivedArgs.chatType == ChatType.BoostHappened)
		{
			OnBoost(receivedArgs.boostValue);
		}
		else if(receivedArgs.chatType == ChatType.DaysJumpHappened)
		{
			OnDaysJump(receivedArgs.doubleValue);
		}
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.SaveGame);
		ChatRoom.Register(this, ChatType.ResetCity);
		ChatRoom.Register(this, ChatType.OfflineTime);
		ChatRoom.Register(this, ChatType.BoostHappened);
		ChatRoom.Register(this, ChatType.DaysJumpHappened);
		// The tick is subscribed only when a boost is still running.
		if(inTickMode)
		{
			ChatRoom.Register(this, ChatType.OneSecTick);
		}
	}

	#endregion IParticipant implementation
}
