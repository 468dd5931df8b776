/// <summary>
/// Saved as a number (PlayerData.currentCity), so values are only ever added at the end.
/// The names are keys too: save keys, sprite keys, localization keys and balance file names.
/// </summary>
public enum CityType
{
	Iran,
	Heaven,
	Hell,
}
