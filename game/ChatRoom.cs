using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static message hub keyed by ChatType. Removals are queued and applied only outside a broadcast,
/// so a receiver can unregister while Chat is iterating.
/// </summary>
public class ChatRoom
{
	private static Dictionary<ChatType, List<IParticipant>> eventChannel = null;
	private static Queue<RemoveCommand> removeQueue;
	private static bool isChatting;

	public static void Register (IParticipant participant, ChatType chatType)
	{
		//Check Channel is Null
		if (eventChannel == null) {
			eventChannel = new Dictionary<ChatType, List<IParticipant>> ();
		}
		//Check remove queue is null
		if (removeQueue == null) {
			removeQueue = new Queue<RemoveCommand> ();
		}
		//Check Channel contains type
		if (!eventChannel.ContainsKey (chatType)) {
			eventChannel.Add (chatType, new List<IParticipant> ());
		}
		//Check participant was registered before
		if (eventChannel [chatType].Contains (participant)) {
			Debug.LogWarningFormat ("Participant with type {0} already registered for {1} event",
				participant.ToString (), chatType);
			return;
		}
		eventChannel [chatType].Add (participant);
	}

	public static void UnRegister (IParticipant participant, ChatType chatType)
	{
		// If Event channel is null or Type isn't registered on it (It's null for initial mode)
		if (eventChannel == null || !eventChannel.ContainsKey (chatType)) {
			return;
		}
		if (eventChannel [chatType].Contains (participant)) {
			// Removal is deferred even when no broadcast is running; TryToRemove below applies it
			// right away in that case.
			removeQueue.Enqueue (new RemoveCommand (chatType, participant));
		}
		TryToRemove ();
	}

	public static void UnRegisterFromAllChannels (IParticipant participant)
	{
		// If Event channel is null 
		if (eventChannel == null) {
			return;
		}
		// Only enqueues here, since changing the lists while enumerating the dictionary keys would
		// throw.
		foreach (ChatType ct in eventChannel.Keys) {
			if (eventChannel [ct].Contains (participant)) {
				removeQueue.Enqueue (new RemoveCommand (ct, participant));
			}
		}
		TryToRemove ();
	}

	public static void Chat (ChatEventArgs arg)
	{
		//Check Chatroom State
		if (eventChannel == null) {
			// Chat before any Register only logs, so early messages are lost.
			Debug.LogError ("Event channel is null");
			return;
		}
		// If the given type is not registered in chatroom
		if (!eventChannel.ContainsKey (arg.chatType)) {
			return;
		}
		isChatting = true;
		// Participants registered during this broadcast do not receive it, since the array is
		// taken first.
		IParticipant[] paticipants = new IParticipant[eventChannel [arg.chatType].Count];
		//Copy list to array to prevent from changing in receivers
		eventChannel [arg.chatType].CopyTo (paticipants);
		// A receiver that throws leaves isChatting true, and queued removals stop being applied.
		for (int i = 0; i < paticipants.Length; i++) {
			paticipants [i].ReceivedChat (arg);
		}
		isChatting = false;
		TryToRemove ();
	}

	private static void TryToRemove ()
	{
		if (isChatting) {
			return;
		}
		// The count is taken up front, so only the commands already queued are processed in this
		// pass.
		int queueCount = removeQueue.Count;
		if (queueCount > 0) {
			for (int i = 0; i < queueCount; i++) {
				RemoveCommand command = removeQueue.Dequeue ();
				eventChannel [command.chatType].Remove (command.participant);
			}
		}
	}

	public class RemoveCommand
	{
		public ChatType chatType;
		public IParticipant participant;

		public RemoveCommand (ChatType chatType, IParticipant participant)
		{
			this.chatType = chatType;
			this.participant = participant;
		}
	}
}
