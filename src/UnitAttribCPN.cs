using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle stats of a Unit: base attributes, the modifier vector (subclass sources plus active
/// buffs), current HP / MP / dash points, skill costs and cool-downs, damage and heal. CharAttribCPN
/// (heroes) and NPCAttribCPN (spawned enemies) fill in where the base attributes come from.
/// </summary>
[AddComponentMenu("unit/UnitAttribCPN")]
public class UnitAttribCPN : MonoBehaviour, IUnitAttribCPN
{
	/// <summary>
	/// Dash points: a full bar allows several dashes and refills over time.
	/// </summary>
	public const int DASH_PT_MAX = 100;
	public const int DASH_PT_RECOVER_PER_SEC = 40;

	/// <summary>
	/// A critical hit deals this percent of the normal damage.
	/// </summary>
	public const int CRITICAL_DAMAGE_PERCENT = 150;

	/// <summary>
	/// Damage never drops below this percent of the attack, however high the defense.
	/// </summary>
	public const int MIN_DAMAGE_PERCENT = 10;

	public Unit unitComponent;

	public UnitAttrib baseAttrib;
	public bool baseAttribUpToDate = false;
	public UnitAttrib curAttrib;
	public int[] modifierVector;

	protected class ActiveBuff
	{
		public BuffInfo buffInfo;
		/// <summary>
		/// Time.time at which the buff ends; below 0 it lasts until removed or the level ends.
		/// </summary>
		public float expireTime;
		public Transform attachment;
	}

	protected List<ActiveBuff> activeBuffs;
	protected Dictionary<SkillInfo, float> skillReadyTime;

	bool isDead = false;
	protected bool isInvisible = false;
	int curHp;
	int curHpDec;
	int curMp;
	int curMpDec;
	int curDashPt;
	float dashPtRecover;
	bool modifierUpToDate = false;

	protected void Awake()
	{
		if (unitComponent == null)
		{
			unitComponent = GetComponent<Unit>();
		}
	}

	public bool IsDead { get { return isDead; } }
	public bool IsInvisible { get { return isInvisible; } }

	public int CurPainDef
	{
		get
		{
			CharInfo charInfo = getCharInfo();
			return charInfo != null ? charInfo.painDef : 0;
		}
	}

	public int CurHp
	{
		get { return curHp; }
		set { curHp = Mathf.Clamp(value, 0, CurAttrib.hpMax); }
	}

	/// <summary>
	/// Pending HP change in hundredths of a point (a life cost of 3 adds -300); whole points are moved
	/// into CurHp on the next onUpdate, the fraction stays.
	/// </summary>
	public int CurHpDec
	{
		get { return curHpDec; }
		set { curHpDec = value; }
	}

	public int CurMp
	{
		get { return curMp; }
		set { curMp = value; }
	}

	public int CurDashPt
	{
		get { return curDashPt; }
		set { curDashPt = Mathf.Clamp(value, 0, DASH_PT_MAX); }
	}

	public float CurMoveSpeed
	{
		get { return CurAttrib.moveSpeed; }
	}

	public UnitAttrib CurAttrib
	{
		get
		{
			ensureAllocated();
			if (!modifierUpToDate)
			{
				recalcCurAttrib();
			}
			return curAttrib;
		}
	}

	public virtual CharInfo getCharInfo()
	{
		return null;
	}

	void ensureAllocated()
	{
		// Fresh objects per component: a cloned prefab must not share its stat objects with the
		// prefab or with other clones.
		if (activeBuffs == null)
		{
			baseAttrib = new UnitAttrib();
			baseAttrib.resetSafeValue();
			curAttrib = new UnitAttrib();
			curAttrib.resetSafeValue();
			modifierVector = new int[UnitAttrib.MODIFIER_TYPE_COUNT];
			activeBuffs = new List<ActiveBuff>();
			skillReadyTime = new Dictionary<SkillInfo, float>();
			baseAttribUpToDate = false;
			modifierUpToDate = false;
		}
	}

	/// <summary>
	/// Called by Unit.onStart: computes the stats and starts with full HP and dash points and an
	/// empty MP bar (MP is earned by kills and MP_RECOVER).
	/// </summary>
	public virtual void onStart()
	{
		ensureAllocated();
		if (unitComponent == null)
		{
			unitComponent = GetComponent<Unit>();
		}
		// The unit's model comes from the CharInfo; it must exist before the unit sets up its
		// layers, animations and weapon.
		CharInfo charInfo = getCharInfo();
		if (unitComponent != null && !unitComponent.PrepareModelDone && charInfo != null)
		{
			unitComponent.prepareModel(charInfo);
		}
		isDead = false;
		recalcBaseAttrib();
		recalcCurAttrib();
		curHp = curAttrib.hpMax;
		curHpDec = 0;
		curMp = 0;
		curMpDec = 0;
		curDashPt = DASH_PT_MAX;
		dashPtRecover = 0;
	}

	/// <summary>
	/// Called every physics step by Unit: ends expired buffs, refreshes the stats when something
	/// changed, applies the pending HP change, MP recovery/exhaust and dash point recovery.
	/// </summary>
	public virtual void onUpdate()
	{
		ensureAllocated();
		float now = Time.time;
		for (int i = activeBuffs.Count - 1; i >= 0; --i)
		{
			if (activeBuffs[i].expireTime >= 0 && now >= activeBuffs[i].expireTime)
			{
				removeBuffAt(i);
			}
		}
		if (!baseAttribUpToDate)
		{
			recalcBaseAttrib();
			modifierUpToDate = false;
		}
		if (!modifierUpToDate)
		{
			recalcCurAttrib();
		}
		if (isDead)
		{
			return;
		}

		float dt = Time.deltaTime;

		// per-second MP gain and loss, kept in hundredths so slow rates still add up
		curMpDec += Mathf.FloorToInt((modifierVector[(int)UnitAttribModifierEnum.MP_RECOVER]
			- modifierVector[(int)UnitAttribModifierEnum.MP_EXHAUST]) * dt * 100f + 0.5f);
		if (curMpDec >= 100 || curMpDec <= -100)
		{
			int mpChange = curMpDec / 100;
			curMpDec -= mpChange * 100;
			curMp = Mathf.Clamp(curMp + mpChange, 0, curAttrib.mpMax);
		}

		if (curHpDec >= 100 || curHpDec <= -100)
		{
			int hpChange = curHpDec / 100;
			curHpDec -= hpChange * 100;
			curHp = Mathf.Clamp(curHp + hpChange, 0, curAttrib.hpMax);
			if (curHp <= 0)
			{
				setDead(null);
				return;
			}
		}

		if (curDashPt < DASH_PT_MAX)
		{
			dashPtRecover += DASH_PT_RECOVER_PER_SEC * dt;
			if (dashPtRecover >= 1f)
			{
				int add = (int)dashPtRecover;
				dashPtRecover -= add;
				CurDashPt = curDashPt + add;
			}
		}
		else
		{
			dashPtRecover = 0;
		}
	}

	/// <summary>
	/// The base check: alive and the skill's cool-down has run out. Subclasses add their costs.
	/// </summary>
	public virtual bool canPaySkillCost(int charSkillId, SkillInfo skillInfo)
	{
		ensureAllocated();
		if (isDead || skillInfo == null)
		{
			return false;
		}
		float readyTime;
		if (skillReadyTime.TryGetValue(skillInfo, out readyTime) && Time.time < readyTime)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Starts the skill's cool-down.
	/// </summary>
	public virtual void paySkillCost(int charSkillId, SkillInfo skillInfo)
	{
		ensureAllocated();
		if (skillInfo != null && skillInfo.skillCoolDown > 0)
		{
			skillReadyTime[skillInfo] = Time.time + skillInfo.skillCoolDown;
		}
	}

	/// <summary>
	/// Base attributes from the CharInfo's initial attributes at its default quality.
	/// </summary>
	public virtual void recalcBaseAttrib()
	{
		ensureAllocated();
		CharInfo charInfo = getCharInfo();
		if (charInfo == null || charInfo.initUnitAttrib == null)
		{
			baseAttrib.resetSafeValue();
		}
		else
		{
			UnitAttrib incAttrib = charInfo.incUnitAttrib != null ? charInfo.incUnitAttrib : new UnitAttrib();
			UnitAttrib addAttrib = new UnitAttrib();
			baseAttrib.applyLevel(charInfo.initUnitAttrib, incAttrib, Mathf.Max(charInfo.initLevel - 1, 0),
				Mathf.Clamp(charInfo.defaultQuality, 0, UnitAttrib.qualityMultiTable.Length - 1), addAttrib);
		}
		baseAttribUpToDate = true;
	}

	/// <summary>
	/// Adds this unit's modifier sources to modifierVector (cleared by the caller). The base adds
	/// the active buffs; subclasses add their own sources first and then call this.
	/// </summary>
	protected virtual void postToModifierVector()
	{
		foreach (ActiveBuff buff in activeBuffs)
		{
			modifierVector[(int)buff.buffInfo.modifierType] += buff.buffInfo.modifierValue;
		}
	}

	/// <summary>
	/// Rebuilds modifierVector and curAttrib from baseAttrib. HP and MP stay where they are but are
	/// clamped to the new maxima.
	/// </summary>
	protected void recalcCurAttrib()
	{
		ensureAllocated();
		if (!baseAttribUpToDate)
		{
			recalcBaseAttrib();
		}
		System.Array.Clear(modifierVector, 0, modifierVector.Length);
		postToModifierVector();
		curAttrib.applyModifier(baseAttrib, modifierVector, getWeaponDamageType(), DamageType.NONE);
		modifierUpToDate = true;
		curHp = Mathf.Min(curHp, curAttrib.hpMax);
		curMp = Mathf.Min(curMp, curAttrib.mpMax);
	}

	DamageType getWeaponDamageType()
	{
		if (unitComponent != null && unitComponent.meleeWeapon != null)
		{
			return CharInfo.getWeaponDamageType(unitComponent.meleeWeapon.weaponType);
		}
		CharInfo charInfo = getCharInfo();
		if (charInfo != null && charInfo.defaultWeaponPrefab != null)
		{
			return CharInfo.getWeaponDamageType(charInfo.defaultWeaponPrefab.weaponType);
		}
		return DamageType.PHY_MELEE;
	}

	/// <summary>
	/// Experience from a kill; units without a character record (NPCs) gain none.
	/// </summary>
	public virtual void gainExp(int expAdd, bool byKillNPC)
	{
	}

	/// <summary>
	/// MP gained for a kill: MP_ABSORB_ADD raised by MP_ABSORB_GAIN percent, up to mpMax.
	/// </summary>
	public virtual void absorbMpByKill()
	{
		int mpAdd = getModifier(UnitAttribModifierEnum.MP_ABSORB_ADD);
		int mpGain = getModifier(UnitAttribModifierEnum.MP_ABSORB_GAIN);
		CurMp = Mathf.Clamp(CurMp + mpAdd * Mathf.Max(100 + mpGain, 0) / 100, 0, CurAttrib.mpMax);
	}

	public int getModifier(UnitAttribModifierEnum modifierEnum)
	{
		ensureAllocated();
		if (!modifierUpToDate)
		{
			recalcCurAttrib();
		}
		return modifierVector[(int)modifierEnum];
	}

	/// <summary>
	/// Adds a buff. A colliding buff (same type, group and sign) is replaced unless it is stronger
	/// than the new one, in which case nothing changes. With realOrTest false only the answer is
	/// given. Dead units take no buffs.
	/// </summary>
	public bool addBuff(BuffInfo newBuffInfo, bool realOrTest)
	{
		ensureAllocated();
		if (newBuffInfo == null || isDead)
		{
			return false;
		}
		int collideIndex = -1;
		for (int i = 0; i < activeBuffs.Count; ++i)
		{
			if (activeBuffs[i].buffInfo.isColliding(newBuffInfo))
			{
				collideIndex = i;
				break;
			}
		}
		if (collideIndex >= 0 &&
			Mathf.Abs(activeBuffs[collideIndex].buffInfo.modifierValue) > Mathf.Abs(newBuffInfo.modifierValue))
		{
			return false;
		}
		if (!realOrTest)
		{
			return true;
		}
		if (collideIndex >= 0)
		{
			removeBuffAt(collideIndex);
		}

		ActiveBuff buff = new ActiveBuff();
		buff.buffInfo = newBuffInfo;
		buff.expireTime = newBuffInfo.duration > 0 ? Time.time + newBuffInfo.duration : -1f;
		if (newBuffInfo.attachmentPrefab != null)
		{
			Transform bone = null;
			if (!string.IsNullOrEmpty(newBuffInfo.attachBoneName))
			{
				bone = Unit.FindTransformRecursive(Unit.FindRootBone(transform), newBuffInfo.attachBoneName);
			}
			if (bone == null)
			{
				bone = transform;
			}
			buff.attachment = (Transform)Object.Instantiate(newBuffInfo.attachmentPrefab, bone.position, bone.rotation);
			buff.attachment.parent = bone;
		}
		activeBuffs.Add(buff);
		modifierUpToDate = false;
		return true;
	}

	/// <summary>
	/// Removes the buffs whose cleanLevel is within min..max; cleanLevel 0 buffs cannot be cleaned.
	/// Answers whether any buff was (or, with realOrTest false, would be) removed.
	/// </summary>
	public bool cleanBuff(int minCleanLevel, int maxCleanLevel, bool realOrTest = true)
	{
		ensureAllocated();
		bool found = false;
		for (int i = activeBuffs.Count - 1; i >= 0; --i)
		{
			int level = activeBuffs[i].buffInfo.cleanLevel;
			if (level > 0 && level >= minCleanLevel && level <= maxCleanLevel)
			{
				found = true;
				if (!realOrTest)
				{
					break;
				}
				removeBuffAt(i);
			}
		}
		return found;
	}

	protected void removeBuffAt(int index)
	{
		ActiveBuff buff = activeBuffs[index];
		if (buff.attachment != null)
		{
			Destroy(buff.attachment.gameObject);
		}
		activeBuffs.RemoveAt(index);
		modifierUpToDate = false;
	}

	/// <summary>
	/// Attack values of this unit for a skill of the given damage type.
	/// </summary>
	public UnitBattleAttrib calcBattleAttrib(DamageType skillDamageType)
	{
		ensureAllocated();
		if (!modifierUpToDate)
		{
			recalcCurAttrib();
		}
		UnitBattleAttrib battleAttrib = new UnitBattleAttrib();
		battleAttrib.applyModifier(baseAttrib, modifierVector,
			skillDamageType == DamageType.NONE ? getWeaponDamageType() : skillDamageType, DamageType.NONE);
		return battleAttrib;
	}

	/// <summary>
	/// Damage from an attack. The attack is rolled between the attacker's low and high values,
	/// raised by atkAdd and atkGain percent and varied by ATK_RANDOM_LOW..HIGH percent; this unit's
	/// defense against that damage type (varied by DEF_RANDOM_LOW..HIGH percent) is subtracted, with
	/// at least MIN_DAMAGE_PERCENT of the attack and 1 point left; damageGain percent is then added
	/// and a critical roll (attacker's critical, in percent) multiplies it. The result carries HIT,
	/// CRITICAL and KILL with the damage in the low 24 bits.
	/// </summary>
	public DamageResult sufferAttackDamage(IAttacker sourceUnit, DamageType damageType,
			UnitBattleAttrib attackerBattleAttrib, int atkGain, int atkAdd, int damageGain)
	{
		ensureAllocated();
		if (isDead || attackerBattleAttrib == null)
		{
			return DamageResult.NOEFFECT;
		}
		if (!modifierUpToDate)
		{
			recalcCurAttrib();
		}

		int atkLow = Mathf.Min(attackerBattleAttrib.phyAtkLow, attackerBattleAttrib.phyAtkHigh);
		int atkHigh = Mathf.Max(attackerBattleAttrib.phyAtkLow, attackerBattleAttrib.phyAtkHigh);
		int atk = Random.Range(atkLow, atkHigh + 1);
		atk = UnitBattleAttrib.attribAddGain(atk, atkAdd, atkGain, 0);
		atk = atk * Random.Range(UnitAttrib.ATK_RANDOM_LOW, UnitAttrib.ATK_RANDOM_HIGH + 1) / 100;

		UnitBattleAttrib defAttrib = new UnitBattleAttrib();
		defAttrib.applyModifier(baseAttrib, modifierVector, getWeaponDamageType(), damageType);
		int def = defAttrib.phyDef * Random.Range(UnitAttrib.DEF_RANDOM_LOW, UnitAttrib.DEF_RANDOM_HIGH + 1) / 100;

		int damage = Mathf.Max(Mathf.Max(atk - def, atk * MIN_DAMAGE_PERCENT / 100), 1);
		damage = Mathf.Max(damage * Mathf.Max(100 + damageGain, 0) / 100, 1);

		DamageResult result = DamageResult.HIT;
		if (Random.Range(0, 100) < attackerBattleAttrib.critical)
		{
			damage = damage * CRITICAL_DAMAGE_PERCENT / 100;
			result |= DamageResult.CRITICAL;
		}
		damage = Mathf.Min(damage, 0xFFFFFF);

		curHp -= damage;
		if (curHp <= 0)
		{
			curHp = 0;
			result |= DamageResult.KILL;
			setDead(sourceUnit);
		}
		return result | (DamageResult)damage;
	}

	/// <summary>
	/// Heals healValue plus healGain percent of the maximum HP. A dead unit is healed only with
	/// healDead, and then revives: the result then carries KILL (Unit.receiveHeal calls onRevive).
	/// With realOrTest false nothing changes. The healed amount is in the low 24 bits.
	/// </summary>
	public DamageResult sufferHeal(IAttacker srcUnit, int healValue, int healGain, bool healDead, bool realOrTest)
	{
		ensureAllocated();
		if (isDead && !healDead)
		{
			return DamageResult.NOEFFECT;
		}
		int hpMax = CurAttrib.hpMax;
		int heal = Mathf.Max(healValue + hpMax * healGain / 100, 0);
		heal = Mathf.Min(heal, hpMax - curHp);
		if (heal <= 0 && !isDead)
		{
			return DamageResult.NOEFFECT;
		}
		DamageResult result = DamageResult.HIT;
		if (realOrTest)
		{
			if (isDead)
			{
				isDead = false;
				result |= DamageResult.KILL;
				if (heal <= 0)
				{
					heal = 1;
				}
			}
			curHp = Mathf.Min(curHp + heal, hpMax);
		}
		else if (isDead)
		{
			result |= DamageResult.KILL;
		}
		return result | (DamageResult)Mathf.Min(heal, 0xFFFFFF);
	}

	/// <summary>
	/// Death: HP to 0, buffs without keepAtDead end, the Unit plays its death, the killer absorbs
	/// MP, and a spawned unit reports to its spawner.
	/// </summary>
	public virtual void setDead(IAttacker killer)
	{
		if (isDead)
		{
			return;
		}
		ensureAllocated();
		isDead = true;
		curHp = 0;
		curHpDec = 0;
		for (int i = activeBuffs.Count - 1; i >= 0; --i)
		{
			if (!activeBuffs[i].buffInfo.keepAtDead)
			{
				removeBuffAt(i);
			}
		}

		if (unitComponent != null)
		{
			unitComponent.onDie(killer);
		}

		Unit killerUnit = killer as Unit;
		if (killerUnit != null && killerUnit.unitAttribComponent != null && !killerUnit.unitAttribComponent.IsDead)
		{
			killerUnit.unitAttribComponent.absorbMpByKill();
		}

		UnitSpawned unitSpawned = GetComponent<UnitSpawned>();
		if (unitSpawned != null)
		{
			unitSpawned.onDie();
		}
	}
}
