/*
 * A breakable battlefield chest that takes part in targeting as an IAttacked. On Start it adds its
 * layer to the shared layer masks and joins IAttackedStatic.livingAttackTargets. The first damage
 * it suffers opens it: it drops a random item from chestInfo, plays its animation and is destroyed
 * when the clip ends. An unopened chest destroys itself after EXIST_DURATION seconds. OnDestroy
 * removes it from the living list only in that unopened case, because opening has already removed
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("battle field/Chest")]
public class Chest : MonoBehaviour, IAttacked, IUnitAttribCPN
{
	const float EXIST_DURATION = 30.0f;
    public ChestInfo chestInfo;
    bool hitted = false;
    List<UnitControllerBase> targetByList;
    /// <summary>
    /// Gains the layer of each chest that has run Start; getChest uses it to reject other colliders
    /// early.
    /// </summary>
    public static int allChestsLayerMask = 0;

	public bool IsDead { get { return hitted; } }
	public int CurPainDef { get { return 0; } }
	public bool Targetable { get { return !hitted; } }
	public List<UnitControllerBase> TargetByList { get { return targetByList; } }
	public bool IsGuestTarget { get { return false; } }
	public IUnitAttribCPN UnitAttribComponent { get { return this; } }

	/// <summary>
	/// Returns null for colliders on layers outside allChestsLayerMask; otherwise it looks for a
	/// Chest on the collider's object, then on its direct parent only.
	/// </summary>
	public static Chest getChest(Collider colld)
	{
		if (((1 << colld.gameObject.layer) & allChestsLayerMask) == 0)
		{
			return null;
		}
		Chest chest = colld.GetComponent<Chest>();
		if (chest == null && colld.transform.parent != null)
		{
			chest = colld.transform.parent.GetComponent<Chest>();
		}
		return chest;
	}

	public void init(ChestInfo chestInfo) {
		this.chestInfo = chestInfo;
	}

	void Awake() {
		targetByList = new List<UnitControllerBase>();
	}

	void Start() {
		// A layer is always 0..31, so the shift stays within the bits of an int.
		allChestsLayerMask |= 1 << gameObject.layer;
		IAttackedStatic.allAttackedLayerMask |= 1 << gameObject.layer;
		IAttackedStatic.livingAttackTargets.Add(this);
		Invoke("TimeUp", EXIST_DURATION);
	}

	void OnDestroy() {
		if (!hitted)
		{
			IAttackedStatic.livingAttackTargets.Remove(this);
		}
	}

	void TimeUp()
	{
		if (!hitted)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The chest is marked hit and its collider disabled first. Then each unit targeting it is told
	/// the target is lost, and the list is cleared.
	/// </summary>
	void openChest() {
		hitted = true;
		collider.enabled = false;

		//专属于勇者的目标判定
		foreach (UnitControllerBase caster in targetByList)
		{
			caster.onTargetLost();
		}
		targetByList.Clear();

		if (chestInfo != null)
		{
			ChestInfo.ChestItem chestItem
					= chestInfo.randomChestItem();
			if (chestItem != null && chestItem.itemOnFloorPrefab != null)
			{
				ItemOnFloor item = Instantiate(chestItem.itemOnFloorPrefab,
										transform.position,
										Vector3B.EulerYQuaternion(Camera.main.transform.eulerAngles.y))
								   as ItemOnFloor;
				item.PrizeSkillInfo = chestItem.skillInfo;
			}
		}
		animation.enabled = true;
		float animDuration = animation.clip.length;
		animation.Play();
		IAttackedStatic.livingAttackTargets.Remove(this);
		// Cancels the pending TimeUp, so the timeout cannot destroy the chest before the opening
		// animation has played.
		CancelInvoke("TimeUp");
		Destroy(gameObject, animDuration);
	}

	public bool isPlayer() { return false; }
	/// <summary>
	/// Only player sources asking for the HOSTILE flag can target a chest; sourceSideId is ignored.
	/// </summary>
	public bool isTargetType(IAttacker sourceUnit, int sourceSideId, SkillTargetEnum targetType) {
		return sourceUnit.isPlayer()
			   && (targetType & SkillTargetEnum.HOSTILE) != 0;
	}

	public bool canSufferDamage(IAttacker sourceUnit, int sideId)
	{
		return true;
	}

	public bool execBeforeHitEvent(IAttacker attacker) { return false; }

	/// <summary>
	/// Tests the chest's BoxCollider against a searcher's area, first directly and then by range
	/// and angle. A chest without a BoxCollider is never found.
	/// </summary>
	public bool inUnitSearchArea(Transform searcherTransform, Vector3 localDelta,
			float searcherBodyRadius, float searcherBodyHeight,
			Vector3 searchDimension, Vector3 searchEAngles) {
		BoxCollider boxCollider = GetComponent<BoxCollider>();
		if (boxCollider == null) {
			return false;
		}

		//计算目标在searcherTransform坐标系中的高度
		Vector3 globalPos = transform.TransformPoint(boxCollider.center);
		float curY = Mathf.Clamp(globalPos.y - searcherTransform.position.y, 0,
								 searcherBodyHeight);
		//得到在 wY = 0 上的扇形中心点， wY = 地形的 y值
		Vector3 searcherPosWY = searcherTransform.position + curY * Vector3.up;

		// Picks the local axis that dominates relative to the box size and scales hModuleCWY by
		// half the size over that axis' coordinate. This gives dimensionXZ toward localCenterWY
		// and dimensionY across it. Example: size x 2, z 1, local x 3, z 0 and hModuleCWY 3 give
		// dimensionXZ 1 and dimensionY 0.5. A near-zero hModuleCWY uses fixed half sizes and
		// avoids the division.
		Vector3 localCenterWY = transform.InverseTransformPoint(searcherPosWY);
		float hModuleCWY = Vector3B.HMagnitude(localCenterWY);
		Vector3 localModulesCWY = Vector3B.Abs(localCenterWY);

		float dimensionXZ;
		float dimensionY;
		if (hModuleCWY <= 0.0001f) {
			dimensionXZ = boxCollider.size.z * 0.5f;
			dimensionY = boxCollider.size.x * 0.5f;
		} else {
			dimensionXZ = (localModulesCWY.x * boxCollider.size.z
								   >= localModulesCWY.z * boxCollider.size.x)
					? hModuleCWY / localModulesCWY.x * boxCollider.size.x * 0.5f
					: hModuleCWY / localModulesCWY.z * boxCollider.size.z * 0.5f;
			dimensionY = (localModulesCWY.z * boxCollider.size.z
								  >= localModulesCWY.x * boxCollider.size.x)
					? hModuleCWY / localModulesCWY.z * boxCollider.size.x * 0.5f
					: hModuleCWY / localModulesCWY.x * boxCollider.size.z * 0.5f;
		}
		// The y offset below is shifted by half the height difference, so bodies of different
		// heights are compared around their middles.
		float targetBodyHeight = boxCollider.size.y;

		//计算target能否被searcher直接命中
		localDelta.y += (targetBodyHeight - searcherBodyHeight) * 0.5f;
		float hModuleDelta = Vector3B.HMagnitude(localDelta);
		float targetBodyRadius = searcherBodyRadius + dimensionXZ;
		float targetHalfBodyHeight = (searcherBodyHeight + targetBodyHeight) * 0.5f;
		// Each component is how far localDelta lies outside the search box: beyond plus or minus
		// searchDimension.x and y, or outside 0 to searchDimension.z. Inside the box it is 0.
		Vector3 localExtendDelta = new Vector3(
			Mathf.Max(Mathf.Abs(localDelta.x) - searchDimension.x, 0),
			Mathf.Max(Mathf.Abs(localDelta.y) - searchDimension.y, 0),
			Mathf.Max(Mathf.Abs(localDelta.z - searchDimension.z * 0.5f) - searchDimension.z * 0.5f, 0)
		);
		// Direct hit: the target is in front or within the combined radius, its horizontal
		// overshoot is within that radius, and its vertical overshoot is within the combined half
		// height.
		if (localDelta.z >= 0 || hModuleDelta <= targetBodyRadius) {
			if (Vector3B.HSqrMagnitude(localExtendDelta) <= targetBodyRadius * targetBodyRadius
					&& localExtendDelta.y <= targetHalfBodyHeight) {
				return true;
			}
		}
		//计算target能否被searcher非直接命中
		float localHExtendRotateAngle = dimensionY < hModuleDelta
			? Mathf.Asin(dimensionY / hModuleDelta) * Mathf.Rad2Deg : 90.0f;
		// For the indirect test, the yaw limit is widened by the angle the half-width subtends,
		// for example asin(0.5 / 1) = 30 degrees, or 90 when the distance is no larger. The gap
		// beyond the bodies must fall within range searchEAngles.z and within yaw and pitch
		// limits. A yaw of 180 or more, or a pitch of 89 or more, disables that limit.
		float localHExtendDelta = Mathf.Max(hModuleDelta - targetBodyRadius, 0);
		float localVExtendDelta = Mathf.Max(Mathf.Abs(localDelta.y) - targetHalfBodyHeight, 0);
		if (localHExtendDelta * localHExtendDelta + localVExtendDelta * localVExtendDelta
				<= searchEAngles.z * searchEAngles.z) {
			if (searchEAngles.y >= 180f
					|| Mathf.Abs(Vector3B.EulerY(localDelta))
							   <= searchEAngles.y + localHExtendRotateAngle) {
				if (localVExtendDelta <= searchEAngles.z) {
					if (searchEAngles.x >= 89f
						|| localVExtendDelta <= hModuleDelta * Mathf.Tan(searchEAngles.x * Mathf.Deg2Rad)) {
						return true;
					}
				}
			}
		}
		return false;
	}

	public UnitBattleAttrib calcBattleAttrib(DamageType skillDamageType)
	{
		UnitBattleAttrib battleAttrib = new UnitBattleAttrib();
		battleAttrib.resetSafeValue();
		return battleAttrib;
	}

	//Chest被击中返回DamageResult.KILL
	public DamageResult sufferAttackDamage(IAttacker sourceUnit, DamageType damageType,
			UnitBattleAttrib attackerBattleAttrib, int atkGain, int atkAdd, int damageGain) {
		// Only the first hit counts: it opens the chest and reports KILL, and later hits report
		// NOEFFECT.
		if (hitted)
		{
			return DamageResult.NOEFFECT;
		}

		openChest();
		return DamageResult.KILL;
	}

	//接受治疗
	public void receiveHeal(IAttacker sourceUnit, SkillInfo sourceSkillInfo, SkillEvent bulletEvent) {}
	//添加BUFF
	public bool addBuff(BuffInfo newBuffInfo, bool realOrTest) { return false; }
	//清除BUFF
	public bool cleanBuff(int minCleanLevel, int maxCleanLevel, bool realOrTest = true) { return false; }
	//获取状态修改参数
	public int getModifier(UnitAttribModifierEnum modifierEnum) { return 0; }
	//获取子弹最近接触点
	public Vector3 ClosestPointOnBounds(Vector3 bulletPos) { return collider.ClosestPointOnBounds(bulletPos); }
	//被击中回调
	public void onSufferDamage(IAttacker sourceUnit, DamageResult damageResult, AttackHitData attackHitData) { }
	//添加的额外撞击速度
	public void addImpact(Vector3 impactVelocity) {}
	//获得经验，会自动划分给同一方的所有勇者
	public void gainExp(int expAdd, bool byKillNPC) {}
	//击杀得到MP
	public void absorbMpByKill() {}

	int IAttacked.GetInstanceID() { return base.GetInstanceID(); }
	GameObject IAttacked.gameObject { get { return base.gameObject; } }
	Transform IAttacked.transform { get { return base.transform; } }
}
