/*
 * Attaches and tunes the particle effects that show an item's enhancement level and filled slots
 * on a character. There are two separate paths. The first is updateInvItemData(itemData, bipRoot,
 * weapon) with restore(): it keeps one instance per effect in enhanceParticleInst and
 * slotsParticleInst, and caches their original emitter values so each update scales from those
 * values. The second is newUpdateInvItemData with newRestore(): the apply methods scale each
 * emitter's current values and record every tuned transform in a list. The Unit overload uses the
 * second path and the Soldier overload uses the first, and both paths clear the previous effect
 * before building the next one.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class InvItemEnhanceEffectData
{
	public InvItemEnhanceEffectInfo enhanceEffectInfo;
	public Transform enhanceParticleInst;
	public Transform slotsParticleInst;

	/// <summary>
	/// Becomes true once the original emission and colours are cached. updateInvItemData scales
	/// from the cache so repeated updates don't multiply each other, and restore writes the cache
	/// back to weapon-owned emitters.
	/// </summary>
	private bool enhanceParticleParamStored;
	private float enhanceParticleMinEmission;
	private float enhanceParticleMaxEmission;
	private Color[] enhanceParticleColorAnimation;

	private bool slotsParticleParamStored;
	private float slotsParticleMinEmission;
	private float slotsParticleMaxEmission;
	private float slotsParticleMinEnergy;
	private float slotsParticleMaxEnergy;

	/// <summary>
	/// Holds every transform passed to the apply methods, so newRestore can destroy or forget them.
	/// </summary>
	private List<Transform> enhanceParticleInstArray;
	private List<Transform> slotsParticleInstArray;
	public InvItemEnhanceEffectData()
	{
	}

	/// <summary>
	/// Does nothing when enhanceEffectInfo is null. Emitters on the weapon get their cached values
	/// back and are kept. Instances attached to a bone are destroyed, and their cache flag is
	/// cleared so the next instance reads its prefab's values again. Clearing enhanceEffectInfo at
	/// the end makes a second call a no-op.
	/// </summary>
	public void restore()
	{
		if (enhanceEffectInfo != null)
		{
			if (enhanceParticleInst != null)
			{
				if (enhanceEffectInfo.enhanceParticleOnWeapon)
				{
					if (enhanceParticleParamStored)
					{
						ParticleEmitter emitter = enhanceParticleInst.GetComponent<ParticleEmitter>();
						ParticleAnimator animator = enhanceParticleInst.GetComponent<ParticleAnimator>();

						emitter.minEmission = enhanceParticleMinEmission;
						emitter.maxEmission = enhanceParticleMaxEmission;

						animator.colorAnimation = enhanceParticleColorAnimation;
					}
				}
				else
				{
					enhanceParticleParamStored = false;
					Object.Destroy(enhanceParticleInst.gameObject);
				}
				enhanceParticleInst = null;
			}

			// This block mirrors the enhance block above, and also restores the energy range that
			// is cached for slot particles.
			if (slotsParticleInst != null)
			{
				ParticleEmitter emitter = slotsParticleInst.GetComponent<ParticleEmitter>();

				if (enhanceEffectInfo.slotsParticleOnWeapon)
				{
					if (slotsParticleParamStored)
					{
						emitter.minEmission = slotsParticleMinEmission;
						emitter.maxEmission = slotsParticleMaxEmission;

						emitter.minEnergy = slotsParticleMinEnergy;
						emitter.maxEnergy = slotsParticleMaxEnergy;
					}
				}
				else
				{
					slotsParticleParamStored = false;
					Object.Destroy(slotsParticleInst.gameObject);
				}
				slotsParticleInst = null;
			}

			enhanceEffectInfo = null;
		}
	}

	/// <summary>
	/// Destroys every instance collected by the apply methods, except emitters that belong to the
	/// weapon model. Each list is cleared afterwards so a repeated call finds nothing to destroy.
	/// </summary>
	public void newRestore()
	{
		bool onWeapon = enhanceEffectInfo != null && (enhanceEffectInfo.enhanceParticleOnWeapon || enhanceEffectInfo.slotsParticleOnWeapon);

		if(slotsParticleInstArray != null)
		{
			foreach(Transform t in slotsParticleInstArray)
			{
				if (!onWeapon)
					Object.Destroy (t.gameObject);
			}
			slotsParticleInstArray.Clear();
		}

		if(enhanceParticleInstArray != null)
		{
			foreach(Transform t in enhanceParticleInstArray)
			{
				if (!onWeapon)
					Object.Destroy (t.gameObject);
			}
			enhanceParticleInstArray.Clear();
		}
	}
	/// <summary>
	/// Finds the root bone from the unit's transform and goes through the
	/// newUpdateInvItemData/newRestore path.
	/// </summary>
	public void updateInvItemData(InvItemData itemData, Unit unit)
	{
        newUpdateInvItemData(itemData, Unit.FindRootBone(unit.transform), unit.meleeWeapon);
	}

	/// <summary>
	/// Finds the root bone in the same way, but goes through updateInvItemData and restore with
	/// their cached values.
	/// </summary>
	public void updateInvItemData(InvItemData itemData, Soldier soldier)
	{
		updateInvItemData(itemData, Unit.FindRootBone(soldier.transform), soldier.meleeWeapon);
	}

	public void newUpdateInvItemData(InvItemData itemData, Transform bipRoot, AbstractWeaponOnHand unitMeleeWeapon)
	{
		// This must run before enhanceEffectInfo is replaced, because newRestore reads the current
		// info's on-weapon flags to decide whether to destroy.
		newRestore();
		enhanceParticleInst = null;
		slotsParticleInst = null;

		enhanceEffectInfo = itemData.itemInfo.enhanceEffectInfo;
		int slotsQualitySum = 0;

		// The previous effect is already cleared at this point, so a missing bone root or missing
		// effect info leaves the item with no particles at all.
		if (bipRoot == null || enhanceEffectInfo == null)
			return;


        // Every non-null slot item adds its maxQuality plus 5. For example, slots with maxQuality
        // 3 and 0 give 8 + 5 = 13, and null entries add nothing.
        if (itemData.slotItemInfos != null)
        {
            foreach (InvItemInfo itemInfo in itemData.slotItemInfos)
            {
                if (itemInfo == null)
                    continue;

                if (itemInfo.maxQuality <= itemInfo.rare && itemInfo.rare >= 2)
                {
                    slotsQualitySum += itemInfo.maxQuality + 5;
                }
                else
                {
                    slotsQualitySum += itemInfo.maxQuality + 5;
                }
            }
        }

        // Emitters that already live on the weapon model are tuned in place and nothing is
        // instantiated. unitMeleeWeapon is dereferenced here, so it must be non-null when either
        // flag is set.
        if (enhanceEffectInfo.enhanceParticleOnWeapon || enhanceEffectInfo.slotsParticleOnWeapon)
        {
			if (enhanceEffectInfo.enhanceParticleOnWeapon)
			{
				Transform[] enhanceEmitters = unitMeleeWeapon.getEnhanceParticleEmitter();
				if(enhanceEmitters != null)
				{
					foreach(Transform emitter in enhanceEmitters)
					{
						applyEffectOnParticleInst(itemData, emitter);
					}
				}

			}
            if (enhanceEffectInfo.slotsParticleOnWeapon)
            {
				Transform[] slotsEmitters = unitMeleeWeapon.getSlotsParticleEmitter();
				if(slotsEmitters != null)
				{
					foreach(Transform emitter in slotsEmitters)
					{
						applyEffectOnSlotsParticleInst(itemData, slotsQualitySum, emitter);
					}
				}
			}
        }
        else
        {
            // Without weapon-owned emitters, copies of the prefabs are spawned under the bone
            // named particleBoneName, which is searched for recursively under bipRoot.
            Transform attachBone = Unit.FindTransformRecursive(bipRoot, enhanceEffectInfo.particleBoneName);

            if (enhanceEffectInfo.enhanceParticlePrefab != null && attachBone != null)
            {
                // This uses the same threshold of 4 that applyEffectOnParticleInst uses to enable
                // the emitter, so a copy is only created when it would be visible.
                if (itemData.modLevel >= 4)
                {
					enhanceParticleInst = Object.Instantiate(enhanceEffectInfo.enhanceParticlePrefab) as Transform;
					enhanceParticleInst.parent = attachBone;
					// Copying the prefab's local transform places the copy relative to the bone as
					// it was authored on the prefab.
					enhanceParticleInst.localPosition = enhanceEffectInfo.enhanceParticlePrefab.localPosition;
					enhanceParticleInst.localRotation = enhanceEffectInfo.enhanceParticlePrefab.localRotation;
					enhanceParticleInst.localScale = enhanceEffectInfo.enhanceParticlePrefab.localScale;
                }
            }

            // Does nothing when the instance was not created, so it is safe to reach without the
            // checks above.
            applyEffectOnParticleInst(itemData, enhanceParticleInst);

            if (enhanceEffectInfo.slotsParticlePrefab != null)
            {
                // A copy is created only when slotsQualitySum is at least 2, which is the
                // threshold applyEffectOnSlotsParticleInst uses for visibility.
                if (attachBone != null && slotsQualitySum >= 2)
                {
					slotsParticleInst = Object.Instantiate(enhanceEffectInfo.slotsParticlePrefab) as Transform;
					slotsParticleInst.parent = attachBone;
					slotsParticleInst.localPosition = enhanceEffectInfo.slotsParticlePrefab.localPosition;
					slotsParticleInst.localRotation = enhanceEffectInfo.slotsParticlePrefab.localRotation;
					slotsParticleInst.localScale = enhanceEffectInfo.slotsParticlePrefab.localScale;
                }

                // This call does nothing when its instance was not created, so it is safe to
                // reach without the check above.
                applyEffectOnSlotsParticleInst(itemData, slotsQualitySum, slotsParticleInst);
            }
        }
	}

	/// <summary>
	/// A null transform is ignored and not recorded. The method scales the emitter's current
	/// emission rather than a cached original, then tints the animator colours by the mod level.
	/// </summary>
	public void applyEffectOnParticleInst(InvItemData itemData, Transform enhanceParticleInst)
	{
		if (enhanceParticleInst != null)
		{
			ParticleEmitter emitter = enhanceParticleInst.GetComponent<ParticleEmitter>();
			ParticleRenderer renderer = enhanceParticleInst.GetComponent<ParticleRenderer>();
			ParticleAnimator animator = enhanceParticleInst.GetComponent<ParticleAnimator>();

			// The emitter and renderer are shown only from modLevel 4 upward.
			emitter.enabled = itemData.modLevel >= 4;
			renderer.enabled = itemData.modLevel >= 4;
			// The multiplier is sqrt(max(modLevel, 1)) / 10, capped at 1. For example, modLevel 16
			// gives 0.4, modLevel 0 gives 0.1, and 100 or more gives 1.
			float particleMulti = Mathf.Min(Mathf.Sqrt(Mathf.Max(itemData.modLevel, 1)) / 10, 1);

			// Emission never drops below 1 particle, even with a small multiplier.
			emitter.minEmission = Mathf.Max(emitter.minEmission * particleMulti, 1);
			emitter.maxEmission = Mathf.Max(emitter.maxEmission * particleMulti, 1);

			// Integer division picks one colour per 10 levels, clamped to the last entry. For
			// example, modLevel 25 gives index 2 if modLevelColor has at least 3 entries.
			int colorIndex = Mathf.Min(itemData.modLevel / 10, InvItemEnhanceEffectInfo.modLevelColor.Length - 1);

			Color[] colorArray = animator.colorAnimation;
			for (int i = 0; i < colorArray.Length; i++)
			{
				// Color multiplication is per component, alpha included, so the tint can also fade
				// the particles.
				colorArray[i] = colorArray[i] * InvItemEnhanceEffectInfo.modLevelColor[colorIndex];
			}
			// Assigning the array back makes the animator use the tinted colours.
			animator.colorAnimation = colorArray;


			// The list is created lazily on first use; newRestore treats a null list as nothing to
			// clean up.
			if(enhanceParticleInstArray == null)
				enhanceParticleInstArray = new List<Transform>();

			enhanceParticleInstArray.Add(enhanceParticleInst);
		}
	}
	/// <summary>
	/// A null transform is ignored. Otherwise the emitter's current emission is scaled by
	/// slotsQualitySum and its energy by the slot count, and the transform is recorded for
	/// newRestore.
	/// </summary>
	public void applyEffectOnSlotsParticleInst(InvItemData itemData, int slotsQualitySum, Transform slotsParticleInst)
	{
		if (slotsParticleInst != null)
		{
            ParticleEmitter emitter = slotsParticleInst.GetComponent<ParticleEmitter>();
            ParticleRenderer renderer = slotsParticleInst.GetComponent<ParticleRenderer>();

            emitter.enabled = slotsQualitySum >= 2;
            renderer.enabled = slotsQualitySum >= 2;

			// The clamped sum is an int that is divided as a float: a sum of 12 gives 0.5, and 24
			// or more gives the full emission.
			float emissionMulti = Mathf.Clamp(slotsQualitySum, 1, 24) / 24.0f;
            emitter.minEmission = emitter.minEmission * emissionMulti;
            emitter.maxEmission = emitter.maxEmission * emissionMulti;

			// Energy grows by 0.25 for each slot beyond the first, and null entries count too. For
			// example, 3 slots give 1.5, while 0 or 1 slots give 1.
			float particleMulti = itemData.slotItemInfos != null && itemData.slotItemInfos.Length > 1 ? 1 + (itemData.slotItemInfos.Length - 1) * 0.25f : 1;

			emitter.minEnergy = emitter.minEnergy * particleMulti;
			emitter.maxEnergy = emitter.maxEnergy * particleMulti;

			if(slotsParticleInstArray == null)
				slotsParticleInstArray = new List<Transform>();

			slotsParticleInstArray.Add(slotsParticleInst);
        }
	}

	/// <summary>
	/// Calls restore first. It then spawns bone-attached copies only when the matching on-weapon
	/// flag is off, and scales them from cached original values.
	/// </summary>
	public void updateInvItemData(InvItemData itemData, Transform bipRoot, AbstractWeaponOnHand unitMeleeWeapon)
	{
		restore();

		enhanceEffectInfo = itemData.itemInfo.enhanceEffectInfo;

		Transform attachBone = null;
		// The bone is searched for only when a bone name is set and bipRoot exists; otherwise
		// attachBone stays null and no copies are spawned.
		if (enhanceEffectInfo != null && !string.IsNullOrEmpty(enhanceEffectInfo.particleBoneName) && bipRoot != null)
		{
			attachBone = Unit.FindTransformRecursive(bipRoot, enhanceEffectInfo.particleBoneName);
		}
		if (enhanceEffectInfo == null)
		{
		}
		else if (enhanceEffectInfo.enhanceParticleOnWeapon)
		{

			if (unitMeleeWeapon != null)
			{
			}
		}
		else if (enhanceEffectInfo.enhanceParticlePrefab != null && attachBone != null)
		{
			if (itemData.modLevel >= 4)
			{
				 enhanceParticleInst = Object.Instantiate(enhanceEffectInfo.enhanceParticlePrefab) as Transform;
				 enhanceParticleInst.parent = attachBone;
				 enhanceParticleInst.localPosition = enhanceEffectInfo.enhanceParticlePrefab.localPosition;
				 enhanceParticleInst.localRotation = enhanceEffectInfo.enhanceParticlePrefab.localRotation;
				 enhanceParticleInst.localScale = enhanceEffectInfo.enhanceParticlePrefab.localScale;
			}
		}

		if (enhanceParticleInst != null)
		{
			ParticleEmitter emitter = enhanceParticleInst.GetComponent<ParticleEmitter>();
			ParticleRenderer renderer = enhanceParticleInst.GetComponent<ParticleRenderer>();
			ParticleAnimator animator = enhanceParticleInst.GetComponent<ParticleAnimator>();

			// Only the first instance's untouched values are cached. Later updates scale from
			// these values, so emission does not shrink a little more on every call.
			if (!enhanceParticleParamStored)
			{
				enhanceParticleMinEmission = emitter.minEmission;
				enhanceParticleMaxEmission = emitter.maxEmission;

				enhanceParticleColorAnimation = animator.colorAnimation;

				enhanceParticleParamStored = true;
			}

			emitter.enabled = itemData.modLevel >= 4;
			renderer.enabled = itemData.modLevel >= 4;

			float particleMulti = Mathf.Min(Mathf.Sqrt(Mathf.Max(itemData.modLevel, 1)) / 10, 1);

			// Starting from the cached values makes the result depend only on the current
			// modLevel.
			emitter.minEmission = Mathf.Max(enhanceParticleMinEmission * particleMulti, 1);
			emitter.maxEmission = Mathf.Max(enhanceParticleMaxEmission * particleMulti, 1);

			int colorIndex = Mathf.Min(itemData.modLevel / 10, InvItemEnhanceEffectInfo.modLevelColor.Length - 1);

			Color[] colorArray = animator.colorAnimation;

			for (int i = 0; i < colorArray.Length; i++)
			{
				colorArray[i] = colorArray[i] * InvItemEnhanceEffectInfo.modLevelColor[colorIndex];
			}

			animator.colorAnimation = colorArray;
		}

		int slotsQualitySum = 0;

		if (itemData.slotItemInfos != null)
		{
			foreach (InvItemInfo itemInfo in itemData.slotItemInfos)
			{
				if (itemInfo == null)
					continue;

				if (itemInfo.maxQuality <= itemInfo.rare && itemInfo.rare >= 2)
				{
					slotsQualitySum += itemInfo.maxQuality + 5;
				}
				else
				{
					// Unlike newUpdateInvItemData, an item here gets +5 only when rare is at least
					// 2 and not below maxQuality, and +1 otherwise. For example, maxQuality 2 with
					// rare 3 adds 7, and with rare 1 it adds 3.
					slotsQualitySum += itemInfo.maxQuality + 1;
				}
			}
		}

		if (enhanceEffectInfo == null)
		{
		}
		else if (enhanceEffectInfo.slotsParticleOnWeapon)
		{
			if (unitMeleeWeapon != null)
			{
			}
		}
		else if (enhanceEffectInfo.slotsParticlePrefab != null && attachBone != null)
		{
			if (slotsQualitySum >= 2)
			{
				slotsParticleInst = Object.Instantiate(enhanceEffectInfo.slotsParticlePrefab) as Transform;
				slotsParticleInst.parent = attachBone;
				slotsParticleInst.localPosition = enhanceEffectInfo.slotsParticlePrefab.localPosition;
				slotsParticleInst.localRotation = enhanceEffectInfo.slotsParticlePrefab.localRotation;
				slotsParticleInst.localScale = enhanceEffectInfo.slotsParticlePrefab.localScale;
			}
		}

		if (slotsParticleInst != null)
		{
			ParticleEmitter emitter = slotsParticleInst.GetComponent<ParticleEmitter>();
			ParticleRenderer renderer = slotsParticleInst.GetComponent<ParticleRenderer>();

			// This caches the slot emitter's emission and energy ranges once, in the same way as
			// the enhance cache above.
			if (!slotsParticleParamStored)
			{
				slotsParticleMinEmission = emitter.minEmission;
				slotsParticleMaxEmission = emitter.maxEmission;
				slotsParticleMinEnergy = emitter.minEnergy;
				slotsParticleMaxEnergy = emitter.maxEnergy;

				slotsParticleParamStored = true;
			}

			emitter.enabled = slotsQualitySum >= 2;
			renderer.enabled = slotsQualitySum >= 2;

			float emissionMulti = Mathf.Clamp(slotsQualitySum, 1, 24) / 24.0f;

			// The cached emission and energy are scaled here by the same multipliers that
			// applyEffectOnSlotsParticleInst uses.
			emitter.minEmission = slotsParticleMinEmission * emissionMulti;
			emitter.maxEmission = slotsParticleMaxEmission * emissionMulti;

			float particleMulti = itemData.slotItemInfos != null && itemData.slotItemInfos.Length > 1 ? 1 + (itemData.slotItemInfos.Length - 1) * 0.25f : 1;

			emitter.minEnergy = slotsParticleMinEnergy * particleMulti;
			emitter.maxEnergy = slotsParticleMaxEnergy * particleMulti;
		}
	}
}
