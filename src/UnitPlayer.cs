/*
 * Turns joystick and button input into actions for the player's unit. Update converts the stick
 * into a camera-relative world velocity. When the unit accepts actions, it picks one pending
 * action by a fixed priority: compound skill, skill, dash, normal attack, walk, then idle. When
 * only buffered actions are accepted, it queues a skill or the next combo attack, or drops a
 * queued attack when neither button is held. Attack directions come from an auto-aim target kept
 * in sync with its TargetByList, else from the stick or current facing. onStart fetches the
 * buttons and attack range that Update relies on.
 */
using UnityEngine;

[AddComponentMenu("unit/UnitPlayer")]
public class UnitPlayer : UnitControllerBase
{
	//双击瞬间移动
	const bool doubleClickDash = true;
	
	private enum StepKeyEnum
	{
		NONE = 0,
		UP = 1,
		DOWN = 2,
		LEFT = 3,
		RIGHT = 4,
	}	
	
	//双击判定参数
	const int stepSeqFrameCountTheshold = 6; //帧数
	const float stepSeqTimeTheshold = 0.25f; //时间(秒)
	
	const float STEP_DASH_INVINCIBLE_TIME = 0.3f;

	
	protected Transform cameraPivot;

	protected BattleMain battleMain;
	
	protected Joystick moveJoystick;
	protected GuiButton attackButton;
	protected GuiButton skillButton;
	protected GuiButton dashButton;
	protected GuiButton stepLeftButton;
	protected GuiButton stepRightButton;
	protected GuiButton stepUpButton;
	protected GuiButton stepDownButton;
	
	//normal attack attribute
	float normalAttackRange;
	bool isNormalAttackBullet;
	
	//target select
	bool isAutoAim;
	/// <summary>
	/// Whenever set, this controller is in the target's TargetByList; it is removed again before
	/// the target is replaced or cleared.
	/// </summary>
	IAttacked curTarget;
	
	//step dash
	StepKeyEnum prevStepKey = StepKeyEnum.NONE;
	int prevStepSeqFrameCount;
	float prevStepSeqTime;
	
	//command buffer input
	ActionEnum bufferedCommandEnum;
	SkillInfo bufferedCommandSkill;
	float bufferedCommandDir;
	int bufferedCommandPara;
	int bufferedCommandFrameCount;
	float bufferedCommandTime;
	
	
	//for start test
	private bool testStartDone;
	public WeaponOnHand startWeaponPrefab;
	public SkinnedMeshRenderer startBodyPrefab;
	
	public override void onStart()
	{
		battleMain = BattleMain.findInstance;
		
		GameObject camObj = GameObject.FindWithTag("MainCamera");
		if(camObj != null)
			cameraPivot = camObj.transform.root;
		
		
		if(battleMain != null)
		{
			moveJoystick = battleMain.moveJoystick;
			attackButton = battleMain.attackButton;
			skillButton = battleMain.skillButton;
			dashButton = battleMain.dashButton;
			stepLeftButton = battleMain.stepLeftButton;
			stepRightButton = battleMain.stepRightButton;
			stepUpButton = battleMain.stepUpButton;
			stepDownButton = battleMain.stepDownButton;
		}

		//caculate attack range
		CharInfo charInfo = unitComponent.unitAttribComponent.getCharInfo();
		float attackerRadius = charInfo.bodyRadius;
		float unusedAttackDelay;
		// Range is measured from the unit's centre: body radius plus weapon reach, so radius 0.5
		// and reach 2 give 2.5. The attack delay output is discarded.
		normalAttackRange = attackerRadius +  
			unitComponent.calcNormalAttackRange(out isNormalAttackBullet, out unusedAttackDelay);
		
		isAutoAim = true;
	}

	public void Update()
	{
		CharInfo charInfo = unitComponent.unitAttribComponent.getCharInfo();
		
		//技能判断
		bool hasNormalAttack = false;
		if(unitComponent.meleeWeaponMotion != null &&
			unitComponent.meleeWeaponMotion.normalAttackSeq.Length > 0)
			hasNormalAttack = true;
		
		// Only the first entry of skillAttacks drives the skill button.
		int skillIndex = 0;
		
		SkillInfo skillInfo = null;
		bool canUseSkill = false;
		// The skill is usable only when that entry exists, is non-null and canPaySkillCost accepts
		// it.
		if(charInfo != null && charInfo.skillAttacks.Length > skillIndex)
		{
			skillInfo = charInfo.skillAttacks[skillIndex];
			if(skillInfo != null && 
				unitComponent.canPaySkillCost(ActionEnum.SKILL_ATTACK, skillInfo, skillIndex))
			{
				canUseSkill = true;
			}
		}

		
		//计算移动分量
		float hAxis = moveJoystick != null ? moveJoystick.GetXAxis() : 0.0f; //水平
		float vAxis = moveJoystick != null ? moveJoystick.GetYAxis() : 0.0f; //垂直
		
		float stickSqLength = hAxis * hAxis + vAxis * vAxis;
		
		//角色移动方向(世界坐标下)
		Vector3 moveVelocity = Vector3.zero;
		
		//有按任何方向
		if(stickSqLength > 0)
		{
			//归一,并乘以与摇杆偏移量相关的系数,最后乘以速度
			float stickLength = Mathf.Sqrt(stickSqLength);
			// Full speed is reached at 80% stick deflection: length 0.4 gives half of
			// CurMoveSpeedW, and 0.8 or more gives all of it.
			float moveLength = Mathf.Min(stickLength * 1.25f, 1.0f) * unitComponent.CurMoveSpeedW;
			
			//世界坐标下的移动分量计算
			//计算cos(theta),sin(theta),theta是摄像机Y轴朝向(弧度)
			float rad = Camera.main.transform.eulerAngles.y * Mathf.Deg2Rad;
			float cosTheta = Mathf.Cos(rad);
			float sinTheta = Mathf.Sin(rad);
			//计算世界坐标下的角色偏移量分量
			moveVelocity.x = (hAxis * cosTheta + vAxis * sinTheta) * moveLength / stickLength;
			moveVelocity.z = (vAxis * cosTheta - hAxis * sinTheta) * moveLength / stickLength;
		}
		
		// Sent every frame, including a zero vector when the stick is centred.
		unitComponent.setMoveVelocity(moveVelocity); //传递消息到UnitBase,设置角色移动方向

		//动作响应(行为)
		if(unitComponent.isAcceptingAction())
		{
			//组合技能释放
			if(battleMain.buyCompoundSkillButton.GetButton() &&
				battleMain.canUseCompoundSkill(true))
			{
				battleMain.useCompoundSkill();
				// The compound skill passes skillAttacks.Length as its parameter, one past the
				// character's own skill indices.
				unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK, 
					battleMain.compoundSkillInfo, getAttackDir(hAxis, vAxis), charInfo.skillAttacks.Length);
			}
			else if(canUseSkill && //技能条件 && 按技能按键
				skillButton.GetButton())
			{
				battleMain.onSkillButton(charInfo.skillNameGraph);  
				
				//技能动作设置在此
				unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK, 
					skillInfo, getAttackDir(hAxis, vAxis), skillIndex);
			}
			//DashStep
			else if(dashButton.GetButtonDown()) //瞬移技能按下一次
			{
                // A blocked dash only shows a notice; while getTransformState is true, no dash is
                // queued at all.
                if (battleMain.dashLevelLimit())
                {
                    battleMain.dashLevelLimitNotice();
                }
                else
                {
                    //决定是否为骑马状态的区分点
                    if (!unitComponent.getTransformState())
                    {
                        //具体技能设置
                        unitComponent.setPendingAction(ActionEnum.DASH_STEP,
                            stepSkillInfo, getDashDir(hAxis, vAxis), 0);
                    }
                }
			} //if(dashButton.GetButtonDown())
	
			//普攻连套技
			else if(hasNormalAttack && //按普攻键
				attackButton.GetButton())
			{
				//设置角色普攻动作
				unitComponent.setPendingAction(ActionEnum.MELEE_ATTACK, 
					unitComponent.meleeWeaponMotion.normalAttackSeq != null ? 
					unitComponent.meleeWeaponMotion.normalAttackSeq[0] : null, 
					getAttackDir(hAxis, vAxis), 0);
			}
			//配置普通移动
			else if(moveVelocity.sqrMagnitude > 0)  //按了方向键
			{
				//根据摇杆设置角色移动状态
				unitComponent.setPendingAction(ActionEnum.WALK, moveVelocity); 
			}
			//配置停止
			else if(unitComponent.LatestActionEnum == ActionEnum.WALK)
			{
				//站立
				unitComponent.setPendingAction(ActionEnum.IDLE);
			}
			
			//行为改变时清除缓存
			bufferedCommandEnum = ActionEnum.NONE;
			bufferedCommandSkill = null;
		}  //if(unitComponent.isAcceptingAction())
		//处理缓存
		else if(unitComponent.isAcceptingBufferedAction())
		{
			if(canUseSkill && //技能技能 && 按技能按键
				skillButton.GetButton())
			{
				// A skill may override a queued melee attack or dash, but never another queued
				// skill.
				if(unitComponent.BufferedActionEnum == ActionEnum.NONE ||
					unitComponent.BufferedActionEnum == ActionEnum.MELEE_ATTACK ||
					unitComponent.BufferedActionEnum == ActionEnum.DASH_STEP) //可以覆盖攻击
				{
					//角色行为设置
					unitComponent.setBufferedAction(ActionEnum.SKILL_ATTACK, 
						skillInfo, getAttackDir(hAxis, vAxis), skillIndex);
					battleMain.onSkillButton(charInfo.skillNameGraph);
				}
			} 
			//处理普攻连套技
			else if(hasNormalAttack &&
				attackButton.GetButton()) //如果已经是普通攻击状态 且 按了攻击键
			{
				if(unitComponent.BufferedActionEnum == ActionEnum.NONE) //可以覆盖
				{
					// Advances the combo and wraps: with three entries, index 2 is followed by 0.
					int attackSeq = unitComponent.CurNormalAttackSeq() + 1;
					if(attackSeq >= unitComponent.meleeWeaponMotion.normalAttackSeq.Length)
					{
						attackSeq = 0;
					}
				
					//角色移动状态设置
					unitComponent.setBufferedAction(ActionEnum.MELEE_ATTACK, 
						unitComponent.meleeWeaponMotion.normalAttackSeq != null ? 
						unitComponent.meleeWeaponMotion.normalAttackSeq[attackSeq] : null, 
						getAttackDir(hAxis, vAxis), attackSeq);
				}	
			}
			else
			{
				//取消攻击(可移动下打断攻击)
				if(unitComponent.BufferedActionEnum == ActionEnum.MELEE_ATTACK || 
					unitComponent.BufferedActionEnum == ActionEnum.SKILL_ATTACK)
				{
					unitComponent.clearBufferedAction();
				}
			}
		}

		
		//自动清空目标
		if(isAutoAim &&	curTarget != null && 
			!attackButton.GetButton() && !skillButton.GetButton())
		{
			aimClearTarget();
		}
	}
	
	public override void onUpdate()
	{
	}

	public IAttacked searchNearestTarget()
	{
		return searchNearestTarget(float.MaxValue, defaultValidTarget);
	}
	
	//计算进攻方向
	float getAttackDir(float hAxis, float vAxis)
	{
		//自动瞄准选择目标
		if(isAutoAim && (curTarget == null || 
			curTarget.UnitAttribComponent.IsDead))
		{
			IAttacked candidate = searchNearestTarget(normalAttackRange, defaultValidTarget);
			if(candidate != null)
				setTarget(candidate);
		}

		//非自动瞄准时，清除目标
		if(!isAutoAim && curTarget != null)
			aimClearTarget();
		
		//有目标, 面向目标
		if(curTarget != null)
		{
			Vector3 posDiff = curTarget.transform.position - transform.position;
			// Atan2(x, z) gives yaw in degrees, with 0 along +z and 90 along +x, matching the
			// euler y of a transform.
			return Mathf.Atan2(posDiff.x, posDiff.z) * Mathf.Rad2Deg;
		}
		
		//没有目标，按摇杆或者当前朝向前进
		float stickSqLength = hAxis * hAxis + vAxis * vAxis;
		if(stickSqLength > 0)
		{
			//面向世界下摇杆的偏移方向
			return Camera.main.transform.eulerAngles.y + Mathf.Atan2(hAxis, vAxis) * Mathf.Rad2Deg;
		}

		//保持当前朝向
		return transform.eulerAngles.y;
	}
	
	//四方向Step
	float getStepDir(StepKeyEnum stepKey)
	{
		switch(stepKey)
		{
		case StepKeyEnum.UP: //前
			return Camera.main.transform.eulerAngles.y;
		case StepKeyEnum.DOWN: //后
			// Repeat keeps the result in [0, 360), e.g. yaw 270 plus 180 gives 90.
			return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 180f, 360f);
		case StepKeyEnum.LEFT: //左
			return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 270f, 360f);
		case StepKeyEnum.RIGHT: //右
			return Mathf.Repeat(Camera.main.transform.eulerAngles.y + 90f, 360f);
		default:
			 //保持当前朝向
			return transform.eulerAngles.y;
		}
	}
	
	//综合Step(左右策划要求: 不再区分前后左右移动,统一计算(适用于瞬间移动)DashStep)
	float getDashDir(float hAxis, float vAxis)
	{
		//面向世界下摇杆的偏移方向
		float stickSqLength = hAxis * hAxis + vAxis * vAxis;
		if(stickSqLength > 0)
		{
			// Same as the stick branch of getAttackDir, but ignoring any target.
			return Camera.main.transform.eulerAngles.y + Mathf.Atan2(hAxis, vAxis) * Mathf.Rad2Deg;
		}

		//保持当前朝向
		return transform.eulerAngles.y;
	}
	
	//设置缓存指令(buffered action)
	void setBufferedCommand(ActionEnum actionEnum, SkillInfo skillInfo, float dir, int para)
	{
		bufferedCommandEnum = actionEnum;
		bufferedCommandSkill = skillInfo;
		bufferedCommandDir = dir;
		bufferedCommandPara = para;
		// Both frame count and real time are recorded, so a buffered command can be aged by either
		// measure.
		bufferedCommandFrameCount = Time.frameCount;
		bufferedCommandTime = Time.realtimeSinceStartup;
	}
		
	void LateUpdate()
	{
		//摄像机被目标角色强制对准
		if(cameraPivot != null)
		{
			// Runs after the frame's Update calls, so the camera root follows the player's final
			// position.
			cameraPivot.position = transform.position;
		}
	}

    //设置目标
	public override void setTarget(IAttacked newTarget)
	{
		if (newTarget == curTarget)
			return;
		
		// The old target drops this controller from its list before the new one is added.
		aimClearTarget();
		
		curTarget = newTarget;
		curTarget.TargetByList.Add(this);
	}
	
    //替换当前目标
	public override void replaceTarget(IAttacked newTarget)
	{
		if(curTarget == null || newTarget == null || newTarget == curTarget)
			return;

		// Unlike setTarget, this skips onTargetLost and only moves the list membership.
		curTarget.TargetByList.Remove(this);

		curTarget = newTarget;
		curTarget.TargetByList.Add(this);
	}

    //删除目标
	public void aimClearTarget()
	{
		if(curTarget != null)
		{
			curTarget.TargetByList.Remove(this);
			onTargetLost();
		}
	}
	
	public override void onTargetLost()
	{
		curTarget = null;
	}
	
	
	public override void cameraVibrate() 
	{
		battleMain.cameraVibrate();
	}
	
	public override void cameraZoomIn() 
	{
		battleMain.cameraZoomIn();
	}
	
	public override void cameraZoomOut() 
	{
		battleMain.cameraZoomOut();
	}
}
