/// <summary>
/// Backs a serialized field, so it is stored by position.
/// </summary>
public enum WheelOfFortuneItemState
{
	Nothing,
	Shemsh_Little,
	Shemsh_Medium,
	Shemsh_Alot,
	Population,
	Branch,
}
