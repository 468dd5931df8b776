/*
 * Tracks, per factory name, an ordered array of Gocha milestones, the factory's level, and which
 * milestone fires next. A FactoryLoaded chat builds the array and runs every trigger against the
 * loaded level. A FactoryLevelUp chat stores the level and fires each pending milestone the level
 * now reaches. Each gocha chat moves the owning factory's pointer to its first untriggered
 * milestone. FactoryLoaded must come before FactoryLevelUp for a name, because the level path
 * reads the next-milestone entry directly. Loading a city, resetting one or saving to disk
 * unregisters this manager from every channel.
 */
using System.Collections.Generic;
using UnityEngine;

public class GochaManager : IParticipant
{
	private Dictionary<string, int> factoryLevel;
	/// <summary>
	/// Holds null once every milestone of that factory is triggered.
	/// </summary>
	private Dictionary<string, Gocha> factoryNextGocha;
	private Dictionary<string, Gocha[]> factoryGochas;

	public GochaManager()
	{
		RegisterInChatRoom();

		factoryLevel = new Dictionary<string, int>();
		factoryNextGocha = new Dictionary<string, Gocha>();
		factoryGochas = new Dictionary<string, Gocha[]>();
	}

	#region Interface

	public Gocha GetNextGochaForFactoryWithName(string factoryName)
	{
		return factoryNextGocha[factoryName];
	}

	public Gocha GetPreviousGochaForFactoryWithName(string factoryName)
	{
		// Falls back to a default Gocha when the next milestone is the first in the array or is
		// not in it. With array [A, B, C] and next C, the loop returns B; with next A, it returns
		// the default.
		Gocha result = new Gocha();
		Gocha nextGocha = GetNextGochaForFactoryWithName(factoryName);
		result.Init(0, null, BaseUpgrade.TargetType.FACTORY, 0, "SPEED");  // init a default gocha
		for (int i = 0; i < factoryGochas[factoryName].Length; i++)
		{
			if (factoryGochas[factoryName][i].Equals(nextGocha) && i > 0)
			{
				result = factoryGochas[factoryName][i - 1];
			}
		}
		return result;
	}
	#endregion

	private void UpdateFactoryLevel(string name, int level)
	{
		if (!factoryLevel.ContainsKey(name))
		{
			factoryLevel.Add(name, level);
		}
		else
		{
			factoryLevel[name] = level;
		}

		CheckCurrentGocha(name, level);
	}

	private void CheckCurrentGocha(string name, int level)
	{
		// if there was a chain gochas in one level up we have to check all of them
		while (factoryNextGocha[name] != null && factoryNextGocha[name].GetTriggerLevel() <= level)
		{
			// The loop only ends when the next entry becomes null or its trigger level exceeds
			// level, so each CheckTrigger call must lead to the entry moving on, for example
			// through a gocha chat reaching Gochaed.
			factoryNextGocha[name].CheckTrigger(level, true);
		}
	}

	private void Gochaed(string factoryName)
	{
		if (!factoryNextGocha.ContainsKey(factoryName))
		{
			factoryNextGocha.Add(factoryName, GetNextGocha(factoryName));
		}
		else
		{
			factoryNextGocha[factoryName] = GetNextGocha(factoryName);
		}
	}

	private Gocha GetNextGocha(string name)
	{
		var gochas = factoryGochas[name];
		// Returns the first untriggered milestone in array order, or null when all are triggered.
		foreach (var gocha in gochas)
		{
			if (!gocha.IsTriggered())
			{
				return gocha;
			}
		}

		return null;
	}

	private void FactoryLoaded(string factoryName, int level)
	{
		if (!factoryGochas.ContainsKey(factoryName))
		{
			// Milestones are built once per factory name, indexed 0 to size-1 from the balance
			// data; a second load for the same name only logs a warning.
			int size = BalanceDataManager.GetGochaCountForFactory(factoryName);
			Gocha[] gochas = new Gocha[size];
			for (int i = 0; i < size; i++)
			{
				gochas[i] = GochaBuilder.Instantiate(factoryName, i);
			}

			// The array is registered before any trigger runs, so that a gocha chat raised during
			// the checks below can already find this factory as its owner.
			factoryGochas.Add(factoryName, gochas);

			// checking first gocha
			if (!factoryNextGocha.ContainsKey(factoryName))
			{
				// The next pointer is set before the checks, so Gochaed has an entry to replace.
				Gochaed(factoryName);
			}

			// check gochas for all of its levels
			for (int i = 0; i < size; i++)
			{
				gochas[i].CheckTrigger(level, false);
			}
		}
		else
		{
			Debug.LogWarningFormat("Factory gochas already loaded");
		}
	}

	#region Register/Report to ChatRoom ************************************

	public string GetName()
	{
		return "Gocha Manager";
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.gocha);
		ChatRoom.Register(this, ChatType.SaveGame);
		ChatRoom.Register(this, ChatType.ResetCity);
		ChatRoom.Register(this, ChatType.FactoryLoaded);
		ChatRoom.Register(this, ChatType.FactoryLevelUp);
		ChatRoom.Register(this, ChatType.StartToLoadCity);
	}

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		switch (receivedArgs.chatType)
		{
			case ChatType.FactoryLevelUp:
				UpdateFactoryLevel(receivedArgs.stringValue[0], receivedArgs.intValue);
				break;
			case ChatType.FactoryLoaded:
				FactoryLoaded(receivedArgs.stringValue[0], receivedArgs.intValue);
				break;
			case ChatType.gocha:
				// The owning factory's milestones advance, whatever factory the gocha targets.
				foreach (var gochas in factoryGochas)
					if (System.Array.IndexOf(gochas.Value, receivedArgs.gochaValue) >= 0)
						Gochaed(gochas.Key);
				break;
			case ChatType.StartToLoadCity:
			case ChatType.ResetCity:
				ChatRoom.UnRegisterFromAllChannels(this);
				break;
			case ChatType.SaveGame:
				if (receivedArgs.boolValue)
					ChatRoom.UnRegisterFromAllChannels(this);
				break;
		}
	}
	#endregion
}
