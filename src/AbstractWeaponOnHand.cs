using UnityEngine;

/// <summary>
/// A weapon model held by a unit. WeaponOnHand is the single-hand implementation; TwoWeaponOnHand
/// (and TwoGunOnHand) drive one WeaponOnHand per hand. handPos: 0 both hands, 1 left, 2 right.
/// </summary>
public class AbstractWeaponOnHand : MonoBehaviour
{
	public WeaponType weaponType;

	protected void Start()
	{
		OnStart();
	}

	protected void Update()
	{
		OnUpdate();
	}

	public virtual void OnStart()
	{
	}

	public virtual void OnUpdate()
	{
	}

	/// <summary>
	/// The unit starts an attack animation; the weapon plays its own clip of that name, if it has
	/// one.
	/// </summary>
	public virtual void startSwing(Animation animationComponent, string animName)
	{
	}

	public virtual void stopSwing()
	{
	}

	public virtual void trailOn(int handPos = 0)
	{
	}

	public virtual void trailOff(int handPos = 0)
	{
	}

	public virtual void rendererOn(int handPos = 0)
	{
	}

	public virtual void rendererOff(int handPos = 0)
	{
	}

	/// <summary>
	/// Attaches the weapon to the hand bone under bipRoot; false when it cannot be attached.
	/// </summary>
	public virtual bool equip(Transform bipRoot, Transform attachModelPrefab = null, int weaponRare = 0, Transform attachModelPrefab2 = null, WeaponOnHandParam weaponOnHandParam = null)
	{
		return false;
	}

	/// <summary>
	/// Transforms holding the enhance particle emitters, or null when there are none.
	/// </summary>
	public virtual Transform[] getEnhanceParticleEmitter()
	{
		return null;
	}

	/// <summary>
	/// Transforms holding the slot-energy particle emitters, or null when there are none.
	/// </summary>
	public virtual Transform[] getSlotsParticleEmitter()
	{
		return null;
	}
}
