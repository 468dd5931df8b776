/// <summary>
/// A row's movement in the league table, as the server sends it.
/// </summary>
public enum PlayerRankStatusInLeague
{
	STAY,
	RAISE,
	FALL,
}
