/// <summary>
/// Settings of the TapSell video ads, set from the remote config.
/// </summary>
public static class TapSellHelper
{
	/// <summary>
	/// The smallest reward a TapSell video may offer.
	/// </summary>
	public static int MinimumReward { get; set; }
}
