/// <summary>
/// The money unit system: from boundary on, amounts are shown as a number and a unit (Million, ...).
/// </summary>
public static class MonterarySystem
{
	public const double boundary = 1000000;
}
