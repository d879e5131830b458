/*
 * Unit component that binds a CharAttrib to a live unit. onStart dresses the unit from the
 * equipment by swapping in the weapon model, body parts, attachments and enhancement effects.
 * recalcBaseAttrib and postToModifierVector feed the character's base stats into the inherited
 * attribute pipeline, along with bonuses from equipment, the supporter, the king modifiers and any
 * active teammate modifiers. The skill-cost, exp and MP-absorb overrides read the resulting
 * modifiers. Supporter and KingAttribModifiers are read when modifiers are posted, so they must be
 * set before that.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("unit/CharAttribCPN")]
public class CharAttribCPN : UnitAttribCPN
{
	public CharAttrib charAttrib;
    protected SupporterAttrib supporterAttrib;
    protected UnitAttribModifierInfo[] kingAttribModifiers;

    public override CharInfo getCharInfo()
    {
        return this.charAttrib.charInfo;
    }

    public UnitAttribModifierInfo[] KingAttribModifiers
    {
        get { return kingAttribModifiers; }
        set { kingAttribModifiers = value; }
    }

    public SupporterAttrib Supporter
    {
        get { return supporterAttrib; }
        set { supporterAttrib = value; }
    }

    /// <summary>
    /// Yields the single supporter, or nothing, so it can be passed where
    /// isTeammateAttribModifierActive expects a sequence.
    /// </summary>
    private IEnumerable<SupporterAttrib> enumTeamSupporter()
    {
        if (supporterAttrib != null)
            yield return supporterAttrib;
    }

    public override void onStart()
    {
        base.onStart();

		if(unitComponent != null)
		{
            AbstractWeaponOnHand setWeapon;	// weapon to set
            Transform weaponAttachment1 = null;	// attachment1 on that weapon
            Transform weaponAttachment2 = null;	// attachment2 on that weapon
            // Starts from the character's own weapon parameters; only the marker offset may be
            // replaced below.
            WeaponOnHandParam weaponParam = this.charAttrib.charInfo.weaponOnHandParam.Clone();
            int realSetWeaponRare = 0;
			if(this.charAttrib.equipment[CharAttrib.WEAPON_SLOT] != null)
			{
				InvItemInfo weaponItemInfo = this.charAttrib.equipment[CharAttrib.WEAPON_SLOT].itemInfo;
				setWeapon = weaponItemInfo.weaponModelPrefab;
				if(weaponItemInfo.attachModelPrefabRef != null)
				{
					weaponAttachment1 = weaponItemInfo.attachModelPrefabRef.getResLoaded();
				}
				if(weaponItemInfo.attachModelPrefabRef2 != null)
				{
					weaponAttachment2 = weaponItemInfo.attachModelPrefabRef2.getResLoaded();
				}
				realSetWeaponRare = weaponItemInfo.rare;
                // The check uses the default weapon's type, not the equipped one's. When that type
                // is long, the equipped item's longWeaponMarkerOffset is used.
                if (CharInfo.isLongWeaponType(this.getCharInfo().defaultWeaponPrefab.weaponType))
                {
                    weaponParam.weaponMarkerOffset = weaponItemInfo.longWeaponMarkerOffset;
                }
			}
			else
			{
				setWeapon = this.getCharInfo().defaultWeaponPrefab;
				// no weapon attachment
			}
            if (setWeapon != null)
            {
                unitComponent.changeMeleeWeapon(setWeapon, weaponAttachment1, realSetWeaponRare, weaponAttachment2, weaponParam);
            }

			// change equipment model
			int useEquipModelId = this.getCharInfo().equipModelId;
            // For a filled slot: swaps the body part chosen by equipModelId when that index is in
            // range and its prefab is set, attaches a model when a bone name is given, and creates
            // enhancement effect data on first need. For an empty slot: restores any effect data
            // left from before.
            for (int slotIndex = 0; slotIndex < CharAttrib.EQUIP_SLOT_COUNT; ++slotIndex)
            {
				if(this.charAttrib.equipment[slotIndex] != null)
				{
					InvItemInfo itemInfo = this.charAttrib.equipment[slotIndex].itemInfo;

					if (useEquipModelId >= 0 && useEquipModelId < itemInfo.changePartPrefabRef.Length)
					{
                        DynLoadedSkinnedMeshRenderer partPrefabRef = itemInfo.changePartPrefabRef[useEquipModelId];
						if (partPrefabRef != null)
						{
							unitComponent.partChangerComponent.replacePart(itemInfo.changeBodyPart, partPrefabRef.getResLoaded());
						}
					}
					if(itemInfo.attachModelPrefabRef != null && ! string.IsNullOrEmpty(itemInfo.attachBoneName))
					{
						unitComponent.changeEquipmentAttachment(slotIndex, itemInfo.attachModelPrefabRef.getResLoaded(), itemInfo.attachBoneName);
					}
					
					if (unitComponent.equipEnhanceEffectData[slotIndex] == null)
					{
						if (itemInfo.enhanceEffectInfo != null)
						{	// effect need to be updated
							unitComponent.equipEnhanceEffectData[slotIndex] = new InvItemEnhanceEffectData();
						}
					}
					if(unitComponent.equipEnhanceEffectData[slotIndex] != null)
					{
						unitComponent.equipEnhanceEffectData[slotIndex].updateInvItemData(this.charAttrib.equipment[slotIndex], unitComponent);
					}
				}
				else
				{
					if (unitComponent.equipEnhanceEffectData[slotIndex] != null)
					{
						unitComponent.equipEnhanceEffectData[slotIndex].restore();
					}
				}
			}
		}
    }

    /// <summary>
    /// HP must stay strictly above the life cost, while MP and dash points may be spent down to
    /// zero.
    /// </summary>
    public override bool canPaySkillCost(int charSkillId, SkillInfo skillInfo)
    {
        if (!base.canPaySkillCost(charSkillId, skillInfo))
            return false;
        if (
			this.CurHp <= skillInfo.lifeCost || // the player will always be dead if HP is too low to afford the life cost
			this.CurMp < skillInfo.mpCost ||
			this.CurDashPt < skillInfo.dashPtCost)
            return false;
        else
            return true;
    }
    public override void paySkillCost(int charSkillId, SkillInfo skillInfo)
    {
        base.paySkillCost(charSkillId, skillInfo);
        this.CurHpDec -= skillInfo.lifeCost * 100;
        this.CurMp -= skillInfo.mpCost;
        this.CurDashPt -= skillInfo.dashPtCost;
    }

    /// <summary>
    /// A missing charAttrib resets the base values instead of failing; in both cases the base is
    /// marked up to date.
    /// </summary>
    public override void recalcBaseAttrib()
    {
        if (this.charAttrib == null)
        {
            this.baseAttrib.resetSafeValue();
        }
        else
        {
            this.charAttrib.calcBaseAttrib(this.baseAttrib, this.supporterAttrib == null? null : this.supporterAttrib.unitCharPrimaryAttribGain);
        }

        this.baseAttribUpToDate = true;
    }

    protected override void postToModifierVector()
    {
        this.charAttrib.postToModifierVector(this.modifierVector);

        if (supporterAttrib != null)
        {
            supporterAttrib.postToModifierVector(modifierVector);
        }

        if (kingAttribModifiers != null)
        {
            foreach(UnitAttribModifierInfo modifierInfo in kingAttribModifiers)
            {
                this.modifierVector[(int)modifierInfo.modifierType] += modifierInfo.modifierValue;
            }
        }

        // all team members can get team attribute modifiers
        if (this.unitComponent.Team != null &&
			this.getCharInfo().teammateAttribModifiers.Length > 0)
        {
			// Each modifier is tested against the unit's current team and the single supporter.
			// Its values are added only when isTeammateAttribModifierActive returns true.
			foreach(TeammateAttribModifier teammateAttrib in this.getCharInfo().teammateAttribModifiers)
			{
				if(charAttrib.isTeammateAttribModifierActive(teammateAttrib, this.unitComponent.Team.enumCharAttrib(), enumTeamSupporter()))
				{
					foreach(UnitAttribModifierInfo modifierInfo in teammateAttrib.attributeModifiers)
					{
						this.modifierVector[(int)modifierInfo.modifierType] += modifierInfo.modifierValue;
					}
				}
			}
        }

		// The base call runs last, after all character-specific bonuses are in the vector.
		base.postToModifierVector();
    }

    /// <summary>
    /// Kill exp is scaled by 100 + EXP_GAIN_MORE percent, floored at zero, using integer division.
    /// Example: 200 exp with a bonus of 50 gives 200 × 150 / 100 = 300, and a bonus of -150 gives
    /// 0. Reads modifierVector as last posted.
    /// </summary>
    public override void gainExp(int expAdd, bool byKillNPC)
    {
        if (byKillNPC)
        {
            expAdd = expAdd * Mathf.Max(100 + modifierVector[(int)UnitAttribModifierEnum.EXP_GAIN_MORE], 0) / 100;
        }

        base.gainExp(expAdd, byKillNPC);
    }

    /// <summary>
    /// MP per kill is MP_ABSORB_ADD scaled by 100 + MP_ABSORB_GAIN percent (floored at zero), then
    /// clamped to 0..mpMax. Example: add 20 and gain 25 give 20 × 125 / 100 = 25.
    /// </summary>
    public override void absorbMpByKill()
    {
        int mpAddByKillMob = this.getModifier(UnitAttribModifierEnum.MP_ABSORB_ADD);
        int mpGainMore = this.getModifier(UnitAttribModifierEnum.MP_ABSORB_GAIN);
        this.CurMp = Mathf.Clamp(this.CurMp + mpAddByKillMob * Mathf.Max(100 + mpGainMore, 0) / 100, 0, this.curAttrib.mpMax);
    }
}
