using System.Collections.Generic;

/// <summary>
/// The league table as the server returns it (getLeagueData).
/// </summary>
public class LeagueRankingResult
{
	public bool leagueClosed;
	public LeagueRankInfo[] leagueData;
	public LeagueRankInfo[] topData;
	/// <summary>
	/// "&lt;league name&gt;#..."; the first letter picks the layout.
	/// </summary>
	public string leagueType;
	public int reward;
	public Dictionary<string, int> rewards;
	/// <summary>
	/// Seconds until the league ends.
	/// </summary>
	public double timeRemaining;
}

/// <summary>
/// One row of the league table.
/// </summary>
public class LeagueRankInfo
{
	public string username;
	public string avatar;
	public int gemCount;
	public int rank;
	public PlayerRankStatusInLeague status;
	public string population;
}
