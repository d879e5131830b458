/// <summary>
/// Item sub-class (kind of material, equipment slot, slot item or food). The value indexes the item
/// type names (text group InvItemInfo.ITEMTYPE_NAME_GROUP_ID = 4); the warehouse sort popup names
/// helmet/body/leg armor 2/3/4, accessory 5, supporter accessory 8, slot item 19 and HP/MP food and
/// revive 10/11/12 by those ids.
/// </summary>
public enum InvItemSubClass
{
	MATERIAL_WEAPON = 14,
	MATERIAL_SLOT_ITEM = 15,
	MATERIAL_CHAR = 16,
	MATERIAL_SUPPORTER = 17,
	WEAPON = 1,
	HELMET = 2,
	BODY_ARMOR = 3,
	LEG_ARMOR = 4,
	ACCESSORY = 5,
	SLOT_ITEM = 19,
	SUPPORTER_ACCESSORY = 8,
	SUPPORTER_WEAPON = 7,
	FOOD_REVIVE = 12,
	FOOD_HP = 10,
	FOOD_MP = 11,
}
