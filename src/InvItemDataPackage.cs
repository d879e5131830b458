using System;

/// <summary>
/// An item package: itemInfo at the given quality (and quantity for stacked items) and mod level.
/// </summary>
[Serializable]
public class InvItemDataPackage : ItemCharSupporterPackage
{
	public InvItemInfo itemInfo;
	public int qty = 1;
	public int quality;
	public int modLevel;

	public override ItemCharSupporterPackageEnum getType()
	{
		return ItemCharSupporterPackageEnum.ITEM;
	}

	public override ItemCharSupporterInfo create()
	{
		InvItemData itemData = InvItemData.createItemData(itemInfo, qty, quality);
		itemData.modLevel = modLevel;
		return new ItemCharSupporterInfo
		{
			ItemData = itemData,
		};
	}
}
