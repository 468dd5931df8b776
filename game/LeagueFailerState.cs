/// <summary>
/// The player's league result from the server: fell, stayed, or went up.
/// </summary>
public enum LeagueFailerState
{
	Failed,
	Stay,
	Promoted,
}
