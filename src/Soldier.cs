/*
 * Drives one soldier of a SoldierGroup and shows it in one of two ways: as flipbook billboards
 * (left and right, each fed by a SoldierFrameset), or as a loaded 3D animated model with a melee
 * weapon and equipment attachments. The call order is init, which sets the group whose versusMain
 * supplies the clock, then the loadRes coroutine, then onLoadResStateFinish to build the model,
 * then startAnim or restart, then update each tick. startAnim uses the billboards when any frame
 * material exists for the state, and otherwise falls back to the model's clip. Resources taken in
 * loadRes are released once, through gatherFreeRes or on destroy, guarded by loadResFlag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("versus/Soldier")]
public class Soldier : MonoBehaviour {
	public CharAttrib charAttrib;
	public MeshRenderer leftBillboard;
	public MeshRenderer rightBillboard;
	SoldierFrameset leftSoldierFrameSet;
	SoldierFrameset rightSoldierFrameSet;
	SoldierGroup soldierGroup;

	int row;
	int soldierInRow;
	
	public enum AnimEnum {
		NONE,
		IDLE,
		DIE,
		WALK,
		ATTACK,
		HITTED,
		GROUP_REFILL,
	};
	AnimEnum curAnim;
	/// <summary>
	/// Clock value of versusMain at the last startAnim or update; update adds the gap since then to
	/// lastAnimTime.
	/// </summary>
	float lastAnimSimTime;
	/// <summary>
	/// Time elapsed in the current state, accumulated in update and reset to 0 by startAnim.
	/// </summary>
	float lastAnimTime;
	string curActionAnimationName;
	/// <summary>
	/// When true, the next model clip starts with Play instead of CrossFade; set after the model is
	/// built and whenever billboards have hidden the model.
	/// </summary>
	bool forceAcceptActionAfterDisable;
	
	bool faceReverse;
	
	
	/// <summary>
	/// True only while this soldier holds a load on charInfo's resources; it is cleared before
	/// release so the resources are freed once.
	/// </summary>
	bool loadResFlag;
	Animation targetAnimationComponent;
	Renderer[] modelRenderers;
	public AbstractWeaponOnHand meleeWeapon;
	WeaponOnHandCategory meleeWeaponMotion;
	/// <summary>
	/// One entry per equipment slot; changeEquipmentAttachment keeps each instance here so the next
	/// call for that slot can destroy it.
	/// </summary>
	Transform[] equipmentAttachment=new Transform[CharAttrib.EQUIP_SLOT_COUNT];
	public InvItemEnhanceEffectData[] equipEnhanceEffectData;
	
	/// <summary>
	/// Scale that mirrors an object along x and keeps y and z.
	/// </summary>
	public static Vector3 NEGX=new Vector3(-1,1,1);

	public bool active{
		get{return gameObject.active;}
		set{gameObject.SetActiveRecursively(value);}
	}

	public Vector3 localPosition{
		get{return transform.localPosition;}
		set{transform.localPosition=value;}
	}
	
	public AnimEnum CurAnim {
		get { return curAnim; }
	}
	
	/// <summary>
	/// Requires init to have set soldierGroup; startAnim always reads the clock through here, and
	/// update does whenever the group has a VersusMain.
	/// </summary>
	protected VersusMain versusMain
	{
		get{ return soldierGroup.versusMain; }
	}
	
	Rect arrowBackEffectRect{
		get{return VersusMain.arrowBackEffectRect;}
	}
	
	///////////////////////////////////////////////////////////////////////////
	public Vector3 position {
		get{ return transform.position;}
	}
	public int Row {
		get {
			return row;
		}
		set {
			row = value;
		}
	}

	public int SoldierInRow {
		get {
			return soldierInRow;
		}
		set {
			soldierInRow = value;
		}
	}
	
	public bool FaceReverse{
		get{return faceReverse;}
		set{faceReverse=value;}
	}
	
	public CharInfo getCharInfo()
	{
		return charAttrib!=null ? charAttrib.charInfo :null;
	}
	
	///////////////////////////////////////////////////////////////////////////

	public static Soldier CreateInstance(Soldier soldierPrefab){
		return GameObject.Instantiate(soldierPrefab) as Soldier;
	}
	
	
	void Awake(){
		// Keeps existing entries and ensures exactly EQUIP_SLOT_COUNT slots;
		// equipEnhanceEffectData is replaced with a fresh array of that size.
		Array.Resize<Transform>(ref equipmentAttachment,CharAttrib.EQUIP_SLOT_COUNT);
		equipEnhanceEffectData=new InvItemEnhanceEffectData[CharAttrib.EQUIP_SLOT_COUNT];
	}
	
	void OnDestroy(){
		if(loadResFlag){
			loadResFlag=false;
			charAttrib.charInfo.freeRes();
		}
	}

	public void init(SoldierGroup soldierGroup,SoldierFrameset leftFrameSet, SoldierFrameset rightFrameSet,
		bool soldierOnRight,int soliderIndex)
	{
		this.soldierGroup = soldierGroup;
		this.leftSoldierFrameSet = leftFrameSet;
		this.rightSoldierFrameSet = rightFrameSet;
		this.faceReverse = false;
		

		transform.parent = soldierGroup.transform;
	}

	public void restart(){
		startAnim(AnimEnum.IDLE);
	}

	///////////////////////////////////////////////////////////////////////////
	public IEnumerator loadRes(){
		if(!loadResFlag){
			if(charAttrib.charInfo.isLoadResInProgress()){
				Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but in progress",charAttrib.charInfo.name));
				yield break;
			}else if(!charAttrib.charInfo.isLoadResFinish()){
				IEnumerator charAttribEnumtor=charAttrib.charInfo.loadRes();
				while(charAttribEnumtor.MoveNext()){
					yield return charAttribEnumtor.Current;
				}
			}else if(charAttrib.charInfo.isLoadResSuccess()){
				charAttrib.charInfo.addLoadResRefCount();
			}
			if(!charAttrib.charInfo.isLoadResSuccess()){
				Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but failed",charAttrib.charInfo.name));
				yield break;
			}
			loadResFlag=true;
		}
	}
	
	/// <summary>
	/// Builds the 3D model after loadRes. It instantiates the model prefab under this transform at
	/// its pose, marks the walk clip as looping, equips the character's default weapon if there is
	/// one, and caches the model's renderers for startAnim to toggle.
	/// </summary>
	public void onLoadResStateFinish(){
		if(!loadResFlag)
			return;
		
		targetAnimationComponent=Instantiate(charAttrib.charInfo.modelPrefabRef.getResLoaded(),
			transform.position,transform.rotation) as Animation;
		targetAnimationComponent.transform.parent=transform;
		
		targetAnimationComponent[ActionEnumInfo.table[(int)ActionEnum.GENERAL_WALK].animationName].wrapMode=WrapMode.Loop;
		AbstractWeaponOnHand defaultWeaponOnHand;
		Transform defaultWeaponAttachEquipment=null;
		defaultWeaponOnHand=getCharInfo().defaultWeaponPrefab;
		if(defaultWeaponOnHand != null){
			changeMeleeWeapon(defaultWeaponOnHand,defaultWeaponAttachEquipment);
		}
		targetAnimationComponent[ActionEnumInfo.table[(int)ActionEnum.GENERAL_WALK].animationName].wrapMode=WrapMode.Loop;
		// A freshly built model has no running clip, so the first startAnim plays instead of
		// blending.
		forceAcceptActionAfterDisable=true;
		
		modelRenderers=targetAnimationComponent.gameObject.GetComponentsInChildren<Renderer>();
	}

	/// <summary>
	/// The old weapon has its trail turned off and is destroyed first. The motion set for the new
	/// weapon type is then looked up, so getAnimName picks matching idle and attack clips.
	/// </summary>
	public void changeMeleeWeapon(AbstractWeaponOnHand weaponModelPrefab,Transform attachModelPrefab=null){
		if(meleeWeapon!=null){
			meleeWeapon.trailOff(0);
			GameObject.Destroy(meleeWeapon.gameObject);
			meleeWeapon=null;
		}
		meleeWeaponMotion=getCharInfo().findWeaponOnHandCategory(weaponModelPrefab.weaponType);
		meleeWeapon=GameObject.Instantiate(weaponModelPrefab) as AbstractWeaponOnHand;
		meleeWeapon.equip(transform,attachModelPrefab,0,null,null);
	}
	/// <summary>
	/// The slot is emptied first, so a null prefab just removes the attachment. A new one is
	/// parented to the bone named attachBoneName under the root bone and copies the prefab's local
	/// position, rotation and scale relative to that bone. If the root or the bone is not found,
	/// the slot stays empty.
	/// </summary>
	public void changeEquipmentAttachment(int equipSlot,Transform attachModelPrefab,string attachBoneName){
		if(equipmentAttachment[equipSlot]!=null){
			GameObject.Destroy(equipmentAttachment[equipSlot].gameObject);
			equipmentAttachment[equipSlot]=null;
		}
		if(attachModelPrefab!=null){
			Transform rootBone=Unit.FindRootBone(transform);
			if(rootBone!=null){
				Transform destBone=Unit.FindTransformRecursive(rootBone,attachBoneName);
				if(destBone!=null){
					Transform equipment=GameObject.Instantiate(attachModelPrefab) as Transform;
					equipmentAttachment[equipSlot]=equipment;
					equipment.parent=destBone;
					equipment.localPosition=attachModelPrefab.localPosition;
					equipment.localRotation=attachModelPrefab.localRotation;
					equipment.localScale=attachModelPrefab.localScale;
				}
			}
		}
	}
	
	/// <summary>
	/// Hands charInfo to the caller to release instead of freeing it here; clearing the flag first
	/// keeps OnDestroy from freeing it again. Yields nothing when no load is held.
	/// </summary>
	public IEnumerable<IStoreAssetPath> gatherFreeRes(){
		if(loadResFlag){
			loadResFlag=false;
			yield return charAttrib.charInfo;
		}
	}
	///////////////////////////////////////////////////////////////////////////
	
	public void update() {
		float dt;
		if(versusMain!=null){
			// Elapsed time in the state is the previous total plus the clock advance since the
			// last call; without a group clock it stays put.
			dt=lastAnimTime+versusMain.time-lastAnimSimTime;
		}else{
			dt=lastAnimTime;
		}
		
		SoldierFrameset.Anim anim;
		int nframes;
		if ((anim=getLeftFrameset(curAnim)) != null) {
			if (leftBillboard != null
			    && (nframes=anim.frameMaterials.Length) > 0) {
				// Example: ATTACK lasts 0.5, so with 4 frames and dt 0.3, t clamps to 0.6 and
				// floor(2.4) picks frame 2. IDLE at dt 1.3 wraps to 0.3 and picks frame 1. The
				// outer clamp keeps t 1.0 from indexing frame 4.
				float t=dt/getAnimDuration(curAnim);
				if(getAnimLooped(curAnim)){
					t=Mathf.Repeat(t,1.0f);
				}else{
					t=Mathf.Clamp(t,0.0f,1.0f);
				}
				leftBillboard.sharedMaterial = anim.frameMaterials[Mathf.Clamp(
					Mathf.FloorToInt(t*nframes),0,nframes-1)];
			}
		}
		if ((anim=getRightFrameset(curAnim)) != null) {
			if (rightBillboard != null
			    && (nframes=anim.frameMaterials.Length) > 0) {
				// Same frame choice as the left billboard, using the right frameset.
				float t=dt/getAnimDuration(curAnim);
				if(getAnimLooped(curAnim)){
					t=Mathf.Repeat(t,1.0f);
				}else{
					t=Mathf.Clamp(t,0.0f,1.0f);
				}
				rightBillboard.sharedMaterial = anim.frameMaterials[Mathf.Clamp(
					Mathf.FloorToInt(t*nframes),0,nframes-1)];
			}
		}
		
		if(versusMain!=null){
			lastAnimSimTime=versusMain.time;
		}
		lastAnimTime=dt;
	}


	/// <summary>
	/// Resets the state clock and shows frame 0 on each billboard whose frameset has frames for
	/// this state. Both billboards are enabled only if at least one got a material, and the model
	/// and its renderers are then disabled. Otherwise the model takes over and plays the clip from
	/// getAnimName.
	/// </summary>
	public void startAnim(AnimEnum animEnum){
		curAnim=animEnum;
		lastAnimSimTime=versusMain.time;
		lastAnimTime=0;
		bool materialSet=false;
		SoldierFrameset.Anim anim;
		if(leftSoldierFrameSet!=null && leftBillboard!=null){
			if((anim=getLeftFrameset(curAnim))!=null
			   && anim.frameMaterials.Length>0){
				materialSet=true;
				leftBillboard.sharedMaterial = anim.frameMaterials[0];
			}
		}
		if(rightSoldierFrameSet!=null && rightBillboard!=null){
			if((anim=getRightFrameset(curAnim))!=null
			   && anim.frameMaterials.Length>0){
				materialSet=true;
				rightBillboard.sharedMaterial = anim.frameMaterials[0];
			}
		}
		if(leftBillboard!=null)
			leftBillboard.enabled=materialSet;
		if(rightBillboard!=null)
			rightBillboard.enabled=materialSet;
		if(targetAnimationComponent!=null){
			curActionAnimationName=null;
			targetAnimationComponent.enabled=!materialSet;
			
			foreach(Renderer modelRenderer in modelRenderers){
				modelRenderer.enabled=!materialSet;
			}
			if(!materialSet){
				curActionAnimationName=getAnimName();
				// A clip that is already playing is stopped and played again so it restarts. Other
				// clips blend in over 0.1, unless the model was just built or shown again.
				if(targetAnimationComponent.IsPlaying(curActionAnimationName)){
					targetAnimationComponent.Stop(curActionAnimationName);
					targetAnimationComponent.Play(curActionAnimationName);
				}else{
					if(forceAcceptActionAfterDisable){
						targetAnimationComponent.Play(curActionAnimationName);
					}else{
						targetAnimationComponent.CrossFade(curActionAnimationName ,0.1f);
					}
				}
				forceAcceptActionAfterDisable=false;
			}else{
				forceAcceptActionAfterDisable=true;
			}
		}
	}
	
	/// <summary>
	/// NONE and GROUP_REFILL have no frames here, so startAnim shows the 3D model for them.
	/// </summary>
	protected SoldierFrameset.Anim getLeftFrameset(AnimEnum animEnum) {
		if (leftSoldierFrameSet == null)
			return null;
		switch (animEnum) {
		case AnimEnum.IDLE:		return leftSoldierFrameSet.idleAnim;
		case AnimEnum.DIE:		return leftSoldierFrameSet.dieAnim;
		case AnimEnum.WALK:		return leftSoldierFrameSet.walkAnim;
		case AnimEnum.ATTACK:	return leftSoldierFrameSet.attackAnim;
		case AnimEnum.HITTED:	return leftSoldierFrameSet.hittedAnim;
		default: return null;
		}
	}
	
	protected SoldierFrameset.Anim getRightFrameset(AnimEnum animEnum) {
		if (rightSoldierFrameSet == null)
			return null;
		switch (animEnum) {
		case AnimEnum.IDLE:		return rightSoldierFrameSet.idleAnim;
		case AnimEnum.DIE:		return rightSoldierFrameSet.dieAnim;
		case AnimEnum.WALK:		return rightSoldierFrameSet.walkAnim;
		case AnimEnum.ATTACK:	return rightSoldierFrameSet.attackAnim;
		case AnimEnum.HITTED:	return rightSoldierFrameSet.hittedAnim;
		default: return null;
		}
	}

	/// <summary>
	/// Unlisted states use 1.0.
	/// </summary>
	protected static float getAnimDuration(AnimEnum animEnum) {
		switch (animEnum) {
		case AnimEnum.IDLE:		return SoldierFrameset.idleAnimTime;
		case AnimEnum.DIE:		return SoldierFrameset.dieAnimTime;
		case AnimEnum.WALK:		return SoldierFrameset.walkAnimTime;
		case AnimEnum.ATTACK:	return SoldierFrameset.attackAnimTime;
		case AnimEnum.HITTED:	return SoldierFrameset.hittedAnimTime;
		default: return 1.0f;
		}
	}

	/// <summary>
	/// Only idle and walk wrap; other states hold on their last frame.
	/// </summary>
	protected bool getAnimLooped(AnimEnum animEnum) {
		switch (animEnum) {
		case AnimEnum.IDLE:		return true;
		case AnimEnum.WALK:		return true;
		default: return false;
		}
	}

	/// <summary>
	/// Idle and attack clips come from the current weapon's motion set, which changeMeleeWeapon
	/// fills in. NONE and GROUP_REFILL fall back to a fixed clip name.
	/// </summary>
	protected string getAnimName(){
		switch (curAnim) {
		case AnimEnum.IDLE:		return meleeWeaponMotion.idleAnimName;
		case AnimEnum.DIE:		return "die";
		case AnimEnum.WALK:		return "run";
		case AnimEnum.ATTACK:	return meleeWeaponMotion.normalAttackSeq[0].animationName;
		case AnimEnum.HITTED:	return "hitted";
		default: return "Take 001";
		}
	}


}
