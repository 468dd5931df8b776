/// <summary>
/// Which reset a ResetEffect plays for: the free one or the forced (paid with shemsh) one.
/// Backs a serialized field, so it is stored by position.
/// </summary>
public enum ResetType
{
	Normal,
	Forced,
}
