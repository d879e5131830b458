/*
 * Wraps one inventory item, character or supporter behind a single interface for displaying and
 * sorting. A property setter stores the data and raises the matching kind flag. The item and
 * character setters also build scratch data that getAttr reads later. Every getter tests the flags
 * in the order item, character, supporter, and returns a neutral value (0, empty string or null)
 * when none is set. Static checks decide whether quality, level, embedding or popup actions apply.
 * Nested comparers order lists by quality, rarity, type, level or equipped state, and each one
 * falls back to id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemCharSupporterInfo
{
    /// <summary>
    /// Only the property setters raise these kind flags. Setters never clear the other flags, so
    /// more than one can be true at once. In that case the item data wins in every getter, then the
    /// character, then the supporter.
    /// </summary>
    public bool _isItem;
    public bool _isChar;
    public bool _isSupporter;
    /// <summary>
    /// These fields are public, so they can be assigned directly. That bypasses the setters: the
    /// kind flag stays unset and, for items and characters, the scratch data used by getAttr is
    /// never built.
    /// </summary>
    public InvItemData _invItemData;
    public CharAttrib _charAttrib;
    public SupporterAttrib _supporterAttrib;
	private CharPrimaryAttrib _tmpCharPrimaryAttrib;		// A temp value to reduce new() called each time when display some information about this item, etc
    /// <summary>
    /// Stays null until ItemData is assigned. The equipment branch of getAttr indexes into it.
    /// </summary>
    private int[] _tmpModifierVector;
	
    #region ItemCharSupporterInfo Common API

    public ItemCharSupporterInfo()
    {
    }

    /// <summary>
    /// True only while no kind flag is set, as on a fresh instance or after reset.
    /// </summary>
    public bool isEmpty()
    {
        return (!_isItem && !_isChar && !_isSupporter);
    }

    /// <summary>
    /// Clears the flags and references so every getter returns its neutral value.
    /// _tmpModifierVector is kept, and it is rebuilt the next time ItemData is assigned.
    /// </summary>
    public void reset()
    {
        _isItem = false;
        _isChar = false;
        _isSupporter = false;
        _invItemData = null;
        _charAttrib = null;
        _supporterAttrib = null;
        _tmpCharPrimaryAttrib = null;
    }

    /// <summary>
    /// Assigning an item over an instance that already holds a character or supporter leaves both
    /// flags set, and the item data then takes priority everywhere.
    /// </summary>
    public InvItemData ItemData
    {
        get { return _invItemData; }
        set
        {
            _invItemData = value;
            _isItem = true;

            // One slot per modifier type; getAttr reads fixed indices 6, 42 and 43 from it, so it
            // must stay at least COUNT (44) long.
            _tmpModifierVector = new int[(int)UnitAttribModifierEnum.COUNT];
            // The value and its itemInfo are dereferenced here, so both must be non-null. Only the
            // EQUIP class passes true as the second argument of postToModifierVector; every other
            // item class passes false.
            bool showBaseLevel = _invItemData.itemInfo.itemClass == InvItemClass.EQUIP;
            _invItemData.postToModifierVector(_tmpModifierVector, showBaseLevel);
        }
    }

	/// <summary>
	/// This setter is the only place the scratch CharPrimaryAttrib is created. getAttr for a
	/// character therefore needs the value assigned through this property, not through the field.
	/// </summary>
	public CharAttrib CharAttrib
	{
		get { return _charAttrib; }
		set
		{
			_charAttrib = value;
			_isChar = true;
			
			_tmpCharPrimaryAttrib = new CharPrimaryAttrib();
		}
	}

    /// <summary>
    /// Only the reference and the flag are set. getAttr reads supporter attributes straight from
    /// the stored object, so no scratch data is needed.
    /// </summary>
    public SupporterAttrib SupporterAttrib
    {
        get { return _supporterAttrib; }
        set
        {
            _supporterAttrib = value;
            _isSupporter = true;
        }
    }

    /// <summary>
    /// Returns the item id, or the charInfoId of the character or supporter. An empty instance
    /// yields 0. Every comparer uses this value as its final tie-breaker.
    /// </summary>
    public int getId()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.itemId;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.charInfoId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.charInfoId;
        }
        return 0;
    }
	
    // Get item name id, char name id or supporter name id no matter what type this item is
    public int getNameId()
    {
		// Characters and supporters return their unique name id here, whereas getDisplayName looks
		// up the nickname id.
		if (_isItem)
        {
            return _invItemData.itemInfo.itemNameId;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.charUniqueNameId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.charUniqueNameId;
        }
        return 0;
    }

    /// <summary>
    /// Supplies the first tier of TypeComparer. An empty instance also returns 0, so it groups with
    /// items.
    /// </summary>
    public int getType()
    {
        if (_isItem) // 0 => is item
        {
            return 0;
        }
        else if (_isChar) // 1 => is char
        {
            return 1;
        }
        else if (_isSupporter) // 2 => is supporter
        {
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Looks the name up in the default language table. Items use their name id in the item-name
    /// group; characters and supporters use their nickname id in the character-name group. An empty
    /// instance yields string.Empty.
    /// </summary>
    public string getDisplayName(LanguageString languageString)
    {
        if (_isItem)
        {
            return languageString.defLang[InvItemInfo.ITEM_NAME_GROUP_ID][_invItemData.itemInfo.itemNameId];
        }
        else if (_isChar)
        {
            return languageString.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][_charAttrib.charInfo.charNickNameId];
        }
        else if (_isSupporter)
        {
            return languageString.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][_supporterAttrib.supporterInfo.charNickNameId];
        }
        return string.Empty;
    }

    public Texture2D getDisplayIcon()
    {
        if (_isItem)
        {
            return _invItemData.itemInfo.iconTexture;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.headIcon;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.headIcon;
        }
        return null;
    }

    /// <summary>
    /// Returns the item's slot contents only when the item has at least one slot (MaxSlot &gt; 0).
    /// Items without slots, characters, supporters and empty instances all get null, so callers
    /// must check for null.
    /// </summary>
    public InvItemInfo[] getEmbedItemInfo()
    {
        if (_isItem)
        {
            if (_invItemData.MaxSlot > 0)
            {
                return _invItemData.slotItemInfos;
            }
            return null;
        }
        else
        {
            return null;
        }
    }

    public int getRare()
    {
		// Rarity comes from the static info of whichever kind is set.
		if (_isItem)
        {
            return _invItemData.itemInfo.rare;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.rare;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.rare;
        }
        return 0;
    }

    /// <summary>
    /// Items carry no kingdom id here, so only characters and supporters return a real value. Items
    /// and empty instances give 0.
    /// </summary>
    public int getKingdomNameId()
    {
		if (_isChar)
        {
            return _charAttrib.charInfo.kingdomNameId;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.kingdomNameId;
        }
        return 0;
    }

    /// <summary>
    /// Supporters and non-equipment items return 0, so they tie at 0 in the level comparers.
    /// </summary>
    public int getLevel()
	{
		if (_isItem)
		{
            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP)
            {
                return _invItemData.modLevel + 1;   // display the modLevel from 1 instead of 0
            }
            else
            {
                return 0;
            }
		}
		else if (_isChar)
		{
			return _charAttrib.level;
		}
		return 0;
    }

    /// <summary>
    /// The class test is delegated to InvItemInfo.isQtyItem. Characters, supporters and empty
    /// instances are never quantity items.
    /// </summary>
    public bool isQtyItem()
    {
        if (_isItem)
        {
            return InvItemInfo.isQtyItem(_invItemData.itemInfo.itemClass);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the label in levelString (with ": " appended) and the number in levelValue, so the
    /// caller can format them separately. It returns false only for supporters, and then leaves
    /// both outputs empty and zero. For example, a quantity item with qty 5 yields the quantity
    /// label and 5, while an equipment item with modLevel 2 yields the level label and 3.
    /// </summary>
    public bool getLevelOrQuantity(LanguageString languageString, out string levelString, out int levelValue)
    {
        levelString = string.Empty;
        levelValue = 0;
        if (_isSupporter)
        {
            return false;
        }

        string extraString = string.Empty;
        if (_isItem && InvItemInfo.isQtyItem(_invItemData.itemInfo.itemClass))
        {
            extraString = languageString.defLang[15][9]; // Quantity
        }
        else
        {
            extraString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][18]; // Level
        }

        extraString += ": ";

        if (_isItem)
        {
            if (InvItemInfo.isQtyItem(_invItemData.itemInfo.itemClass))
            {
                levelValue = _invItemData.qty;
            }
            else
            {
                // Every non-quantity item reports modLevel + 1 here, not only equipment, whereas
                // getLevel returns 0 for non-equipment items.
                levelValue = _invItemData.modLevel + 1; // display from 1
            }
        }
        else if (_isChar)
        {
            levelValue = _charAttrib.level;
        }

        // An empty instance also gets here: it returns true with the level label and a value of 0.
        levelString = extraString;
        return true;
    }

    /// <summary>
    /// Among items, only equipment and slot items have a quality to show. The quality tier of the
    /// comparers is skipped when either side returns false here.
    /// </summary>
    public bool canDisplayQuality()
    {
        if (_isItem)
        {
            return (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP || _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM);
        }
        else if (_isChar)
        {
            return true;
        }
        else if (_isSupporter)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Quality is read from the per-instance data (item data, char attrib, supporter attrib), while
    /// getMaxQuality reads the static info.
    /// </summary>
    public int getQuality()
    {
        if (_isItem)
        {
            return _invItemData.quality;
        }
        else if (_isChar)
        {
            return _charAttrib.quality;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.quality;
        }

        return 0;
    }

    public int getMaxQuality()
    {
        if (_isItem)
        {
            if (GameConfig.EnableSlotItemUpQuality && _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                return 4; // have to provide the max quality
            }
            // When the config switch is off, slot items use the maxQuality from their item info
            // like any other item.
            return _invItemData.itemInfo.maxQuality;
        }
        else if (_isChar)
        {
            return _charAttrib.charInfo.MaxQuality;
        }
        else if (_isSupporter)
        {
            return _supporterAttrib.supporterInfo.MaxQuality;
        }
        return 0;
    }

    /// <summary>
    /// Applies the same test as canDisplayQuality and gates the rarity tier of every comparer.
    /// </summary>
    public bool canDisplayRare()
    {
        if (_isItem)
        {
            return (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP || _invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM);
        }
        else if (_isChar)
        {
            return true;
        }
        else if (_isSupporter)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the attrIndex-th displayable attribute line for the wrapped object, counting only
    /// entries that apply, and returns false when that position has nothing. extraFlag tells the
    /// caller how to render the result. 0 means a plain number in attrValue. 1 means a modifier
    /// type shown as a percent, per ModifierShowPercent. 2 means the whole text is already in the
    /// strings and attrValue is 0.
    /// </summary>
    public bool getAttr(LanguageString languageString, int attrIndex, out string attrTitle, out string attrString, out int attrValue, out int extraFlag, bool splitTitle = false)
    {
        // attrTitle: Use for display attribute name when is possible to make new lines for display
        // attrString: Use for display attribute name when is impossible to make new lines for display
        attrTitle = string.Empty;
        attrString = string.Empty;
        attrValue = 0;
        extraFlag = 0;
		
		// Indices outside 0..3 are rejected before any kind is examined, so at most four lines are
		// ever produced per object.
		if ( attrIndex < 0 || attrIndex > 3 )
		{
			return false;
		}

        if (_isItem)
        {
            // attrCount is the position the next applicable entry would take. Each section raises
            // it only for entries it actually offers, and a line is returned when it equals
            // attrIndex.
            int attrCount = 0;

            // Level requirement
            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP && _invItemData.itemInfo.minLevel > 0)
            {
                // For equipment with a minimum level above 0, the level requirement takes index 0
                // and shifts every modifier line down by one.
                attrTitle = attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][104];
                attrValue = _invItemData.itemInfo.minLevel;
                extraFlag = 0;

                if (attrIndex == attrCount)
                {
                    return true;
                }
                ++attrCount;
            }

            // Physical Attack show only 1 string
            if (_invItemData.itemInfo.itemClass == InvItemClass.EQUIP)
            {
                bool showPhyAttack = false;
                int showAtackCount = 0;
                foreach (UnitAttribModifierInfo modifier in _invItemData.itemInfo.unitAttribModifiers)
                {
                    // Negative MP_MAX_ADD modifiers are skipped here and in the slot-item and
                    // supporter loops, so they never take an index.
                    if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0)
                    {
                        continue;
                    }
                    int modifierTypeInt = (int)modifier.modifierType;
                    // Only modifier types whose value in the precomputed vector is positive are
                    // listed, and the number shown comes from the vector, not from modifierValue.
                    if (_tmpModifierVector[modifierTypeInt] > 0)
                    {
                        showPhyAttack = (modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD
                                        || modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD_LOW 
                                        || modifier.modifierType == UnitAttribModifierEnum.PHY_ATK_ADD_HIGH);
                        // Only the first physical-attack modifier produces a line. Later ones
                        // still take an index, but when that index is requested neither branch
                        // below matches, so getAttr ends up returning false for it.
                        showAtackCount += showPhyAttack ? 1 : 0;
                        if (attrIndex == attrCount)
                        {
                            if (showPhyAttack && showAtackCount == 1)
                            {
                                attrTitle = attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][53];
                                if (splitTitle)
                                {
                                    attrString = string.Empty;
                                }
                                // The number is the integer average of (ADD + LOW) and (ADD +
                                // HIGH), appended to the label. For example, ADD 10, LOW 5 and
                                // HIGH 15 give (15 + 25) / 2 = 20. With splitTitle set, the label
                                // stays only in attrTitle and attrString holds just the number.
                                attrString = attrString + (_tmpModifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                                                            + _tmpModifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_LOW] 
                                                            + (_tmpModifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + _tmpModifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_HIGH])) / 2;

                                extraFlag = 2;
                                return true;
                            }
                            else if (!showPhyAttack)
                            {
                                // Other modifiers take their name from the modifier-type name
                                // group, indexed by the enum value.
                                attrTitle = attrString = languageString.defLang[14][modifierTypeInt];
                                attrValue = _tmpModifierVector[modifierTypeInt];
                                extraFlag = (UnitAttrib.ModifierShowPercent[modifierTypeInt] ? 1 : 0);
                                return true;
                            }
                        }

                        ++attrCount;
                    }
                }
            }

            // Slot item modifiers
            if (_invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                // Slot items list each modifier with the raw modifierValue from the item info, not
                // the precomputed vector.
                foreach (UnitAttribModifierInfo modifier in _invItemData.itemInfo.unitAttribModifiers)
                {
                    if (modifier.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && modifier.modifierValue < 0)
                    {
                        continue;
                    }
                    if (attrIndex == attrCount)
                    {
                        attrTitle = attrString = languageString.defLang[14][(int)modifier.modifierType];
                        attrValue = modifier.modifierValue;
                        extraFlag = (UnitAttrib.ModifierShowPercent[(int)modifier.modifierType] ? 1 : 0);
                        return true;
                    }

                    ++attrCount;
                }
            }

            // Slot item embed limit
            if (_invItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                // This line names the item subclass the slot item fits. With splitTitle the label
                // and the subclass name are kept in separate outputs; otherwise they are merged
                // through a format string.
                if (splitTitle)
                {
                    attrTitle = languageString.defLang[15][51];
                    attrString = languageString.defLang[InvItemInfo.ITEMTYPE_NAME_GROUP_ID][(int)_invItemData.itemInfo.applyItemSubClassMin];
                    attrValue = 0;
                    extraFlag = 2;
                }
                else
                {
                    attrTitle = attrString = string.Format(languageString.defLang[15][47],
                                                              languageString.defLang[InvItemInfo.ITEMTYPE_NAME_GROUP_ID][(int)_invItemData.itemInfo.applyItemSubClassMin]);

                    // When the allowed range spans different min and max subclasses, the max
                    // subclass name is appended after a space.
                    if (_invItemData.itemInfo.applyItemSubClassMin != _invItemData.itemInfo.applyItemSubClassMax)
                    {
                        attrTitle += (" " + languageString.defLang[InvItemInfo.ITEMTYPE_NAME_GROUP_ID][(int)_invItemData.itemInfo.applyItemSubClassMax]);
                        attrString = attrTitle;
                    }
                    attrValue = 0;
                    extraFlag = 2;
                }
                // This entry is tested against index 2 itself rather than attrCount, so it is
                // returned for index 2 however many modifier lines came before it.
                if (attrIndex == 2)
                {
                    return true;
                }

                ++attrCount;
            }

            // Material info
            if (_invItemData.itemInfo.itemClass == InvItemClass.MATERIAL)
            {
                // Materials offer a single fixed text line at index 0. No earlier section applies
                // to them, so attrCount is still 0 here.
                if (attrIndex == 0)
                {
                    attrTitle = attrString = languageString.defLang[15][94];
                    attrValue = 0;
                    extraFlag = 2;
                    return true;
                }
                ++attrCount;
            }

            // Only food continues to the immediate-effect listing. Every other item class that has
            // not returned by now ends here with false.
            if (_invItemData.itemInfo.itemClass != InvItemClass.FOOD)
            {
                return false;
            }

            // Food item immediate effect
            attrCount = 0;
            attrValue = 0;    // Disable this for don't need to show this info
            // Food indices are offset by the number of modifiers, even though food modifiers are
            // never listed. For example, with two modifiers, attrIndex 2 maps to the first effect
            // line, and indices 0 and 1 return false.
            int temp = attrIndex - _invItemData.itemInfo.unitAttribModifiers.Length;
            // Each effect contributes up to three lines in a fixed order: HP, then MP, then buff.
            // Each line appears only when its condition holds.
            foreach (ImmediateEffect immediateEffect in _invItemData.itemInfo.immediateEffects)
            {
                // Food item immediate effect - HP change
                if (immediateEffect.raiseDead)
                {
                    // raiseDead outranks a per-max change, which outranks a flat change, so an
                    // effect yields at most one HP line. Every HP format receives both hpChange
                    // and hpChangePerMax.
                    if (temp == attrCount)
                    {
                        attrString = string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][97], immediateEffect.hpChange, immediateEffect.hpChangePerMax);
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }
                else if (immediateEffect.hpChangePerMax != 0)
                {
                    if (temp == attrCount)
                    {
                        attrString = string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][96], immediateEffect.hpChange, immediateEffect.hpChangePerMax);
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }
                else if (immediateEffect.hpChange != 0)
                {
                    if (temp == attrCount)
                    {
                        attrString = string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][95], immediateEffect.hpChange, immediateEffect.hpChangePerMax);
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }

                // Food item immediate effect - MP change
                if (immediateEffect.mpChangePerMax != 0)
                {
                    // As with HP, the per-max MP text takes precedence over the flat one, giving
                    // at most one MP line per effect.
                    if (temp == attrCount)
                    {
                        attrString = string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][103], immediateEffect.mpChange, immediateEffect.mpChangePerMax);
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }
                else if (immediateEffect.mpChange != 0)
                {
                    if (temp == attrCount)
                    {
                        attrString = string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][102], immediateEffect.mpChange, immediateEffect.mpChangePerMax);
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }

                // Food item immediate effect - Buff
                if (immediateEffect.cleanBuffLevel > 0)
                {
                    // A positive cleanBuffLevel and a negative one select different texts, and
                    // zero adds no line.
                    if (temp == attrCount)
                    {
                        attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][98];
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }
                else if (immediateEffect.cleanBuffLevel < 0)
                {
                    if (temp == attrCount)
                    {
                        attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][99];
                        extraFlag = 2;
                        return true;
                    }

                    ++attrCount;
                }
            }
            return false;
        }
        else if (_isChar)
        {
            // Characters offer only the first two primary attributes, named from entries 40 and 41
            // of the attribute-name group. Indices 2 and 3 return false.
            if (attrIndex < 2)
            {
                attrTitle = attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][40 + attrIndex];
                // The primary attributes are recomputed into the shared scratch object on every
                // call rather than cached.
                _charAttrib.calcPrimaryAttrib(_tmpCharPrimaryAttrib);
                attrValue = _tmpCharPrimaryAttrib.getAttrib(attrIndex);
                return true;
            }
            return false;
        }
        else if (_isSupporter)
        {
            // Supporter lines come in three groups, in order: nonzero primary-attribute gains,
            // then unit modifiers, then events of the first supporter skill.
            int attrCount = 0;

            // Primary attribute modifier
            for (int i = 0; i < 4; ++i)
            {
                // Indices 0 to 3 walk the four primary attributes, and zero gains take no index.
                // For example, gains of (5, 0, 3, 0) put attribute 0 at index 0 and attribute 2 at
                // index 1.
                int modifierValue = _supporterAttrib.unitCharPrimaryAttribGain.getAttrib(i);
                if (modifierValue != 0)
                {
                    if (attrIndex == attrCount)
                    {
                        attrTitle = attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][40 + i];
                        attrValue = modifierValue;
                        return true;
                    }
                    ++attrCount;
                }
            }

            // UnitAttribModifierInfo
            foreach (UnitAttribModifierInfo unitAttribModifierInfo in _supporterAttrib.unitAttribModifiers)
            {
                if (unitAttribModifierInfo.modifierType == UnitAttribModifierEnum.MP_MAX_ADD && unitAttribModifierInfo.modifierValue < 0)
                {
                    continue;
                }

                if (attrIndex == attrCount)
                {
                    attrValue = unitAttribModifierInfo.modifierValue;
                    attrTitle = attrString = languageString.defLang[14][(int)unitAttribModifierInfo.modifierType];
                    extraFlag = (UnitAttrib.ModifierShowPercent[(int)unitAttribModifierInfo.modifierType] ? 1 : 0);
                    return true;
                }

                ++attrCount;
            }

            // Supporter skills
            if (_supporterAttrib.supporterSkills.Length > 0)
            {
                // Only the first skill is inspected, so further skills never produce lines.
                SkillInfo skillInfo = _supporterAttrib.supporterSkills[0];
                foreach (SkillEvent skillEvent in skillInfo.events)
                {
                    if (skillEvent.skillEventType == SkillEventEnum.HEAL_SINGLE ||
                        skillEvent.skillEventType == SkillEventEnum.HEAL_MULTIPLE)
                    {
                        if (attrIndex == attrCount)
                        {
                            attrTitle = languageString.defLang[15][20];
                            string hpFormatString = null;
                            // A nonzero para3 selects the same entry that the food raiseDead case
                            // uses. Otherwise a nonzero para2 selects the per-max text, and if
                            // neither holds the flat text is used. para1 and para2 fill the
                            // placeholders.
                            if (skillEvent.para3 != 0)
                            {
                                hpFormatString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][97];
                            }
                            else if (skillEvent.para2 != 0)
                            {
                                hpFormatString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][96];
                            }
                            else
                            {
                                hpFormatString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][95];
                            }
                            attrString = string.Format(hpFormatString, skillEvent.para1, skillEvent.para2);
                            extraFlag = 2;
                            return true;
                        }

                        ++attrCount;
                    }
                    else
                    {
                        // Events with buff info count here only for the buff and damage types. Any
                        // other type with buff info falls through to the clean-buff test below.
                        if (skillEvent.paraBuffInfo != null)
                        {
                            if (skillEvent.skillEventType == SkillEventEnum.BUFF_SINGLE ||
                                skillEvent.skillEventType == SkillEventEnum.BUFF_MULTIPLE ||
                                skillEvent.skillEventType == SkillEventEnum.DAMAGE_SINGLE ||
                                skillEvent.skillEventType == SkillEventEnum.DAMAGE_MULTIPLE)
                            {
                                if (attrIndex == attrCount)
                                {
                                    attrTitle = languageString.defLang[15][20];
                                    // The buff value is formatted with a format string taken from
                                    // the modifier-name group for its modifier type, followed on a
                                    // new line by the duration, which is cast to int.
                                    attrString = skillEvent.paraBuffInfo.modifierValue.ToString(languageString.defLang[UnitAttrib.ATTRIB_MODIFIER_NAME_GROUP_ID][(int)skillEvent.paraBuffInfo.modifierType])
                                                        + "\n"
                                                        + string.Format(languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][101], (int)skillEvent.paraBuffInfo.duration);

                                    // The cooldown is appended after a tab only when it is
                                    // positive.
                                    if (skillInfo.skillCoolDown > 0f)
                                    {
                                        attrString += ("\t" + string.Format(languageString.defLang[15][25], skillInfo.skillCoolDown));
                                    }
                                    extraFlag = 2;
                                    return true;
                                }

                                ++attrCount;
                                // This continue skips the clean-buff test, so a buff event never
                                // takes two indices.
                                continue;
                            }
                        }

                        if (skillEvent.skillEventType == SkillEventEnum.CLEAN_BUFF_SINGLE ||
                            skillEvent.skillEventType == SkillEventEnum.CLEAN_BUFF_MULTIPLE)
                        {
                            if (attrIndex == attrCount)
                            {
                                attrTitle = languageString.defLang[15][20];
                                // Entries 98 and 99 are the same texts the food cleanBuffLevel
                                // cases use. Here, a para1 of zero also falls to entry 99.
                                if (skillEvent.para1 < 0 && skillEvent.para2 > 0)
                                {
                                    attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][100];
                                }
                                else if (skillEvent.para1 > 0)
                                {
                                    attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][98];
                                }
                                else
                                {
                                    attrString = languageString.defLang[CharBaseInfo.ATTRIB_NAME_GROUP_ID][99];
                                }
                                extraFlag = 2;
                                return true;
                            }

                            ++attrCount;
                        }
                    }
                }
            }
        }
        // Only supporters whose index had no entry, and empty instances, reach this point.
        return false;
    }

    #endregion

    #region ItemCharSupporterInfo Utilities
    // Some functions use for check if it is available currently
    public static bool canUpQuality(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool canUp = true;
        // The null test comes first here, so a null argument is caught by the check below instead
        // of throwing.
        bool isSlotItem = (itemCharSupporterInfo != null && itemCharSupporterInfo._isItem && itemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM);
        if (isSlotItem && !GameConfig.EnableSlotItemUpQuality)
        {
            return false;
        }
        if (itemCharSupporterInfo == null ||
           (itemCharSupporterInfo._isItem && ((itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP && !isSlotItem) ||
                                              (isSlotItem && !Inventory.mainInstance.slotItemCompoundInfoRes.canUpQuality(itemCharSupporterInfo.ItemData.itemInfo.itemId)))) || 
            (!isSlotItem && (itemCharSupporterInfo.getQuality() >= itemCharSupporterInfo.getMaxQuality())))
        {
            canUp = false;
        }

        return canUp;
    }

    /// <summary>
    /// Raising a level needs room in the experience table. For example, a character at level 99
    /// with a 100-entry expTable gives 100 &gt;= 100 and is refused. Supporters are always refused,
    /// while an empty instance matches no condition and returns true.
    /// </summary>
    public static bool canUpLevel(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool canUp = true;
        if (itemCharSupporterInfo == null ||
            (itemCharSupporterInfo._isItem && (itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP || itemCharSupporterInfo.ItemData.modLevel + 1 >= InvItemInfo.modExpTable.Length)) ||
            (itemCharSupporterInfo._isChar && (itemCharSupporterInfo.CharAttrib.level + 1 >= global::CharAttrib.expTable.Length)) ||
            (itemCharSupporterInfo._isSupporter))
        {
            canUp = false;
        }

        return canUp;
    }

    /// <summary>
    /// Returns true only for a non-null instance wrapping equipment. Every other kind and item
    /// class returns false.
    /// </summary>
    public static bool canXiangQian(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        bool canSocket = true;
        if (itemCharSupporterInfo == null ||
            (!itemCharSupporterInfo._isItem || itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.EQUIP))
        {
            canSocket = false;
        }

        return canSocket;
    }

    /// <summary>
    /// Only slot items qualify, and only when their applyItemSubClassMin equals the requested
    /// subclass. applyItemSubClassMax is not consulted.
    /// </summary>
    public static bool canEmbed(ItemCharSupporterInfo itemCharSupporterInfo, InvItemSubClass applyItemSubClass)
    {
        bool canEmbed = true;
        if (itemCharSupporterInfo == null ||
            (!itemCharSupporterInfo._isItem || itemCharSupporterInfo.ItemData.itemInfo.itemClass != InvItemClass.SLOT_ITEM || itemCharSupporterInfo.ItemData.itemInfo.applyItemSubClassMin != applyItemSubClass))
        {
            canEmbed = false;
        }

        return canEmbed;
    }

    /// <summary>
    /// Returns true for any non-null instance with a kind flag set, which makes it the
    /// null-tolerant static counterpart of !isEmpty().
    /// </summary>
    public static bool canDisplayPopupCard(ItemCharSupporterInfo itemCharSupporterInfo)
    {
        if (itemCharSupporterInfo == null)
        {
            return false;
        }
        if (itemCharSupporterInfo._isItem)
        {
            return true;
        }
        else if (itemCharSupporterInfo._isChar)
        {
            return true;
        }
        else if (itemCharSupporterInfo._isSupporter)
        {
            return true;
        }
        return false;
    }


    // Some sort method
    public class QualityAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Orders by ascending quality, then rarity, then id. A tier is skipped when either side
        /// cannot display it. Differences are returned by subtraction, and List.Sort uses only
        /// their sign.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = 0, value2 = 0;
            
            // For example, two equipment items with quality 2 and 4 return -2, so the quality-2
            // item comes first. A pair that includes a material cannot display quality or rarity,
            // so it falls straight through to id.
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value1 - value2;
                }
            }
            
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                value1 = v1.getRare();
                value2 = v2.getRare();
                if (value1 != value2)
                {
                    return value1 - value2;
                }
            }
            
            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class QualityDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Reverses the quality and rarity tiers of the ascending comparer, but ties still resolve
        /// by ascending id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = 0, value2 = 0;
			
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }
			
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                value1 = v1.getRare();
                value2 = v2.getRare();
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }
			
            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class RareAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Orders by rarity first, then quality, then ascending id, skipping a tier when either
        /// side cannot display it.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = 0, value2 = 0;
			
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                value1 = v1.getRare();
                value2 = v2.getRare();
                if (value1 != value2)
                {
                    return value1 - value2;
                }
            }
			
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value1 - value2;
                }
            }
			
            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class RareDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Orders by descending rarity, then descending quality, and ties resolve by ascending id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = 0, value2 = 0;
			
            if (v1.canDisplayRare() && v2.canDisplayRare())
            {
                value1 = v1.getRare();
                value2 = v2.getRare();
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }
			
            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }
			
            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class TypeComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Groups by getType first, where items and empty instances share 0. Items are then ordered
        /// by subclass, weapons and supporter weapons by weapon type, and everything else by id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = v1.getType();
            int value2 = v2.getType();
			
            if (value1 != value2)
            {
                return value1 - value2;
            }

            // The subclass tier applies only when both sides are items, so two characters or two
            // supporters go straight to id.
            if (v1._isItem && v2._isItem)
            {
                value1 = (int)v1.ItemData.itemInfo.itemSubClass;
                value2 = (int)v2.ItemData.itemInfo.itemSubClass;
                if (value1 != value2)
                {
                    return value1 - value2;
                }
				
                if (value1 == (int)InvItemSubClass.WEAPON
                    || value1 == (int)InvItemSubClass.SUPPORTER_WEAPON)
                {
                    value1 = (int)v1.ItemData.itemInfo.weaponType;
                    value2 = (int)v2.ItemData.itemInfo.weaponType;
                    if (value1 != value2)
                    {
                        return value1 - value2;
                    }
                }
            }

            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class LevelAscendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Uses getLevel, so non-equipment items and supporters compare as 0. Equal levels fall
        /// back to quality when both sides can display it, then to id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = v1.getLevel();
            int value2 = v2.getLevel();
            if (value1 != value2)
            {
                return value1 - value2;
            }

            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value1 - value2;
                }
            }

            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class LevelDecendingComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Orders by descending level, then descending quality, and ties resolve by ascending id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = v1.getLevel();
            int value2 = v2.getLevel();

            if (value1 != value2)
            {
                return value2 - value1;
            }

            if (v1.canDisplayQuality() && v2.canDisplayQuality())
            {
                value1 = v1.getQuality();
                value2 = v2.getQuality();
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }

            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    public class EquipedComparer : IComparer<ItemCharSupporterInfo>
    {
        /// <summary>
        /// Puts EquipedItemCharSupporterInfo instances ahead of plain ones, and among those puts
        /// the ones with _equiped set first. For example, an equipped entry against an unequipped
        /// one returns 0 - 1 = -1, so it sorts first. Remaining ties use ascending id.
        /// </summary>
        public int Compare(ItemCharSupporterInfo v1, ItemCharSupporterInfo v2)
        {
            int value1 = (v1 is EquipedItemCharSupporterInfo ? 1 : 0);
            int value2 = (v2 is EquipedItemCharSupporterInfo ? 1 : 0);
            if (value1 != value2)
            {
                return value2 - value1;
            }

            if (value1 > 0 && value2 > 0)
            {
                value1 = (((EquipedItemCharSupporterInfo)v1)._equiped ? 1 : 0);
                value2 = (((EquipedItemCharSupporterInfo)v2)._equiped ? 1 : 0);
                if (value1 != value2)
                {
                    return value2 - value1;
                }
            }

            value1 = v1.getId();
            value2 = v2.getId();
            return value1 - value2;
        }
    }

    #endregion   ItemCharSupporterInfo Utilities
    #region ItemCharSupporterInfoMethod

    /// <summary>
    /// Sorts in place with List&lt;T&gt;.Sort, which is not stable, so entries the comparer reports
    /// as equal may end up in any order. Every comparer calls methods on both arguments, so the
    /// list must not contain null.
    /// </summary>
    public static void Sort(List<ItemCharSupporterInfo> infoList, IComparer<ItemCharSupporterInfo> comparer)
    {
        infoList.Sort(comparer);
    }
    #endregion   ItemCharSupporterInfoMethod
}
