/// <summary>
/// ManagersList comes first: default(FactorMenu) means the managers menu.
/// </summary>
public enum FactorMenu
{
	ManagersList,
	GochasList,
}
