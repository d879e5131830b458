using UnityEngine;
using System;

/// <summary>
/// How a character holds its weapon model (CharInfo.weaponOnHandParam), passed to
/// AbstractWeaponOnHand.equip. Callers Clone it before changing the marker offset for one unit.
/// </summary>
[Serializable]
public class WeaponOnHandParam
{
	public Vector3 weaponMarkerOffset;
	public bool rightHandDontEquip;
	public bool leftHandDontEquip;

	public WeaponOnHandParam Clone()
	{
		return (WeaponOnHandParam)MemberwiseClone();
	}
}
