using System;

/// <summary>
/// A ready-made item, character or supporter described in data (e.g. StageInfoRes.TryUseData);
/// create() builds a new instance of it. Subclasses: InvItemDataPackage, CharAttribPackage,
/// SupporterAttribPackage.
/// </summary>
[Serializable]
public abstract class ItemCharSupporterPackage
{
	public abstract ItemCharSupporterPackageEnum getType();

	public abstract ItemCharSupporterInfo create();
}
