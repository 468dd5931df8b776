/// <summary>
/// Plain shapes that Newtonsoft.Json fills from server responses: the offer list with its remaining
/// time and cards, and the card index returned after a purchase.
/// </summary>
public class BoostCardData
{
	public int count;
	public int shemsh;
	public int duration;
	public int effectMultiplier;
	public bool isTemporary;
	public float maxTime;
	public string targetName;
	public string effectProperty;
	public BoostOffersValue value;
	public BaseUpgrade.TargetType targetType;
}

public class BoostOffersData
{
	public float offersRemainingTime;
	public BoostCardData[] boostCardDatas;
	public bool isNew = true;
}

public class BuyBoostResult
{
	public int index;
}
