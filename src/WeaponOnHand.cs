using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One weapon model in one hand: parented to the hand bone (handBoneName under the unit's root
/// bone), with optional trail renderers, an attachment model, and particle holders for the
/// enhance effect (children named with ENHANCE_EMITTER_NAME) and slot energy (SLOTS_EMITTER_NAME).
/// </summary>
[AddComponentMenu("weapon bullet/WeaponOnHand")]
public class WeaponOnHand : AbstractWeaponOnHand
{
	public const string ENHANCE_EMITTER_NAME = "EnhanceParticle";
	public const string SLOTS_EMITTER_NAME = "SlotsParticle";

	public string handBoneName = "Bip01 R Hand";

	/// <summary>
	/// Set when the character must not show this hand's weapon; it then stays hidden.
	/// </summary>
	public bool forceDisable = false;

	Transform attachment;

	public override void OnStart()
	{
		trailOff(0);
	}

	public override void startSwing(Animation animationComponent, string animName)
	{
		Animation ownAnimation = GetComponent<Animation>();
		if (ownAnimation != null && !string.IsNullOrEmpty(animName) && ownAnimation[animName] != null)
		{
			ownAnimation.Play(animName);
		}
	}

	public override void stopSwing()
	{
		Animation ownAnimation = GetComponent<Animation>();
		if (ownAnimation != null)
		{
			ownAnimation.Stop();
		}
	}

	public override void trailOn(int handPos = 0)
	{
		if (forceDisable)
		{
			return;
		}
		foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
		{
			trail.enabled = true;
		}
	}

	public override void trailOff(int handPos = 0)
	{
		foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
		{
			trail.enabled = false;
		}
	}

	public override void rendererOn(int handPos = 0)
	{
		if (forceDisable)
		{
			return;
		}
		foreach (Renderer eachRenderer in GetComponentsInChildren<Renderer>())
		{
			// trails are switched by trailOn/trailOff only
			if (!(eachRenderer is TrailRenderer))
			{
				eachRenderer.enabled = true;
			}
		}
	}

	public override void rendererOff(int handPos = 0)
	{
		foreach (Renderer eachRenderer in GetComponentsInChildren<Renderer>())
		{
			eachRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Parents the weapon to the hand bone (or bipRoot when the bone is missing), offset by
	/// weaponMarkerOffset, and adds the attachment model. attachModelPrefab2 belongs to a second
	/// hand and is not used by a single weapon.
	/// </summary>
	public override bool equip(Transform bipRoot, Transform attachModelPrefab = null, int weaponRare = 0, Transform attachModelPrefab2 = null, WeaponOnHandParam weaponOnHandParam = null)
	{
		if (bipRoot == null)
		{
			return false;
		}
		Transform hand = Unit.FindTransformRecursive(bipRoot, handBoneName);
		if (hand == null)
		{
			hand = bipRoot;
		}
		transform.parent = hand;
		transform.localPosition = weaponOnHandParam != null ? weaponOnHandParam.weaponMarkerOffset : Vector3.zero;
		transform.localRotation = Quaternion.identity;

		if (attachment != null)
		{
			Destroy(attachment.gameObject);
			attachment = null;
		}
		if (attachModelPrefab != null)
		{
			attachment = Object.Instantiate(attachModelPrefab) as Transform;
			attachment.parent = transform;
			attachment.localPosition = attachModelPrefab.localPosition;
			attachment.localRotation = attachModelPrefab.localRotation;
		}
		if (forceDisable)
		{
			rendererOff(0);
		}
		return true;
	}

	public override Transform[] getEnhanceParticleEmitter()
	{
		return findChildrenNamed(ENHANCE_EMITTER_NAME);
	}

	public override Transform[] getSlotsParticleEmitter()
	{
		return findChildrenNamed(SLOTS_EMITTER_NAME);
	}

	Transform[] findChildrenNamed(string prefix)
	{
		List<Transform> found = new List<Transform>();
		foreach (Transform child in GetComponentsInChildren<Transform>())
		{
			if (child != transform && child.name.StartsWith(prefix))
			{
				found.Add(child);
			}
		}
		return found.Count > 0 ? found.ToArray() : null;
	}
}
