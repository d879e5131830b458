/*
 * Converts a unit's stats into combat values through modifiers. It keeps separate low and high
 * attack bounds, where UnitAttrib averages the random attack modifiers into one attack value.
 */
using System;
using UnityEngine;

#region UnitBattleInfo

[Serializable]
public class UnitBattleAttrib
{
    /// <summary>
    /// phyAtkLow includes the ATK_RANDOM_MIN_ADD modifier, and phyAtkHigh includes
    /// ATK_RANDOM_MAX_ADD.
    /// </summary>
    public int phyAtkLow;
    public int phyAtkHigh;
    public int phyDef;
    public int critical;

    public UnitBattleAttrib()
    { 
    }

    /// <summary>
    /// Zeroes all four values. Unlike UnitAttrib, this has no floor of 1 for any field.
    /// </summary>
    public void resetSafeValue()
    {
        this.phyAtkLow = 0;
        this.phyAtkHigh = 0;
        this.phyDef = 0;
        this.critical = 0;
    }

    public void copyValues(UnitBattleAttrib src)
    {
        this.phyAtkLow = src.phyAtkLow;
        this.phyAtkHigh = src.phyAtkHigh;
        this.phyDef     = src.phyDef;
        this.critical   = src.critical;
    }
    
    // 属性运算: 加法+增益
    public static int attribAddGain(int baseValue, int addValue, int gainValue, int minValue)
    {
        // Uses the same add, clamp, percent gain and clamp steps as UnitAttrib.attribAddGain. A
        // change to one leaves the other unchanged.
        int result = baseValue + addValue;
        if (result < minValue) result = minValue;
        result = result * (100 + gainValue) / 100;
        if (result < minValue) result = minValue;
        return result;
    }

    /// <summary>
    /// Each bound runs through attribAddGain on its own, so the gain applies to the random adds as
    /// well. For example, with phyAtk 100, min add -10, max add 10 and gain 20, the low bound is 90
    /// * 120 / 100 = 108 and the high bound is 132. The averaged UnitAttrib path gives 120.
    /// </summary>
    public void applyModifier(UnitAttrib srcAttrib, int[] modifierVector, 
        DamageType weaponDamageType, DamageType attackerDamageType)
    {
        // Weapon damage type picks the melee or range attack modifiers, and both bounds share
        // them.
        switch (weaponDamageType)
        {
            case DamageType.PHY_MELEE:
                this.phyAtkLow = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_GAIN], 0);
                this.phyAtkHigh = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_GAIN], 0);
                
                break;
            case DamageType.PHY_RANGE:
                this.phyAtkLow = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD] 
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_GAIN], 0);
                this.phyAtkHigh = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_GAIN], 0);
                break;
            default:
                this.phyAtkLow = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN], 0);
                this.phyAtkHigh = attribAddGain(srcAttrib.phyAtk,
                   modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                   + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD],
                   modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN], 0);
                break;  
        }
        // Attacker damage type picks the matching defense modifiers, the same way
        // UnitAttrib.applyModifier does.
        switch (attackerDamageType)
        {
            case DamageType.PHY_MELEE:
                this.phyDef = attribAddGain(srcAttrib.phyDef,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_DEF_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_DEF_GAIN], 0);
                break;
            case DamageType.PHY_RANGE:
                this.phyDef = attribAddGain(srcAttrib.phyDef,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD]
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_DEF_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_DEF_GAIN], 0);
                break;
            default:
                this.phyDef = attribAddGain(srcAttrib.phyDef,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD], modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_GAIN], 0);
                break;
        }

        // Critical is the last value computed here. The HP, MP, SP and speed stats are left to
        // UnitAttrib.
        this.critical = attribAddGain(srcAttrib.critical,
            modifierVector[(int)UnitAttribModifierEnum.CRITICAL_ADD], modifierVector[(int)UnitAttribModifierEnum.CRITICAL_GAIN], 0);
    }

}

#endregion
