/*
 * Inspector-set recipe for a character reward: create builds a CharAttrib for charInfo and
 * quality, overrides its level, and places the created weapon package, when present, in the weapon
 * slot.
 */
using UnityEngine;

[System.Serializable]
public class CharAttribPackage : ItemCharSupporterPackage
{
    public CharInfo charInfo;
    public int level;
    public int quality;

    public InvItemDataPackage weaponPackage;

    public override ItemCharSupporterPackageEnum getType()
    {
        return ItemCharSupporterPackageEnum.CHAR;
    }

    public override ItemCharSupporterInfo create()
    {
        CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, quality);
		charAttrib.level = level;

        if (weaponPackage != null)
        {
            ItemCharSupporterInfo weaponInfo = weaponPackage.create();
            charAttrib.equipment[CharAttrib.WEAPON_SLOT] = weaponInfo.ItemData;
        }

        return new ItemCharSupporterInfo
        {
            CharAttrib = charAttrib,
        };
    }
}
