/*
 * Wraps a particle system with a type tag and reports once it stops playing. PlayIt stores the
 * callback, starts playback and subscribes to ChatRoom's one-second ticks. Each tick checks
 * whether the system is still alive, and once it is not, EndIt invokes the callback and
 * unsubscribes. The end is therefore noticed up to about a second after the last particle dies.
 */
using UnityEngine;
using System;


public class ParticleWType : IParticipant {
	private ParticleSystem _particle;
	private ParticleManager.Type _type;
	private Action<ParticleWType> onFinish;
	// Use this for initialization
	public ParticleWType(ParticleSystem particle, ParticleManager.Type type){
		_type = type;
		_particle = particle;
	}

    public ParticleSystem particle
    {
		get{
			return _particle;
		}
		set{
			_particle = value;
		}
    }

    public ParticleManager.Type type
    {
        get
        {
			return _type;
        }
        set
        {
			_type = value;
        }
    }

	/// <summary>
	/// A later call replaces any stored callback, since only one is kept.
	/// </summary>
	public void PlayIt(Action<ParticleWType> OnFinishPlaying){
		onFinish = OnFinishPlaying;
		this.particle.Play();
		ChatRoom.Register(this, ChatType.OneSecTick);

	}

	/// <summary>
	/// The callback runs before unsubscribing and receives this wrapper, so the caller can tell
	/// which particle and type finished.
	/// </summary>
	public void EndIt(){
		if (onFinish != null){
			onFinish(this);
		}
		ChatRoom.UnRegister(this, ChatType.OneSecTick);
	}

	private void OnTick(){
		// IsAlive is false only when nothing is emitting and no particles remain, so looping
		// systems never end here.
		if(particle.IsAlive() == false){
			EndIt();
		}
	}

	#region IParticipant implementation

    public string GetName()
    {
        return "ParticleWType";
    }

    /// <summary>
    /// Empty because subscription happens in PlayIt instead.
    /// </summary>
    public void RegisterInChatRoom()
    {
	
    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            this.OnTick();
        }
    }

	#endregion
}
