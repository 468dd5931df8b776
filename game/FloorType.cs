/// <summary>
/// Backs a serialized field, so it is stored by position.
/// </summary>
public enum FloorType
{
	general,
	BezanBesaz,
}
