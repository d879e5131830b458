/// <summary>
/// Top-level item class; every class except EQUIP is stacked by quantity (InvItemInfo.isQtyItem).
/// The value indexes the item class names (text group InvItemInfo.ITEMCLASS_NAME_GROUP_ID).
/// </summary>
public enum InvItemClass
{
	MATERIAL,
	EQUIP,
	SLOT_ITEM,
	QUEST,
	FUNCTIONAL,
	FOOD,
}
