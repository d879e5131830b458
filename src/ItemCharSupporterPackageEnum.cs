/// <summary>
/// What an ItemCharSupporterPackage creates.
/// </summary>
public enum ItemCharSupporterPackageEnum
{
	ITEM,
	CHAR,
	SUPPORTER,
}
