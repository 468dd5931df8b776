/// <summary>
/// The player's prize tokens as the server returns them (GetPrizeToken).
/// </summary>
public class PlayerTokenResult
{
	public string prizeDescInfo;
	public string[] tokens;
	/// <summary>
	/// Unix time of the prize draw, in seconds.
	/// </summary>
	public double prizeTime;
}
