using UnityEngine;

/// <summary>
/// Where the shop offer's gem, shemsh and population icons are, for the flights that start there.
/// </summary>
public struct ShopOfferViewHelperPos
{
	public Transform gemPos;
	public Transform shemshPos;
	public Transform populationPos;
}
