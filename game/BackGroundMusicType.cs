/// <summary>
/// Lists the background music choices: the Iran city track and the casino.
/// </summary>
public enum BackGroundMusicType
{
	City_Iran,
	Casino,
}
