using UnityEngine;

/// <summary>
/// Dual guns: a TwoWeaponOnHand whose hands carry a BulletEmitter each; Unit fires bullets from
/// them (para2 0 right, 1 left).
/// </summary>
[AddComponentMenu("weapon bullet/TwoGunOnHand")]
public class TwoGunOnHand : TwoWeaponOnHand
{
	public BulletEmitter BulletEmitterLeft
	{
		get { return weaponOnHandLeft.GetComponentInChildren<BulletEmitter>(); }
	}

	public BulletEmitter BulletEmitterRight
	{
		get { return weaponOnHandRight.GetComponentInChildren<BulletEmitter>(); }
	}
}
