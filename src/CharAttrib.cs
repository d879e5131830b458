/*
 * Holds one owned character's saved state: its static CharInfo, unique id, quality, level,
 * experience, bonus attributes and five equipment slots. Stats are built in layers.
 * calcPrimaryAttrib adds growth to the character's base values, calcBaseAttrib or
 * calcBaseSoldierAttrib turns those into unit attributes, and calcCurAttrib sums equipment, king,
 * supporter and teammate bonuses into a modifier vector applied on top. calcPower then reduces the
 * result to one score. gainExp walks expTable to level up, equipItem checks and places items, and
 * the save methods write and read the fields in one fixed order. The resource methods pass
 * loading, freeing and status checks on to CharInfo and to each equipped item's info.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class CharAttrib : IStoreAssetPath, ISaveSerializable
{
	/// <summary>
	/// Slot indices into equipment; each must equal the position of its subclass in
	/// EQUIP_SLOT_SUBCLASS, because equipItem finds slots through that array.
	/// </summary>
	public const int WEAPON_SLOT = 0;
	public const int HELMET_SLOT = 1;
	public const int BODY_SLOT = 2;
	public const int LEG_SLOT = 3;
	public const int ACCESSORY_SLOT = 4;
	public const int EQUIP_SLOT_COUNT = 5;
	public const int EXP_MAX = 999999;

    public CharInfo charInfo;
    public string charUniqueId;
    public int kingdomNameId;
    public int quality;
    public int level;
    public int exp;
    public CharPrimaryAttrib addCharPrimaryAttrib;
    public UnitAttrib addUnitAttrib;
    /// <summary>
    /// Indexed by the slot constants, and a null entry is an empty slot.
    /// </summary>
    public InvItemData[] equipment = new InvItemData[EQUIP_SLOT_COUNT];

    /// <summary>
    /// Maps slot index to the item subclass that slot accepts. Each subclass appears once, so in
    /// equipItem at most one slot ever matches a given item.
    /// </summary>
    public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = {
            InvItemSubClass.WEAPON,
            InvItemSubClass.HELMET,
            InvItemSubClass.BODY_ARMOR,
            InvItemSubClass.LEG_ARMOR,
            InvItemSubClass.ACCESSORY,
        };

    public static long nextUniqueId = 10000;
    /// <summary>
    /// Indexed by the current level: expTable[level] is the exp spent to advance from that level,
    /// and exp holds only the remainder inside the current level. gainExp lifts level to at least 1
    /// before reading, so index 0 is never used there.
    /// </summary>
    public static int[] expTable = {
        0,  // Total: 0
        1000,   // Level1 Total: 1000 
        1700,   // Level2
        2400,   // Level3
        3100,   // Level4
        3800,   // Level5
        4500,   // Level6
        5200,   // Level7
        5900,  // Level8
        6600,   // Level9
        7300,   // Level10
        8000,  // Level11
        8700,  // level12
        9400,  // Level13
        10100,  // Level14
        10800,  // Level15
        11500,  // Level16
        12200,  // Level17
        12900,  // Level18
        13600,  // Level19
        14300,  // Level20
        15000,  // Level21
        15700,  // Level22
        16400,  // Level23
        17100,  // Level24
        17800,  // Level25
        18500,  // Level26
        19200,  // Level27
        19900,  // Level28
        20600,  // Level29
        21300,  // Level30
        22000,  // Level31
        22700,  // Level32
        23400,  // Level33
        24100,  // Level34
        24800,  // Level35
        25500,  // Level36
        26200,  // Level37
        26900,  // Level38
        27600,  // Level39
        28300,  // Level40
        29000,  // Level41
        29700,  // Level42
        30400,  // Level43
        31100,  // Level44
        31800,  // Level45
        32500,  // Level46
        33200,  // Level47
        33900,  // Level48
        34600,  // Level49
        35300,  // Level50
        36000,  // Level51
        36700,  // Level52
        37400,  // Level53
        38100,  // Level54
        38800,  // Level55
        39500,  // Level56
        40200,  // Level57
        40900,  // Level58
        41600,  // Level59
        42300,  // Level60
    };

    /// <summary>
    /// Writes the fields in exactly the order LoadSaveString reads them; changing one side alone
    /// breaks existing saves.
    /// </summary>
    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        // Only the id is stored, and LoadSaveString resolves it back through charInfoRes.
        serializer.writeInt(charInfo.charInfoId); // save index to CharInfoRes instead of CharInfo directly

        // charUniqueId is kept as a string but stored as a long, so it must hold a decimal integer
        // or long.Parse throws.
        serializer.writeLong(long.Parse(charUniqueId));
        serializer.writeInt(kingdomNameId);

        serializer.writeInt(quality);
        serializer.writeInt(level);
        serializer.writeInt(exp);
        // serialize addCharPrimaryAttribute
        if (addCharPrimaryAttrib == null || addCharPrimaryAttrib.isAllZero())
        {
            // An all-zero bonus is written as null; LoadSaveString turns null back into a zeroed
            // instance, so both forms load the same.
            serializer.writeClassObject(null);	// compatible with old save: null
        }
        else
        {
            serializer.writeClassObject(addCharPrimaryAttrib);
        }
        // serialize addUnitAttrib
        if (addUnitAttrib == null || addUnitAttrib.isAllZero())
        {
            serializer.writeClassObject(null);	// compatible with old save: null
        }
        else
        {
            serializer.writeClassObject(addUnitAttrib);
        }

        // An array with every slot empty is saved as null, the same as a missing array.
        if (equipment == null || isEmptyEquipment())
        {
            serializer.writeClassObject(null);	// compatible with old save: null
        }
        else
        {
            serializer.writeClassObjectArray(equipment);
        }
    }

    /// <summary>
    /// MemberwiseClone is shallow: the copy shares the equipment array, charInfo and both bonus
    /// objects with the original, so equipping on the clone also changes the original.
    /// </summary>
    public CharAttrib Clone()
    {
        return (CharAttrib)MemberwiseClone();
    }
	
	/// <summary>
	/// Writes into the caller's object: for each of the four stats, the base value plus the bonus,
	/// plus growth for every level above initLevel. Example: base str 10, bonus 2, growth 3,
	/// initLevel 1 and level 5 give 10 + 2 + 4 × 3 = 24. At or below initLevel no growth is added.
	/// addCharPrimaryAttrib must be non-null, which createCharAttrib and LoadSaveString ensure.
	/// </summary>
	public void calcPrimaryAttrib(CharPrimaryAttrib resultPrimaryAttrib)
	{
        resultPrimaryAttrib.str = charInfo.initCharPrimaryAttrib.str + addCharPrimaryAttrib.str;
        resultPrimaryAttrib.vit = charInfo.initCharPrimaryAttrib.vit + addCharPrimaryAttrib.vit;
        resultPrimaryAttrib.dex = charInfo.initCharPrimaryAttrib.dex + addCharPrimaryAttrib.dex;
        resultPrimaryAttrib.lead = charInfo.initCharPrimaryAttrib.lead + addCharPrimaryAttrib.lead;

        int levelDiff = level - charInfo.initLevel;
        if (levelDiff > 0)
        {
            resultPrimaryAttrib.str += levelDiff * charInfo.incCharPrimaryAttribArray.str;
            resultPrimaryAttrib.vit += levelDiff * charInfo.incCharPrimaryAttribArray.vit;
            resultPrimaryAttrib.dex += levelDiff * charInfo.incCharPrimaryAttribArray.dex;
            resultPrimaryAttrib.lead += levelDiff * charInfo.incCharPrimaryAttribArray.lead;
        }
	}

    /// <summary>
    /// Branches on charInfo.useCharPrimaryAttrib. The primary path derives stats from
    /// calcPrimaryAttrib plus the supporter gain and ignores addUnitAttrib. The other path levels
    /// initUnitAttrib by incUnitAttrib and applies addUnitAttrib, with no supporter gain.
    /// supporterAttribGain may be null.
    /// </summary>
    public void calcBaseAttrib(UnitAttrib resultAttrib, CharPrimaryAttrib supporterAttribGain)
    {
        if (charInfo.useCharPrimaryAttrib)
        {
            CharPrimaryAttrib tmpCharPrimaryAttrab = new CharPrimaryAttrib();
            calcPrimaryAttrib(tmpCharPrimaryAttrab);

            if (supporterAttribGain != null)
            {
                tmpCharPrimaryAttrab.str += supporterAttribGain.str;
                tmpCharPrimaryAttrab.vit += supporterAttribGain.vit;
                tmpCharPrimaryAttrab.dex += supporterAttribGain.dex;
                tmpCharPrimaryAttrab.lead += supporterAttribGain.lead;
            }

            resultAttrib.applyCharLevel(tmpCharPrimaryAttrab, charInfo.initUnitAttrib, level, quality);
        }
        else
        {
            resultAttrib.applyLevel(charInfo.initUnitAttrib, charInfo.incUnitAttrib, level - charInfo.initLevel, quality, addUnitAttrib);
        }
    }

    /// <summary>
    /// Same as the primary branch of calcBaseAttrib, but taken regardless of useCharPrimaryAttrib.
    /// </summary>
    public void calcBaseSoldierAttrib(SoldierAttrib resultAttrib, CharPrimaryAttrib supporterAttribGain)
    {
        CharPrimaryAttrib tmpCharPrimaryAttrab = new CharPrimaryAttrib();
        calcPrimaryAttrib(tmpCharPrimaryAttrab);

        if (supporterAttribGain != null)
        {
            tmpCharPrimaryAttrab.str += supporterAttribGain.str;
            tmpCharPrimaryAttrab.vit += supporterAttribGain.vit;
            tmpCharPrimaryAttrab.dex += supporterAttribGain.dex;
            tmpCharPrimaryAttrab.lead += supporterAttribGain.lead;
        }

        resultAttrib.applyCharLevel(tmpCharPrimaryAttrab, charInfo.initUnitAttrib, level, quality);
    }

    /// <summary>
    /// Adds each equipped item's modifiers into the caller's vector, skipping slots that are empty
    /// or whose item has no itemInfo.
    /// </summary>
    public void postToModifierVector(int[] modifierVector)
    {
        foreach (InvItemData equipData in equipment)
        {
            if (equipData == null || equipData.itemInfo == null) continue;

            equipData.postToModifierVector(modifierVector, true);
        }
    }

    /// <summary>
    /// Checks three conditions for each teammate modifier of this character, and a zero id counts
    /// as already met. charUniqueNameId and charUniqueNameId2 must each be matched by another team
    /// member or by the supporter, and itemNameId by an item this character wears. Only when all
    /// three hold are the modifier's values added to the vector.
    /// </summary>
    public void postTeamModifierToModifierVector(int[] modifierVector, SupporterAttrib supporterAttrib, System.Collections.Generic.List<CharAttrib> teamCharAttrib)
    {
        foreach (TeammateAttribModifier teamAttribInfo in charInfo.teammateAttribModifiers)
        {
            bool enableAttribTag = teamAttribInfo.charUniqueNameId == 0;
            bool enableAttribTag2 = teamAttribInfo.charUniqueNameId2 == 0;
            bool enableAttribTag3 = teamAttribInfo.itemNameId == 0;
            if (!enableAttribTag || ! enableAttribTag2)
            {
                foreach (CharAttrib tmpChar in teamCharAttrib)
                {
                    // Skips this character by reference, so it cannot meet its own requirement.
                    if (this == tmpChar) continue;

                    if (tmpChar.charInfo.charUniqueNameId == teamAttribInfo.charUniqueNameId)
                    {
                        enableAttribTag = true;
                    }

                    if (tmpChar.charInfo.charUniqueNameId == teamAttribInfo.charUniqueNameId2)
                    {
                        enableAttribTag2 = true;
                    }
                }
                if (supporterAttrib != null)
                {
                    if (supporterAttrib.supporterInfo.charUniqueNameId == teamAttribInfo.charUniqueNameId)
                    {
                        enableAttribTag = true;
                    }
                    if (supporterAttrib.supporterInfo.charUniqueNameId == teamAttribInfo.charUniqueNameId2)
                    {
                        enableAttribTag2 = true;
                    }
                }
            }
            if (!enableAttribTag3)
            {
                foreach (InvItemData tmpItem in this.equipment)
                {
                    if (tmpItem != null && tmpItem.itemInfo.itemNameId == teamAttribInfo.itemNameId)
                    {
                        enableAttribTag3 = true;
                        break;
                    }
                }
            }

            if (enableAttribTag && enableAttribTag2 && enableAttribTag3)
            {
                foreach (UnitAttribModifierInfo modifierInfo in teamAttribInfo.attributeModifiers)
                {
                    // Values accumulate, so two active modifiers of the same type add together.
                    modifierVector[(int)modifierInfo.modifierType] += modifierInfo.modifierValue;
                }
            }
        }
    }

    /// <summary>
    /// Builds base attributes into a temporary and collects every bonus into a fresh vector sized
    /// by UnitAttribModifierEnum.COUNT. Only then is resultAttrib written, through applyModifier.
    /// The supporter, the king modifiers and the team list are each optional.
    /// </summary>
    public void calcCurAttrib(UnitAttrib resultAttrib, SupporterAttrib supporterAttrib, UnitAttribModifierInfo[] kingAttribModifiers = null, System.Collections.Generic.List<CharAttrib> teamCharAttrib = null)
    {
        UnitAttrib attrib = new UnitAttrib();
        this.calcBaseAttrib(attrib, supporterAttrib == null? null : supporterAttrib.unitCharPrimaryAttribGain);

        int[] modifierVector = new int[(int)UnitAttribModifierEnum.COUNT];
        this.postToModifierVector(modifierVector);

        if (kingAttribModifiers != null)
        {
            foreach (UnitAttribModifierInfo modifierInfo in kingAttribModifiers)
            {
                modifierVector[(int)modifierInfo.modifierType] += modifierInfo.modifierValue;
            }
        }

        if (supporterAttrib != null)
        {
            supporterAttrib.postToModifierVector(modifierVector);
        }

        if (teamCharAttrib != null)
        {
            this.postTeamModifierToModifierVector(modifierVector, supporterAttrib, teamCharAttrib);
        }

        // The damage type follows the equipped weapon, then the default weapon, and falls back to
        // PHY_MELEE when neither exists.
        DamageType dmgType;
        if (this.equipment[CharAttrib.WEAPON_SLOT] != null)
        {
            dmgType = CharInfo.getWeaponDamageType(this.equipment[CharAttrib.WEAPON_SLOT].itemInfo.weaponType);
        }
        else if (charInfo.defaultWeaponPrefab != null)
        {
            dmgType = CharInfo.getWeaponDamageType(charInfo.defaultWeaponPrefab.weaponType);
        }
        else
        {
            dmgType = DamageType.PHY_MELEE;
        }
        resultAttrib.applyModifier(attrib, modifierVector, dmgType, DamageType.NONE);
    }

    /// <summary>
    /// basicUnitAttrib is overwritten with the current attributes and then scored. Example: hpMax
    /// 1000, phyAtk 100 and phyDef 80 give 0.15 × 1000 + 1.25 × 100 + 1.25 × 80 = 375. The int cast
    /// drops any fraction.
    /// </summary>
    public int calcPower(UnitAttrib basicUnitAttrib, SupporterAttrib supporterAttrib = null, UnitAttribModifierInfo[] kingAttribModifiers = null, System.Collections.Generic.List<CharAttrib> teamCharAttrib = null)
    {
        calcCurAttrib(basicUnitAttrib, supporterAttrib, kingAttribModifiers, teamCharAttrib);

        float powerRatio = 1.0f;
        int power = (int)(powerRatio * (0.15f * basicUnitAttrib.hpMax + 1.25f * basicUnitAttrib.phyAtk + 1.25f * basicUnitAttrib.phyDef));

        return power;
    }

	/// <summary>
	/// Returns true if at least one level was gained. Example: level 1 with exp 900 gains 900,
	/// giving 1800 ≥ expTable[1] = 1000. It becomes level 2 with 800 left, and 800 &lt; expTable[2]
	/// = 1700 ends the loop.
	/// </summary>
	public bool gainExp(int expAdd)
	{
		bool isLevelUp = false;
		
		this.exp += expAdd;
        if (this.level < 1)
            this.level = 1;
		
		// Stops once level reaches expTable.Length - 1, so levels climb only to 60 here and
		// further exp just accumulates.
		while(level + 1 < expTable.Length)
		{
			if(this.exp >= expTable[this.level])
			{
				this.exp -= expTable[this.level];
				this.level++;
				isLevelUp = true;
			}
			else
			{
				break;
			}
		}

		// Only the leftover exp is capped. A negative expAdd lowers exp but never lowers the
		// level.
		if(this.exp > EXP_MAX)
			this.exp = EXP_MAX;
		
		return isLevelUp;
	}
	
	// equip item (realOrTest == false if just test)
	public int equipItem(InvItemData itemData, int slot, out InvItemData replacedItemData, bool realOrTest, bool ignoreLevelLimit = false)
	{
        // A non-negative slot limits the search to that slot, and a negative one searches all of
        // them. Returns the slot used, or -1 for any of these: no item info, not equipment, level
        // too low (unless ignoreLevelLimit), a weapon this character cannot hold, an item limited
        // to another character, or no searched slot fits. With realOrTest false nothing is
        // written, but replacedItemData is still reported.
        int slotStart, slotEnd;

        if (slot >= 0)
        {
            slotStart = slotEnd = slot;
        }
        else
        {
            slotStart = 0;
            slotEnd = CharAttrib.EQUIP_SLOT_SUBCLASS.Length - 1;
        }

		replacedItemData = null;
		
		InvItemInfo itemInfo = itemData.itemInfo;
		
		if (itemInfo == null)
			return -1;//null equip item
		if(itemInfo.itemClass != InvItemClass.EQUIP )
			return -1;//not a equip item
		if (!ignoreLevelLimit && this.level < itemData.minLevel)
			return -1;//level not match
		if (itemData.itemInfo.itemSubClass == InvItemSubClass.WEAPON && charInfo.findWeaponOnHandCategory(itemInfo.weaponType) == null) 
			return -1;//weapon type not usable by this character
		// A limit of zero or below lets any character equip the item.
		if (itemData.itemInfo.limitEquipToCharUniqueNameId > 0)
		{
			if(charInfo.charUniqueNameId != itemData.itemInfo.limitEquipToCharUniqueNameId)
				return -1;//equip limit to character not match
		}

        slot = -1;
        // Keeps the last matching slot but stops at the first empty one; since each subclass maps
        // to one slot, this finds that slot. Example: a helmet with slot -1 matches only index 1
        // and returns 1.
        for (int searchSlot = slotStart; searchSlot <= slotEnd; ++searchSlot)
        {
            if (CharAttrib.EQUIP_SLOT_SUBCLASS[searchSlot] == itemInfo.itemSubClass)
            {
                slot = searchSlot;

                if (equipment[searchSlot] == null)
                {
                    // select the first empty slot
                    break;
                }
            }
        }

        if (slot >= 0)
        {
            // The previous occupant, possibly null, is handed back so the caller can return it to
            // inventory.
            replacedItemData = equipment[slot];
            
            if (realOrTest)
                equipment[slot] = itemData;
        }
		
		return slot;
	}
	
	/// <summary>
	/// Runs equipItem in test mode over all slots, so equipment is never changed.
	/// </summary>
	public bool canEquipItem(InvItemData itemData, bool ignoreLevelLimit = false)
	{
		InvItemData replacedItem;
		if (equipItem(itemData, -1, out replacedItem, false, ignoreLevelLimit) < 0)
			return false;
		else
			return true;
	}
	
	public void unequipAllItem()
	{
		for(int slot = 0; slot < EQUIP_SLOT_COUNT; ++slot)
		{
			equipment[slot] = null;
		}
	}
	
	/// <summary>
	/// Matches by reference, clears only the first slot holding the item, and returns that slot or
	/// -1.
	/// </summary>
	public int unequipItem(InvItemData itemData)
	{
		for(int slot = 0; slot < EQUIP_SLOT_COUNT; ++slot)
		{
			if(equipment[slot] == itemData)
			{
				equipment[slot] = null;
				return slot;
			}
		}
		
		return -1;
	}
	
	public bool isItemEquiped(InvItemData itemData)
	{
		for(int slot = 0; slot < EQUIP_SLOT_COUNT; ++slot)
		{
			if(equipment[slot] == itemData)
			{
				return true;
			}
		}
		
		return false;
	}

    /// <summary>
    /// Uses the same fallback as calcCurAttrib: the equipped weapon, then the default weapon, else
    /// WeaponType.NONE.
    /// </summary>
    public WeaponType getCurWeaponType()
    {
		InvItemData weapon = equipment[WEAPON_SLOT];
		if(weapon != null)
		{
			return weapon.itemInfo.weaponType;
		}
		else if(charInfo.defaultWeaponPrefab != null)
		{
			return charInfo.defaultWeaponPrefab.weaponType;
		}
        return WeaponType.NONE;
    }
	
	public static CharAttrib LoadSaveStringA(SaveDeserializer deserializer)
	{
		CharAttrib charAttrib = new CharAttrib();
		charAttrib.LoadSaveString(deserializer);
		return charAttrib;
	}
	
	/// <summary>
	/// Reads in AppendSaveString's order. Null bonus objects become zeroed instances, so the stat
	/// methods can add them without checks. The charInfo check comes after all reads, so the whole
	/// record is consumed before the exception is thrown.
	/// </summary>
	public void LoadSaveString(SaveDeserializer deserializer)
    {
        int charInfoId = deserializer.readInt();
        charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(charInfoId);

        charUniqueId = deserializer.readLong().ToString();
        kingdomNameId = deserializer.readInt();
        
        quality = deserializer.readInt();
        level = deserializer.readInt();
        exp = deserializer.readInt();
        addCharPrimaryAttrib = deserializer.readClassObject(CharPrimaryAttrib.LoadSaveStringA);
        if (addCharPrimaryAttrib == null)
        {
            addCharPrimaryAttrib = new CharPrimaryAttrib();
        }
        
        addUnitAttrib = deserializer.readClassObject(UnitAttrib.LoadSaveStringA);
        if (addUnitAttrib == null)
        {
            addUnitAttrib = new UnitAttrib();
        }
        equipment = deserializer.readClassObjectArray(InvItemData.LoadSaveStringA, CharAttrib.EQUIP_SLOT_COUNT);

        if (charInfo == null)
        {
            throw new System.ApplicationException(string.Format("charInfo {0} not found", charInfoId));
        }
    }

    /// <summary>
    /// Also returns true for a zero-length array.
    /// </summary>
    public bool isEmptyEquipment()
    {
        for (int i = 0; i < equipment.Length; ++i)
        {
            if (equipment[i] != null)
            {
                return false;
            }
        }

        return true;
    }

    /**
     * Is the teammate attribute modifier has not empty effect on this char.
     */
    public bool isTeammateAttribModifierActive(TeammateAttribModifier teammateAttrib, System.Collections.Generic.IEnumerable<CharAttrib> teamMembers, System.Collections.Generic.IEnumerable<SupporterAttrib> teamSupporters)
    {
        // Follows the same rule as postTeamModifierToModifierVector, but skips null entries and
        // lets any number of supporters meet the name requirements; a null list meets nothing.
        // Example: with charUniqueNameId 5 and the other two ids 0, the result is true as soon as
        // another member or a supporter has unique name id 5.
        bool charUniqueNameIdSatisfies = teammateAttrib.charUniqueNameId == 0;
        bool charUniqueNameId2Satisfies = teammateAttrib.charUniqueNameId2 == 0;
        bool itemNameIdSatisfies = teammateAttrib.itemNameId == 0;
        if (teamMembers != null)
        {
            if (!charUniqueNameIdSatisfies || !charUniqueNameId2Satisfies)
            {
                foreach (CharAttrib tmpChar in teamMembers)
                {
                    if (tmpChar == null || tmpChar == this) continue;

                    if (tmpChar.charInfo.charUniqueNameId == teammateAttrib.charUniqueNameId)
                    {
                        charUniqueNameIdSatisfies = true;
                    }

                    if (tmpChar.charInfo.charUniqueNameId == teammateAttrib.charUniqueNameId2)
                    {
                        charUniqueNameId2Satisfies = true;
                    }
                }
            }
        }

        if (teamSupporters != null)
        {
            if (!charUniqueNameIdSatisfies || !charUniqueNameId2Satisfies)
            {
                foreach (SupporterAttrib supporterAttrib in teamSupporters)
                {
                    if (supporterAttrib == null) continue;

                    if (supporterAttrib.supporterInfo.charUniqueNameId == teammateAttrib.charUniqueNameId)
                    {
                        charUniqueNameIdSatisfies = true;
                    }

                    if (supporterAttrib.supporterInfo.charUniqueNameId == teammateAttrib.charUniqueNameId2)
                    {
                        charUniqueNameId2Satisfies = true;
                    }
                }
            }
        }

        if (!itemNameIdSatisfies)
        {
            foreach (InvItemData tmpItemData in this.equipment)
            {
                if (tmpItemData != null && tmpItemData.itemInfo.itemNameId == teammateAttrib.itemNameId)
                {
                    itemNameIdSatisfies = true;
                    break;
                }
            }
        }

        return charUniqueNameIdSatisfies && charUniqueNameId2Satisfies && itemNameIdSatisfies;
    }

    /// <summary>
    /// Starts at charInfo.initLevel with zeroed bonuses and empty slots; charUniqueId stays null
    /// and exp stays 0.
    /// </summary>
    public static CharAttrib createCharAttrib(CharInfo charInfo, int quality)
    {
        return new CharAttrib()
        {
            charInfo = charInfo,
            kingdomNameId = charInfo.kingdomNameId,
            quality = quality,
            level = charInfo.initLevel,
            addCharPrimaryAttrib = new CharPrimaryAttrib(),
            addUnitAttrib = new UnitAttrib(),
            equipment = new InvItemData[CharAttrib.EQUIP_SLOT_COUNT],
        };
    }

    /// <summary>
    /// A coroutine that flattens nested loads: it yields every step of charInfo.loadRes, then every
    /// step for each equipped item's info, in slot order.
    /// </summary>
    public IEnumerator loadRes()
    {
        IEnumerator charInfoEnumtor = charInfo.loadRes();
        while (charInfoEnumtor.MoveNext())
        {
            yield return charInfoEnumtor.Current;
        }

        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null)
            {
                IEnumerator itemInfoEnumtor = invItem.itemInfo.loadRes();
                while (itemInfoEnumtor.MoveNext())
                {
                    yield return itemInfoEnumtor.Current;
                }
            }
        }
    }

    /// <summary>
    /// Releases in the reverse of the load order: items first, then charInfo.
    /// </summary>
    public void freeRes()
    {
        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null)
            {
                invItem.itemInfo.freeRes();
            }
        }

        charInfo.freeRes();
    }

    /// <summary>
    /// Adds a reference on charInfo and on each equipped item's info, matching what freeRes
    /// releases.
    /// </summary>
    public void addLoadResRefCount()
    {
        charInfo.addLoadResRefCount();

        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null)
            {
                invItem.itemInfo.addLoadResRefCount();
            }
        }
    }

    /// <summary>
    /// True only when charInfo and every equipped item report success. isLoadResFinish uses the
    /// same all-of rule, and isLoadResInProgress uses the any-of rule.
    /// </summary>
    public bool isLoadResSuccess()
    {
        if (!charInfo.isLoadResSuccess())
            return false;

        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null && ! invItem.itemInfo.isLoadResSuccess())
                return false;
        }

        return true;
    }

    public bool isLoadResFinish()
    {
        if (!charInfo.isLoadResFinish())
            return false;

        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null && ! invItem.itemInfo.isLoadResFinish())
                return false;
        }

        return true;
    }

    public bool isLoadResInProgress()
    {
        if (charInfo.isLoadResInProgress())
            return true;

        foreach (InvItemData invItem in equipment)
        {
            if (invItem != null && invItem.itemInfo.isLoadResInProgress())
                return true;
        }

        return false;
    }
}
