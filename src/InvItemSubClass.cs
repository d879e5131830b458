/// <summary>
/// Item sub-class (kind of material, equipment slot, slot item or food). The value indexes the item
/// type names (text group InvItemInfo.ITEMTYPE_NAME_GROUP_ID = 4).
/// </summary>
public enum InvItemSubClass
{
	MATERIAL_WEAPON,
	MATERIAL_SLOT_ITEM,
	MATERIAL_CHAR,
	MATERIAL_SUPPORTER,
	WEAPON,
	HELMET,
	BODY_ARMOR,
	LEG_ARMOR,
	ACCESSORY,
	SLOT_ITEM,
	SUPPORTER_ACCESSORY,
	SUPPORTER_WEAPON,
	FOOD_REVIVE,
	FOOD_HP,
	FOOD_MP,
}
