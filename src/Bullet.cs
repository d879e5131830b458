/*
 * Moves a physics projectile, collects the units and obstacles it touches and applies its
 * SkillEvent to them. onHit only records contacts and enables the component, so FixedUpdate
 * handles all contacts of one physics step together, then destroys the bullet or marks the units
 * as hit. Finished bullets go through DestroyToCache into a static pool per base prefab, which
 * InstantiateFromCache draws from.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("weapon bullet/Bullet")]
public class Bullet : MonoBehaviour {

	public Vector3 initLocalVelocity;
	public float lifeTime;
	public bool penetrateUnit;
	public bool penetrateObstacle;
	public Transform explodeParticlePrefab;
	public Transform bulletPrefab;
	
	IAttacker sourceAttacker;
	int sourceSideId;
	SkillInfo sourceSkillInfo;
	SkillEvent bulletEvent;
	UnitBattleAttrib attackerBattleAttrib;
	
	/// <summary>
	/// Units touched since the last FixedUpdate; the value is true when an area search added the
	/// unit rather than direct contact.
	/// </summary>
	Dictionary<IAttacked, bool> unitCollided;
	/// <summary>
	/// Instance IDs already handled: true for units hit, false for units rejected as the wrong
	/// target type; both are skipped later.
	/// </summary>
	Dictionary<int, bool> unitHittedIds;
	bool hitObstacle;
	
	/// <summary>
	/// 0 means not computed yet; CollideLayerMask fills it on first read.
	/// </summary>
	static int collideLayerMask = 0;

	// interface is not showed in Inspector, so I use a reference-to-class-instance 
	// replace Init class.
	public IAttacker SourceAttacker 
	{
		get{
			return sourceAttacker;
		}	
	}
	public SkillInfo SourceSkillInfo 
	{
		get{
			return sourceSkillInfo;
		}	
	}
	public SkillEvent BulletEvent 
	{
		get{
			return bulletEvent;
		}	
	}
	
	public static int CollideLayerMask 
	{
		get{
			if (collideLayerMask == 0){
				int thisLayer = LayerMask.NameToLayer("NpcBullets");
				// Starts with all 32 bits set and clears each layer NpcBullets ignores; e.g.
				// ignoring only layer 8 clears bit 256 and gives -257.
				collideLayerMask = -1;
				for (int i = 0; i < 32; i++)
				{
					if (Physics.GetIgnoreLayerCollision(thisLayer, i))
					{
						collideLayerMask &= ~(1 << i);
					}
				}
			}
			return collideLayerMask;
		}
	}

	public void init(IAttacker srcUnit, SkillInfo srcSkillInfo, SkillEvent srcBulletEvent, 
		UnitBattleAttrib battleAttrib, Vector3 overrideLocalVelocity)
	{
		// A zero override keeps the prefab's initLocalVelocity; a nonzero one overwrites the
		// field, which is why InstantiateFromCache copies it back from the prefab.
		if (overrideLocalVelocity != Vector3.zero)
		{
			initLocalVelocity = overrideLocalVelocity;
		}
		
		sourceAttacker = srcUnit;
		// Without a source unit the bullet uses side id 2 for its target checks.
		sourceSideId = (srcUnit != null)? srcUnit.SideId: 2;
		sourceSkillInfo = srcSkillInfo;
		bulletEvent = srcBulletEvent;
		attackerBattleAttrib = battleAttrib;
		
		rigidbody.AddRelativeForce(initLocalVelocity, ForceMode.VelocityChange);
		enabled = false; // one update tick delay for OnTriggerEnter
		Invoke("onLifeEnd", lifeTime);
	}
	
	/// <summary>
	/// Applies the event even when nothing was hit, so area events still go off where the bullet
	/// ends, then explodes and pools or destroys it.
	/// </summary>
	void onLifeEnd(){
		onUnitCollidedCollected();
		playExplodeParticle();
		DestroyToCache(this);
	}
	
	void DestroyBeforeLifeEnd(){
		// Cancelled so the pending timer cannot fire later on this instance once it is pooled and
		// reused.
		CancelInvoke("onLifeEnd");
		DestroyToCache(this);
	}
	
	#region collide
	/// <summary>
	/// A pooled bullet destroyed by other means removes itself from its pool list, so the list
	/// holds no destroyed entries.
	/// </summary>
	void OnDestroy(){
		if (inCache){
			bulletCache[cacheKey].Remove(this);
			inCache = false;
		}
	}
	
	void unitCollidedAdd(IAttacked target, bool hitByExplode){
		if (unitCollided == null){
			unitCollided = new Dictionary<IAttacked, bool>();
		}		
		unitCollided.Add(target, hitByExplode);
	}
	bool unitCollidedEmpty(){
		return unitCollided == null || unitCollided.Count == 0;
	}
	bool unitCollidedContains(IAttacked target){
		if (unitCollided == null){
			return false;
		} else {
			return unitCollided.ContainsKey(target);
		}
	}
	
	void unitHittedIdsAdd(int unitInstanceId){
		if (unitHittedIds == null){
			unitHittedIds = new Dictionary<int, bool>();
		}		
		unitHittedIds.Add(unitInstanceId, true);
	}
	void unitHittedIdsAddReject(int unitInstanceId){
		if (unitHittedIds == null){
			unitHittedIds = new Dictionary<int, bool>();
		}		
		// false marks a rejected unit, so onHit and searchAllTargetInArea never check it again.
		unitHittedIds.Add(unitInstanceId, false);
	}
	bool unitHittedIdsEmpty(){
		return unitHittedIds == null || unitHittedIds.Count == 0;
	}
	bool unitHittedIdsContains(int unitInstanceId){
		if (unitHittedIds == null){
			return false;
		} else {
			return unitHittedIds.ContainsKey(unitInstanceId);
		}
	}
	
	void OnTriggerEnter(Collider other){
		onHit(other);
	}

	void OnCollisionEnter(Collision collisionInfo){
		onHit(collisionInfo.collider);
	}
	
	void onHit(Collider other){
		IAttacked otherAtk = IAttackedStatic.getIAttacked(other); 
		if (otherAtk != null){			
			// Ignores units whose dead state differs from what the skill targets, units already
			// hit or rejected, and units already collected this step.
			if (otherAtk.UnitAttribComponent.IsDead != sourceSkillInfo.targetDead || unitHittedIdsContains(otherAtk.GetInstanceID())
				|| unitCollidedContains(otherAtk))
			{
				return;
			}
			if (!otherAtk.isTargetType(sourceAttacker, sourceSideId, sourceSkillInfo.targetMask))
			{
				unitHittedIdsAddReject(otherAtk.GetInstanceID());
				return;
			}
			// Collected here and handled in FixedUpdate, so several contacts in the same physics
			// step reach the event together.
			unitCollidedAdd(otherAtk, false);
			enabled = true; //make this FixedUpdate to excute
		} else if (other.isTrigger == false) {
			// Only solid colliders that are not attackable units count as obstacles; other
			// triggers are ignored.
			hitObstacle = true;
			enabled = true; //make this FixedUpdate to excute
		}
	}
	#endregion collide
	
	void FixedUpdate(){
		// Disabling first makes this run once per batch of contacts; onHit enables it again on the
		// next contact.
		enabled = false;
		if (!unitCollidedEmpty() || hitObstacle)
		{
			onUnitCollidedCollected();
			// Stops at the first unit unless penetrateUnit, and at the first obstacle unless
			// penetrateObstacle. Single heal, buff and clean events clear penetrateUnit, and area
			// searches add units to unitCollided, so both can make this true.
			if ((!unitCollidedEmpty() && !penetrateUnit) || (hitObstacle && !penetrateObstacle)){
				playExplodeParticle();
				DestroyBeforeLifeEnd();
			}
			else {
				if (!unitCollidedEmpty())
				{
					//mark all hitted as hitted
					foreach (IAttacked i in unitCollided.Keys)
					{
						// Moving the units into unitHittedIds makes later contacts and searches
						// skip them, so a penetrating bullet affects each unit once.
						unitHittedIdsAdd(i.GetInstanceID());
					}
					//then clear
					unitCollided.Clear();
				}
			}
		}
	}
	
	/// <summary>
	/// Single events affect one collected unit; multiple events affect every collected unit and
	/// then each new unit found by searchAllTargetInArea around the bullet. Nothing happens when
	/// bulletEvent is null.
	/// </summary>
	void onUnitCollidedCollected(){
		if (bulletEvent != null)
		{
			switch (bulletEvent.skillEventType)
			{
				case SkillEventEnum.DAMAGE_SINGLE:
					if (!unitCollidedEmpty()){
						damageTarget(searchSingleTargetInLine(unitCollided.Keys), false);
					}
					break;
				case SkillEventEnum.DAMAGE_MULTIPLE:
					if (unitCollided != null)
					{
						foreach (IAttacked i in unitCollided.Keys)
						{
							damageTarget(i, false);
						}
					}
					foreach (IAttacked i in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask))
					{
						// Adding each found unit before the iterator checks the next collider
						// keeps a unit with several colliders from being handled twice.
						unitCollidedAdd(i, true);
						damageTarget(i, true);
					}
					break;
				case SkillEventEnum.HEAL_SINGLE:
					if (!unitCollidedEmpty()){
						searchSingleTargetInLine(unitCollided.Keys).receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
						penetrateUnit = false;
					}
					break;
				case SkillEventEnum.HEAL_MULTIPLE:
					if (unitCollided != null)
					{
						foreach (IAttacked i in unitCollided.Keys)
						{
							i.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
						}
					}
					foreach (IAttacked i in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask))
					{
						unitCollidedAdd(i, true);
						i.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);
					}
					break;
				case SkillEventEnum.BUFF_SINGLE:
					if (!unitCollidedEmpty()){
						searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
						penetrateUnit = false;
					}
					break;
				case SkillEventEnum.BUFF_MULTIPLE:
					if (unitCollided != null)
					{
						foreach (IAttacked i in unitCollided.Keys)
						{
							i.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
						}
					}
					foreach (IAttacked i in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask))
					{
						unitCollidedAdd(i, true);
						i.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
					}
					break;
				case SkillEventEnum.CLEAN_BUFF_SINGLE:
					if (!unitCollidedEmpty()){
						searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true);
						penetrateUnit = false;
					}
					break;
				case SkillEventEnum.CLEAN_BUFF_MULTIPLE:
					if (unitCollided != null)
					{
						foreach (IAttacked i in unitCollided.Keys)
						{
							i.UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true);
						}
					}
					foreach (IAttacked i in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask))
					{
						unitCollidedAdd(i, true);
						i.UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true);
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Returns the only candidate directly; otherwise picks the one whose bounds are nearest a
	/// point one unit behind the bullet along its horizontal travel direction.
	/// </summary>
	public IAttacked searchSingleTargetInLine(Dictionary<IAttacked, bool>.KeyCollection candidateUnits){
		if (candidateUnits.Count == 1){
			foreach (IAttacked i in candidateUnits)
			{
				return i;
			}
		}
		
		Vector3 dir = rigidbody.velocity;
		dir.y = 0;
		if (dir.sqrMagnitude <= 1E-6f)
		{
			// With almost no horizontal velocity the direction comes from yaw: yaw 90 gives (1, 0,
			// 0), yaw 0 gives (0, 0, 1).
			dir.x = Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad);
			dir.z = Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad);
		}
		else
		{
			dir = Vector3.Normalize(dir);
		}
		
		Vector3 searchPos = transform.position - dir;
		
		IAttacked rlt = null;
		float minDist = float.MaxValue;
		foreach (IAttacked i in candidateUnits)
		{
			Vector3 target = i.ClosestPointOnBounds(searchPos);
			float dist = Vector3.Distance(target, searchPos);
			if (rlt == null || dist < minDist)
			{
				rlt = i;
				minDist = dist;
			}
		}
		return rlt;
	}
	
	public IEnumerable<IAttacked> searchAllTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, SkillTargetEnum targetType){
		
		Vector3 bulletPos = transform.position;
		Vector3 searchCenter = bulletPos;
		// The sphere must hold both the box size and the z value of searchEAngles; e.g. dimension
		// (3, 0, 4) and z 2 give radius 5.
		float searchSphereRadius = Mathf.Max(searchEAngles.z, searchDimension.magnitude);;
		
		// Inverse of the bullet's position and yaw-only rotation, turning a target's world
		// position into an offset relative to the bullet for inUnitSearchArea.
		Matrix4x4 toDeltaMatrix = Matrix4x4.TRS(bulletPos, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;

		// As an iterator this filtering runs while the caller loops, so it sees units the caller
		// has added to unitCollided meanwhile.
		foreach (Collider foundCol in Physics.OverlapSphere(searchCenter, searchSphereRadius, IAttackedStatic.allAttackedLayerMask)){
			if (!foundCol.enabled)
			{
				continue;
			}
			IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
			if (foundTarget == null)
			{
				continue;
			}
			if (foundTarget.UnitAttribComponent.IsDead || unitHittedIdsContains(foundTarget.GetInstanceID()) ||
				unitCollidedContains(foundTarget))
			{
				continue;
			}
			if (!foundTarget.isTargetType(sourceAttacker, sourceSideId, targetType))
			{
				// Wrong-type units are recorded as rejected, so later searches and contacts skip
				// them.
				this.unitHittedIdsAddReject(foundTarget.GetInstanceID());
				continue;
			}
			if (foundTarget.inUnitSearchArea(transform, toDeltaMatrix.MultiplyPoint3x4(foundTarget.transform.position), 0f, 0f, searchDimension, searchEAngles)){
				yield return foundTarget;
			}
		}
	}
	
	public void damageTarget(IAttacked target, bool hitByExplode){
		
		if (!target.canSufferDamage(sourceAttacker, sourceSideId))
		{
			//already dead
			return;	
		}
		
		// execBeforeHitEvent returning true may leave the target unable to take damage, so the
		// check is repeated before any buff or damage.
		if (target.execBeforeHitEvent(sourceAttacker) && !target.canSufferDamage(sourceAttacker, sourceSideId)){
			return;
		}
		
		if (bulletEvent.paraBuffInfo != null)
		{
			//buff before damage calculation
			target.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
		}
		
		// Uses the attackerBattleAttrib given to init, so the source's values at firing time apply
		// even if they changed since.
		DamageResult damageRlt = target.UnitAttribComponent.sufferAttackDamage(sourceAttacker, bulletEvent.paraDamageType, attackerBattleAttrib, 
			bulletEvent.para1, bulletEvent.para2, bulletEvent.para3);
		if ((damageRlt & DamageResult.HIT) != 0)
		{
			//attacker is not notified, so onMakeDamage is called here
			AttackHitData hitData = ((damageRlt & DamageResult.KILL) == 0) && (bulletEvent.attackHitInfo != null)
				? bulletEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef): null;
			target.onSufferDamage(sourceAttacker, damageRlt, hitData);
			if (bulletEvent.paraVelocity != Vector3.zero)
			{
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * bulletEvent.paraVelocity);
			}
			if (bulletEvent.paraPrefab != null)
			{
				Vector3 closestPoint = target.ClosestPointOnBounds(transform.position);
				Instantiate(bulletEvent.paraPrefab, closestPoint, 
					Vector3B.EulerYQuaternion(Vector3B.EulerY(transform.position, target.transform.position, transform.eulerAngles.y, 1e-05f)));
			}
			if (sourceAttacker != null)
			{
				// Only the low 24 bits of the result flags are passed to the attacker.
				sourceAttacker.onMakeDamage(target, (((int)damageRlt) & 0x00ffffff));
			}
		}
		if ((damageRlt & DamageResult.KILL) != 0)
		{
			if (sourceAttacker != null)
			{
				sourceAttacker.onKill(target);
			}
		}
	}
	
	public void playExplodeParticle(){
		if (explodeParticlePrefab != null)
		{
			Instantiate(explodeParticlePrefab, transform.position, transform.rotation);
		}
	}
	
	#region cache
	public int cacheSize;
	
	/// <summary>
	/// The base prefab this instance is pooled under; InstantiateFromCache sets it on every bullet
	/// it returns.
	/// </summary>
	Bullet cacheKey;
	//true after created and called DestroyToCache 
	bool inCache = false;
	
	/// <summary>
	/// Runs shortly after reuse to give each trail back the time of the matching trail on the key
	/// prefab, found by its child path.
	/// </summary>
	void restoreTrailTime(){
		if (cacheKey == null)
		{
			return;
		}
		foreach (TrailRenderer i in GetComponentsInChildren<TrailRenderer>()){
			string path = trailPath(i.transform);
			Transform prefab = (path == null) ? cacheKey.transform : cacheKey.transform.Find(path);
			if (prefab != null)
			{
				TrailRenderer prefabTrail = prefab.GetComponent<TrailRenderer>();
				if (prefabTrail != null)
				{
					i.time = prefabTrail.time;
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the path from this bullet down to t, e.g. "Fx/Trail" for a trail on child Trail under
	/// Fx; null when t is the bullet itself.
	/// </summary>
	string trailPath(Transform t){
		string path = null;
		while (t != null && t != transform){
			path = (path == null) ? t.name : t.name + "/" + path;
			t = t.parent;
		}
		return path;
	}
	
	/// <summary>
	/// Pooled inactive instances per base prefab; null while pooling is off, and then
	/// DestroyToCache destroys every bullet.
	/// </summary>
	static Dictionary<Bullet, List<Bullet>> bulletCache;
	public static void CacheEnable(){
		if (bulletCache == null)
		{
			bulletCache = new Dictionary<Bullet, List<Bullet>>();	
		}
	}
	
	public static void CacheDisable(){
		ClearCache();
		bulletCache = null;
	}
	
	public static Bullet InstantiateFromCache(Bullet bulletPrefab, Vector3 initPos, Quaternion initRot){
		
		//adjust to base bullet key
		Bullet cacheKey = bulletPrefab;
		// Follows cacheKey links so passing a bullet instance as the prefab still finds the base
		// prefab's pool.
		while (cacheKey.cacheKey != null){
			cacheKey = cacheKey.cacheKey;	
		}
		
		Bullet rlt;
		List<Bullet> cache;
		if (bulletCache != null && bulletCache.TryGetValue(cacheKey, out cache) && cache.Count > 0){
			//sortest list in c#
			rlt = cache[cache.Count - 1];
			cache.RemoveAt(cache.Count - 1);
			rlt.inCache = false;
			rlt.gameObject.SetActiveRecursively(true);
			rlt.gameObject.hideFlags = HideFlags.None;
			rlt.transform.position = initPos;
			rlt.transform.rotation = initRot;
			//there may be a flaw,
			//if an instance is created by Bullet.DestroyToCache, and record it's layer as Layer1,
			//then gonna destroy and create from orginal prefab which has a Layer2,
			//finally inst is using Layer1 unexpectly
			rlt.gameObject.layer = bulletPrefab.gameObject.layer;
			//old rigidbody velocity is not effect when not yet update,
			//should reset excplicitly.
			rlt.rigidbody.velocity = Vector3.zero;
			rlt.rigidbody.angularVelocity = Vector3.zero;
			
			bool hasTrail = false;
			foreach (TrailRenderer i in rlt.GetComponentsInChildren<TrailRenderer>()){
				// Zeroing trail time keeps trails from drawing a streak from the old position;
				// restoreTrailTime puts it back after 0.07 s.
				i.time = 0;
				hasTrail = true;
			}
			if (hasTrail)
			{
				rlt.Invoke("restoreTrailTime", 0.07f);
			}
			
			// These fields may have changed on the pooled instance, e.g. by init's velocity
			// override or a single event clearing penetrateUnit, so they are reset from the prefab
			// passed in.
			rlt.initLocalVelocity = bulletPrefab.initLocalVelocity;
			rlt.lifeTime = bulletPrefab.lifeTime;
			rlt.penetrateUnit = bulletPrefab.penetrateUnit;
			rlt.penetrateObstacle = bulletPrefab.penetrateObstacle;
		} else {
			rlt = Instantiate(bulletPrefab, initPos, initRot) as Bullet;
		}
		// Every returned bullet, new or reused, records the base prefab so DestroyToCache can pool
		// it.
		rlt.cacheKey = cacheKey;
		
		return rlt;
	}
	
	public static void DestroyToCache(Bullet bulletInstance){
		
		if (bulletInstance.cacheKey == null && !bulletInstance.gameObject.active)
		{
			return;
		}
		
		// Destroyed instead of pooled when it has no key, its prefab's cacheSize is zero or less,
		// or pooling is off.
		if (bulletInstance.cacheKey == null || bulletInstance.cacheKey.cacheSize <= 0
			|| bulletCache == null)
		{
			Destroy(bulletInstance.gameObject); 
			return;
		}
		
		Bullet cacheKey = bulletInstance.cacheKey;
		List<Bullet> cache;
		if (!bulletCache.TryGetValue(cacheKey, out cache))
		{
			cache = new List<Bullet>(cacheKey.cacheSize);
			bulletCache.Add(bulletInstance.cacheKey, cache);
		}
		// A full pool destroys the extra bullet, so each list stays within cacheSize.
		if (cache.Count >= cacheKey.cacheSize)
		{
			Destroy(bulletInstance.gameObject); 
			return;
		}
		
		// References and hit records are cleared so a pooled bullet keeps nothing from its last
		// shot.
		bulletInstance.sourceAttacker = null;
		bulletInstance.sourceSkillInfo = null;
		bulletInstance.bulletEvent = null;
		bulletInstance.attackerBattleAttrib = null;
		
		if (bulletInstance.unitCollided != null) bulletInstance.unitCollided.Clear();
		if (bulletInstance.unitHittedIds != null) bulletInstance.unitHittedIds.Clear();
		bulletInstance.hitObstacle = false;
		
		bulletInstance.gameObject.SetActiveRecursively(false);
		bulletInstance.gameObject.hideFlags = HideFlags.HideInHierarchy;
		
		//if parent is not reset, bullet instance is CoF as child
		bulletInstance.transform.parent = null;
		// Restores the prefab's enabled state, since init and FixedUpdate leave the component
		// disabled.
		bulletInstance.enabled = cacheKey.enabled;
		
		cache.Add(bulletInstance);
		bulletInstance.inCache = true;
	}
	
	public static void ClearCache(){
		if (bulletCache == null)
		{
			return;	
		}
		
		foreach (List<Bullet> cache in bulletCache.Values)
		{
			foreach (Bullet inst in cache)
			{
				// inCache is cleared before Destroy so OnDestroy does not look up the pool after
				// bulletCache.Clear below.
				inst.inCache = false;
				Destroy(inst.gameObject);
			}
			cache.Clear();
		}
		bulletCache.Clear();
	}
	#endregion cache
}
