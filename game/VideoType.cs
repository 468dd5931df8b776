/// <summary>
/// Lists the videos the game can play: the splash and two intros.
/// </summary>
public enum VideoType
{
	Splash,
	Intro_Jiringland,
	Intro_KingOfWealth,
}
