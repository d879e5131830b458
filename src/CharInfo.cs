/*
 * Describes one character type as an inspector-set component holding its stats, allowed weapon
 * categories and model prefab. Weapon lookups choose a category for a requested weapon type, using
 * the static tables getWeaponDamageType and isTwoWeaponOnHandType as fallback and filter. The
 * resource methods all forward to modelPrefabRef, so loading, freeing and status checks for a
 * character are those of its model.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("staticRes/CharInfo")]
public class CharInfo : CharBaseInfo, IIndexedInfo, IStoreAssetPath
{
    public string gameObjectName;
    public int rare;
    public int defaultQuality;
    public int initLevel;
    public WeaponOnHandCategory[] weaponCategories;
    public bool useCharPrimaryAttrib;
    public CharPrimaryAttrib initCharPrimaryAttrib;
    public CharPrimaryAttrib incCharPrimaryAttribArray;
    public UnitAttrib initUnitAttrib;
    public UnitAttrib incUnitAttrib;
    public int painDef;
    public TeammateAttribModifier[] teammateAttribModifiers;
    public DynLoadedAnimation modelPrefabRef;
    public AbstractWeaponOnHand defaultWeaponPrefab;
    public WeaponOnHandParam weaponOnHandParam;
    const int EQUIP_MODEL_ID_COUNT = 1;
    public int equipModelId;
    public float bodyRadius;
    public float bodyHeight;
    public SkillInfo[] skillAttacks;
    public AudioClip[] soundEffects;
    public bool noTransformState;

    /// <summary>
    /// Exposes the inherited charInfoId as the generic info id.
    /// </summary>
    int IIndexedInfo.InfoId { get { return charInfoId; } }
    public override int DefaultQuality { get { return defaultQuality; } }
    /// <summary>
    /// Quality is capped at the constant 4, whatever defaultQuality holds.
    /// </summary>
    public override int MaxQuality { get { return 4; } }

    /// <summary>
    /// Makes two passes over weaponCategories. Pass 0 returns the first exact weaponType match.
    /// Pass 1 can only match for NSHOOT_1H and NSHOOT_2H, and returns the first category whose type
    /// counts as PHY_MELEE. Example: asking for NSHOOT_1H with categories [BOW, SPEAR] finds no
    /// exact match, then skips BOW (PHY_RANGE) and returns SPEAR. Any other type without an exact
    /// match, or an empty array, yields null.
    /// </summary>
    public WeaponOnHandCategory findWeaponOnHandCategory(WeaponType weaponType)
    {
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (WeaponOnHandCategory weaponOnHandCategory in weaponCategories)
            {
                if (pass == 0 && weaponOnHandCategory.weaponType == weaponType)
                {
                    return weaponOnHandCategory;
                }
                else if (pass != 0)
                {
                    if (weaponType == WeaponType.NSHOOT_2H || weaponType == WeaponType.NSHOOT_1H)
                    {
                        if (getWeaponDamageType(weaponOnHandCategory.weaponType) == DamageType.PHY_MELEE)
                        {
                            return weaponOnHandCategory;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first category, in array order, that isTwoWeaponOnHandType accepts, or null if
    /// none does.
    /// </summary>
    public WeaponOnHandCategory findFirstTwoWeaponOnHandCategory()
    {
        foreach (WeaponOnHandCategory weaponOnHandCategory in weaponCategories)
        {
            if (isTwoWeaponOnHandType(weaponOnHandCategory.weaponType))
            {
                return weaponOnHandCategory;
            }
        }
        return null;
    }

    /// <summary>
    /// NONE is grouped with the melee types, while any type not listed here maps to
    /// DamageType.NONE.
    /// </summary>
    public static DamageType getWeaponDamageType(WeaponType weaponType)
    {
        switch (weaponType)
        {
        case WeaponType.NONE:
        case WeaponType.LSWORD:
        case WeaponType.SPEAR:
        case WeaponType.HEAVY:
        case WeaponType.KNIFE:
        case WeaponType.WSWORD_1H:
        case WeaponType.WSWORD_2H:
        case WeaponType.CLAW_1H:
        case WeaponType.CLAW_2H:
        case WeaponType.NSHOOT_1H:
        case WeaponType.NSHOOT_2H:
        case WeaponType.WMALLET_1H:
        case WeaponType.WMALLET_2H:
            return DamageType.PHY_MELEE;
        case WeaponType.BOW:
        case WeaponType.GUN_1H:
        case WeaponType.GUN_2H:
            return DamageType.PHY_RANGE;
        default:
            return DamageType.NONE;
        }
    }

    public static bool isLongWeaponType(WeaponType weaponType)
    {
        switch (weaponType)
        {
        case WeaponType.LSWORD:
        case WeaponType.SPEAR:
            return true;
        default:
            return false;
        }
    }

    public static bool isTwoWeaponOnHandType(WeaponType weaponType)
    {
        switch (weaponType)
        {
        case WeaponType.WSWORD_2H:
        case WeaponType.CLAW_2H:
        case WeaponType.GUN_2H:
        case WeaponType.NSHOOT_2H:
        case WeaponType.WMALLET_2H:
            return true;
        default:
            return false;
        }
    }

    /// <summary>
    /// Re-yields each step of the model's loading enumerator, so a coroutine running this method
    /// waits on the model load.
    /// </summary>
    public IEnumerator loadRes()
    {
        IEnumerator enumtor = modelPrefabRef.loadRes();
        while (enumtor.MoveNext())
        {
            yield return enumtor.Current;
        }
    }

    public void freeRes()
    {
        modelPrefabRef.freeRes();
    }

    public void addLoadResRefCount()
    {
        modelPrefabRef.addLoadResRefCount();
    }

    public bool isLoadResSuccess()
    {
        return modelPrefabRef.isLoadResSuccess();
    }

    public bool isLoadResFinish()
    {
        return modelPrefabRef.isLoadResFinish();
    }

    public bool isLoadResInProgress()
    {
        return modelPrefabRef.isLoadResInProgress();
    }
}
