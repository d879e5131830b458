/*
 * Drives a combat character as a Unity component. Each fixed step it updates its attributes and
 * controller, then runs a small action state machine whose current, pending and buffered actions
 * are pooled objects nested in the class. Callers queue work through the setPendingAction
 * overloads or setBufferedAction, and updateAction swaps the pending action in, plays its
 * animation and calls onStart, onUpdate, onEnd or onCancel. Skill actions read timed events from
 * their SkillInfo and hand them to executeSkillEvent, which searches targets with the area tests,
 * deals damage or heals, fires bullets, spawns effects and changes the buffering mode. Damage
 * flows through damageTarget on the attacker and onSufferDamage on the target, which queues a
 * being-hit reaction, grants short damage protection and raises the events, while static lists and
 * layer masks let physics hits be mapped back to units.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Places the class under "unit/Unit" in the editor's Add Component menu.
/// </summary>
[AddComponentMenu("unit/Unit")]
public class Unit : MonoBehaviour, IAttacker, IAttacked
{
    /// <summary>
    /// Signatures for the events below: killEvent gets the victim, damageHitEvent the dealt amount,
    /// and both hit events the attacker, which is null when onDie is called without one.
    /// </summary>
    public delegate void OnKillDelegate(IAttacked victim);
    public delegate void OnDamageHitDelegate(int damage);
    public delegate void OnBeingHitDelegate(IAttacker attacker);
    public delegate void OnReviveDelegate();

    /// <summary>
    /// Raised from onKill when a damage result from damageTarget carries the KILL bit.
    /// </summary>
    public event OnKillDelegate killEvent;
    /// <summary>
    /// Raised from onMakeDamage with the low 24 bits of the damage result, and only when the HIT
    /// bit is set.
    /// </summary>
    public event OnDamageHitDelegate damageHitEvent;
    /// <summary>
    /// Raised by execBeforeHitEvent before damage is applied; when it has subscribers, damageTarget
    /// checks canSufferDamage a second time, so a handler can still block the hit.
    /// </summary>
    public event OnBeingHitDelegate beforeHitEvent;
    /// <summary>
    /// Raised at the end of onSufferDamage and also from onDie, so subscribers see deaths through
    /// this event as well.
    /// </summary>
    public event OnBeingHitDelegate beingHitEvent;
    /// <summary>
    /// Raised last in onRevive, after the unit is back in the living lists and its character
    /// controller is enabled again.
    /// </summary>
    public event OnReviveDelegate reviveEvent;

    /// <summary>
    /// Two side ids are hostile when they differ in any bit other than the lowest. With the
    /// constants below, 0 and 1 give XOR 1, which masks to 0, so friendly NPCs and the player are
    /// not hostile; 1 and 2 give XOR 3, which masks to 2, so they are hostile. Equal ids are never
    /// hostile.
    /// </summary>
    public static bool isHostileSide(int sideIdA, int sideIdB)
    {
        return ((sideIdA ^ sideIdB) & ~1) != 0;
    }

    /// <summary>
    /// Model preparation progress: Awake sets 1 and prepareModel sets 2, and PrepareModelDone is
    /// true only at 2.
    /// </summary>
    private byte prepareModelDoneState = 0;
    /// <summary>
    /// Exposes the raw state, so outside code can read or reset it directly; no check is made on
    /// the assigned value.
    /// </summary>
    public byte PrepareModelDoneState {
        get {
            return prepareModelDoneState;
        }
        set {
            prepareModelDoneState = value;
        }
    }

    /// <summary>
    /// Animation played by the idle and walk actions while transformState is on and
    /// transformStateUseDefaultAnim is off.
    /// </summary>
    public const string TRANSFORMING_ANIMNAME = "Transforming";
    /// <summary>
    /// Added on top of the scaled move speed in CurMoveSpeedW while transformed.
    /// </summary>
    public const int TRANSFORMING_SPEED_ADD = 5;

    public bool PrepareModelDone
    {
        get
        {
            return prepareModelDoneState == 2;
        }
    }

    /// <summary>
    /// Factor applied to the attribute move speed in CurMoveSpeedW.
    /// </summary>
    public const float MOVE_SPEED_RATIO = 0.25f;

    /// <summary>
    /// Spawned at the unit by onSufferDamage to show the damage number; the critical prefab
    /// replaces it on critical hits when one is assigned.
    /// </summary>
    public Transform damageTextPrefab;
    public Transform damageCriticalTextPrefab;
    /// <summary>
    /// Spawned by the die and being-hit actions once the unit is grounded after
    /// HIT_GROUND_EFFECT_TIME, together with one random junk prefab when the array is not empty.
    /// </summary>
    public Transform hitGroundEffectPrefab;
    /// <summary>
    /// Optional extra effect, spawned only by the die action at the same moment as the ground
    /// effect.
    /// </summary>
    public Transform explosionEffectPrefab;
    public Transform[] junkEffectPrefabArray;
    public Transform dropCashPrefab;
    public Transform dropDiamondPrefab;

    /// <summary>
    /// Passed as the wind-up skill to SKILL_ATTACK_AI actions, which play it before their queued
    /// attack.
    /// </summary>
    public SkillInfo readySkillInfo;

    //movement
    public CharacterController characterController;

    //stat
    public UnitAttribCPN unitAttribComponent;

    //part changing
    public UnitPartChanger partChangerComponent;

    //ai / controller
    public UnitControllerBase unitControllerComponent;

    /// <summary>
    /// Side ids compared by isHostileSide; see the worked values there.
    /// </summary>
    public const int FRIENDLY_NPC_SIDEID = 0;
    public const int PLAYER_SIDEID = 1;
    public const int HOSTILE_SIDEID = 2;

    /// <summary>
    /// Optional; move actions set its IsWalking flag on start and clear it on cancel.
    /// </summary>
    public UnitFootDust unitFootDustComponent;

    /// <summary>
    /// Animation component that every action plays on; prepareModel finds or creates it, and
    /// onStart copies the unit's layer to all of its child transforms.
    /// </summary>
    public Animation targetAnimationComponent;
    /// <summary>
    /// Name matched against grandchildren of the unit by FindRootBone.
    /// </summary>
    public const string ROOT_BONE_NAME = "Reference";

    /// <summary>
    /// Horizontal distance by which damageTarget pulls the hit particle from the target's body
    /// surface toward its axis.
    /// </summary>
    public const float HITTED_PARTICLE_MARGIN = 0.5f;
    /// <summary>
    /// Played time after which a grounded dying or knocked-down unit spawns its ground-hit effects.
    /// </summary>
    public const float HIT_GROUND_EFFECT_TIME = 0.3f;
    public const float SKILL_ATTACK_AI_TIME = 0.62f;
    public const float PREFAB_BODY_HEIGHT = 2.4f;

    /// <summary>
    /// 0 before onStart, 1 while it runs, 2 once it has finished; Start skips onStart if it already
    /// began, and OnEnable and OnDisable act only when this is nonzero.
    /// </summary>
    byte onStartDone = 0;
    /// <summary>
    /// Set by setInactiveOnStartDone so that onStart deactivates the object as its last step.
    /// </summary>
    bool inactiveOnStartDone = false;

    /// <summary>
    /// Cleared at the start of each FixedUpdate and set by any action that moved the controller in
    /// that step; while it stays false, updateAction moves the unit by impactVelocity instead.
    /// </summary>
    bool walkGiven = false;

    /// <summary>
    /// Most recent damage number object; a newer hit schedules it for destruction, so only one
    /// number stays on screen.
    /// </summary>
    public Transform damageTextInstance;

    /// <summary>
    /// While true, idle and walk use the transforming animation, CurMoveSpeedW gets a bonus and the
    /// weapon is hidden; starting any action other than idle or walk turns it off.
    /// </summary>
    public bool transformState;
    public bool transformStateUseDefaultAnim;
    /// <summary>
    /// Length used for curActionAnimationLength when the animation component has no clip with the
    /// current name.
    /// </summary>
    public const float UNKNOWN_ANIM_DURATION = 1.0f;

    /// <summary>
    /// Pool slots per ActionEnum value in allocActionArray: a value v uses indexes v*2 and v*2+1,
    /// so with 18 entries the values 0 through 8 can be pooled.
    /// </summary>
    const int ALLOC_ACTION = 2;
    /// <summary>
    /// Size of curActionParticles; skill event para1 selects one of these slots for particle and
    /// bullet attachments.
    /// </summary>
    private const int ACTION_PARTICLE_SLOT_COUNT = 3;

    /// <summary>
    /// Records what started the AudioSource's current clip, so that ending or cancelling an action
    /// and endSkillEvent stop only the playback that belongs to them.
    /// </summary>
    enum SoundSource
    {
        NONE,
        ACTION,
        SKILL_EVENT
    };

    /// <summary>
    /// Base of the pooled action objects. The defaults read the animation name, the retriggering
    /// flag and the accepting flag from ActionEnumInfo.table by enum value, and an action finishes
    /// once the played time passes the animation length that updateAction recorded.
    /// </summary>
    protected class Action
    {
        public Unit srcUnit;
        public ActionEnum actionEnum;

        public Action(Unit unit, ActionEnum actionEnum)
        {
            this.srcUnit = unit;
            this.actionEnum = actionEnum;
        }

        /// <summary>
        /// A retriggering pending action replaces a current action of the same type in
        /// updateAction, which restarts it; otherwise the duplicate pending one is released.
        /// </summary>
        public virtual bool IsRetriggering()
        {
            return ActionEnumInfo.table[(int)actionEnum].isRetriggering;
        }

        /// <summary>
        /// Only melee attacks carry a sequence number; every other action reports -1 and ignores
        /// writes.
        /// </summary>
        public virtual int NormalAttackSeq
        {
            get { return -1; }
            set { }
        }

        //clean up before moved into free/alloc pool
        public virtual void release() { }

        public virtual string getAnimationName() { return ActionEnumInfo.table[(int)actionEnum].animationName; }
        public virtual bool isAcceptingAction() { return ActionEnumInfo.table[(int)actionEnum].isAcceptingAction; }
        public virtual void setAcceptingActionFlag(bool acceptFlag) { }

        /// <summary>
        /// Call order driven by updateAction: onStart once after the animation starts, onUpdate on
        /// every fixed step including the first, then onEnd when isFinish is true or onCancel when
        /// another action replaces it, with release following either one.
        /// </summary>
        public virtual void onStart() { }

        /// <summary>
        /// Needs an animation name; with a 1 s clip the action finishes on the first step whose
        /// played time exceeds 1.0. Subclasses that chain an end animation extend
        /// curActionAnimationLength, which moves this point.
        /// </summary>
        public virtual bool isFinish()
        {
            return srcUnit.curActionAnimationName != null &&
                   srcUnit.curActionPlayedTime > srcUnit.curActionAnimationLength;
        }

        public virtual void onEnd() { }
        public virtual void onCancel() { }
        public virtual void onUpdate() { }

        /// <summary>
        /// Phase index read by isDyingFinish and isWakingUp; 0 for actions that have a single
        /// phase.
        /// </summary>
        public virtual int getSubStep()
        {
            return 0;
        }

        //return true if can pay, false if not enough resource
        public virtual bool canPaySkillCost()
        {
            return true;
        }

        /// <summary>
        /// Called when a skill action becomes pending, either directly or when promoted from the
        /// buffer; the base costs nothing.
        /// </summary>
        public virtual void paySkillCost()
        { }

        /// <summary>
        /// Read through LatestAction by Unit.canSufferDamage; returning false makes the unit ignore
        /// damage while this action is current or pending.
        /// </summary>
        public virtual bool canSufferDamage()
        {
            return true;
        }
    }

    /// <summary>
    /// Default resting action, queued whenever a finished action leaves nothing pending; it never
    /// finishes on its own.
    /// </summary>
    protected class ActionIdle : Action
    {
        public ActionIdle(Unit unit) : base(unit, ActionEnum.IDLE)
        { }

        /// <summary>
        /// Priority: the transforming animation first, then the weapon category's idle clip when
        /// one is named, then the table default.
        /// </summary>
        public override string getAnimationName()
        {
            if (srcUnit.transformState && !srcUnit.transformStateUseDefaultAnim)
            {
                return TRANSFORMING_ANIMNAME;
            }
            else if (srcUnit.meleeWeaponMotion != null &&
                     !string.IsNullOrEmpty(srcUnit.meleeWeaponMotion.idleAnimName))
            {
                return srcUnit.meleeWeaponMotion.idleAnimName;
            }
            return base.getAnimationName();
        }

        public override bool isFinish()
        {
            return false;
        }
    }

    /// <summary>
    /// Final action of a dead unit; it never finishes, so it stays current until another action,
    /// such as the IDLE from onRevive, replaces it.
    /// </summary>
    protected class ActionDie : Action
    {
        /// <summary>
        /// Seconds spent continuously on the ground; any airborne step resets it to zero.
        /// </summary>
        private float dyingFinishTime = 0;
        private bool hitGroundEffectPlayed;

        public ActionDie(Unit unit) : base(unit, ActionEnum.DIE)
        {
            hitGroundEffectPlayed = false;
        }

        /// <summary>
        /// Called when a pooled instance is reused, so a new death plays the ground effect again
        /// and restarts the timer.
        /// </summary>
        public void reinit()
        {
            dyingFinishTime = 0;
            hitGroundEffectPlayed = false;
        }

        public override bool isFinish()
        {
            return false;
        }

        /// <summary>
        /// Once grounded at or after HIT_GROUND_EFFECT_TIME, spawns the effects a single time. If
        /// the attributes report death, it also disables the character controller and puts the
        /// rigidbody to sleep; onRevive turns the controller back on.
        /// </summary>
        public override void onUpdate()
        {
            if (!srcUnit.characterController.isGrounded)
            {
                dyingFinishTime = 0;
            }
            else
            {
                dyingFinishTime += Time.deltaTime;
            }
            if (!hitGroundEffectPlayed && srcUnit.curActionPlayedTime >= HIT_GROUND_EFFECT_TIME &&
                srcUnit.characterController.isGrounded)
            {
                if (srcUnit.unitAttribComponent.IsDead)
                {
                    srcUnit.characterController.enabled = false;
                    srcUnit.rigidbody.Sleep();
                }

                hitGroundEffectPlayed = true;
                Object.Instantiate(srcUnit.hitGroundEffectPrefab, srcUnit.transform.position,
                    srcUnit.transform.rotation);
                if (srcUnit.junkEffectPrefabArray.Length > 0)
                {
                    int r = UnityEngine.Random.Range(0, srcUnit.junkEffectPrefabArray.Length);
                    Object.Instantiate(srcUnit.junkEffectPrefabArray[r], srcUnit.transform.position,
                        srcUnit.transform.rotation);
                }

                if (srcUnit.explosionEffectPrefab != null)
                {
                    Object.Instantiate(srcUnit.explosionEffectPrefab, srcUnit.transform.position,
                        srcUnit.transform.rotation);
                }
            }
        }

        /// <summary>
        /// Switches to 1 after three seconds on the ground, which is the phase isDyingFinish
        /// reports.
        /// </summary>
        public override int getSubStep()
        {
            return dyingFinishTime < 3 ? 0 : 1;
        }
    }

    /// <summary>
    /// Hit reaction with two phases: the hit animation, then an optional end animation once the
    /// unit has landed.
    /// </summary>
    protected class ActionBeingHit : Action
    {
        /// <summary>
        /// Also read by onSufferDamage to compare hit levels before replacing this reaction.
        /// </summary>
        public AttackHitData attackHitData;
        private bool isEndingAnimation;
        private bool hitGroundEffectPlayed;

        public ActionBeingHit(Unit unit, ActionEnum actionEnum, IAttacker attacker, AttackHitData attackHitData) : base(unit, actionEnum)
        {
            this.attackHitData = attackHitData;
            isEndingAnimation = false;
            hitGroundEffectPlayed = false;
        }

        /// <summary>
        /// The attacker argument is accepted but not stored; only the hit data is kept.
        /// </summary>
        public void reinit(IAttacker attacker, AttackHitData attackHitData)
        {
            this.attackHitData = attackHitData;

            isEndingAnimation = false;
            hitGroundEffectPlayed = false;
        }

        public override string getAnimationName()
        {
            if (isEndingAnimation)
            {
                return attackHitData.endAnimName;
            }

            return attackHitData.beingHitAnimName;
        }

        /// <summary>
        /// Finishes only in the end phase, using the extended animation length set when that phase
        /// began.
        /// </summary>
        public override bool isFinish()
        {
            return isEndingAnimation && base.isFinish();
        }

        /// <summary>
        /// The end phase starts when the hit animation is over, the unit is grounded and the played
        /// time is at least minEndAnimStartTime. The length then becomes now plus the end clip, or
        /// plus 1 s if Play fails; at 0.8 s with a 0.6 s end clip the action finishes after 1.4 s.
        /// With no end clip the length stays the same, so the action finishes at once.
        /// </summary>
        public override void onUpdate()
        {
            if (!isEndingAnimation && base.isFinish() &&
                srcUnit.characterController.isGrounded &&
                srcUnit.curActionPlayedTime >= attackHitData.minEndAnimStartTime)
            {
                isEndingAnimation = true;
                if (!string.IsNullOrEmpty(attackHitData.endAnimName))
                {
                    srcUnit.curActionAnimationName = attackHitData.endAnimName;
                    srcUnit.curActionAnimationLength = srcUnit.curActionPlayedTime +
                        (srcUnit.targetAnimationComponent.Play(srcUnit.curActionAnimationName) ? srcUnit.targetAnimationComponent[srcUnit.curActionAnimationName].length : 1.0f);
                }
            }

            // Same ground effect as the die action, enabled by the hit data, without the explosion
            // or the controller changes.
            if (attackHitData.playHitGroundEffect &&
                !hitGroundEffectPlayed &&
                srcUnit.curActionPlayedTime >= HIT_GROUND_EFFECT_TIME &&
                srcUnit.characterController.isGrounded)
            {
                hitGroundEffectPlayed = true;
                Object.Instantiate(srcUnit.hitGroundEffectPrefab, srcUnit.transform.position,
                    srcUnit.transform.rotation);
                if (srcUnit.junkEffectPrefabArray.Length > 0)
                {
                    int r = UnityEngine.Random.Range(0, srcUnit.junkEffectPrefabArray.Length);
                    Object.Instantiate(srcUnit.junkEffectPrefabArray[r], srcUnit.transform.position,
                        srcUnit.transform.rotation);
                }
            }
        }

        public override int getSubStep()
        {
            return isEndingAnimation ? 1 : 0;
        }

        /// <summary>
        /// Hit data can shield the player from further damage while the reaction plays; other units
        /// always take damage.
        /// </summary>
        public override bool canSufferDamage()
        {
            return !(attackHitData.protectPlayerAction && srcUnit.isPlayer());
        }
    }

    /// <summary>
    /// Walk action. It never finishes, so it runs until another action replaces it, and a new WALK
    /// request while walking only updates the velocity.
    /// </summary>
    protected class ActionMove : Action
    {
        public Vector3 velocity;

        public ActionMove(Unit unit, ActionEnum actionEnum, Vector3 vel) : base(unit, actionEnum)
        {
            this.velocity = vel;
        }

        public override bool isFinish()
        {
            return false;
        }

        public override void onStart()
        {
            if (srcUnit.unitFootDustComponent != null)
            {
                srcUnit.unitFootDustComponent.IsWalking = true;
            }
        }

        /// <summary>
        /// Turns to face the velocity, skipping the write when the rotation already nearly matches,
        /// then moves with SimpleMove, which applies gravity and ignores the vertical part. Setting
        /// walkGiven keeps updateAction from also applying knockback in this step.
        /// </summary>
        public override void onUpdate()
        {
            base.onUpdate();
            Quaternion dstRotation = Vector3B.EulerYQuaternion(Vector3B.EulerY(velocity));
            if (Quaternion.Dot(dstRotation, srcUnit.transform.rotation) < 0.9999619f)
            {
                srcUnit.transform.rotation = dstRotation;
            }

            srcUnit.characterController.SimpleMove(velocity);
            srcUnit.walkGiven = true;
        }

        /// <summary>
        /// Only onCancel clears the dust flag, because this action never reaches onEnd.
        /// </summary>
        public override void onCancel()
        {
            if (srcUnit.unitFootDustComponent != null)
            {
                srcUnit.unitFootDustComponent.IsWalking = false;
            }
        }

        public override string getAnimationName()
        {
            if (srcUnit.transformState && !srcUnit.transformStateUseDefaultAnim)
            {
                return TRANSFORMING_ANIMNAME;
            }
            else
            {
                return base.getAnimationName();
            }
        }
    }

    /// <summary>
    /// Shared base of the attack, dash and AI actions, driven by a SkillInfo. It plays the skill
    /// animation and an optional end animation, moves the unit along locomotion curves and runs the
    /// skill's timed events through executeSkillEvent.
    /// </summary>
    protected class ActionSkill : Action  // skill event
    {
        public SkillInfo skillInfo;
        /// <summary>
        /// Yaw the unit snaps to in onStart.
        /// </summary>
        public float eulerAngleY;
        /// <summary>
        /// Largest event time in the skill, cached at creation and on reinit for the
        /// endAfterLastEventTime check.
        /// </summary>
        float lastEventTime;
        /// <summary>
        /// Played time at which executeSkillEvent must next be called; float.MaxValue once no
        /// events remain.
        /// </summary>
        float nextSkillEventTime;
        /// <summary>
        /// Whether new actions may interrupt this one; it starts from the table, onStart clears it,
        /// and ACCEPT_ACTION_ON and ACCEPT_ACTION_OFF events set it.
        /// </summary>
        bool isAcceptingActionFlag;
        bool isEndingAnimation;
        /// <summary>
        /// Earliest damaging or bullet event not yet passed, exposed through
        /// Unit.getNextAttackEvent.
        /// </summary>
        SkillEvent nextAttackEvent;

        public ActionSkill(Unit unit, ActionEnum actionEnum, SkillInfo skillInfo, float eulerAngleY) : base(unit, actionEnum)
        {
            this.skillInfo = skillInfo;
            this.eulerAngleY = eulerAngleY;
            nextSkillEventTime = 0;
            isAcceptingActionFlag = ActionEnumInfo.table[(int)actionEnum].isAcceptingAction;
            isEndingAnimation = false;
            nextAttackEvent = null;
            lastEventTime = getLastEventTime();
        }

        public SkillEvent NextAttackEvent
        {
            get { return nextAttackEvent; }
        }

        /// <summary>
        /// Used when a pooled instance is reused; the fields end up as a fresh constructor call
        /// would set them.
        /// </summary>
        public void reinit(SkillInfo skillInfo, float eulerAngleY)
        {
            this.skillInfo = skillInfo;
            this.eulerAngleY = eulerAngleY;
            nextSkillEventTime = 0;
            isAcceptingActionFlag = ActionEnumInfo.table[(int)actionEnum].isAcceptingAction;
            isEndingAnimation = false;
            nextAttackEvent = null;
            lastEventTime = getLastEventTime();
        }

        /// <summary>
        /// Drops references to skill data while the instance sits in the pool.
        /// </summary>
        public override void release()
        {
            skillInfo = null;
            nextAttackEvent = null;
        }

        /// <summary>
        /// Priority: the move animation while movement is allowed and a move velocity is set, then
        /// the end animation in the end phase, then the main animation; without skill data the
        /// table name is used.
        /// </summary>
        public override string getAnimationName()
        {
            if (skillInfo != null)
            {
                if (skillInfo.allowMove && srcUnit.moveVelocity.sqrMagnitude > 0.0f)
                {
                    return skillInfo.moveAnimationName;
                }
                else if (isEndingAnimation)
                {
                    return skillInfo.endAnimationName;
                }
                else
                {
                    return skillInfo.animationName;
                }
            }
            return ActionEnumInfo.table[(int)actionEnum].animationName;
        }

        public override bool isAcceptingAction()
        {
            return isAcceptingActionFlag;
        }

        public override void setAcceptingActionFlag(bool acceptFlag)
        {
            isAcceptingActionFlag = acceptFlag;
        }

        /// <summary>
        /// nextSkillEventTime is set to -1 so that the first onUpdate, at played time 0, runs every
        /// event scheduled at time 0. Buffer accepting comes from the skill, and the unit snaps to
        /// the requested yaw only when it differs by more than half a degree. The weapon swing
        /// relies on updateAction setting curActionAnimationName before this call.
        /// </summary>
        public override void onStart()
        {
            nextSkillEventTime = -1f;
            isAcceptingActionFlag = false;
            isEndingAnimation = false;
            nextAttackEvent = getNextAttackEvent(0f);
            srcUnit.acceptingBufferedActionFlag = skillInfo != null && skillInfo.initAcceptingBufferedAction ? 1 : 0;

            Vector3 angles = srcUnit.transform.eulerAngles;
            if (Mathf.Abs(Mathf.DeltaAngle(angles.y, eulerAngleY)) > 0.5f)
            {
                angles.y = eulerAngleY;
                srcUnit.transform.eulerAngles = angles;
            }

            if (skillInfo != null && skillInfo.weaponPlayAnimation &&
                srcUnit.meleeWeapon != null)
            {
                srcUnit.meleeWeapon.startSwing(
                    srcUnit.targetAnimationComponent, srcUnit.curActionAnimationName);
            }
        }

        /// <summary>
        /// With endAfterLastEventTime, the action also waits for the last event time: a 1.0 s
        /// animation whose last event is at 1.3 s ends only after 1.3 s, and only once the end
        /// phase has begun.
        /// </summary>
        public override bool isFinish()
        {
            if (skillInfo != null)
            {
                bool lastEventReached = !skillInfo.endAfterLastEventTime || srcUnit.curActionPlayedTime >= lastEventTime;
                return lastEventReached && isEndingAnimation && base.isFinish();
            }

            return base.isFinish();
        }

        /// <summary>
        /// Each step runs optional free movement, curve locomotion, the events that are due, and
        /// then the switch to the end animation.
        /// </summary>
        public override void onUpdate()
        {
            if (skillInfo != null)
            {
                // Crossfades to the move clip whenever it is not already playing, because
                // getAnimationName returns that clip only while a velocity is set.
                if (skillInfo.allowMove && srcUnit.moveVelocity.sqrMagnitude > 0.0f)
                {
                    if (!srcUnit.targetAnimationComponent.IsPlaying(getAnimationName()))
                    {
                        srcUnit.curActionAnimationName = getAnimationName();
                        srcUnit.targetAnimationComponent.CrossFade(srcUnit.curActionAnimationName);
                    }
                    srcUnit.characterController.SimpleMove(srcUnit.moveVelocity);
                }

                // The displacement for this step is the curve value now minus the value one step
                // earlier, in local space; locomotionZ(t)=2t at t=0.5 with a 0.02 step gives
                // 1.0-0.96=0.04 forward.
                if (skillInfo.locomotionEnable && srcUnit.curActionPlayedDeltaTime > 0.0f)
                {
                    Vector3 localDelta = new Vector3(
                        skillInfo.locomotionX.Evaluate(srcUnit.curActionPlayedTime) -
                        skillInfo.locomotionX.Evaluate(srcUnit.curActionPlayedTime - srcUnit.curActionPlayedDeltaTime),
                        skillInfo.locomotionY.Evaluate(srcUnit.curActionPlayedTime) -
                        skillInfo.locomotionY.Evaluate(srcUnit.curActionPlayedTime - srcUnit.curActionPlayedDeltaTime),
                        skillInfo.locomotionZ.Evaluate(srcUnit.curActionPlayedTime) -
                        skillInfo.locomotionZ.Evaluate(srcUnit.curActionPlayedTime - srcUnit.curActionPlayedDeltaTime)
                    );
                    // While the vertical curve is at or below zero and the unit is airborne,
                    // SKILL_FALL_SPEED is added per second, so a 0.02 step adds -2.5*0.02=-0.05
                    // and the unit settles to the ground.
                    if (skillInfo.locomotionY.Evaluate(srcUnit.curActionPlayedTime) <= 0.0f &&
                        !srcUnit.characterController.isGrounded)
                    {
                        localDelta.y += SKILL_FALL_SPEED * srcUnit.curActionPlayedDeltaTime;
                    }
                    // The local delta is rotated into world space and any knockback is added
                    // before the move; the step is then marked as moved.
                    srcUnit.characterController.Move(srcUnit.transform.TransformDirection(localDelta) + srcUnit.impactVelocity * srcUnit.curActionPlayedDeltaTime);

                    srcUnit.walkGiven = true;
                }

                // Runs the events in [nextSkillEventTime, now] and stores the returned next due
                // time. The next attack event moves on only once its own time has passed, and the
                // search for the new one starts from the new due time.
                if (srcUnit.curActionPlayedTime >= nextSkillEventTime)
                {
                    nextSkillEventTime = srcUnit.executeSkillEvent(skillInfo, nextSkillEventTime, srcUnit.curActionPlayedTime);
                    if (nextAttackEvent != null && srcUnit.curActionPlayedTime >= nextAttackEvent.eventTime)
                    {
                        nextAttackEvent = getNextAttackEvent(nextSkillEventTime);
                    }
                }

                // Same chaining as the being-hit action: the end phase starts as soon as the main
                // clip is over, and the length grows by the end clip, or by 1 s if Play fails.
                if (!isEndingAnimation && base.isFinish())
                {
                    isEndingAnimation = true;
                    if (!string.IsNullOrEmpty(skillInfo.endAnimationName))
                    {
                        srcUnit.curActionAnimationName = skillInfo.endAnimationName;
                        srcUnit.curActionAnimationLength = srcUnit.curActionPlayedTime +
                        (srcUnit.targetAnimationComponent.Play(srcUnit.curActionAnimationName) ? srcUnit.targetAnimationComponent[srcUnit.curActionAnimationName].length : 1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the events due up to the final played time once more before stopping the swing and
        /// clearing skill effects; onCancel skips this final event pass.
        /// </summary>
        public override void onEnd()
        {
            if (skillInfo != null)
            {
                if (srcUnit.curActionPlayedTime >= nextSkillEventTime)
                {
                    nextSkillEventTime = srcUnit.executeSkillEvent(skillInfo, nextSkillEventTime, srcUnit.curActionPlayedTime);
                }
                if (skillInfo.weaponPlayAnimation &&
                    srcUnit.meleeWeapon != null)
                {
                    srcUnit.meleeWeapon.stopSwing();
                }

                srcUnit.endSkillEvent();
            }
        }

        public override void onCancel()
        {
            if (skillInfo != null)
            {
                if (skillInfo.weaponPlayAnimation &&
                    srcUnit.meleeWeapon != null)
                {
                    srcUnit.meleeWeapon.stopSwing();
                }

                srcUnit.endSkillEvent();
            }
        }

        public override int getSubStep()
        {
            return isEndingAnimation ? 1 : 0;
        }

        /// <summary>
        /// Returns the earliest DAMAGE_SINGLE, DAMAGE_MULTIPLE or FIRE_BULLET event at or after
        /// minTime, keeping the first one found when times are equal, or null when there is none.
        /// </summary>
        protected virtual SkillEvent getNextAttackEvent(float minTime)
        {
            if (skillInfo == null)
            {
                return null;
            }
            SkillEvent minEvent = null;
            foreach (SkillEvent eachEvent in skillInfo.events)
            {
                if (eachEvent.eventTime < minTime)
                {
                    continue;
                }
                if (minEvent != null && eachEvent.eventTime >= minEvent.eventTime)
                {
                    continue;
                }
                if (eachEvent.skillEventType == SkillEventEnum.DAMAGE_SINGLE ||
                    eachEvent.skillEventType == SkillEventEnum.DAMAGE_MULTIPLE ||
                    eachEvent.skillEventType == SkillEventEnum.FIRE_BULLET)
                {
                    minEvent = eachEvent;
                }
            }
            return minEvent;
        }

        /// <summary>
        /// Maximum event time, or 0 when there are no events or no skill.
        /// </summary>
        protected virtual float getLastEventTime()
        {
            float result = 0;
            if (skillInfo == null)
            {
                return result;
            }

            foreach (SkillEvent eachEvent in skillInfo.events)
            {
                if (eachEvent.eventTime >= result)
                {
                    result = eachEvent.eventTime;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Melee attack action; it adds the combo position to the skill behaviour.
    /// </summary>
    protected class ActionMeleeAttack : ActionSkill
    {
        public int normalAttackSeq;
        bool added = false;

        public ActionMeleeAttack(Unit unit, ActionEnum actionEnum, SkillInfo skillInfo, float eulerAngleY, int normalAttackSeq) : base(unit, actionEnum, skillInfo, eulerAngleY)
        {
            this.normalAttackSeq = normalAttackSeq;
        }

        public override int NormalAttackSeq
        {
            get { return normalAttackSeq; }
            set { normalAttackSeq = value; }
        }

        public void reinit(SkillInfo skillInfo, float eulerAngleY, int normalAttackSeq)
        {
            base.reinit(skillInfo, eulerAngleY);
            this.normalAttackSeq = normalAttackSeq;
        }
    }

    /// <summary>
    /// Player skill action whose cost is checked and paid through the attribute component with its
    /// skill id.
    /// </summary>
    protected class ActionSkillAttack : ActionSkill
    {
        public int charSkillId;

        public ActionSkillAttack(Unit unit, ActionEnum actionEnum, SkillInfo skillInfo, float eulerAngleY, int charSkillId) : base(unit, actionEnum, skillInfo, eulerAngleY)
        {
            this.charSkillId = charSkillId;
        }

        public void reinit(SkillInfo skillInfo, float eulerAngleY, int charSkillId)
        {
            base.reinit(skillInfo, eulerAngleY);
            this.charSkillId = charSkillId;
        }

        public override bool canPaySkillCost()
        {
            return srcUnit.unitAttribComponent.canPaySkillCost(charSkillId, skillInfo);
        }

        public override void paySkillCost()
        {
            srcUnit.unitAttribComponent.paySkillCost(charSkillId, skillInfo);
        }
    }

    /// <summary>
    /// AI skill action: it plays readySkillInfo as the wind-up and, when started, buffers a
    /// SKILL_ATTACK that uses attackSkillInfo, which buffered-action events later promote.
    /// </summary>
    protected class ActionSkillAttackAI : ActionSkill
    {
        public SkillInfo attackSkillInfo;
        public int charSkillId;

        public ActionSkillAttackAI(Unit unit, ActionEnum actionEnum, SkillInfo readySkillInfo, SkillInfo attackSkillInfo, float eulerAngleY, int charSkillId) : base(unit, actionEnum, readySkillInfo, eulerAngleY)
        {
            this.attackSkillInfo = attackSkillInfo;
            this.charSkillId = charSkillId;
        }

        public void reinit(SkillInfo readySkillInfo, SkillInfo attackSkillInfo, float eulerAngleY, int charSkillId)
        {
            base.reinit(readySkillInfo, eulerAngleY);
            this.attackSkillInfo = attackSkillInfo;
            this.charSkillId = charSkillId;
        }

        public override void release()
        {
            attackSkillInfo = null;
            base.release();
        }

        /// <summary>
        /// The base onStart runs first because it resets acceptingBufferedActionFlag, which
        /// setBufferedAction reads to decide where the attack goes.
        /// </summary>
        public override void onStart()
        {
            base.onStart();
            srcUnit.setBufferedAction(ActionEnum.SKILL_ATTACK, attackSkillInfo, eulerAngleY, charSkillId);
        }

        public override void onCancel()
        {
            // When its own queued attack cancels it, the pending attack takes the yaw the unit
            // faces now instead of the yaw captured when it was buffered.
            if (srcUnit.pendingAction != null &&
                srcUnit.pendingAction.actionEnum == ActionEnum.SKILL_ATTACK)
            {
                (srcUnit.pendingAction as ActionSkillAttack).eulerAngleY = srcUnit.transform.eulerAngles.y;
            }
        }
    }

    /// <summary>
    /// Dash action whose cost is checked and paid with skill id -1.
    /// </summary>
    protected class ActionDashStep : ActionSkill
    {
        public ActionDashStep(Unit unit, ActionEnum actionEnum, SkillInfo skillInfo, float eulerAngleY) : base(unit, actionEnum, skillInfo, eulerAngleY)
        { }

        public override bool canPaySkillCost()
        {
            return srcUnit.unitAttribComponent.canPaySkillCost(-1, skillInfo);
        }

        public override void paySkillCost()
        {
            srcUnit.unitAttribComponent.paySkillCost(-1, skillInfo);
        }
    }

    /// <summary>
    /// The running action; null only between a finished action and the next switch.
    /// </summary>
    protected Action curAction;
    /// <summary>
    /// Action to start at the next updateAction; each setPendingAction call replaces or
    /// re-initialises it.
    /// </summary>
    Action pendingAction;
    /// <summary>
    /// The action that will be current after the next update, which is why the pending one is
    /// preferred.
    /// </summary>
    protected Action LatestAction
    {
        get
        {
            if (pendingAction != null)
            {
                return pendingAction;
            }
            else
            {
                return curAction;
            }
        }
    }

    public ActionEnum LatestActionEnum
    {
        get
        {
            if (pendingAction != null)
            {
                return pendingAction.actionEnum;
            }
            else if (curAction != null)
            {
                return curAction.actionEnum;
            }
            return ActionEnum.NONE;
        }
    }

    /// <summary>
    /// Buffering mode: 0 is off, 1 is set by ACCEPT_BUFFER_ACTION, and 2 follows
    /// PEND_BUFFER_ACTION, in which setBufferedAction goes straight to pending. It resets to 0 on
    /// each action switch and end, and a skill's onStart may set it to 1.
    /// </summary>
    int acceptingBufferedActionFlag = 0;
    /// <summary>
    /// Action held for later; PEND_BUFFER_ACTION events promote it to pending, and every action
    /// switch releases it.
    /// </summary>
    Action bufferedAction;
    public ActionEnum BufferedActionEnum
    {
        get
        {
            if (bufferedAction != null)
            {
                return bufferedAction.actionEnum;
            }
            return ActionEnum.NONE;
        }
    }

    public SkillInfo CurActionSkillInfo
    {
        get
        {
            if (curAction != null && curAction is ActionSkill)
            {
                return (curAction as ActionSkill).skillInfo;
            }
            return null;
        }
    }

    /// <summary>
    /// Free-move velocity used by skills that allow moving; callers set it through setMoveVelocity.
    /// </summary>
    Vector3 moveVelocity = new Vector3();

    public IUnitAttribCPN UnitAttribComponent
    {
        get
        {
            return unitAttribComponent;
        }
    }

    /// <summary>
    /// A move speed of 20 gives 20*0.25=5, or 10 while transformed.
    /// </summary>
    public float CurMoveSpeedW
    {
        get
        {
            return unitAttribComponent.CurMoveSpeed * MOVE_SPEED_RATIO + (transformState ? TRANSFORMING_SPEED_ADD : 0);
        }
    }

    public void setMoveVelocity(Vector3 velocity)
    {
        moveVelocity = velocity;
    }

    /// <summary>
    /// Velocity of the latest walk action, or zero when the latest action is not a walk.
    /// </summary>
    public Vector3 MoveActionVelocity
    {
        get
        {
            Action latestAction = LatestAction;
            if (latestAction != null &&
                latestAction is ActionMove)
            {
                return (latestAction as ActionMove).velocity;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Pool of released actions, two slots per action type.
    /// </summary>
    Action[] allocActionArray;
    string curActionAnimationName;
    float curActionAnimationLength;
    /// <summary>
    /// Seconds since the current action started; advanced at the start of updateAction and reset to
    /// 0 on a switch.
    /// </summary>
    float curActionPlayedTime;
    /// <summary>
    /// The step length added last, so locomotion can evaluate its curves one step back; 0 on the
    /// first step of an action.
    /// </summary>
    float curActionPlayedDeltaTime;
    /// <summary>
    /// Time.time of the last update, which getEventTimeFromNow uses to extrapolate between steps.
    /// </summary>
    float lastUpdateCurActionTime;
    /// <summary>
    /// Set by OnEnable so that the next pending action is switched in even when it matches the
    /// current one, and plays without a crossfade.
    /// </summary>
    bool forceAcceptActionAfterDisable = false;

    /// <summary>
    /// Particle or bullet objects held by skill events, indexed by event para1; endSkillEvent
    /// clears every slot.
    /// </summary>
    Transform[] curActionParticles;
    /// <summary>
    /// Effect spawned by a TRANSFORM_STATE event; it is destroyed when the state ends or when a new
    /// one is spawned.
    /// </summary>
    Transform transformStateParticle;

    SoundSource audioPlaying;

    bool targetable = false;
    /// <summary>
    /// Clearing it notifies every controller that targets this unit and empties the list; setting
    /// it to true only sets the flag.
    /// </summary>
    public bool Targetable
    {
        get
        {
            return targetable;
        }
        set
        {
            if (!value && targetByList.Count > 0)
            {
                foreach (UnitControllerBase eachController in targetByList)
                {
                    eachController.onTargetLost();
                }
                targetByList.Clear();
            }

            targetable = value;
        }
    }

    /// <summary>
    /// Controllers currently targeting this unit; filled by outside code and emptied when the unit
    /// stops being targetable.
    /// </summary>
    List<UnitControllerBase> targetByList;
    public List<UnitControllerBase> TargetByList
    {
        get
        {
            return targetByList;
        }
    }

    public bool guestTarget = false;
    public bool IsGuestTarget
    {
        get
        {
            return guestTarget;
        }
    }

    /// <summary>
    /// Shared by all units; onStart and onRevive add to it, and onDie and OnDestroy remove from it.
    /// </summary>
    public static List<Unit> livingUnits = new List<Unit>();

    /// <summary>
    /// Search state reused by every nearest-pathway lookup.
    /// </summary>
    NearestPathwayPoint lastFindPathwayPoint;
    /// <summary>
    /// Returns null when no pathway root exists in the scene.
    /// </summary>
    public PathwayPoint CurPathwayPoint
    {
        get
        {
            if (PathwayRoot.sceneInstance == null)
            {
                return null;
            }
            else
            {
                return PathwayRoot.sceneInstance.findNearestPathwayPoint(
                    this.transform.position, lastFindPathwayPoint);
            }
        }
    }

    /// <summary>
    /// Knockback velocity: addImpact sets it, updateAction moves the unit by it and adds gravity
    /// when no action moved the unit, and any step in which an action moved the unit sets it to
    /// zero.
    /// </summary>
    Vector3 impactVelocity;
    /// <summary>
    /// Per-second reduction of knockback speed while the unit is grounded.
    /// </summary>
    public const float IMPACT_GROUND_DECELERATION = 20.0f;

    public AbstractWeaponOnHand meleeWeapon;  // const exactly one per unit
    public WeaponOnHandCategory meleeWeaponMotion;

   

    /// <summary>
    /// Attached equipment objects by slot, replaced by changeEquipmentAttachment.
    /// </summary>
    Transform[] equipmentAttachment;

    public InvItemEnhanceEffectData[] equipEnhanceEffectData;

    /// <summary>
    /// Compared by isHostileSide and isUnitRelationship for targeting.
    /// </summary>
    public int sideId;

    UnitTeam team;
    public UnitTeam Team
    {
        get { return team; }
        set { team = value; }
    }
    public int SideId
    {
        get { return sideId; }
    }

    /// <summary>
    /// Layers that contain units; onStart adds to it and getUnit checks against it.
    /// </summary>
    public static int allUnitsLayerMask = 0;

    /// <summary>
    /// Player status is decided only by the "Player" tag.
    /// </summary>
    public bool isPlayer() { return gameObject.CompareTag("Player"); }

    /// <summary>
    /// Vertical speed added during airborne skill locomotion.
    /// </summary>
    public const float SKILL_FALL_SPEED = -2.5f;

    /// <summary>
    /// Damage protection state: while the flag is set, the attacker with the stored instance id is
    /// blocked until the first expiry time and every other attacker until the second; FixedUpdate
    /// clears it once both times have passed.
    /// </summary>
    bool protectAttackerFlag = false;
    int protectAttackerUnitInstId = 0;
    float protectSameAttackerExpireTime = 0;
    float protectOtherAttackExpireTime = 0;

    /// <summary>
    /// Takes sibling components that were not assigned in the inspector and allocates the per-unit
    /// arrays before anything else uses them.
    /// </summary>
    protected void Awake()
    {
        characterController = GetComponent<CharacterController>();
        if (unitAttribComponent == null)
        {
            unitAttribComponent = GetComponent<UnitAttribCPN>();
        }

        if (partChangerComponent == null)
        {
            partChangerComponent = GetComponent<UnitPartChanger>();
        }

        if (unitControllerComponent == null)
        {
            unitControllerComponent = GetComponent<UnitControllerBase>();
        }

        if (unitFootDustComponent == null)
        {
            unitFootDustComponent = GetComponent<UnitFootDust>();
        }

        allocActionArray = new Action[18];
        curActionParticles = new Transform[ACTION_PARTICLE_SLOT_COUNT];
        equipmentAttachment = new Transform[CharAttrib.EQUIP_SLOT_COUNT];
        equipEnhanceEffectData = new InvItemEnhanceEffectData[CharAttrib.EQUIP_SLOT_COUNT];

        targetByList = new List<UnitControllerBase>();
        lastFindPathwayPoint = new NearestPathwayPoint();
        prepareModelDoneState = 1;
    }

    /// <summary>
    /// Skipped when other code has already called onStart directly.
    /// </summary>
    protected void Start()
    {
        if (onStartDone == 0)
        {
            onStart();
        }
    }

    /// <summary>
    /// Sets the unit up once its attributes are ready: it sizes the controller from the character
    /// info, registers the unit in the static lists and masks, starts the controller and queues
    /// IDLE. onStartDone is set to 1 at the start and 2 at the end.
    /// </summary>
    public void onStart()
    {
        onStartDone = 1;
        if (unitAttribComponent != null)
        {
            unitAttribComponent.onStart();

            // Puts every child of the model on the unit's layer, so masks built from this layer
            // also match the model's colliders.
            Transform[] childTransfomArray = targetAnimationComponent.GetComponentsInChildren<Transform>();
            foreach (Transform eachChild in childTransfomArray)
            {
                eachChild.gameObject.layer = gameObject.layer;
            }

            CharInfo charInfo = unitAttribComponent.getCharInfo();
            // The controller takes the body height and a radius of 1, centred at half height; a
            // height of 2.4 puts the centre at 1.2.
            if (charInfo != null && characterController != null)
            {
                characterController.height = charInfo.bodyHeight;
                characterController.radius = 1f;
                Vector3 controllerCenter = characterController.center;
                controllerCenter.y = charInfo.bodyHeight * 0.5f;
                characterController.center = controllerCenter;
            }

            Projector pj = GetComponentInChildren<Projector>();
            if (pj != null)
            {
                pj.orthographicSize = charInfo.bodyRadius;
            }
        }

        // A layer is always 0..31, so the shift stays within the bits of an int.
        allUnitsLayerMask |= 1 << gameObject.layer;
        IAttackedStatic.allAttackedLayerMask |= 1 << gameObject.layer;
        Unit.livingUnits.Add(this);
        IAttackedStatic.livingAttackTargets.Add(this);
        // Made targetable only after it has been registered in the shared lists.
        Targetable = true;
        if (unitControllerComponent != null)
        {
            unitControllerComponent.onStart();
        }

        impactVelocity = Vector3.zero;
        // Queued rather than started; the first updateAction switches it in.
        setPendingAction(ActionEnum.IDLE);

        onStartDone = 2;

        // Deactivation comes last, so the unit is fully registered before it is hidden.
        if (inactiveOnStartDone)
        {
            gameObject.SetActiveRecursively(false);
        }
    }

    public void setInactiveOnStartDone()
    {
        inactiveOnStartDone = true;
    }

    /// <summary>
    /// Restores targetability from the attributes and replays the latest animation; the force flag
    /// makes the next switch restart the action even when it matches.
    /// </summary>
    void OnEnable()
    {
        if (onStartDone > 0)
        {
            Targetable = !unitAttribComponent.IsDead && !unitAttribComponent.IsInvisible;
            if (LatestAction != null)
            {
                targetAnimationComponent.Play(LatestAction.getAnimationName());
            }
            forceAcceptActionAfterDisable = true;
        }
    }

    /// <summary>
    /// Only clears targetability; the unit stays in the living lists.
    /// </summary>
    void OnDisable()
    {
        if (onStartDone > 0)
        {
            Targetable = false;
        }
    }

    /// <summary>
    /// Removes the unit from every shared list and from its team, so none of them keeps a reference
    /// to it.
    /// </summary>
    protected void OnDestroy()
    {
        Targetable = false;
        Unit.livingUnits.Remove(this);
        IAttackedStatic.livingAttackTargets.Remove(this);
        if (team != null)
        {
            team.Remove(this);
            team = null;
        }
    }

    /// <summary>
    /// Order per fixed step: attributes, the controller if enabled, protection expiry, then the
    /// action state machine, so the controller acts on the state left by the previous step.
    /// </summary>
    protected void FixedUpdate()
    {
        walkGiven = false;

        unitAttribComponent.onUpdate();
        if (unitControllerComponent != null && unitControllerComponent.enabled)
        {
            unitControllerComponent.onUpdate();
        }

        // Protection lapses only when both windows have expired.
        if (protectAttackerFlag && Time.time > protectSameAttackerExpireTime && Time.time > protectOtherAttackExpireTime)
        {
            protectAttackerFlag = false;
            protectAttackerUnitInstId = 0;
        }

        updateAction();
    }

    /// <summary>
    /// Advances the current action, swaps in the pending one, runs the current action's update and
    /// then applies knockback. Inside FixedUpdate, Time.deltaTime reads the fixed step length.
    /// </summary>
    private void updateAction()
    {
        curActionPlayedDeltaTime = Time.deltaTime;
        curActionPlayedTime += curActionPlayedDeltaTime;
        lastUpdateCurActionTime = Time.time;

        // A finished action ends and returns to the pool; when nothing is queued, IDLE is queued
        // so that this same call switches to it.
        if (curAction != null && curAction.isFinish())
        {
            if (audioPlaying == SoundSource.ACTION)
            {
                audio.Stop();
                audioPlaying = SoundSource.NONE;
            }

            curAction.onEnd();
            releaseAction(curAction);
            curAction = null;
            acceptingBufferedActionFlag = 0;

            if (pendingAction == null)
            {
                setPendingAction(ActionEnum.IDLE);
            }
        }

        if (pendingAction != null)
        {
            // The pending action is switched in when there is no current action, when its type
            // differs, when its type retriggers, or after a re-enable. Otherwise a same-type walk
            // only copies its velocity into the running walk and any other duplicate is dropped,
            // so repeating a request that does not retrigger never restarts the action.
            if (curAction == null ||
                curAction.actionEnum != pendingAction.actionEnum ||
                pendingAction.IsRetriggering() ||
                forceAcceptActionAfterDisable)
            {
                if (curAction != null)
                {
                    if (audioPlaying == SoundSource.ACTION)
                    {
                        audio.Stop();
                        audioPlaying = SoundSource.NONE;
                    }
                    curAction.onCancel();
                    releaseAction(curAction);
                }

                curAction = pendingAction;
                pendingAction = null;
                // Any action other than idle or walk ends the transform state before its animation
                // name is read.
                if (transformState &&
                    curAction.actionEnum != ActionEnum.IDLE &&
                    curAction.actionEnum != ActionEnum.WALK)
                {
                    setTransformState(false);
                }
                curActionAnimationName = curAction.getAnimationName();
                curActionPlayedTime = 0;
                curActionPlayedDeltaTime = 0;
                lastUpdateCurActionTime = Time.time;
                acceptingBufferedActionFlag = 0;
                // A clip that is already playing is stopped and played again so it restarts from
                // the beginning; after a re-enable the clip plays at once, and otherwise it
                // crossfades over 0.1 s.
                if (curActionAnimationName != null)
                {
                    if (targetAnimationComponent.IsPlaying(curActionAnimationName))
                    {
                        targetAnimationComponent.Stop(curActionAnimationName);
                        targetAnimationComponent.Play(curActionAnimationName);
                    }
                    else if (forceAcceptActionAfterDisable)
                    {
                        targetAnimationComponent.Play(curActionAnimationName);
                    }
                    else
                    {
                        targetAnimationComponent.CrossFade(curActionAnimationName, 0.1f);
                    }
                }
                // The clip is looked up by name, so a missing clip gives the fallback length
                // instead of a clip length.
                if (targetAnimationComponent[curActionAnimationName] != null)
                {
                    curActionAnimationLength = targetAnimationComponent[curActionAnimationName].length;
                }
                else
                {
                    curActionAnimationLength = UNKNOWN_ANIM_DURATION;
                }
                forceAcceptActionAfterDisable = false;

                acceptingBufferedActionFlag = 0;
                // The buffer is cleared before onStart because the AI skill's onStart buffers its
                // attack, which would otherwise be released here.
                releaseAction(bufferedAction);
                bufferedAction = null;

                curAction.onStart();

                // Per-action sound clips are indexed by the enum value; a missing array, an index
                // past its end or a null entry plays nothing.
                if (GameConfig.EnableSoundEffect)
                {
                    AudioClip[] curSoundEffectArray = unitAttribComponent.getCharInfo().soundEffects;
                    if (curSoundEffectArray != null &&
                        (int)curAction.actionEnum < curSoundEffectArray.Length &&
                        curSoundEffectArray[(int)curAction.actionEnum] != null)
                    {
                        audio.PlayOneShot(curSoundEffectArray[(int)curAction.actionEnum]);
                    }
                }
            }
            else if (curAction is ActionMove)
            {
                (curAction as ActionMove).velocity = (pendingAction as ActionMove).velocity;
                releaseAction(pendingAction);
                pendingAction = null;
            }
            else
            {
                releaseAction(pendingAction);
                pendingAction = null;
            }
        }

        if (curAction != null)
        {
            curAction.onUpdate();
        }

        // Knockback: the unit moves by it, slows toward zero on the ground without keeping a
        // downward part, then gains gravity. A 10 m/s sideways push on the ground loses
        // 20*0.02=0.4 of speed per 0.02 s step before gravity is added.
        if (!walkGiven)
        {
            if (characterController.enabled)
            {
                characterController.Move(impactVelocity * Time.deltaTime);
                if (characterController.isGrounded)
                {
                    impactVelocity = Vector3.MoveTowards(impactVelocity, Vector3.zero, IMPACT_GROUND_DECELERATION * Time.deltaTime);
                    impactVelocity.y = Mathf.Max(impactVelocity.y, 0);
                }
                impactVelocity += Physics.gravity * Time.deltaTime;
            }
        }
        else
        {
            impactVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// True when nothing is queued or running, or when the latest action allows interruption.
    /// </summary>
    public bool isAcceptingAction()
    {
        if (LatestAction == null || LatestAction.isAcceptingAction())
        {
            return true;
        }
        return false;
    }

    public bool isAcceptingBufferedAction()
    {
        return !(acceptingBufferedActionFlag == 0);
    }

    /// <summary>
    /// Reads only the running action, so a queued melee attack is not reported.
    /// </summary>
    public int CurNormalAttackSeq()
    {
        if (curAction != null)
        {
            return curAction.NormalAttackSeq;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// True only after onStart has completed.
    /// </summary>
    public bool OnStartDone
    {
        get
        {
            return onStartDone >= 2;
        }
    }

    /// <summary>
    /// Queues an action that needs no extra data. A pooled instance, or a pending one of the same
    /// type, is reused, and DIE is reset so its effects play again; without a pooled instance only
    /// IDLE and DIE can be created.
    /// </summary>
    public void setPendingAction(ActionEnum nextAction)
    {
        // A pending action of the same type is kept and only re-initialised below.
        if (pendingAction != null && pendingAction.actionEnum == nextAction)
        {
            // do nothing
        }
        else
        {
            Action allocatedAction = allocAction(nextAction);
            if (allocatedAction != null)
            {
                releaseAction(pendingAction);
                pendingAction = allocatedAction;
            }
            else
            {
                switch (nextAction)
                {
                    case ActionEnum.IDLE:
                        releaseAction(pendingAction);
                        pendingAction = new ActionIdle(this);
                        break;
                    case ActionEnum.DIE:
                        releaseAction(pendingAction);
                        pendingAction = new ActionDie(this);
                        break;
                    default:
                        Debug.LogError("unknown action class / missing parameter " + nextAction);
                        break;
                }
                return;
            }
        }

        if (pendingAction.actionEnum == ActionEnum.DIE)
        {
            (pendingAction as ActionDie).reinit();
        }
    }

    /// <summary>
    /// WALK variant; a reused or already pending walk only takes the new velocity.
    /// </summary>
    public void setPendingAction(ActionEnum nextAction, Vector3 velocity)
    {
        if (pendingAction != null && pendingAction.actionEnum == nextAction)
        {
            // do nothing
        }
        else
        {
            Action allocatedAction = allocAction(nextAction);
            if (allocatedAction != null)
            {
                releaseAction(pendingAction);
                pendingAction = allocatedAction;
            }
            else
            {
                switch (nextAction)
                {
                    case ActionEnum.WALK:
                        releaseAction(pendingAction);
                        pendingAction = new ActionMove(this, nextAction, velocity);
                        break;
                    default:
                        Debug.LogError("unknown action class / missing parameter " + nextAction);
                        break;
                }
                return;
            }
        }

        if (pendingAction is ActionMove)
        {
            (pendingAction as ActionMove).velocity = velocity;
        }
    }

    /// <summary>
    /// BEING_HIT variant; a reused or already pending reaction restarts with the new hit data.
    /// </summary>
    public void setPendingAction(ActionEnum nextAction, IAttacker attacker, AttackHitData attackHitData)
    {
        if (pendingAction != null && pendingAction.actionEnum == nextAction)
        {
            // do nothing
        }
        else
        {
            Action allocatedAction = allocAction(nextAction);
            if (allocatedAction != null)
            {
                releaseAction(pendingAction);
                pendingAction = allocatedAction;
            }
            else
            {
                switch (nextAction)
                {
                    case ActionEnum.BEING_HIT:
                        releaseAction(pendingAction);
                        pendingAction = new ActionBeingHit(this, nextAction, attacker, attackHitData);
                        break;
                    default:
                        Debug.LogError("unknown action class / missing parameter " + nextAction);
                        break;
                }
                return;
            }
        }

        if (pendingAction.actionEnum == ActionEnum.BEING_HIT)
        {
            (pendingAction as ActionBeingHit).reinit(attacker, attackHitData);
        }
    }

    /// <summary>
    /// Skill variant for melee, skill, dash and AI actions. The last argument is a combo index for
    /// melee and a skill id for SKILL_ATTACK and SKILL_ATTACK_AI. SKILL_ATTACK and DASH_STEP pay
    /// their cost as soon as they are queued, including when a pending one is re-initialised, and
    /// canPaySkillCost is not consulted here.
    /// </summary>
    public void setPendingAction(ActionEnum nextAction, SkillInfo skillInfo, float eulerAngleY, int normalAttackSeq)
    {
        if (pendingAction != null && pendingAction.actionEnum == nextAction)
        {
            // do nothing
        }
        else
        {
            Action allocatedAction = allocAction(nextAction);
            if (allocatedAction != null)
            {
                releaseAction(pendingAction);
                pendingAction = allocatedAction;
            }
            else
            {
                switch (nextAction)
                {
                    case ActionEnum.MELEE_ATTACK:
                        releaseAction(pendingAction);
                        pendingAction = new ActionMeleeAttack(this, nextAction, skillInfo, eulerAngleY, normalAttackSeq);
                        break;
                    case ActionEnum.SKILL_ATTACK:
                        releaseAction(pendingAction);
                        pendingAction = new ActionSkillAttack(this, nextAction, skillInfo, eulerAngleY, normalAttackSeq);
                        pendingAction.paySkillCost();
                        break;
                    case ActionEnum.DASH_STEP:
                        releaseAction(pendingAction);
                        pendingAction = new ActionDashStep(this, nextAction, skillInfo, eulerAngleY);
                        pendingAction.paySkillCost();
                        break;
                    case ActionEnum.SKILL_ATTACK_AI:
                        releaseAction(pendingAction);
                        // The AI action also gets readySkillInfo as its wind-up, and skillInfo
                        // becomes its queued attack.
                        pendingAction = new ActionSkillAttackAI(this, nextAction, readySkillInfo, skillInfo, eulerAngleY, normalAttackSeq);
                        break;
                    default:
                        Debug.LogError("unknown action class / missing parameter " + nextAction);
                        break;
                }
                return;
            }
        }

        switch (pendingAction.actionEnum)
        {
            case ActionEnum.MELEE_ATTACK:
                (pendingAction as ActionMeleeAttack).reinit(skillInfo, eulerAngleY, normalAttackSeq);
                break;
            case ActionEnum.SKILL_ATTACK:
                ActionSkillAttack skillAttack = pendingAction as ActionSkillAttack;
                skillAttack.reinit(skillInfo, eulerAngleY, normalAttackSeq);
                skillAttack.paySkillCost();
                break;
            case ActionEnum.DASH_STEP:
                ActionDashStep dashStep = pendingAction as ActionDashStep;
                dashStep.reinit(skillInfo, eulerAngleY);
                dashStep.paySkillCost();
                break;
            case ActionEnum.SKILL_ATTACK_AI:
                ActionSkillAttackAI skillAI = pendingAction as ActionSkillAttackAI;
                skillAI.reinit(readySkillInfo, skillInfo, eulerAngleY, normalAttackSeq);
                break;
            default:
                // Other values that map to a skill action only get their skill and yaw updated.
                if (pendingAction is ActionSkill)
                {
                    ActionSkill skillAction = pendingAction as ActionSkill;
                    skillAction.reinit(skillInfo, eulerAngleY);
                }
                break;
        }
    }

    /// <summary>
    /// Moves the buffered action to pending and pays its cost when it can be paid, or discards it
    /// otherwise; the buffer is empty either way.
    /// </summary>
    private void setPendingActionFromBufferred()
    {
        bool paySkill = bufferedAction.canPaySkillCost();
        if (paySkill)
        {
            releaseAction(pendingAction);
            pendingAction = bufferedAction;
            pendingAction.paySkillCost();
        }
        else
        {
            releaseAction(bufferedAction);
        }
        bufferedAction = null;
    }

    /// <summary>
    /// Takes a pooled instance for the type from its first slot, then from its second, or returns
    /// null so the caller constructs one; a type with value 3 uses slots 6 and 7.
    /// </summary>
    private Action allocAction(ActionEnum actionEnum)
    {
        Action action;
        int slotIndex = (int)actionEnum * ALLOC_ACTION;
        if (allocActionArray[slotIndex] != null)
        {
            action = allocActionArray[slotIndex];
            allocActionArray[slotIndex] = null;
            return action;
        }

        slotIndex += 1;
        if (allocActionArray[slotIndex] != null)
        {
            action = allocActionArray[slotIndex];
            allocActionArray[slotIndex] = null;
            return action;
        }
        return null;
    }

    /// <summary>
    /// Calls release on the action and stores it in the first free slot of its type; when both
    /// slots are taken the object is not pooled.
    /// </summary>
    private void releaseAction(Action freeAction)
    {
        if (freeAction == null)
        {
            return;
        }
        freeAction.release();

        int index = (int)freeAction.actionEnum * ALLOC_ACTION;
        if (allocActionArray[index] == null)
        {
            allocActionArray[index] = freeAction;
            return;
        }

        index += 1;
        if (allocActionArray[index] == null)
        {
            allocActionArray[index] = freeAction;
            return;
        }
    }

    /// <summary>
    /// In mode 2 the action goes straight to pending when the pending action accepts actions and
    /// the cost can be paid. In the other modes it is stored or re-initialised in the buffer
    /// without any payment; the cost is paid on promotion.
    /// </summary>
    public void setBufferedAction(ActionEnum nextAction, SkillInfo skillInfo, float eulerAngleY, int normalAttackSeq)
    {
        if (acceptingBufferedActionFlag == 2)
        {
            if (pendingAction == null ||
                pendingAction.isAcceptingAction())
            {
                bool paySkill = canPaySkillCost(nextAction, skillInfo, normalAttackSeq);
                if (paySkill)
                {
                    setPendingAction(nextAction, skillInfo, eulerAngleY, normalAttackSeq);
                }
            }
        }
        else
        {
            if (bufferedAction != null && bufferedAction.actionEnum == nextAction)
            {
                // do nothing
            }
            else
            {
                Action allocatedAction = allocAction(nextAction);
                if (allocatedAction != null)
                {
                    releaseAction(bufferedAction);
                    bufferedAction = allocatedAction;
                }
                else
                {
                    switch (nextAction)
                    {
                        case ActionEnum.MELEE_ATTACK:
                            releaseAction(bufferedAction);
                            bufferedAction = new ActionMeleeAttack(this, nextAction, skillInfo, eulerAngleY, normalAttackSeq);
                            break;
                        case ActionEnum.SKILL_ATTACK:
                            releaseAction(bufferedAction);
                            bufferedAction = new ActionSkillAttack(this, nextAction, skillInfo, eulerAngleY, normalAttackSeq);
                            break;
                        case ActionEnum.DASH_STEP:
                            releaseAction(bufferedAction);
                            bufferedAction = new ActionDashStep(this, nextAction, skillInfo, eulerAngleY);
                            break;
                        case ActionEnum.SKILL_ATTACK_AI:
                            releaseAction(bufferedAction);
                            bufferedAction = new ActionSkillAttackAI(this, nextAction, readySkillInfo, skillInfo, eulerAngleY, normalAttackSeq);
                            break;
                        default:
                            Debug.LogError("unknown action class / missing parameter " + nextAction);
                            break;
                    }
                    return;
                }
            }

            switch (bufferedAction.actionEnum)
            {
                case ActionEnum.MELEE_ATTACK:
                    (bufferedAction as ActionMeleeAttack).reinit(skillInfo, eulerAngleY, normalAttackSeq);
                    break;
                case ActionEnum.SKILL_ATTACK:
                    ActionSkillAttack skillAttack = bufferedAction as ActionSkillAttack;
                    skillAttack.reinit(skillInfo, eulerAngleY, normalAttackSeq);
                    break;
                case ActionEnum.DASH_STEP:
                    (bufferedAction as ActionDashStep).reinit(skillInfo, eulerAngleY);
                    break;
                case ActionEnum.SKILL_ATTACK_AI:
                    ActionSkillAttackAI skillAI = bufferedAction as ActionSkillAttackAI;
                    skillAI.reinit(readySkillInfo, skillInfo, eulerAngleY, normalAttackSeq);
                    break;
                default:
                    if (bufferedAction is ActionSkill)
                    {
                        ActionSkill skillAction = bufferedAction as ActionSkill;
                        skillAction.reinit(skillInfo, eulerAngleY);
                    }
                    break;
            }
        }
    }

    public void clearBufferedAction()
    {
        releaseAction(bufferedAction);
        bufferedAction = null;
    }

    /// <summary>
    /// Only SKILL_ATTACK and DASH_STEP have costs; everything else can always be paid.
    /// </summary>
    public bool canPaySkillCost(ActionEnum nextAction, SkillInfo skillInfo, int charSkillId)
    {
        if (nextAction == ActionEnum.SKILL_ATTACK ||
            nextAction == ActionEnum.DASH_STEP)
        {
            return unitAttribComponent.canPaySkillCost(charSkillId, skillInfo);
        }
        return true;
    }

    /// <summary>
    /// Runs every event with startTime ≤ time ≤ endTime and returns the earliest later event time,
    /// or float.MaxValue when none remain. With events at 0.2 and 0.4, a call with (-1, 0.02) runs
    /// nothing and returns 0.2; the next call at 0.22 runs the 0.2 event and returns 0.4. The
    /// returned time always lies above endTime, so the next window starts after this one.
    /// </summary>
    public float executeSkillEvent(SkillInfo skillInfo, float startTime, float endTime)
    {
        float result = float.MaxValue;
        foreach (SkillEvent eachEvent in skillInfo.events)
        {
            if (eachEvent.eventTime < startTime)
            {
                continue;
            }
            if (eachEvent.eventTime > endTime)
            {
                if (eachEvent.eventTime < result)
                {
                    result = eachEvent.eventTime;
                }
                continue;
            }
            switch (eachEvent.skillEventType)
            {
                case SkillEventEnum.DAMAGE_SINGLE:
                    // The nearest matching target takes the hit; SELF targeting returns the unit
                    // itself.
                    IAttacked target = searchSingleTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask);
                    if (target != null)
                    {
                        damageTarget(target, null, skillInfo, eachEvent);
                    }
                    break;
                case SkillEventEnum.DAMAGE_MULTIPLE:
                    // Battle attributes are computed once, only if at least one target is found,
                    // and shared by every target of the event.
                    UnitBattleAttrib ubAttrib = null;
                    foreach (IAttacked eachTarget in searchAllTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask))
                    {
                        if (ubAttrib == null)
                        {
                            ubAttrib = unitAttribComponent.calcBattleAttrib(eachEvent.paraDamageType);
                        }
                        damageTarget(eachTarget, ubAttrib, skillInfo, eachEvent);
                    }
                    break;
                case SkillEventEnum.WEAPON_TRAIL_ON:
                    if (meleeWeapon != null)
                    {
                        meleeWeapon.trailOn(eachEvent.para1);
                    }
                    break;
                case SkillEventEnum.WEAPON_TRAIL_OFF:
                    if (meleeWeapon != null)
                    {
                        meleeWeapon.trailOff(eachEvent.para1);
                    }
                    break;
                case SkillEventEnum.FIRE_BULLET:
                    // Player bullets and NPC bullets go on separate layers.
                    int bulletLayer = LayerMask.NameToLayer("Bullets");
                    if (!isPlayer())
                    {
                        bulletLayer = LayerMask.NameToLayer("NpcBullets");
                    }

                    bool bulletEmitterFlag = false;
                    //bullet shoot with emitter
                    if (meleeWeapon != null && meleeWeapon is TwoGunOnHand)
                    {
                        TwoGunOnHand twoGuns = meleeWeapon as TwoGunOnHand;

                        // para2 chooses the right (0) or left (1) gun emitter, para1 indexes
                        // skillInfo.bulletEvents for the bullet's damage data, and the special
                        // prefab replaces the normal one when it is enabled and assigned.
                        if (eachEvent.para2 == 0)
                        {
                            BulletEmitter emitter = twoGuns.BulletEmitterRight;
                            if (emitter != null)
                            {
                                Bullet pf = emitter.bulletPrefab;
                                if (GameConfig.EnableSpecialBullet && emitter.specialBulletPrefab != null)
                                {
                                    pf = emitter.specialBulletPrefab;
                                }

                                if (pf != null)
                                {
                                    Bullet bulletObj = Bullet.InstantiateFromCache(pf,
                                        transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                        transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles));
                                    bulletObj.gameObject.layer = bulletLayer;
                                    bulletObj.init(this, skillInfo,
                                        skillInfo.bulletEvents[eachEvent.para1],
                                        unitAttribComponent.calcBattleAttrib(skillInfo.bulletEvents[eachEvent.para1].paraDamageType),
                                        eachEvent.paraVelocity);
                                    bulletEmitterFlag = true;
                                }
                            }
                        }
                        else if (eachEvent.para2 == 1)
                        {
                            BulletEmitter emitter = twoGuns.BulletEmitterLeft;
                            if (emitter != null)
                            {
                                Bullet pf = emitter.bulletPrefab;
                                if (GameConfig.EnableSpecialBullet && emitter.specialBulletPrefab != null)
                                {
                                    pf = emitter.specialBulletPrefab;
                                }

                                if (pf != null)
                                {
                                    Bullet bulletObj = Bullet.InstantiateFromCache(pf,
                                        transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                        transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles));
                                    bulletObj.gameObject.layer = bulletLayer;
                                    bulletObj.init(this, skillInfo,
                                        skillInfo.bulletEvents[eachEvent.para1],
                                        unitAttribComponent.calcBattleAttrib(skillInfo.bulletEvents[eachEvent.para1].paraDamageType),
                                        eachEvent.paraVelocity);
                                    bulletEmitterFlag = true;
                                }
                            }
                        }
                    }

                    //bullet shoot without emitter
                    if (!bulletEmitterFlag)
                    {
                        // Without an emitter the event's own prefab is spawned at paraPos relative
                        // to the unit; a prefab without a Bullet component is only instantiated
                        // and gets no damage data.
                        Bullet bulletInfo = eachEvent.paraPrefab.GetComponent<Bullet>();
                        if (bulletInfo == null)
                        {
                            Transform bulletObj = (Transform)Object.Instantiate(eachEvent.paraPrefab,
                                transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                            bulletObj.gameObject.layer = bulletLayer;
                        }
                        else
                        {
                            Bullet bulletObj = Bullet.InstantiateFromCache(bulletInfo,
                                transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles));
                            bulletObj.gameObject.layer = bulletLayer;
                            bulletObj.init(this, skillInfo,
                                skillInfo.bulletEvents[eachEvent.para1],
                                unitAttribComponent.calcBattleAttrib(skillInfo.bulletEvents[eachEvent.para1].paraDamageType),
                                eachEvent.paraVelocity);
                        }
                    }
                    break;
                case SkillEventEnum.FIRE_PARTICLE:
                    Object.Instantiate(eachEvent.paraPrefab,
                        transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                        transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                    break;
                // These reach the skill action's own flag; the base action ignores them.
                case SkillEventEnum.ACCEPT_ACTION_ON:
                    curAction.setAcceptingActionFlag(true);
                    break;
                case SkillEventEnum.ACCEPT_ACTION_OFF:
                    curAction.setAcceptingActionFlag(false);
                    break;
                case SkillEventEnum.ACCEPT_BUFFER_ACTION:
                    acceptingBufferedActionFlag = 1;
                    break;
                case SkillEventEnum.ACCEPT_BUFFER_ACTION_OFF:
                    acceptingBufferedActionFlag = 0;
                    break;
                case SkillEventEnum.PEND_BUFFER_ACTION:
                case SkillEventEnum.PEND_BUFFER_ACTION_BUFFER_OFF:
                    // Promotes the buffered action when the pending slot accepts one and the mode
                    // is 0 or 1, then sets mode 2, or 0 for the _OFF variant; in mode 2, later
                    // setBufferedAction calls go straight to pending.
                    if (pendingAction == null ||
                        pendingAction.isAcceptingAction())
                    {
                        if (acceptingBufferedActionFlag == 0 ||
                            acceptingBufferedActionFlag == 1)
                        {
                            if (bufferedAction != null)
                            {
                                setPendingActionFromBufferred();
                            }
                        }
                    }
                    acceptingBufferedActionFlag = eachEvent.skillEventType == SkillEventEnum.PEND_BUFFER_ACTION_BUFFER_OFF ? 0 : 2;
                    break;
                case SkillEventEnum.HEAL_SINGLE:
                    IAttacked healTarget = searchSingleTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask);
                    if (healTarget != null)
                    {
                        healTarget.receiveHeal(this, skillInfo, eachEvent);
                    }
                    break;
                case SkillEventEnum.HEAL_MULTIPLE:
                    foreach (IAttacked eachTarget in searchAllTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask))
                    {
                        eachTarget.receiveHeal(this, skillInfo, eachEvent);
                    }
                    break;
                case SkillEventEnum.BUFF_SINGLE:
                    IAttacked buffTarget = searchSingleTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask);
                    if (buffTarget != null)
                    {
                        buffTarget.UnitAttribComponent.addBuff(eachEvent.paraBuffInfo, true);
                    }
                    break;
                case SkillEventEnum.BUFF_MULTIPLE:
                    foreach (IAttacked eachTarget in searchAllTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask))
                    {
                        eachTarget.UnitAttribComponent.addBuff(eachEvent.paraBuffInfo, true);
                    }
                    break;
                case SkillEventEnum.CLEAN_BUFF_SINGLE:
                    IAttacked cleanTarget = searchSingleTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask);
                    if (cleanTarget != null)
                    {
                        cleanTarget.UnitAttribComponent.cleanBuff(eachEvent.para1, eachEvent.para2, true);
                    }
                    break;
                case SkillEventEnum.CLEAN_BUFF_MULTIPLE:
                    foreach (IAttacked eachTarget in searchAllTargetInArea(
                        eachEvent.paraPos,
                        eachEvent.paraEulerAngles,
                        skillInfo.targetDead,
                        skillInfo.targetMask))
                    {
                        eachTarget.UnitAttribComponent.cleanBuff(eachEvent.para1, eachEvent.para2, true);
                    }
                    break;
                case SkillEventEnum.IGNORE_DAMAGE:
                    // para3 is scaled by 0.001, so a value of 500 gives 0.5 s of protection from
                    // every attacker.
                    addProtectFurtherDamage(eachEvent.para3 * 0.001f);
                    break;
                case SkillEventEnum.IGNORE_DAMAGE_PLAYER:
                    if (isPlayer())
                    {
                        addProtectFurtherDamage(eachEvent.para3 * 0.001f);
                    }
                    break;
                case SkillEventEnum.PARTICLE_EMIT_ON:
                    {
                        // para1 picks the particle slot, para2 a bone from
                        // SkillInfo.attachBoneNames, with 0 or a missing bone meaning the unit
                        // itself, and a nonzero para3 parents the effect to that transform.
                        int para1 = eachEvent.para1;

                        // The old effect in the slot stops emitting and is destroyed after its
                        // longest particle lifetime plus 0.1 s, so particles already emitted can
                        // fade out.
                        if (curActionParticles[para1] != null)
                        {
                            float maxEnergy = 0;
                            foreach (ParticleEmitter pe in curActionParticles[para1].GetComponentsInChildren<ParticleEmitter>())
                            {
                                pe.emit = false;
                                maxEnergy = Mathf.Max(maxEnergy, pe.maxEnergy);
                            }
                            Destroy(curActionParticles[para1].gameObject, maxEnergy + 0.1f);
                        }
                        Transform tr = transform;
                        if (eachEvent.para2 > 0)
                        {
                            tr = Unit.FindTransformRecursive(Unit.FindRootBone(transform), SkillInfo.attachBoneNames[eachEvent.para2]) ?? transform;
                        }

                        curActionParticles[para1] = (Transform)Object.Instantiate(eachEvent.paraPrefab,
                            tr.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                            tr.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                        if (eachEvent.para3 != 0)
                        {
                            curActionParticles[para1].parent = tr;
                        }
                    }
                    break;
                case SkillEventEnum.PARTICLE_EMIT_OFF:
                case SkillEventEnum.DETACH_BULLET:
                    {
                        int para1 = eachEvent.para1;

                        if (curActionParticles[para1] != null)
                        {
                            float maxEnergy = 0;
                            foreach (ParticleEmitter pe in curActionParticles[para1].GetComponentsInChildren<ParticleEmitter>())
                            {
                                pe.emit = false;
                                maxEnergy = Mathf.Max(maxEnergy, pe.maxEnergy);
                            }
                            // A nonzero para3 detaches the object first, so it stays where it is
                            // while its particles finish.
                            if (eachEvent.para3 != 0)
                            {
                                curActionParticles[para1].parent = null;
                            }
                            Destroy(curActionParticles[para1].gameObject, maxEnergy);
                        }
                        curActionParticles[para1] = null;
                    }
                    break;
                case SkillEventEnum.ATTACH_BULLET:
                    {
                        int para1 = eachEvent.para1;

                        // An old emitter in the slot only stops emitting and stays in the scene;
                        // any other object there is destroyed.
                        if (curActionParticles[para1] != null)
                        {
                            ParticleEmitter pe = curActionParticles[para1].particleEmitter;
                            if (pe != null)
                            {
                                pe.emit = false;
                            }
                            else
                            {
                                Destroy(curActionParticles[para1].gameObject);
                            }
                        }
                        Transform tr = transform;
                        if (eachEvent.para2 > 0)
                        {
                            tr = Unit.FindTransformRecursive(Unit.FindRootBone(transform), SkillInfo.attachBoneNames[eachEvent.para2]) ?? transform;
                        }

                        // The object is spawned relative to the unit, then made kinematic and
                        // parented to the chosen bone so it follows the animation; a Bullet prefab
                        // gets its damage data from bulletEvents[para3].
                        Bullet bulletInfo = eachEvent.paraPrefab.GetComponent<Bullet>();
                        if (bulletInfo == null)
                        {
                            curActionParticles[para1] = (Transform)Object.Instantiate(eachEvent.paraPrefab,
                                transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                        }
                        else
                        {
                            Bullet bulletObj = Bullet.InstantiateFromCache(bulletInfo,
                                transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                                transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles));
                            bulletObj.init(this, skillInfo,
                                skillInfo.bulletEvents[eachEvent.para3],
                                unitAttribComponent.calcBattleAttrib(skillInfo.bulletEvents[eachEvent.para3].paraDamageType),
                                eachEvent.paraVelocity);
                            curActionParticles[para1] = bulletObj.transform;
                        }

                        if (curActionParticles[para1].rigidbody != null)
                        {
                            curActionParticles[para1].rigidbody.isKinematic = true;
                        }
                        curActionParticles[para1].parent = tr;
                    }
                    break;
                case SkillEventEnum.SOUND_ONESHOT:
                    if (GameConfig.EnableSoundEffect && eachEvent.sound != null && audio != null)
                    {
                        // Volume is (para1+100)/100, so para1 0 gives full volume and -50 gives
                        // half.
                        audio.PlayOneShot(eachEvent.sound, (eachEvent.para1 + 100) * 0.01f);
                    }
                    break;
                case SkillEventEnum.SOUND_ON:
                    // Unlike SOUND_ONESHOT, the clip is assigned even when sound effects are off,
                    // and the source is marked as skill-owned so endSkillEvent stops it.
                    if (audio != null)
                    {
                        audio.Stop();
                        audio.clip = eachEvent.sound;
                        audio.volume = (eachEvent.para1 + 100) * 0.01f;
                        if (GameConfig.EnableSoundEffect)
                        {
                            audio.Play();
                        }
                        audioPlaying = SoundSource.SKILL_EVENT;
                    }
                    break;
                case SkillEventEnum.SOUND_OFF:
                    if (audio != null)
                    {
                        audio.Stop();
                        audioPlaying = SoundSource.NONE;
                    }
                    break;
                case SkillEventEnum.WARN_DAMAGE_LINE:
                    {
                        // The line starts at paraPos and runs along paraVelocity rotated by the
                        // event angles and the unit; its length is that vector's magnitude.
                        Vector3 damageLineOrigin = transform.TransformPoint(eachEvent.paraPos);
                        Vector3 damageLineVec = transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraVelocity;
                        Vector3 damageLineDir = damageLineVec.normalized;
                        float damageLineLength = damageLineVec.magnitude;
                        RaycastHit[] rchArray = Physics.RaycastAll(damageLineOrigin, damageLineDir, damageLineLength, IAttackedStatic.allAttackedLayerMask);

                        float minDist = float.MaxValue;
                        Unit minUnit = null;

                        // Every hostile unit hit is warned with false except the nearest, which
                        // gets true at the end. With hits at 5 then 3, the first becomes nearest
                        // and is then warned with false when the 3 m hit replaces it.
                        foreach (RaycastHit eachHit in rchArray)
                        {
                            if (!eachHit.collider.enabled)
                            {
                                continue;
                            }
                            Unit unit = Unit.getUnit(eachHit.collider);
                            if (unit != null && isHostileSide(unit.sideId, sideId))
                            {
                                if (eachHit.distance < minDist)
                                {
                                    if (minUnit != null)
                                    {
                                        minUnit.unitControllerComponent.warnDamageLine(this, damageLineOrigin, damageLineDir, damageLineLength, false);
                                    }

                                    minDist = eachHit.distance;
                                    minUnit = unit;
                                }
                                else
                                {
                                    unit.unitControllerComponent.warnDamageLine(this, damageLineOrigin, damageLineDir, damageLineLength, false);
                                }
                            }
                        }

                        if (minUnit != null)
                        {
                            minUnit.unitControllerComponent.warnDamageLine(this, damageLineOrigin, damageLineDir, damageLineLength, true);
                        }
                    }
                    break;
                case SkillEventEnum.CAMERA_VIBRATE:
                    if (isPlayer())
                    {
                        unitControllerComponent.cameraVibrate();
                    }
                    break;
                case SkillEventEnum.CAMERA_ZOOM_IN:
                    if (isPlayer())
                    {
                        unitControllerComponent.cameraZoomIn();
                    }
                    break;
                case SkillEventEnum.CAMERA_ZOOM_OUT:
                    if (isPlayer())
                    {
                        unitControllerComponent.cameraZoomOut();
                    }
                    break;
                // Player only: enters the transform state, chooses whether to keep the default
                // animations and replaces any previous transform effect.
                case SkillEventEnum.TRANSFORM_STATE:
                    if (isPlayer())
                    {
                        setTransformState(true);
                        transformStateUseDefaultAnim = unitAttribComponent.getCharInfo().noTransformState;
                        if (transformStateParticle != null)
                        {
                            Destroy(transformStateParticle.gameObject, 0.1f);
                        }
                        Transform tr = transform;
                        if (eachEvent.para2 > 0)
                        {
                            tr = Unit.FindTransformRecursive(Unit.FindRootBone(transform), SkillInfo.attachBoneNames[eachEvent.para2]) ?? transform;
                        }
                        transformStateParticle = (Transform)Object.Instantiate(eachEvent.paraPrefab,
                            tr.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                            tr.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                        if (eachEvent.para3 != 0)
                        {
                            transformStateParticle.parent = tr;
                        }
                    }
                    break;
                case SkillEventEnum.WEAPON_DISPLAY:
                    setWeaponDisplay(eachEvent.para1 > 0);
                    break;
                // Non-players only; setDead is called without a killer.
                case SkillEventEnum.SUICIDE:
                    if (!isPlayer())
                    {
                        unitAttribComponent.setDead(null);
                    }
                    break;
                case SkillEventEnum.EMIT_BOMB:
                    {
                        Transform bombObj = (Transform)Object.Instantiate(eachEvent.paraPrefab,
                            transform.TransformPoint(eachEvent.paraPos + eachEvent.paraPrefab.position),
                            transform.rotation * Quaternion.Euler(eachEvent.paraEulerAngles) * eachEvent.paraPrefab.rotation);
                        Bomb bombInfo = bombObj.GetComponent<Bomb>();
                        if (bombInfo != null) {
                            bombInfo.init(this, skillInfo);
                        }
                    }
                    break;
                // Hides or restores the model renderers; see setRendererDisplay.
                case SkillEventEnum.HIDE_RENDERER:
                    setRendererDisplay(false);
                    break;
                case SkillEventEnum.SHOW_RENDERER:
                    setRendererDisplay(true);
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Cleanup for skill end and cancel: stops the swing and trail 0, empties every particle slot
    /// and stops a sound started by a skill event.
    /// </summary>
    public void endSkillEvent()
    {
        if (meleeWeapon != null)
        {
            meleeWeapon.stopSwing();
            meleeWeapon.trailOff(0);
        }
        for (int ix = 0; ix < curActionParticles.Length; ix++)
        {
            if (curActionParticles[ix] != null)
            {
                ParticleEmitter pe = curActionParticles[ix].particleEmitter;
                if (pe != null)
                {
                    pe.emit = false;
                }
                else
                {
                    Destroy(curActionParticles[ix].gameObject);
                }
            }
            curActionParticles[ix] = null;
        }
        if (audioPlaying == SoundSource.SKILL_EVENT && audio != null)
        {
            audio.Stop();
            audioPlaying = SoundSource.NONE;
        }
    }

    /// <summary>
    /// True only while dying is the running action, nothing is queued, and three grounded seconds
    /// have passed.
    /// </summary>
    public bool isDyingFinish()
    {
        if (pendingAction == null &&
            curAction != null &&
            curAction.actionEnum == ActionEnum.DIE)
        {
            return curAction.getSubStep() >= 1;
        }
        return false;
    }

    /// <summary>
    /// True while a being-hit reaction plays its end animation; a queued action makes it false.
    /// </summary>
    public bool isWakingUp()
    {
        if (pendingAction == null &&
            curAction != null &&
            curAction.actionEnum == ActionEnum.BEING_HIT)
        {
            return !curAction.isFinish() && !(curAction.getSubStep() < 1);
        }
        return false;
    }

    /// <summary>
    /// Attack timing is exposed only for melee attacks; other actions return null.
    /// </summary>
    public SkillEvent getNextAttackEvent()
    {
        if (curAction == null)
        {
            return null;
        }

        if (curAction.actionEnum == ActionEnum.MELEE_ATTACK)
        {
            return (curAction as ActionSkill).NextAttackEvent;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Extrapolates the played time to the current frame time: an event at 0.5 with 0.3 played and
    /// 0.01 s since the last update gives 0.19 s left.
    /// </summary>
    public float getEventTimeFromNow(float eventTime)
    {
        return eventTime - (curActionPlayedTime + Time.time - lastUpdateCurActionTime);
    }

    /// <summary>
    /// Expects a current action. Returns how far the melee locomotion curves will carry the unit in
    /// local space from now until eventTime, or zero when locomotion is off or the time has already
    /// passed.
    /// </summary>
    public Vector3 getLocomotionDelta(float eventTime)
    {
        if (curAction.actionEnum == ActionEnum.MELEE_ATTACK)
        {
            SkillInfo skillInfo = (curAction as ActionSkill).skillInfo;
            if (!skillInfo.locomotionEnable || eventTime <= curActionPlayedTime)
            {
                return Vector3.zero;
            }
            return new Vector3(
                skillInfo.locomotionX.Evaluate(eventTime) - skillInfo.locomotionX.Evaluate(curActionPlayedTime),
                skillInfo.locomotionY.Evaluate(eventTime) - skillInfo.locomotionY.Evaluate(curActionPlayedTime),
                skillInfo.locomotionZ.Evaluate(eventTime) - skillInfo.locomotionZ.Evaluate(curActionPlayedTime));
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Uses an existing child Animation, or instantiates the character model, scales it by
    /// bodyRadius when that differs from 1, and parents it to the unit. The idle and walk clips are
    /// set to loop, and the state becomes 2.
    /// </summary>
    public void prepareModel(CharInfo charInfo)
    {
        targetAnimationComponent = GetComponentInChildren<Animation>();
        if (targetAnimationComponent == null)
        {
            targetAnimationComponent = (Animation)Object.Instantiate(charInfo.modelPrefabRef.getResLoaded(),
                                                                transform.position, transform.rotation);
            if (charInfo.bodyRadius < 1.0f - float.Epsilon ||
                charInfo.bodyRadius > 1.0f + float.Epsilon)
            {
                targetAnimationComponent.transform.localScale *= charInfo.bodyRadius;
            }
            targetAnimationComponent.transform.parent = transform;
        }

        targetAnimationComponent[ActionEnumInfo.table[(int)ActionEnum.IDLE].animationName].wrapMode = WrapMode.Loop;
        targetAnimationComponent[ActionEnumInfo.table[(int)ActionEnum.WALK].animationName].wrapMode = WrapMode.Loop;

        prepareModelDoneState = 2;
    }

    /// <summary>
    /// HOSTILE compares only side ids; every other type goes through isUnitRelationship with the
    /// attacker cast to a unit, which is null for attackers that are not units.
    /// </summary>
    public bool isTargetType(IAttacker attacker, int sourceSideId, SkillTargetEnum targetType)
    {
        if (targetType == SkillTargetEnum.HOSTILE)
        {
            return isHostileSide(sideId, sourceSideId);
        }

        if (!isUnitRelationship(this, sideId, attacker as Unit, sourceSideId, targetType))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Classifies the pair as exactly one of SELF, TEAMMATE_EXCLUSIVE, FRIEND_EXCLUSIVE,
    /// ALLY_EXCLUSIVE or HOSTILE, in that priority, then passes when targetType shares a bit with
    /// it. Two side-1 units without a team classify as FRIEND_EXCLUSIVE.
    /// </summary>
    public static bool isUnitRelationship(Unit targetUnit, int targetSideId, Unit sourceUnit, int sourceSideId, SkillTargetEnum targetType)
    {
        if (targetType == SkillTargetEnum.NONE)
        {
            return false;
        }

        if (targetType == SkillTargetEnum.ALL)
        {
            return true;
        }

        SkillTargetEnum targetVal = SkillTargetEnum.NONE;
        if (targetUnit == sourceUnit)  //same precise unit
        {
            targetVal = SkillTargetEnum.SELF;
        }
        else if (targetUnit != null && sourceUnit != null && targetUnit.team == sourceUnit.team && targetUnit.team != null)
        {
            // A shared team counts only when it is not null.
            targetVal = SkillTargetEnum.TEAMMATE_EXCLUSIVE;
        }
        else if (targetSideId == sourceSideId) //same side except teammates
        {
            targetVal = SkillTargetEnum.FRIEND_EXCLUSIVE;
        }
        else if (!isHostileSide(targetSideId, sourceSideId))  // not teammate and same side, but still not hostile
        {
            targetVal = SkillTargetEnum.ALLY_EXCLUSIVE;
        }
        else
        {
            targetVal = SkillTargetEnum.HOSTILE;
        }

        return (targetType & targetVal) == 0 ? false : true;
    }

    /// <summary>
    /// Lazily yields the targets in a skill area. A physics sphere around the body centre collects
    /// candidates, and each enabled collider's target must match the dead state and target type and
    /// then pass inUnitSearchArea in this unit's yaw frame; this unit itself passes without the
    /// area test.
    /// </summary>
    public IEnumerable<IAttacked> searchAllTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, bool targetDead, SkillTargetEnum targetType)
    {
        CharInfo charInfo = unitAttribComponent.getCharInfo();
        Vector3 charCenter = transform.position;
        charCenter.y += charInfo.bodyHeight * 0.5f;
        Vector3 searchCenter = charCenter;
        // The sphere must contain both shapes: radius 1 and height 2.4 give sqrt(1+5.76)=2.6, plus
        // the larger of the sector range and the length of the box dimensions.
        float searchSphereRadius = Mathf.Sqrt(charInfo.bodyRadius * charInfo.bodyRadius + charInfo.bodyHeight * charInfo.bodyHeight) +
            Mathf.Max(searchEAngles.z, searchDimension.magnitude);
        // Inverse of the centre-and-yaw transform, so a target position becomes a local offset
        // with z pointing ahead of this unit.
        Matrix4x4 toDeltaMatrix = Matrix4x4.TRS(charCenter, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;

        foreach (Collider foundCol in Physics.OverlapSphere(searchCenter, searchSphereRadius, IAttackedStatic.allAttackedLayerMask))
        {
            if (!foundCol.enabled)
            {
                continue;
            }
            IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
            if (foundTarget == null)
            {
                continue;
            }
            // A dead target matches only when targetDead is true, and a living one only when it is
            // false.
            if (foundTarget.UnitAttribComponent.IsDead != targetDead || !foundTarget.isTargetType(this, sideId, targetType))
            {
                continue;
            }

            if (Equals(foundTarget))
            {
                yield return foundTarget;
            }
            else if (foundTarget.inUnitSearchArea(transform,
                toDeltaMatrix.MultiplyPoint3x4(foundTarget.transform.position),
                charInfo.bodyRadius, charInfo.bodyHeight, searchDimension, searchEAngles))
            {
                yield return foundTarget;
            }
        }
    }

    /// <summary>
    /// SELF returns this unit without any checks; otherwise the candidate with the smallest squared
    /// distance between positions wins, keeping the first one on ties.
    /// </summary>
    public IAttacked searchSingleTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, bool targetDead, SkillTargetEnum targetType)
    {
        if (targetType == SkillTargetEnum.SELF)
        {
            return this;
        }

        IAttacked nearestTarget = null;
        float nearestSqrDist = float.MaxValue;
        foreach (IAttacked eachTarget in searchAllTargetInArea(searchDimension, searchEAngles, targetDead, targetType))
        {
            float sqrDist = (eachTarget.transform.position - transform.position).sqrMagnitude;
            if (nearestTarget == null || sqrDist < nearestSqrDist)
            {
                nearestTarget = eachTarget;
                nearestSqrDist = sqrDist;
            }
        }
        return nearestTarget;
    }

    /// <summary>
    /// Tests this unit as a target against a searcher's box and sector, where localDelta is its
    /// offset in the searcher's yaw frame. Both tests treat the bodies as cylinders and compare the
    /// gaps between them rather than the centres.
    /// </summary>
    public bool inUnitSearchArea(Transform searcherTransform, Vector3 localDelta, float searcherBodyRadius, float searcherBodyHeight, Vector3 searchDimension, Vector3 searchEAngles)
    {
        CharInfo charInfo = unitAttribComponent.getCharInfo();
        localDelta.y += (charInfo.bodyHeight - searcherBodyHeight) * 0.5f;
        float hDist = Vector3B.HMagnitude(localDelta);
        float sumRadius = searcherBodyRadius + charInfo.bodyRadius;
        float halfSumHeight = (searcherBodyHeight + charInfo.bodyHeight) * 0.5f;

        //box area
        Vector3 boxGap = new Vector3(
            Mathf.Max(Mathf.Abs(localDelta.x) - searchDimension.x, 0),
            Mathf.Max(Mathf.Abs(localDelta.y) - searchDimension.y, 0),
            Mathf.Max(Mathf.Abs(localDelta.z - searchDimension.z * 0.5f) - searchDimension.z * 0.5f, 0));
        // Box: half-width dimension.x, half-height dimension.y, and depth dimension.z from the
        // searcher forward. It applies only ahead of the searcher or when the bodies overlap
        // horizontally, and passes when the horizontal gap fits within the summed radii and the
        // vertical gap within half the summed heights.
        if (localDelta.z >= 0 || hDist <= sumRadius)
        {
            if (Vector3B.HSqrMagnitude(boxGap) <= sumRadius * sumRadius && boxGap.y <= halfSumHeight)
            {
                return true;
            }
        }

        //sector area
        float extraAngle = charInfo.bodyRadius < hDist ? Mathf.Asin(charInfo.bodyRadius / hDist) * Mathf.Rad2Deg : 90f;
        float hGap = Mathf.Max(hDist - sumRadius, 0);
        float vGap = Mathf.Max(Mathf.Abs(localDelta.y) - halfSumHeight, 0);
        // Sector: searchEAngles.z is the range, y the half angle to each side and x the elevation
        // limit. Range 3 with gaps 2 and 1 passes, since 4+1≤9; a half angle of 180 or more, or an
        // elevation of 89 or more, removes that limit.
        if (hGap * hGap + vGap * vGap <= searchEAngles.z * searchEAngles.z)
        {
            if (searchEAngles.y >= 180f || Mathf.Abs(Vector3B.EulerY(localDelta)) <= searchEAngles.y + extraAngle)
            {
                if (vGap <= searchEAngles.z)
                {
                    if (searchEAngles.x >= 89f || vGap <= hDist * Mathf.Tan(searchEAngles.x * Mathf.Deg2Rad))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clamps a point into the body cylinder, horizontally onto bodyRadius and vertically between
    /// the feet and bodyHeight. With radius 1 and height 2.4, a point 3 m away at height 5 becomes
    /// a point 1 m out at height 2.4.
    /// </summary>
    public Vector3 ClosestPointOnBounds(Vector3 testPos)
    {
        CharInfo charInfo = unitAttribComponent.getCharInfo();
        Vector3 delta = testPos - transform.position;
        float hDist = Vector3B.HMagnitude(delta);
        if (hDist > charInfo.bodyRadius)
        {
            delta.x *= charInfo.bodyRadius / hDist;
            delta.z *= charInfo.bodyRadius / hDist;
        }
        delta.y = Mathf.Clamp(delta.y, 0, charInfo.bodyHeight);
        return transform.position + delta;
    }

    /// <summary>
    /// Looks only two levels down, at the children of each direct child of tr.
    /// </summary>
    public static Transform FindRootBone(Transform tr)
    {
        foreach (Transform eachChild in tr)
        {
            foreach (Transform eachChildChild in eachChild)
            {
                if (eachChildChild.name.Equals(ROOT_BONE_NAME))
                {
                    return eachChildChild;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Depth-first search by exact name; returns null when tr is null or no name matches.
    /// </summary>
    public static Transform FindTransformRecursive(Transform tr, string boneName)
    {
        if (tr == null)
        {
            return null;
        }

        if (tr.name.Equals(boneName))
        {
            return tr;
        }
        foreach (Transform eachChild in tr)
        {
            Transform result = FindTransformRecursive(eachChild, boneName);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// The output array keeps the input order; bones not found under rootBone stay null.
    /// </summary>
    public static Transform[] FindMatchBones(Transform[] srcBones, Transform rootBone)
    {
        Transform[] dstBones = new Transform[srcBones.Length];
        for (var i = 0; i < srcBones.Length; i++)
        {
            dstBones[i] = FindTransformRecursive(rootBone, srcBones[i].name);
        }
        return dstBones;
    }

    /// <summary>
    /// Rejects colliders on non-unit layers before any component lookup, then looks for a Unit on
    /// the collider and then on its attached rigidbody.
    /// </summary>
    public static Unit getUnit(Collider colld)
    {
        if (((1 << colld.gameObject.layer) & Unit.allUnitsLayerMask) == 0)
        {
            return null;
        }

        Unit result = colld.GetComponent<Unit>();
        if (result == null)
        {
            Rigidbody rigid = colld.attachedRigidbody;
            if (rigid != null)
            {
                result = rigid.GetComponent<Unit>();
            }
        }
        return result;
    }

    /// <summary>
    /// Identity is compared by instance id, so only this very object matches.
    /// </summary>
    public bool Equals(IAttacked target)
    {
        return this.GetInstanceID() == target.GetInstanceID();
    }

    /// <summary>
    /// Replaces the held weapon. A two-handed shooting weapon on a character with no dual-weapon
    /// motion uses its right-hand prefab, and the second attachment moves into the first. The
    /// motion category is always updated, while an unarmed type, a missing root bone or a failed
    /// equip leaves no weapon object.
    /// </summary>
    public void changeMeleeWeapon(AbstractWeaponOnHand weaponModelPrefab,
                                  Transform attachModelPrefab = null,
                                  int weaponRare = 0,
                                  Transform attachModelPrefab2 = null,
                                  WeaponOnHandParam weaponOnHandParam = null)
    {
        if (meleeWeapon != null)
        {
            meleeWeapon.trailOff(0);
            Destroy(meleeWeapon.gameObject);
            meleeWeapon = null;
        }

        if (weaponModelPrefab.weaponType == WeaponType.NSHOOT_2H)
        {
            WeaponOnHandCategory counterMotion = unitAttribComponent.getCharInfo().findFirstTwoWeaponOnHandCategory();
            //no counter, equips by doubling.
            if (counterMotion == null)
            {
                weaponModelPrefab = (weaponModelPrefab as TwoWeaponOnHand).weaponOnHandRightPrfab;
                if (attachModelPrefab2 != null)
                {
                    attachModelPrefab = attachModelPrefab2;
                }
                attachModelPrefab2 = null;
            }
        }
        meleeWeaponMotion = unitAttribComponent.getCharInfo().findWeaponOnHandCategory(weaponModelPrefab.weaponType);
        if (weaponModelPrefab.weaponType != WeaponType.UNARMED)
        {
            Transform rootBone = Unit.FindRootBone(transform);
            if (rootBone != null)
            {
                meleeWeapon = Object.Instantiate(weaponModelPrefab) as AbstractWeaponOnHand;
                if (!meleeWeapon.equip(rootBone, attachModelPrefab, weaponRare, attachModelPrefab2, weaponOnHandParam))
                {
                    Destroy(meleeWeapon.gameObject);
                    meleeWeapon = null;
                }
            }
        }
    }

    /// <summary>
    /// Range of the first move in the weapon's normal attack sequence; zero, with both outputs
    /// cleared, when there is none.
    /// </summary>
    public float calcNormalAttackRange(out bool isBulletRange, out float normalAttackDelay)
    {
        if (meleeWeaponMotion == null || meleeWeaponMotion.normalAttackSeq.Length <= 0)
        {
            isBulletRange = false;
            normalAttackDelay = 0;
            return 0;
        }
        return meleeWeaponMotion.normalAttackSeq[0].calcAttackRange(out isBulletRange, out normalAttackDelay);
    }

    /// <summary>
    /// Predicts where curve locomotion leaves the unit when the skill and its end clip finish, and
    /// how long until then; without locomotion it returns the current position and 0.
    /// </summary>
    public Vector3 calcSkillEndPosition(out float skillEndDelay)
    {
        SkillInfo skillInfo = CurActionSkillInfo;
        skillEndDelay = 0;
        if (skillInfo == null || !skillInfo.locomotionEnable)
        {
            return transform.position;
        }
        float totalTime = targetAnimationComponent[skillInfo.animationName].length;
        if (!string.IsNullOrEmpty(skillInfo.endAnimationName))
        {
            totalTime += targetAnimationComponent[skillInfo.endAnimationName].length;
        }
        skillEndDelay = totalTime - curActionPlayedTime;
        return transform.TransformPoint(
                skillInfo.locomotionX.Evaluate(totalTime) - skillInfo.locomotionX.Evaluate(curActionPlayedTime),
                skillInfo.locomotionY.Evaluate(totalTime) - skillInfo.locomotionY.Evaluate(curActionPlayedTime),
                skillInfo.locomotionZ.Evaluate(totalTime) - skillInfo.locomotionZ.Evaluate(curActionPlayedTime));
    }

    /// <summary>
    /// Replaces the object in one slot, and a null prefab only clears it. The copy goes under the
    /// named bone with the prefab's local position, rotation and scale, and nothing is attached
    /// when the bone is missing.
    /// </summary>
    public void changeEquipmentAttachment(int equipSlot, Transform attachModelPrefab, string attachBoneName)
    {
        if (equipmentAttachment[equipSlot] != null)
        {
            Destroy(equipmentAttachment[equipSlot].gameObject);
            equipmentAttachment[equipSlot] = null;
        }
        if (attachModelPrefab != null)
        {
            Transform rootBone = FindRootBone(transform);
            if (rootBone != null)
            {
                Transform targetBone = FindTransformRecursive(rootBone, attachBoneName);
                if (targetBone != null)
                {
                    Transform attachObj = Object.Instantiate(attachModelPrefab) as Transform;
                    equipmentAttachment[equipSlot] = attachObj;
                    attachObj.parent = targetBone;
                    attachObj.localPosition = attachModelPrefab.localPosition;
                    attachObj.localRotation = attachModelPrefab.localRotation;
                    attachObj.localScale = attachModelPrefab.localScale;
                }
            }
        }
    }

    /// <summary>
    /// Player only, for hit data with a protection time. The same-attacker window and the id are
    /// replaced when the new window ends later, and the other-attacker window likewise; values 0.5
    /// and 0.2 at time 10 block that attacker until 10.5 and everyone else until 10.2.
    /// </summary>
    public void addProtectFurtherDamage(IAttacker attacker, AttackHitData attackHitData)
    {
        if (attacker == null || !isPlayer())
        {
            return;
        }

        if (attackHitData.protectPlayerTime <= 0 && attackHitData.protectPlayerFromOtherTime <= 0)
        {
            return;
        }

        if (!protectAttackerFlag || protectSameAttackerExpireTime < Time.time + attackHitData.protectPlayerTime)
        {
            protectAttackerUnitInstId = attacker != null ? attacker.GetInstanceID() : 0;
            protectSameAttackerExpireTime = Time.time + attackHitData.protectPlayerTime;
        }

        if (!protectAttackerFlag || protectOtherAttackExpireTime < Time.time + attackHitData.protectPlayerFromOtherTime)
        {
            protectOtherAttackExpireTime = Time.time + attackHitData.protectPlayerFromOtherTime;
        }

        protectAttackerFlag = true;
    }

    /// <summary>
    /// Skill-driven variant: both windows last protectDuration and the id becomes 0, so only
    /// attackers reporting id 0 fall under the same-attacker window.
    /// </summary>
    public void addProtectFurtherDamage(float protectDuration)
    {
        if (!protectAttackerFlag || protectSameAttackerExpireTime < Time.time + protectDuration)
        {
            protectAttackerUnitInstId = 0;
            protectSameAttackerExpireTime = Time.time + protectDuration;
        }

        if (!protectAttackerFlag || protectOtherAttackExpireTime < Time.time + protectDuration)
        {
            protectOtherAttackExpireTime = Time.time + protectDuration;
        }

        protectAttackerFlag = true;
    }

    /// <summary>
    /// Blocks damage while the matching protection window is open or while the latest action
    /// refuses damage; a null attacker uses id 0.
    /// </summary>
    public bool canSufferDamage(IAttacker attacker, int sourceSideId)
    {
        int attackerInstId = attacker != null ? attacker.GetInstanceID() : 0;
        if (protectAttackerFlag)
        {
            if (Time.time < (attackerInstId == protectAttackerUnitInstId ? protectSameAttackerExpireTime : protectOtherAttackExpireTime))
            {
                return false;
            }
        }

        if (LatestAction != null && !LatestAction.canSufferDamage())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns whether any handler ran, so damageTarget knows to check protection again.
    /// </summary>
    public bool execBeforeHitEvent(IAttacker attacker)
    {
        if (beforeHitEvent != null)
        {
            beforeHitEvent(attacker);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies one damage event: protection checks, buff, damage, then hit reaction, knockback and
    /// hit particle, and finally the hit and kill events. A null battle attribute is computed from
    /// the event's damage type.
    /// </summary>
    public void damageTarget(IAttacked target, UnitBattleAttrib attackerBattleAttrib, SkillInfo skillInfo, SkillEvent skillEvent)
    {
        if (!target.canSufferDamage(this, sideId))
        {
            return;
        }

        if (target.execBeforeHitEvent(this))
        {
            if (!target.canSufferDamage(this, sideId))
            {
                return;
            }
        }

        if (attackerBattleAttrib == null)
        {
            attackerBattleAttrib = unitAttribComponent.calcBattleAttrib(skillEvent.paraDamageType);
        }

        DamageResult damageResult = DamageResult.NOEFFECT;
        if (skillEvent.paraBuffInfo != null)
        {
            target.UnitAttribComponent.addBuff(skillEvent.paraBuffInfo, true);
        }
        if (skillEvent.paraDamageType != DamageType.NONE)
        {
            damageResult = target.UnitAttribComponent.sufferAttackDamage(
                this,
                skillEvent.paraDamageType,
                attackerBattleAttrib,
                skillEvent.para1,
                skillEvent.para2,
                skillEvent.para3);
        }

        // NOEFFECT, which buff-only events with damage type NONE produce, still gets the reaction
        // and effects; any other result needs the HIT bit for them.
        if (damageResult == DamageResult.NOEFFECT || (damageResult & DamageResult.HIT) != 0)
        {
            // A killing blow passes no hit data, so no being-hit reaction is queued for it.
            AttackHitData attackHitData = (damageResult & DamageResult.KILL) == 0 && skillEvent.attackHitInfo != null ? skillEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef) : null;
            target.onSufferDamage(this, damageResult, attackHitData);

            Vector3 attackDelta = target.transform.position - transform.position;
            // Knockback is given relative to the attack direction; see transformVector.
            if (skillEvent.paraVelocity != Vector3.zero)
            {
                target.addImpact(transformVector(skillEvent.paraVelocity, attackDelta));
            }

            if (skillEvent.paraPrefab != null)
            {
                // The particle goes to the closest point of the target's body to the attacker's
                // mid-height, pulled inward by HITTED_PARTICLE_MARGIN but not past the axis: a
                // point 1.2 m out moves to 0.7 m, and one 0.3 m out moves onto the axis.
                Vector3 centerPosition = target.ClosestPointOnBounds(transform.TransformPoint(new Vector3(0, unitAttribComponent.getCharInfo().bodyHeight * 0.5f, 0)));
                float centerBoundDist = Vector3B.HDistance(centerPosition, target.transform.position);
                if (centerBoundDist > 0)
                {
                    float minDist = Mathf.Max(centerBoundDist - HITTED_PARTICLE_MARGIN, 0);
                    centerPosition += Vector3B.HNormalized(centerPosition - target.transform.position) * (minDist - centerBoundDist);
                }
                Object.Instantiate(skillEvent.paraPrefab, centerPosition,
                    Vector3B.EulerYQuaternion(Vector3B.EulerY(attackDelta, transform.eulerAngles.y, 1e-5f)));
            }
        }
        if ((damageResult & DamageResult.HIT) != 0)
        {
            // The low 24 bits of the result hold the damage amount.
            onMakeDamage(target, (int)damageResult & 0xFFFFFF);
        }
        if ((damageResult & DamageResult.KILL) != 0)
        {
            onKill(target);
        }
    }

    /// <summary>
    /// A KILL bit in the heal result triggers onRevive, and a HIT bit spawns the heal effect as a
    /// child of the unit.
    /// </summary>
    public void receiveHeal(IAttacker srcUnit, SkillInfo skillInfo, SkillEvent skillEvent)
    {
        DamageResult healResult = unitAttribComponent.sufferHeal(srcUnit, skillEvent.para1, skillEvent.para2, skillEvent.paraHealDead, true);

        if ((healResult & DamageResult.KILL) != 0)
        {
            //healed from DEAD state
            onRevive();
        }

        if ((healResult & DamageResult.HIT) != 0 && skillEvent.paraPrefab != null)
        {
            Transform healParticleObj = (Transform)Object.Instantiate(skillEvent.paraPrefab, transform.position, transform.rotation);
            healParticleObj.parent = transform;
        }
    }

    /// <summary>
    /// Shows the damage number, then queues a being-hit reaction and grants protection when hit
    /// data is given, and finally raises beingHitEvent.
    /// </summary>
    public void onSufferDamage(IAttacker attacker, DamageResult damageResult, AttackHitData attackHitData)
    {
        if (((int)damageResult & 0xFFFFFF) > 0 && damageTextPrefab != null)
        {
            if (damageTextInstance != null)
            {
                Destroy(damageTextInstance.gameObject, 0.03f);
                damageTextInstance = null;
            }
            // The critical prefab is used for a critical hit when one is assigned; with only the
            // normal prefab, a critical hit plays its "DamageText-battle-critical" clip if present
            // and otherwise uses the default clip length.
            Transform damageText = (damageResult & DamageResult.CRITICAL) != 0
               && damageCriticalTextPrefab != null ? damageCriticalTextPrefab : damageTextPrefab;
            Transform dtObj = (Transform)Object.Instantiate(damageText,
                                                            transform.position + damageText.transform.localPosition, transform.rotation);
            dtObj.parent = transform;
            TextMesh tm = dtObj.GetComponentInChildren<TextMesh>();
            tm.text = ((int)damageResult & 0xFFFFFF).ToString();
            Animation dtObjAnim = dtObj.GetComponentInChildren<Animation>();
            if ((damageResult & DamageResult.CRITICAL) != 0 && damageText == damageTextPrefab)
            {
                AnimationState animState;
                if ((animState = dtObjAnim["DamageText-battle-critical"]) != null)
                {
                    dtObjAnim.Play("DamageText-battle-critical");
                    Destroy(dtObj.gameObject, animState.length);
                }
                else
                {
                    //critical not found, cancel 
                    Destroy(dtObj.gameObject, dtObjAnim.clip.length);
                }
            }
            else
            {
                //normal damage
                Destroy(dtObj.gameObject, dtObjAnim.clip.length);
            }
            damageTextInstance = dtObj;
        }

        if (attackHitData != null)
        {
            if (LatestActionEnum == ActionEnum.BEING_HIT)
            {
                AttackHitData curHitData = (LatestAction as ActionBeingHit).attackHitData;
                // A weaker hit never replaces the current reaction, an equal one does so only
                // after the current action has played longer than the current minActionTime, and a
                // stronger one always does. A level 2 hit over a level 2 reaction with
                // minActionTime 0.3 is ignored at 0.2 s and accepted at 0.4 s.
                if (curHitData != null && attackHitData.beingHitLevel <= curHitData.beingHitLevel &&
                    !(attackHitData.beingHitLevel == curHitData.beingHitLevel &&
                    curActionPlayedTime > curHitData.minActionTime))
                {
                    //do not update action
                }
                else
                {
                    setPendingAction(ActionEnum.BEING_HIT, attacker, attackHitData);
                }
            }
            else
            {
                setPendingAction(ActionEnum.BEING_HIT, attacker, attackHitData);
            }

            addProtectFurtherDamage(attacker, attackHitData);
        }

        if (beingHitEvent != null)
        {
            beingHitEvent(attacker);
        }
    }

    public void onDie()
    {
        onDie(null);
    }

    /// <summary>
    /// Queues the die action, drops protection, removes the unit from targeting and the living
    /// lists, disables its radar host and raises beingHitEvent with the killer.
    /// </summary>
    public void onDie(IAttacker attacker)
    {
        setPendingAction(ActionEnum.DIE);

        protectAttackerFlag = false;
        protectAttackerUnitInstId = 0;

        Targetable = false;
        Unit.livingUnits.Remove(this);
        IAttackedStatic.livingAttackTargets.Remove(this);

        RadarObjectHost roh = GetComponent<RadarObjectHost>();
        if (roh != null)
        {
            roh.enabled = false;
        }

        if (beingHitEvent != null)
        {
            beingHitEvent(attacker);
        }
    }

    /// <summary>
    /// Undoes onDie: queues IDLE, registers again without duplicates, recomputes targetability and
    /// re-enables the controller that the die action may have turned off.
    /// </summary>
    public void onRevive()
    {
        setPendingAction(ActionEnum.IDLE);
        if (!Unit.livingUnits.Contains(this))
        {
            Unit.livingUnits.Add(this);
        }
        if (!IAttackedStatic.livingAttackTargets.Contains(this))
        {
            IAttackedStatic.livingAttackTargets.Add(this);
        }
        Targetable = gameObject.active && enabled && !unitAttribComponent.IsDead && !unitAttribComponent.IsInvisible;
        characterController.enabled = true;

        RadarObjectHost roh = GetComponent<RadarObjectHost>();
        if (roh != null)
        {
            roh.enabled = true;
        }
        if (reviveEvent != null)
        {
            reviveEvent();
        }
    }

    public void onKill(IAttacked target)
    {
        if (killEvent != null)
        {
            killEvent(target);
        }
    }

    public void onMakeDamage(IAttacked target, int damage)
    {
        if (damageHitEvent != null)
        {
            damageHitEvent(damage);
        }
    }

    /// <summary>
    /// Maps a local vector onto the horizontal attack direction, with z along it, y up and x to its
    /// right; when the target sits on the attacker, the attacker's facing is used. (0,2,5) with the
    /// target on +x gives (5,2,0).
    /// </summary>
    public Vector3 transformVector(Vector3 srcVec, Vector3 atVec)
    {
        atVec.y = 0;
        float atDirSQLength = atVec.sqrMagnitude;
        if (atDirSQLength < 1e-6f)
        {
            float atAngleRadY = transform.eulerAngles.y * Mathf.Deg2Rad;
            atVec.x = Mathf.Sin(atAngleRadY);
            atVec.z = Mathf.Cos(atAngleRadY);
        }
        else
        {
            atVec.Normalize();
        }
        Vector3 atVecSide = Vector3.Cross(Vector3.up, atVec);
        return atVecSide * srcVec.x + Vector3.up * srcVec.y + atVec * srcVec.z;
    }

    /// <summary>
    /// Divides the force by the rigidbody mass. With no current knockback the result replaces it;
    /// when the push has a positive part along the current motion, the speed along that direction
    /// becomes the larger of the two and the sideways part is kept; otherwise the push is added.
    /// </summary>
    public void addImpact(Vector3 impactForce)
    {
        Vector3 impactDelta = impactForce * (1.0f / rigidbody.mass);
        float curImpactMag = impactVelocity.magnitude;
        if (curImpactMag <= 1e-5f)
        {
            impactVelocity = impactDelta;
        }
        else
        {
            Vector3 curImpactDir = impactVelocity * (1.0f / curImpactMag);
            float parallelMag = Vector3.Dot(impactForce, curImpactDir);
            Vector3 orthogonalVec = impactDelta - curImpactDir * parallelMag;

            if (parallelMag > 0)
            {
                impactVelocity = Mathf.Max(parallelMag, curImpactMag) * curImpactDir + orthogonalVec;
            }
            else
            {
                impactVelocity += impactDelta;
            }
        }
    }

    /// <summary>
    /// Toggles only renderer index 0 of the held weapon.
    /// </summary>
    public void setWeaponDisplay(bool state)
    {
        if (meleeWeapon != null)
        {
            if (state)
            {
                meleeWeapon.rendererOn(0);
            }
            else
            {
                meleeWeapon.rendererOff(0);
            }
        }
    }

    /// <summary>
    /// Renderers hidden by setRendererDisplay(false); only these are re-enabled, so renderers that
    /// were already off stay off.
    /// </summary>
    List<Renderer> hideRendererList = null;
    /// <summary>
    /// Showing without an earlier hide does nothing; hiding also hides the enemy arrow and disables
    /// its component.
    /// </summary>
    public void setRendererDisplay(bool state)
    {
        if (state)
        {
            if (hideRendererList == null)
            {
                return;
            }
            foreach (Renderer eachRenderer in hideRendererList)
            {
                eachRenderer.enabled = true;
            }
            EnemyArrow ea = GetComponent<EnemyArrow>();
            if (ea != null)
            {
                ea.arrowTransform.renderer.enabled = true;
                ea.enabled = true;
            }
            hideRendererList.Clear();
        }
        else
        {
            if (hideRendererList == null)
            {
                hideRendererList = new List<Renderer>();
            }
            Renderer[] rendererArray = targetAnimationComponent.GetComponentsInChildren<Renderer>();
            foreach (Renderer eachRenderer in rendererArray)
            {
                if (eachRenderer.enabled)
                {
                    eachRenderer.enabled = false;
                    hideRendererList.Add(eachRenderer);
                }
            }
            EnemyArrow ea = GetComponent<EnemyArrow>();
            if (ea != null)
            {
                ea.arrowTransform.renderer.enabled = false;
                ea.enabled = false;
            }
        }
    }

    public bool getTransformState()
    {
        return transformState;
    }

    /// <summary>
    /// The weapon is hidden while transformed, and leaving the state schedules the transform effect
    /// for destruction.
    /// </summary>
    public void setTransformState(bool state)
    {
        if (state != transformState)
        {
            transformState = state;
            setWeaponDisplay(!state);
            if (!transformState && transformStateParticle != null)
            {
                Destroy(transformStateParticle.gameObject, 0.1f);
            }
        }
    }

    //IAttacked implements
    int IAttacker.GetInstanceID()
    {
        // These explicit interface members forward to the MonoBehaviour's own members, so a Unit
        // can serve as both an IAttacker and an IAttacked.
        return this.GetInstanceID();
    }
    GameObject IAttacker.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
    Transform IAttacker.transform
    {
        get
        {
            return this.transform;
        }
    }

    int IAttacked.GetInstanceID()
    {
        return this.GetInstanceID();
    }
    GameObject IAttacked.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
    Transform IAttacked.transform
    {
        get
        {
            return this.transform;
        }
    }
}
