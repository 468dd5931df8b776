/// <summary>
/// The worth of a limited boost offer card, as the server sends it; also picks the card's back
/// sprite ("BoostOffers_" + name).
/// </summary>
public enum BoostOffersValue
{
	Bronze,
	Silver,
	Gold,
}
