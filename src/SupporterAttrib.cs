/*
 * Represents one owned supporter: its static SupporterInfo, a unique id kept as a numeric string,
 * a kingdom id, a quality and a weapon-plus-accessory equipment array. The ability set is picked
 * by quality, and the post methods add that set's modifiers, an MP-absorb bonus and the equipped
 * items' effects into caller-owned vectors indexed by modifier enum. Saving and loading share one
 * field order: info id, unique id as a long, kingdom, quality, then the equipment.
 * SupporterAttribPackage builds a supporter from editor data, with an optional weapon.
 */
using UnityEngine;
using System;

[Serializable]
public class SupporterAttrib : ISaveSerializable
{
    public const int WEAPON_SLOT = 0;
    public const int ACCESSORY_SLOT = 1;

    public const int EQUIP_SLOT_COUNT = 2;
	/// <summary>
	/// Maps each slot index to its required item subclass; equipItem matches items against this
	/// table.
	/// </summary>
	public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = new InvItemSubClass[EQUIP_SLOT_COUNT] { InvItemSubClass.SUPPORTER_WEAPON, InvItemSubClass.SUPPORTER_ACCESSORY };
    public SupporterInfo supporterInfo;

    public static long nextUniqueId = 30000;
	public string charUniqueId;

	public int kingdomNameId;

    public int quality;

    public InvItemData[] equipment = new InvItemData[EQUIP_SLOT_COUNT];

    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        serializer.writeInt(supporterInfo.charInfoId);
        // charUniqueId must parse as a long or saving throws; loading turns the value back into a
        // string.
        serializer.writeLong(long.Parse(charUniqueId));

		serializer.writeInt(kingdomNameId);

        serializer.writeInt(quality);

        // A missing or all-empty equipment array is written as a single null object rather than as
        // an array of nulls.
        if (equipment == null || this.isEmptyEquipment())
        {
            serializer.writeClassObject(null);
        }
        else
        {
            serializer.writeClassObjectArray(this.equipment);
        }
    }


    public SupporterInfo.SupporterAbilityInfo supporterAbility
    {
        // For example, with MaxQuality 3, quality 2 uses normalAbility and quality 3 or higher
        // uses maxQualityAbility.
        get { return (quality >= supporterInfo.MaxQuality) ? (supporterInfo.maxQualityAbility) : (supporterInfo.normalAbility); }
    }
    public CharPrimaryAttrib unitCharPrimaryAttribGain
    {
        get { return supporterAbility.unitCharPrimaryAttribGain; }
    }
    public UnitAttribModifierInfo[] unitAttribModifiers
    {
        get { return supporterAbility.unitAttribModifiers; }
    }
    public CharPrimaryAttrib soldierCharPrimaryAttribGain
    {
        get { return supporterAbility.soldierCharPrimaryAttribGain; }
    }
    public UnitAttribModifierInfo[] soldierAttribModifiers
    {
        get { return supporterAbility.soldierAttribModifiers; }
    }
    public UnitAttribModifierInfo[] opponentAttribModifiers
    {
        get { return supporterAbility.opponentAttribModifiers; }
    }
    public SkillInfo[] supporterSkills
    {
        get { return supporterAbility.supporterSkills; }
    }





    /// <summary>
    /// This is a shallow copy: the clone shares supporterInfo and the same equipment array
    /// instance, so equipping through one shows in the other.
    /// </summary>
    public SupporterAttrib Clone()
    {
        return (SupporterAttrib)this.MemberwiseClone();
    }

    /// <summary>
    /// Adds to whatever modifierVector already holds: first the unit modifiers, then the MP-absorb
    /// bonus, then each equipped item's modifiers.
    /// </summary>
    public void postToModifierVector(int[] modifierVector)
    {
        foreach (UnitAttribModifierInfo attrib in unitAttribModifiers)
        {
            modifierVector[(int)attrib.modifierType] += attrib.modifierValue;
        }

		// The bonus is tableByRare * qualityMultiplier * pct / 400 in integer arithmetic. pct is
		// 24 instead of 20 when the kingdom id is nonzero and equals the main inventory's. For
		// example, 10 * 5 * 20 / 400 = 2, while 10 * 5 * 24 / 400 = 3.
		int pct = 20;
		if (kingdomNameId != 0 && Inventory.mainInstance != null && kingdomNameId == Inventory.mainInstance.kingdomNameId)
		{
			pct = 24;
		}
		
		modifierVector[(int)UnitAttribModifierEnum.MP_ABSORB] +=
			UnitAttrib.mpAbsorbTable[supporterInfo.rare] * UnitAttrib.qualityMultiTable[quality] * pct / 400;

        foreach (InvItemData item in equipment)
        {
            // Empty slots and items with no itemInfo contribute nothing.
            if (item == null || item.itemInfo == null) { continue; }

            item.postToModifierVector(modifierVector, true);
        }
    }

    /// <summary>
    /// Works like postToModifierVector but uses the soldier modifier set and adds no MP-absorb
    /// bonus. Equipped items still add their modifiers.
    /// </summary>
    public void postToSoldierModifierVector(int[] modifierVector)
    {
        foreach (UnitAttribModifierInfo attrib in soldierAttribModifiers)
        {
            modifierVector[(int)attrib.modifierType] += attrib.modifierValue;
        }

        foreach (InvItemData item in equipment)
        {
            if (item == null || item.itemInfo == null) { continue; }

            item.postToModifierVector(modifierVector, true);
        }
    }

    public void postToOpponentModifierVector(int[] modifierVector)
    {
        foreach (UnitAttribModifierInfo attrib in opponentAttribModifiers)
        {
            modifierVector[(int)attrib.modifierType] += attrib.modifierValue;
        }
    }

    /// <summary>
    /// Tries the given slot, or both slots when slot is negative. Returns the chosen slot, or -1 if
    /// the item has no info, is not EQUIP class, is limited to another character, or matches no
    /// slot subclass in range. replacedItemData receives the slot's previous occupant, which may be
    /// null, and the array is written only when realOrTest is true.
    /// </summary>
    public int equipItem(InvItemData itemData, int slot, out InvItemData replacedItemData, bool realOrTest)
    {
		int fromSlot, toSlot;
		if (slot >= 0) { fromSlot = toSlot = slot; }
		else 
		{ 
			fromSlot = SupporterAttrib.WEAPON_SLOT;
			toSlot = SupporterAttrib.ACCESSORY_SLOT;
		}
		
		replacedItemData = null;

        InvItemInfo itemInfo = itemData.itemInfo;

        if (itemInfo == null) { return -1; }
        if (itemInfo.itemClass != InvItemClass.EQUIP) { return -1; }
		if(itemData.itemInfo.limitEquipToCharUniqueNameId > 0 && supporterInfo.charUniqueNameId != itemData.itemInfo.limitEquipToCharUniqueNameId) { return -1; }

        slot = -1;
		// A matching slot is remembered even when occupied, but the loop stops at the first empty
		// match, so an empty matching slot wins.
		for (int s = fromSlot; s <= toSlot; ++s)
		{
			if (SupporterAttrib.EQUIP_SLOT_SUBCLASS[s] == itemInfo.itemSubClass)
			{
				slot = s;
				if (equipment[s] == null) { break; }
			}
		}
        if(slot >= 0)
		{
			replacedItemData = this.equipment[slot];
			if (realOrTest)
			{
				this.equipment[slot] = itemData;
			}
		
		}
        return slot;
    }

    public bool canEquipItem(InvItemData itemData)
    {
        InvItemData replacedItemData;

        // Runs equipItem as a dry run over both slots, leaving the equipment array unchanged.
        if (this.equipItem(itemData, -1, out replacedItemData, false) < 0) { return false; }

        return true;
    }

    public bool isEmptyEquipment()
    {
        for (int i = 0; i < equipment.Length; ++i)
        {
            if (equipment[i] != null) { return false; }
        }
        return true;
    }

    public void unequipAllItem()
    {
        for (int i = 0; i < EQUIP_SLOT_COUNT; ++i)
        {
            this.equipment[i] = null;
        }
    }

    /// <summary>
    /// Matches by reference, clears only the first matching slot, and returns its index, or -1 if
    /// no slot matches.
    /// </summary>
    public int unequipItem(InvItemData itemData)
    {
        for (int i = 0; i < EQUIP_SLOT_COUNT; ++i)
        {
            if (this.equipment[i] == itemData)
            {
                equipment[i] = null;
                return i;
            }
        }
        return -1;
    }

    public bool isItemEquiped(InvItemData itemData)
    {
        for (int i = 0; i < EQUIP_SLOT_COUNT; ++i)
        {
            if (this.equipment[i] == itemData) { return true; }
        }
        return false;
    }


    public static SupporterAttrib LoadSaveStringA(SaveDeserializer deserializer)
    {
        SupporterAttrib rtn = new SupporterAttrib();
        rtn.LoadSaveString(deserializer);
        return rtn;
    }


    /// <summary>
    /// Reads the fields in the order AppendSaveString writes them. Inventory.mainInstance must
    /// exist for the info lookup. An unknown info id throws, but only after the rest of the record
    /// has been read.
    /// </summary>
    public void LoadSaveString(SaveDeserializer deserializer)
    {
        int charInfoId = deserializer.readInt();
        this.supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(charInfoId);
        this.charUniqueId = deserializer.readLong().ToString();
        this.kingdomNameId = deserializer.readInt();

        this.quality = deserializer.readInt();

        this.equipment = deserializer.readClassObjectArray(InvItemData.LoadSaveStringA, EQUIP_SLOT_COUNT);

        if (supporterInfo == null) { throw new ApplicationException(string.Format("supporterInfo {0} not found", charInfoId)); }
    }

    /// <summary>
    /// Copies the kingdom id from the info and starts with two empty slots; charUniqueId is not set
    /// here.
    /// </summary>
    public static SupporterAttrib createSupporterAttrib(SupporterInfo supporterInfo, int quality)
    {
        SupporterAttrib supporterAttrib = new SupporterAttrib();
        supporterAttrib.supporterInfo = supporterInfo;
		supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
        supporterAttrib.quality = quality;
        supporterAttrib.equipment = new InvItemData[EQUIP_SLOT_COUNT];
		return supporterAttrib;
    }
}

[Serializable]
public class SupporterAttribPackage : ItemCharSupporterPackage
{
	public SupporterInfo supporterInfo;
	public int quality;
	public InvItemDataPackage weaponPackage;

	public override ItemCharSupporterPackageEnum getType()
	{
		return ItemCharSupporterPackageEnum.SUPPORTER;
	}

	/// <summary>
	/// When weaponPackage is set, its created item data goes straight into the weapon slot, without
	/// passing through equipItem.
	/// </summary>
	public override ItemCharSupporterInfo create()
	{
		SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, quality);
		if(weaponPackage != null)
		{
			ItemCharSupporterInfo itemInfo = weaponPackage.create();
			supporterAttrib.equipment[SupporterAttrib.WEAPON_SLOT] = itemInfo.ItemData;
		}
		return new ItemCharSupporterInfo{ SupporterAttrib = supporterAttrib };
	}
}
