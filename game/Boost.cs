/*
 * Models timed upgrades that multiply a target's speed or revenue. BoostBuilder makes a Boost in
 * one of three ways: from balance data by type, from an offer card, or as a copy of another boost.
 * Every path ends in SetInfo, which fills the live fields and mirrors them into the JSON-saved
 * fields. Start restores a loaded boost from those saved fields and subscribes temporary boosts to
 * the one-second tick. Each tick or PassedTime call lowers the remaining time; reaching zero runs
 * End and then the finish callback.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class BaseUpgrade{
	public enum TargetEffect{
		SPEED,
		REVENUE,
	}

	public enum TargetType{
		ALL,
		FACTORY,
		POPULATION,
	}

	protected int multiplier;
	protected string targetName;
	protected TargetType targetType;
	protected TargetEffect targetEffect;

	public int GetMultiplier(){
		return multiplier;
	}

	public string GetTargetName(){
		return targetName;
	}

	public BaseUpgrade.TargetType GetTargetType(){
		return targetType;
	}

	public TargetEffect GetTargetEffect(){
		return targetEffect;
	}

	/// <summary>
	/// Runs the action when one is given; a null action is ignored.
	/// </summary>
	protected virtual void TakeEffect(Action action){
		if(action != null)
			action();
	}
}

public class BoostBuilder{
	public static Boost Instantiate(BoostType boostType){
		Boost newBoost = new Boost(BalanceDataManager.GetBoostTimeWithBoostType(boostType));
		InitCreatedBoost( newBoost ,  boostType);
		return newBoost;
	}

	/// <summary>
	/// Offer cards always yield an Offers boost whose duration and settings all come from the card.
	/// </summary>
	public static Boost Instantiate(BoostCardDataSafe data){
		Boost newBoost = new Boost(data.durationSafe);
		newBoost.SetInfo(BoostType.Offers, data.shemshSafe, data.targetNameSafe, data.targetType, data.effectMultiplierSafe, data.effectPropertySafe, data.isTemporarySafe, data.maxTimeSafe);
		return newBoost;
	}

	/// <summary>
	/// Copies another boost starting from its current remaining time, not the balance duration. The
	/// effect goes through ToString because SetInfo takes it as a name to parse.
	/// </summary>
	public static Boost Instantiate(Boost prevBoost){
		Boost newBoost = new Boost(prevBoost.remainingTime);
		newBoost.SetInfo(prevBoost.GetBoostType(), prevBoost.GetNeededGem(), prevBoost.GetTargetName(), prevBoost.GetTargetType(), prevBoost.GetMultiplier(), prevBoost.GetTargetEffect().ToString(), prevBoost.isTemporary, prevBoost.maxTime);
		return newBoost;
	}

	public static void InitCreatedBoost(Boost boost , BoostType boostType){
		boost.SetInfo(
			boostType, 
			BalanceDataManager.GetBoostGemWithBoostType(boostType), 
			BalanceDataManager.GetBoostTargetNameWithBoostType(boostType),
			BalanceDataManager.GetBoostTargetTypeWithBoostType(boostType),
			BalanceDataManager.GetBoostEffectMultiplierWithBoostType(boostType),
			BalanceDataManager.GetBoostEffectPropertyWithBoostType(boostType),
			BalanceDataManager.GetBoostIsTemporaryWithBoostType(boostType),
			BalanceDataManager.GetBoostMaxTimeWithBoostType(boostType)
		);
	}
}

/// <summary>
/// With opt-in serialization only the JsonProperty fields are saved. The plain fields below,
/// including isInited, come back at their defaults after loading.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Boost : BaseUpgrade , IParticipant{
	[JsonProperty]double _remainingTime;
	[JsonProperty]BoostType type;

	[JsonProperty]string savedTargetName;
	[JsonProperty]int savedMultiplier;
	[JsonProperty]TargetType savedTargetTyped;
	[JsonProperty]TargetEffect savedTargetEffect;
	[JsonProperty]bool savedIsForAll;
	[JsonProperty]int savedNeededGem;
	[JsonProperty]bool savedIsTemporary;
	[JsonProperty]float savedMaxTime;

    bool _isTemporary = true;
	bool _isForAll;
	int neededGem;
	float _maxTime;
	Action< Boost > onFinish;
    bool isInited;
	bool inTickMode;

	public Boost(double time){
		_remainingTime = time;
	}

	public int GetNeededGem(){
		return neededGem;
	}

	public bool isForAll{
		get{
			return this._isForAll;
		}
	}

    public bool isTemporary
    {
        get
        {
            return _isTemporary;
        }
    }

	public float maxTime
	{
		get{
			return this._maxTime;
		}
	}

	public double remainingTime{
		get{
			return this._remainingTime;
		}
	}

	public BoostType GetBoostType(){
		return type;
	}

	/// <summary>
	/// propertyName must exactly match a TargetEffect name (SPEED or REVENUE), otherwise Enum.Parse
	/// throws. The target counts as for all only when targetName is exactly ALL. Each value is also
	/// copied into a saved field so it survives a save and load.
	/// </summary>
	public void SetInfo(BoostType type , int neededGem , string targetName , TargetType targetType , int multiplier , string propertyName , bool isTemporary , float maxTime){
		this.type = type;
		_maxTime = maxTime;
		this.neededGem = neededGem;
		this.targetType = targetType;
        this.targetName = targetName;
		this.multiplier = multiplier;
        _isTemporary = isTemporary;
		this.targetEffect = (TargetEffect) Enum.Parse(typeof(TargetEffect) , propertyName);
		_isForAll = targetName == "ALL";

        isInited = true;

		savedMaxTime = maxTime;
		savedIsForAll = _isForAll;
		savedNeededGem = neededGem;
		savedTargetName = targetName;
		savedMultiplier = multiplier;
		savedTargetTyped = targetType;
		savedIsTemporary = isTemporary;
		savedTargetEffect = targetEffect;
	}

	public void Start(Action< Boost > finishAction){
        // A deserialized boost is not initialized. Cinema boosts reload current balance data,
        // and every other type restores its saved values.
        if( !isInited ){
			targetName = savedTargetName;
			if(this.type == BoostType.CinemaBoost){
				BoostBuilder.InitCreatedBoost(this , type);
			}else if(this.type == BoostType.Offers){
				SetInfo(type, savedNeededGem, savedTargetName, savedTargetTyped, savedMultiplier, savedTargetEffect.ToString(), savedIsTemporary, savedMaxTime);
			}else{
				SetInfo(type, savedNeededGem, savedTargetName, savedTargetTyped, savedMultiplier, savedTargetEffect.ToString(), savedIsTemporary, savedMaxTime);
			}
			// Caps the loaded time at the restored maximum: a saved remaining time of 500 with
			// maxTime 300 becomes 300.
			_remainingTime = maxTime < _remainingTime ? maxTime : _remainingTime;
        }

		onFinish = finishAction;

		// inTickMode keeps a second Start call from registering the same boost twice for ticks.
		if(isTemporary && !this.inTickMode){
			ChatRoom.Register( this , ChatType.OneSecTick );
			this.inTickMode = true;
		}
	}

	public void UpdateBoost( Boost refrencedBoost ){
		if(refrencedBoost.GetBoostType() == BoostType.CinemaBoost){
			UpdateCinemaBoost(refrencedBoost);
			return;
		}
		UpdateRemainingTime(refrencedBoost);
	}

	void UpdateCinemaBoost( Boost boost ){
		UpdateRemainingTime(boost);
	}

	/// <summary>
	/// Adds the other boost's time, capped by that boost's maxTime. For example, 100 remaining plus
	/// 50 with maxTime 120 gives 120, while plus 10 gives 110.
	/// </summary>
	void UpdateRemainingTime( Boost boost ){
		float maxTime = boost.maxTime;
		if(_remainingTime + boost.remainingTime > maxTime){
			_remainingTime = maxTime;
		}else{
			_remainingTime += boost.remainingTime;
		}
	}

	/// <summary>
	/// Clearing inTickMode lets a later Start register for ticks again.
	/// </summary>
	public void End(){
        _remainingTime = 0;
		ChatRoom.UnRegister( this , ChatType.OneSecTick );
		this.inTickMode =false;
	}

	/// <summary>
	/// Permanent boosts ignore elapsed time. For the rest, offline seconds are subtracted at once,
	/// so 30 remaining minus 45 offline ends the boost.
	/// </summary>
	public void PassedTime(double offlineTime){
        if(!isTemporary) return;
        
		_remainingTime -= offlineTime;
		if(_remainingTime <= 0)
			Finished();
	}

    /// <summary>
    /// Called once per OneSecTick chat, so the remaining time counts down in whole seconds.
    /// </summary>
    void Tick(){
		_remainingTime -= 1;
        if(_remainingTime <= 0){
            Finished();
        }
    }

    /// <summary>
    /// End runs before the callback, so the listener sees the boost already at zero and off the
    /// tick.
    /// </summary>
    void Finished(){
		End();
		if(onFinish != null)
			onFinish(this);
	}

    #region IParticipant implementation

    public string GetName ()
    {
        return type.ToString();
    }

    public void RegisterInChatRoom ()
    {
    }

    public void ReceivedChat (ChatEventArgs receivedArgs)
    {
		if(receivedArgs.chatType == ChatType.OneSecTick){
			Tick();
		}
    }

    #endregion
}
