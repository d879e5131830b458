/*
 * Holds the nine visible stats of a unit and computes them in two stages. The first stage is
 * applyLevel or applyCharLevel. Each one builds base values from an initial attrib and either
 * per-level increments or primary attributes. Most results are scaled by the qualityMultiTable
 * entry over QUALITY_DIVISOR. The second stage is applyModifier, which takes such a base attrib as
 * its source. It fills this instance by feeding each stat through attribAddGain with entries from
 * a modifier vector. The nine stats are written and read in one fixed order, so AppendSaveString
 * and LoadSaveString must stay in step.
 */
using System;
using UnityEngine;

#region UnitBase

// Serializable class describing units visible power
[Serializable]
public class UnitAttrib : ISaveSerializable
{
    // percent displaying for each modifier types, modifier values are adding to equipments and skills
    public static bool[] ModifierShowPercent =
    {
        false, // HP_MAX_ADD,
        true,  // HP_MAX_GAIN,
        false, // MP_MAX_ADD,
        true,  // MP_MAX_GAIN,
        false, // SP_MAX_ADD, 
        true,  // SP_MAX_GAIN,
        false, // PHY_ATK_ADD,
        true,  // PHY_ATK_GAIN,
        false, // PHY_DEF_ADD,
        true,  // PHY_DEF_GAIN,
        false, // PHY_MELEE_ATK_ADD,
        true,  // PHY_MELEE_ATK_GAIN,
        false, // PHY_RANGE_ATK_ADD,
        true,  // PHY_RANGE_ATK_GAIN,
        false, // PHY_MELEE_DEF_ADD,
        true,  // PHY_MELEE_DEF_GAIN,
        false, // PHY_RANGE_DEF_ADD,
        true,  // PHY_RANGE_DEF_GAIN, 
        false, // CRITICAL_ADD,
        true,  // CRITICAL_GAIN,
        false, // ATK_SPEED_ADD,
        true,  // ATK_SPEED_GAIN,
        false, // MOVE_SPEED_ADD,
        true,  // MOVE_SPEED_GAIN,
        false, // ORDER_SPEED_ADD,
        true,  // ORDER_SPEED_GAIN,

        false,
        true,
        false,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        false,
        false,
        true,

        false, // ATK_RANDOM_MIN_ADD,
        false, // ATK_RANDOM_MAX_ADD,
    };

    /// <summary>
    /// Must equal the length of ModifierShowPercent, which has 44 entries.
    /// </summary>
    public const int MODIFIER_TYPE_COUNT = 44;

    public const int ATK_RANDOM_LOW     =  80;  // 伤害波动: 0.8~1.2 (81099新需求)
    public const int ATK_RANDOM_HIGH    = 120;

    public const int DEF_RANDOM_LOW     =  80;
    public const int DEF_RANDOM_HIGH    = 120;

    /// <summary>
    /// Acts as the denominator for qualityMultiTable entries. A multiplier of 20 leaves a value
    /// unchanged, and 30 scales it by 1.5.
    /// </summary>
    public const int QUALITY_DIVISOR = 20;
    public const int EQUAL_KINGDOM_GAIN = 24;

    public const int ATTRIB_MODIFIER_NAME_GROUP_ID = 2; // DB_PATH+Resources.xls predefined

    /// <summary>
    /// Indexed directly by the quality argument of applyLevel and applyCharLevel. Quality must
    /// therefore be 0 to 5, or the lookup throws IndexOutOfRangeException.
    /// </summary>
    public static int[] qualityMultiTable = { 
        20,  //等级[0-10)
        22,  //等级[10-20)
        24,  //等级[20-30)
        28,  //等级[30-40)
        30,  //等级[40-50)
        30}; //等级[50-60)

    public static int[] mpAbsorbTable = { 2, 3, 5, 8, 8, 8 }; //等级[0-60)

    public int hpMax;       // 生命
    public int mpMax;       // 魔法
    public int spMax;    // 军队
    public int phyAtk;      // 物攻
    public int phyDef;      // 物防
    public int critical;    // 暴击率
    public int atkSpeed;    // 攻速
    public int moveSpeed;   // 走速
    public int orderSpeed;  // 码速

    public UnitAttrib()
    {
    }

    /// <summary>
    /// Writes the nine stats in the same order that LoadSaveString reads them. Reordering or adding
    /// a field here without the same change there loads saved values into the wrong fields.
    /// </summary>
    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        serializer.writeInt(hpMax);
        serializer.writeInt(mpMax);
        serializer.writeInt(spMax);

        serializer.writeInt(phyAtk);
        serializer.writeInt(phyDef);

        serializer.writeInt(critical);
        serializer.writeInt(atkSpeed);
        serializer.writeInt(moveSpeed);
        serializer.writeInt(orderSpeed);
    }

    /// <summary>
    /// Sets hpMax to 1 rather than 0, the same floor applyModifier keeps for hpMax. As a result, a
    /// reset attrib does not satisfy isAllZero.
    /// </summary>
    public void resetSafeValue()
    {
        this.hpMax = 1;
        this.mpMax = 0;
        this.spMax = 0;
        this.phyAtk = 0;
        this.phyDef = 0;
        this.critical = 0;
        this.atkSpeed = 0;
        this.moveSpeed = 0;
        this.orderSpeed = 0;
      }

    public void copyValues(UnitAttrib src)
    {
        this.hpMax      = src.hpMax;
        this.mpMax      = src.mpMax;
        this.spMax      = src.spMax;
        this.phyAtk    = src.phyAtk;
        this.phyDef    = src.phyDef;
        this.critical   = src.critical;
        this.atkSpeed   = src.atkSpeed;
        this.moveSpeed  = src.moveSpeed;
        this.orderSpeed = src.orderSpeed;
    }

    public bool isAllZero()
    {
        return (hpMax == 0 && mpMax == 0 && spMax == 0
            && phyAtk == 0  && phyDef == 0
            && critical == 0 && atkSpeed == 0 && moveSpeed == 0 && orderSpeed == 0);
    }

    /// <summary>
    /// Grows each stat linearly with lvInc, then scales it by quality and adds the flat
    /// addUnitAttrib values afterwards, so those values are not scaled. For example, with init
    /// hpMax 100, increment 10, lvInc 5 and quality 3 (multiplier 28), hpMax is (100 + 50) * 28 /
    /// 20 = 210 plus the add value. mpMax and orderSpeed skip the quality scaling.
    /// </summary>
    public void applyLevel(UnitAttrib initUnitAttrib, UnitAttrib incUnitAttrib, int lvInc, int quality, UnitAttrib addUnitAttrib)
    {
       int qualityMulti = qualityMultiTable[quality];
       this.hpMax = (initUnitAttrib.hpMax + lvInc * incUnitAttrib.hpMax) * qualityMulti / UnitAttrib.QUALITY_DIVISOR + addUnitAttrib.hpMax;
       this.mpMax = initUnitAttrib.mpMax + lvInc * incUnitAttrib.mpMax + addUnitAttrib.mpMax;
       this.spMax = (initUnitAttrib.spMax + lvInc * incUnitAttrib.spMax) * qualityMulti / UnitAttrib.QUALITY_DIVISOR + addUnitAttrib.spMax;
       // Treats attack and defense increments as tenths. The product lvInc * increment is taken
       // first and then divided by 10, so increment 15 at lvInc 3 gives 45 / 10 = 4 after
       // truncation.
       this.phyAtk = (initUnitAttrib.phyAtk + lvInc * incUnitAttrib.phyAtk / 10) * qualityMulti / UnitAttrib.QUALITY_DIVISOR + addUnitAttrib.phyAtk;
       this.phyDef = (initUnitAttrib.phyDef + lvInc * incUnitAttrib.phyDef / 10) * qualityMulti / UnitAttrib.QUALITY_DIVISOR + addUnitAttrib.phyDef;
       // These three stats come from the initial attrib alone, with no level, quality or add term.
       this.critical = initUnitAttrib.critical;
       this.atkSpeed = initUnitAttrib.atkSpeed;
       this.moveSpeed = initUnitAttrib.moveSpeed;
       this.orderSpeed = initUnitAttrib.orderSpeed + lvInc * incUnitAttrib.orderSpeed / 10 + addUnitAttrib.orderSpeed;
    }

    /// <summary>
    /// Derives the stats from primary attributes added to the initial values, each term scaled by
    /// quality. For example, vit 10 at quality 0 (multiplier 20) adds 10 * 25 = 250 to hpMax.
    /// </summary>
    public void applyCharLevel(CharPrimaryAttrib primaryAttrib, UnitAttrib initUnitAttrib, int level, int quality)
    {
        int qualityMulti = qualityMultiTable[quality];
        this.hpMax = initUnitAttrib.hpMax + primaryAttrib.vit * 25 * qualityMulti / QUALITY_DIVISOR;
        this.mpMax = initUnitAttrib.mpMax;
        this.spMax = initUnitAttrib.spMax + (primaryAttrib.lead * 50 + primaryAttrib.vit * 10) * qualityMulti / QUALITY_DIVISOR;
        this.phyAtk = initUnitAttrib.phyAtk + primaryAttrib.str * 4 * qualityMulti / QUALITY_DIVISOR;
        this.phyDef = initUnitAttrib.phyDef + primaryAttrib.vit * 4 * qualityMulti / QUALITY_DIVISOR;
        // The extra division by 100 makes critical grow slowly, and integer truncation can drop
        // small values to zero. Dex 10 at multiplier 24 gives 200 * 24 / 20 = 240, then 240 / 100
        // = 2.
        this.critical = initUnitAttrib.critical + primaryAttrib.dex * 20 * qualityMulti / QUALITY_DIVISOR / 100;
        this.atkSpeed = initUnitAttrib.atkSpeed;
        this.moveSpeed = initUnitAttrib.moveSpeed;
        this.orderSpeed = initUnitAttrib.orderSpeed + primaryAttrib.dex * 2 * qualityMulti / QUALITY_DIVISOR;
    }

    // 属性运算: 加法+增益
    public static int attribAddGain(int baseValue, int addValue, int gainValue, int minValue)
    {
        // Adds first and then applies gainValue as a percentage, clamping to minValue both before
        // and after. For example, base 100, add -20 and gain 50 give 80 * 150 / 100 = 120.
        int result = baseValue + addValue;
        if (result < minValue) result = minValue;
        result = result * (100 + gainValue) / 100;
        // The gain can be negative too. A gain of -150 turns 80 into 80 * -50 / 100 = -40, which
        // this clamp lifts back to minValue.
        if (result < minValue) result = minValue;
        return result;
    }

    /// <summary>
    /// Reads modifierVector by UnitAttribModifierEnum index, so the vector must cover every index
    /// used here. Each stat is rebuilt from srcAttrib, so calling this twice does not stack
    /// modifiers.
    /// </summary>
    public void applyModifier(UnitAttrib srcAttrib, int[] modifierVector, 
        DamageType weaponDamageType, DamageType attackerDamageType)
    {
        // hpMax keeps a floor of 1, and every other stat has a floor of 0.
        this.hpMax = attribAddGain(srcAttrib.hpMax,
            modifierVector[(int)UnitAttribModifierEnum.HP_MAX_ADD],
            modifierVector[(int)UnitAttribModifierEnum.HP_MAX_GAIN], 1); // 固定的最小值是1
        this.mpMax = attribAddGain(srcAttrib.mpMax,
            modifierVector[(int)UnitAttribModifierEnum.MP_MAX_ADD],
            modifierVector[(int)UnitAttribModifierEnum.MP_MAX_GAIN], 0);
        this.spMax = attribAddGain(srcAttrib.spMax,
            modifierVector[(int)UnitAttribModifierEnum.SP_MAX_ADD],
            modifierVector[(int)UnitAttribModifierEnum.SP_MAX_GAIN], 0);
        // The weapon's damage type decides which melee or range attack modifiers join the general
        // ones. The random min and max adds are averaged into one flat add, so min 4 and max 9
        // contribute 13 / 2 = 6.
        switch (weaponDamageType)
        {
            case DamageType.PHY_MELEE:
                this.phyAtk = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + (modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD] + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD]) / 2
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_MELEE_ATK_GAIN], 0);
                break;
            case DamageType.PHY_RANGE:
                this.phyAtk = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + (modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD] + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD]) / 2
                    + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_ADD],
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_RANGE_ATK_GAIN], 0);
                break;
            default:
                this.phyAtk = attribAddGain(srcAttrib.phyAtk,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
                    + (modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD] + modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD]) / 2,
                    modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN], 0);
                break;  
        }
        // Defense uses the attacker's damage type instead of the weapon's, adding the melee or
        // range defense modifiers that match it.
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

        this.critical = attribAddGain(srcAttrib.critical,
            modifierVector[(int)UnitAttribModifierEnum.CRITICAL_ADD], modifierVector[(int)UnitAttribModifierEnum.CRITICAL_GAIN], 0);
        this.atkSpeed = attribAddGain(srcAttrib.atkSpeed,
            modifierVector[(int)UnitAttribModifierEnum.ATK_SPEED_ADD], modifierVector[(int)UnitAttribModifierEnum.ATK_SPEED_GAIN], 0);
        this.moveSpeed = attribAddGain(srcAttrib.moveSpeed,
            modifierVector[(int)UnitAttribModifierEnum.MOVE_SPEED_ADD], modifierVector[(int)UnitAttribModifierEnum.MOVE_SPEED_GAIN], 0);
        this.orderSpeed = attribAddGain(srcAttrib.orderSpeed,
            modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_ADD],
            modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_GAIN], 0);
    }

    /// <summary>
    /// Builds a new instance and fills it through LoadSaveString.
    /// </summary>
    public static UnitAttrib LoadSaveStringA(SaveDeserializer deserializer)
    {
        UnitAttrib unitAttrib = new UnitAttrib();
        unitAttrib.LoadSaveString(deserializer);
        return unitAttrib;
    }

    /// <summary>
    /// Reads the nine stats in the order AppendSaveString writes them.
    /// </summary>
    public void LoadSaveString(SaveDeserializer deserializer)
    {
        hpMax = deserializer.readInt();
        mpMax = deserializer.readInt();
        spMax = deserializer.readInt();
        phyAtk = deserializer.readInt();
        phyDef = deserializer.readInt();
        critical = deserializer.readInt();
        atkSpeed = deserializer.readInt();
        moveSpeed = deserializer.readInt();
        orderSpeed = deserializer.readInt();
    }
}

#endregion
