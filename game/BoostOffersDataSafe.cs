/*
 * Obscured-type mirror of the offer data that BoostOffers fills in MakeData. index holds each
 * card's array position, and onExecute carries the purchase callback to the view.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class BoostCardDataSafe
{
	public int index;
	public ObscuredInt countSafe;
	public ObscuredInt shemshSafe;
	public ObscuredInt durationSafe;
	public ObscuredInt effectMultiplierSafe;
	public ObscuredBool isTemporarySafe;
	public ObscuredFloat maxTimeSafe;
	public ObscuredString targetNameSafe;
	public ObscuredString effectPropertySafe;
	public BoostOffersValue value;
	public BaseUpgrade.TargetType targetType;
}

public class BoostOffersDataSafe
{
	public ObscuredFloat offersRemainingTimeSafe;
	public BoostCardDataSafe[] boostCardDatasSafe;
	public Action<int> onExecute;
}
