/// <summary>
/// Saved as a number (Boost.type); the names match the balance XML Boost[@type].
/// </summary>
public enum BoostType
{
	CinemaBoost,
	Offers,
	Temporary_2xRevenue,
}
