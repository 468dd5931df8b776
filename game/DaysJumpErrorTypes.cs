/// <summary>
/// NoManager is also the alert text key.
/// </summary>
public enum DaysJumpErrorTypes
{
	NoManager,
	NotEnoughGem,
}
