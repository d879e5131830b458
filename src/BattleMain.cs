using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controller of a battle scene, on the GameObject named "BattleMain" (the battle twin of
/// CampMain, with the same textResInstance).
/// Start builds the player team from Inventory (battleCharUniqueIds, battleSupporterUniqueId,
/// battleGuestCharArray) out of playerUnitPrefab / guestUnitPrefab, runs the BattleStart countdown
/// (the scene spawner waits for it), then counts time, kills, hit chains, cash and waves.
/// The first team member is the controlled PlayerUnit; when it dies the next living member takes
/// over where it fell. The battle is won when the scene spawner's last enemy dies (or the stage's
/// winKoCount kills / winBossNameIds bosses are reached) and lost when the whole team is dead or
/// the stage's timeLimit runs out. state then goes WINNING -> WIN_REPORT or LOSING -> LOSE_REPORT;
/// the end-stage GUI (GUIEndStageEventHandler) reads it and shows the results.
/// </summary>
[AddComponentMenu("battle field/BattleMain")]
public class BattleMain : MonoBehaviour
{
	public enum InterfaceState
	{
		/// <summary>Team being built, countdown running.</summary>
		STARTING,
		/// <summary>Fighting.</summary>
		BATTLE,
		WINNING,
		WIN_REPORT,
		LOSING,
		LOSE_REPORT,
	}

	/// <summary>
	/// Seconds the WINNING / LOSING state lasts before the report state.
	/// </summary>
	const float REPORT_DELAY = 2f;
	/// <summary>
	/// Seconds between a player's death and the next team member taking over.
	/// </summary>
	const float RELAY_DELAY = 1.5f;
	/// <summary>
	/// Hits closer together than this (seconds) make one chain.
	/// </summary>
	const float CHAIN_TIME = 2f;
	/// <summary>
	/// Seconds the skill name graphic stays on screen.
	/// </summary>
	const float SKILL_NAME_SHOW_TIME = 1.5f;
	const float CAMERA_VIBRATE_TIME = 0.3f;
	const float CAMERA_VIBRATE_AMOUNT = 0.15f;
	const float CAMERA_ZOOM_IN_RATIO = 0.7f;
	const float CAMERA_ZOOM_SPEED = 4f;

	static BattleMain instance;

	public static BattleMain findInstance
	{
		get
		{
			if (instance == null)
			{
				GameObject battleMainObj = GameObject.Find("BattleMain");
				if (battleMainObj != null)
				{
					instance = battleMainObj.GetComponent<BattleMain>();
				}
			}
			return instance;
		}
	}

	public static LanguageString textResInstance;

	public InterfaceState state = InterfaceState.STARTING;

	public AudioClip battleStartSound;
	public AudioClip cashSound;

	/// <summary>
	/// Unit prefab of a team member (Unit, CharAttribCPN, UnitPlayer, collider, rigidbody).
	/// </summary>
	public Unit playerUnitPrefab;
	/// <summary>
	/// Unit prefab of a backing (guest) character: CharAttribCPN with a computer controller.
	/// </summary>
	public Unit guestUnitPrefab;
	/// <summary>
	/// Where the team appears (this object's position when not set).
	/// </summary>
	public Transform playerSpawnPoint;
	public BattleStart battleStart;
	/// <summary>
	/// The scene's EnemySpawner (isSceneSpawner); found in the scene when not set.
	/// </summary>
	public EnemySpawner sceneSpawner;

	public Joystick moveJoystick;
	public GuiButton attackButton;
	public GuiButton skillButton;
	public GuiButton dashButton;
	public GuiButton stepLeftButton;
	public GuiButton stepRightButton;
	public GuiButton stepUpButton;
	public GuiButton stepDownButton;
	public GuiButton buyCompoundSkillButton;

	/// <summary>
	/// The team's combined skill; each use spends one GameConfig.CompoundSkillItemInfoId item.
	/// </summary>
	public SkillInfo compoundSkillInfo;

	/// <summary>
	/// Dash is locked below this king level.
	/// </summary>
	public int dashRequireKingLevel = 2;

	/// <summary>
	/// Cash gained for each enemy killed (a boss gives bossCashPerKill).
	/// </summary>
	public int cashPerKill = 10;
	public int bossCashPerKill = 100;

	/// <summary>
	/// Seconds of fighting (without the countdown); stops when the battle ends.
	/// </summary>
	public int battleDuration = 0;
	/// <summary>
	/// Cash earned by kills in this battle, paid out by the end-stage screen on a win.
	/// </summary>
	public int cashToAdd = 0;
	public int killCount = 0;
	public int maxChainCount = 0;
	/// <summary>
	/// The wave reached (set by the scene spawner).
	/// </summary>
	public int lastWaveNum = 0;
	/// <summary>
	/// The battle was played to its end (won or lost).
	/// </summary>
	public bool _isFinish = false;

	List<Unit> teamUnits = new List<Unit>();
	List<Unit> guestUnits = new List<Unit>();
	UnitTeam unitTeam = new UnitTeam();
	SupporterAttrib teamSupporter;
	Unit playerUnit;
	List<CharAttrib> loadedCharAttribs = new List<CharAttrib>();

	float battleStartTime;
	float stateChangeTime;
	float playerDeadTime = -1f;
	int curChainCount = 0;
	float lastHitTime = -100f;
	int spawnNumber = 0;
	int totalMobCount = 0;
	int totalWave = 0;
	int bossKillCount = 0;

	Texture2D skillNameGraph;
	float skillNameShowTime = -100f;

	Transform cameraTransform;
	Vector3 cameraBaseLocalPos;
	float cameraVibrateEndTime = -1f;
	bool cameraZoomed = false;
	float cameraZoomRatio = 1f;

	public List<Unit> TeamUnits
	{
		get { return teamUnits; }
	}

	public SupporterAttrib TeamSupporter
	{
		get { return teamSupporter; }
	}

	public Unit PlayerUnit
	{
		get { return playerUnit; }
	}

	void Awake()
	{
		instance = this;
		// Same text instance as the camp: the persistent "textResI" object.
		if (textResInstance == null)
		{
			textResInstance = TextResLang.textResInstance;
		}
		createMissingControls();
		state = InterfaceState.STARTING;
		stateChangeTime = Time.time;
	}

	/// <summary>
	/// UnitPlayer reads every control without a null check, so controls the scene did not set
	/// are made here with a default layout (960x640: stick bottom left, buttons bottom right).
	/// </summary>
	void createMissingControls()
	{
		if (moveJoystick == null)
		{
			moveJoystick = gameObject.AddComponent<Joystick>();
			moveJoystick.rect = new Rect(0, 340, 300, 300);
		}
		if (attackButton == null)
		{
			attackButton = makeButton(new Rect(820, 500, 130, 130));
		}
		if (skillButton == null)
		{
			skillButton = makeButton(new Rect(690, 530, 110, 100));
		}
		if (dashButton == null)
		{
			dashButton = makeButton(new Rect(830, 380, 110, 100));
		}
		if (buyCompoundSkillButton == null)
		{
			buyCompoundSkillButton = makeButton(new Rect(850, 260, 100, 100));
		}
		if (stepUpButton == null)
		{
			stepUpButton = makeButton(new Rect(570, 420, 50, 50));
		}
		if (stepDownButton == null)
		{
			stepDownButton = makeButton(new Rect(570, 580, 50, 50));
		}
		if (stepLeftButton == null)
		{
			stepLeftButton = makeButton(new Rect(510, 500, 50, 50));
		}
		if (stepRightButton == null)
		{
			stepRightButton = makeButton(new Rect(630, 500, 50, 50));
		}
	}

	GuiButton makeButton(Rect rect)
	{
		GuiButton button = gameObject.AddComponent<GuiButton>();
		button.rect = rect;
		return button;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		foreach (Unit unit in teamUnits)
		{
			if (unit != null)
			{
				unit.killEvent -= onTeamKill;
				unit.damageHitEvent -= onTeamDamageHit;
			}
		}
		// Resources of the team characters are released with the battle.
		foreach (CharAttrib charAttrib in loadedCharAttribs)
		{
			charAttrib.freeRes();
		}
		loadedCharAttribs.Clear();
	}

	IEnumerator Start()
	{
		if (sceneSpawner == null)
		{
			foreach (EnemySpawner spawner in FindObjectsOfType(typeof(EnemySpawner)))
			{
				if (spawner.isSceneSpawner)
				{
					sceneSpawner = spawner;
					break;
				}
			}
		}
		if (sceneSpawner != null)
		{
			if (sceneSpawner.battleMain == null)
			{
				sceneSpawner.battleMain = this;
			}
			sceneSpawner.lastUnitDieEvent += onLastEnemyDie;
			// Enemies come only after the countdown.
			sceneSpawner.enabled = false;
		}

		IEnumerator buildEnumtor = buildTeam();
		while (buildEnumtor.MoveNext())
		{
			yield return buildEnumtor.Current;
		}

		if (battleStart != null)
		{
			battleStart.playAnim(this);
			yield return new WaitForSeconds(3f);
		}
		else
		{
			playSoundOneShot(battleStartSound);
		}

		if (sceneSpawner != null)
		{
			sceneSpawner.enabled = true;
		}
		battleStartTime = Time.time;
		if (state == InterfaceState.STARTING)
		{
			setState(InterfaceState.BATTLE);
		}
	}

	/// <summary>
	/// Creates the team units. Without an Inventory team, a Unit tagged "Player" already in the
	/// scene is used.
	/// </summary>
	IEnumerator buildTeam()
	{
		Inventory inventory = Inventory.mainInstance;
		List<CharAttrib> teamCharAttribs = new List<CharAttrib>();
		if (inventory != null)
		{
			if (inventory.battleCharUniqueIds != null)
			{
				foreach (string charUniqueId in inventory.battleCharUniqueIds)
				{
					if (string.IsNullOrEmpty(charUniqueId))
					{
						continue;
					}
					CharAttrib charAttrib = inventory.getCharAttrib(charUniqueId);
					if (charAttrib != null)
					{
						teamCharAttribs.Add(charAttrib);
					}
				}
			}
			if (!string.IsNullOrEmpty(inventory.battleSupporterUniqueId))
			{
				teamSupporter = inventory.getSupporterAttrib(inventory.battleSupporterUniqueId);
			}
		}

		Vector3 spawnPos = playerSpawnPoint != null ? playerSpawnPoint.position : transform.position;
		Quaternion spawnRot = playerSpawnPoint != null ? playerSpawnPoint.rotation : transform.rotation;

		if (playerUnitPrefab != null)
		{
			foreach (CharAttrib charAttrib in teamCharAttribs)
			{
				IEnumerator loadEnumtor = loadCharRes(charAttrib);
				while (loadEnumtor.MoveNext())
				{
					yield return loadEnumtor.Current;
				}
				if (!charAttrib.isLoadResSuccess())
				{
					continue;
				}
				Unit unit = createTeamUnit(playerUnitPrefab, charAttrib, spawnPos, spawnRot, inventory);
				if (teamUnits.Count > 0)
				{
					// reserve: starts up, then waits hidden until it takes over
					unit.setInactiveOnStartDone();
				}
				teamUnits.Add(unit);
			}
		}

		if (teamUnits.Count == 0)
		{
			GameObject playerObj = GameObject.FindWithTag("Player");
			Unit scenePlayer = playerObj != null ? playerObj.GetComponent<Unit>() : null;
			if (scenePlayer != null)
			{
				teamUnits.Add(scenePlayer);
			}
		}

		foreach (Unit unit in teamUnits)
		{
			unit.Team = unitTeam;
			unitTeam.Add(unit);
			unit.killEvent += onTeamKill;
			unit.damageHitEvent += onTeamDamageHit;
		}
		if (teamUnits.Count > 0)
		{
			playerUnit = teamUnits[0];
		}

		// backing characters fight beside the team under the computer's control
		if (inventory != null && inventory.battleGuestCharArray != null && guestUnitPrefab != null)
		{
			int guestIndex = 0;
			foreach (CharAttrib guestAttrib in inventory.battleGuestCharArray)
			{
				if (guestAttrib == null)
				{
					continue;
				}
				IEnumerator loadEnumtor = loadCharRes(guestAttrib);
				while (loadEnumtor.MoveNext())
				{
					yield return loadEnumtor.Current;
				}
				if (!guestAttrib.isLoadResSuccess())
				{
					continue;
				}
				++guestIndex;
				Vector3 guestPos = spawnPos + new Vector3(2f * guestIndex, 0, -1.5f);
				Unit guest = createTeamUnit(guestUnitPrefab, guestAttrib, guestPos, spawnRot, inventory);
				guest.guestTarget = true;
				guest.killEvent += onTeamKill;
				guestUnits.Add(guest);
			}
		}
	}

	IEnumerator loadCharRes(CharAttrib charAttrib)
	{
		if (charAttrib.isLoadResInProgress())
		{
			Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but in progress", charAttrib.charInfo.name));
			yield break;
		}
		if (!charAttrib.isLoadResFinish())
		{
			IEnumerator enumtor = charAttrib.loadRes();
			while (enumtor.MoveNext())
			{
				yield return enumtor.Current;
			}
		}
		else if (charAttrib.isLoadResSuccess())
		{
			charAttrib.addLoadResRefCount();
		}
		if (charAttrib.isLoadResSuccess())
		{
			loadedCharAttribs.Add(charAttrib);
		}
		else
		{
			Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but failed", charAttrib.charInfo.name));
		}
	}

	Unit createTeamUnit(Unit prefab, CharAttrib charAttrib, Vector3 pos, Quaternion rot, Inventory inventory)
	{
		Unit unit = Instantiate(prefab, pos, rot) as Unit;
		unit.sideId = Unit.PLAYER_SIDEID;
		CharAttribCPN charAttribCPN = unit.GetComponent<CharAttribCPN>();
		if (charAttribCPN != null)
		{
			charAttribCPN.charAttrib = charAttrib;
			charAttribCPN.Supporter = teamSupporter;
			// the king's rank bonus applies to characters of the king's own kingdom
			if (inventory != null && charAttrib.kingdomNameId != 0 && charAttrib.kingdomNameId == inventory.kingdomNameId)
			{
				charAttribCPN.KingAttribModifiers = Inventory.kingAttribModifierAtRank(inventory.rank);
			}
		}
		return unit;
	}

	void setState(InterfaceState newState)
	{
		state = newState;
		stateChangeTime = Time.time;
		if (isReportState())
		{
			hideBattleControls();
		}
	}

	/// <summary>
	/// The report states belong to the results screen (GUIEndStageEventHandler): the HUD is no
	/// longer drawn.
	/// </summary>
	bool isReportState()
	{
		return state == InterfaceState.WIN_REPORT || state == InterfaceState.LOSE_REPORT;
	}

	/// <summary>
	/// The stick and the buttons leave the screen to the results screen (they neither draw nor
	/// answer touches any more).
	/// </summary>
	void hideBattleControls()
	{
		if (moveJoystick != null)
		{
			moveJoystick.enabled = false;
		}
		foreach (GuiButton button in new GuiButton[] { attackButton, skillButton, dashButton, buyCompoundSkillButton,
			stepUpButton, stepDownButton, stepLeftButton, stepRightButton })
		{
			if (button != null)
			{
				button.enabled = false;
			}
		}
	}

	void Update()
	{
		switch (state)
		{
		case InterfaceState.BATTLE:
			battleDuration = (int)(Time.time - battleStartTime);
			updateChain();
			updateRelay();
			checkBattleEnd();
			break;
		case InterfaceState.WINNING:
			if (Time.time - stateChangeTime >= REPORT_DELAY)
			{
				setState(InterfaceState.WIN_REPORT);
			}
			break;
		case InterfaceState.LOSING:
			if (Time.time - stateChangeTime >= REPORT_DELAY)
			{
				setState(InterfaceState.LOSE_REPORT);
			}
			break;
		}
	}

	void LateUpdate()
	{
		updateCamera();
	}

	void updateChain()
	{
		if (curChainCount > 0 && Time.time - lastHitTime > CHAIN_TIME)
		{
			curChainCount = 0;
		}
	}

	/// <summary>
	/// When the controlled unit is dead, the next living reserve member takes over after
	/// RELAY_DELAY, at the fallen unit's position.
	/// </summary>
	void updateRelay()
	{
		if (playerUnit == null || !playerUnit.unitAttribComponent.IsDead)
		{
			playerDeadTime = -1f;
			return;
		}
		if (playerDeadTime < 0)
		{
			playerDeadTime = Time.time;
			return;
		}
		if (Time.time - playerDeadTime < RELAY_DELAY)
		{
			return;
		}
		foreach (Unit unit in teamUnits)
		{
			if (unit != null && unit != playerUnit && !unit.gameObject.active && !unit.unitAttribComponent.IsDead)
			{
				unit.transform.position = playerUnit.transform.position;
				unit.transform.rotation = playerUnit.transform.rotation;
				unit.gameObject.SetActiveRecursively(true);
				playerUnit = unit;
				playerDeadTime = -1f;
				break;
			}
		}
	}

	void checkBattleEnd()
	{
		if (teamUnits.Count > 0 && playerTeamDeadCount() >= teamUnits.Count)
		{
			endBattle(false);
			return;
		}
		StageInfo stageInfo = Inventory.mainInstance != null ? Inventory.mainInstance.battleStageInfo : null;
		if (stageInfo == null)
		{
			return;
		}
		if (stageInfo.timeLimit > 0 && battleDuration >= stageInfo.timeLimit)
		{
			// a survival stage has no winner: lasting until the end counts as a win
			endBattle(StageInfo.IsSurvivalStage(stageInfo));
			return;
		}
		if (stageInfo.winKoCount > 0 && killCount >= stageInfo.winKoCount)
		{
			endBattle(true);
			return;
		}
		if (stageInfo.winBossNameIds != null && stageInfo.winBossNameIds.Length > 0
			&& bossKillCount >= stageInfo.winBossNameIds.Length)
		{
			endBattle(true);
		}
	}

	void endBattle(bool win)
	{
		if (state != InterfaceState.BATTLE && state != InterfaceState.STARTING)
		{
			return;
		}
		_isFinish = true;
		battleDuration = (int)(Time.time - battleStartTime);
		if (sceneSpawner != null)
		{
			sceneSpawner.enabled = false;
		}
		// the remaining fighters stop taking orders
		foreach (Unit unit in teamUnits)
		{
			if (unit != null && unit.unitControllerComponent != null)
			{
				unit.unitControllerComponent.enabled = false;
				unit.setMoveVelocity(Vector3.zero);
			}
		}
		Debug.Log(win ? "Battle won" : "Battle lost");
		setState(win ? InterfaceState.WINNING : InterfaceState.LOSING);
	}

	void onLastEnemyDie()
	{
		if (state == InterfaceState.BATTLE)
		{
			endBattle(true);
		}
	}

	/// <summary>
	/// A team member (or guest) killed something: enemies count as kills, give cash and, for the
	/// stage's win bosses, a boss kill.
	/// </summary>
	void onTeamKill(IAttacked victim)
	{
		Unit victimUnit = victim as Unit;
		if (victimUnit == null || victimUnit.sideId == Unit.PLAYER_SIDEID)
		{
			return;
		}
		++killCount;
		bool isBoss = false;
		CharInfo victimInfo = victimUnit.unitAttribComponent != null ? victimUnit.unitAttribComponent.getCharInfo() : null;
		StageInfo stageInfo = Inventory.mainInstance != null ? Inventory.mainInstance.battleStageInfo : null;
		if (victimInfo != null && stageInfo != null && stageInfo.winBossNameIds != null
			&& System.Array.IndexOf(stageInfo.winBossNameIds, victimInfo.charUniqueNameId) >= 0)
		{
			isBoss = true;
			++bossKillCount;
		}
		if (!isBoss && victimInfo != null && victimInfo.nameHGraphRef != null && victimInfo.nameHGraphRef.getResLoaded() != null)
		{
			isBoss = true;
		}
		cashToAdd += isBoss ? bossCashPerKill : cashPerKill;
		if (victimUnit.dropCashPrefab != null)
		{
			Object.Instantiate(victimUnit.dropCashPrefab, victimUnit.transform.position, Quaternion.identity);
		}
	}

	void onTeamDamageHit(int damage)
	{
		if (Time.time - lastHitTime <= CHAIN_TIME)
		{
			++curChainCount;
		}
		else
		{
			curChainCount = 1;
		}
		lastHitTime = Time.time;
		maxChainCount = Mathf.Max(maxChainCount, curChainCount);
	}

	public void playSoundOneShot(AudioClip clip)
	{
		if (clip == null || !GameConfig.EnableSoundEffect)
		{
			return;
		}
		AudioSource source = GetComponent<AudioSource>();
		if (source != null)
		{
			source.PlayOneShot(clip);
		}
	}

	/// <summary>
	/// Enemies spawned so far; totalMobCount below 0 keeps the total.
	/// </summary>
	public void setSpawnNumber(int spawnNumber, int totalMobCount)
	{
		this.spawnNumber = spawnNumber;
		if (totalMobCount >= 0)
		{
			this.totalMobCount = totalMobCount;
		}
	}

	/// <summary>
	/// The wave reached; totalWave below 0 keeps the total.
	/// </summary>
	public void setWaveNumber(int waveNumber, int totalWave)
	{
		lastWaveNum = waveNumber;
		if (totalWave >= 0)
		{
			this.totalWave = totalWave;
		}
	}

	public int playerTeamDeadCount()
	{
		int deadCount = 0;
		foreach (Unit unit in teamUnits)
		{
			if (unit == null || unit.unitAttribComponent == null || unit.unitAttribComponent.IsDead)
			{
				++deadCount;
			}
		}
		return deadCount;
	}

	/// <summary>
	/// The combined skill can be used in the fight with a living player when it is set and one
	/// compound skill item is held; otherwise, with showNotice, the player is told why not.
	/// </summary>
	public bool canUseCompoundSkill(bool showNotice)
	{
		if (compoundSkillInfo == null || state != InterfaceState.BATTLE
			|| playerUnit == null || playerUnit.unitAttribComponent.IsDead)
		{
			return false;
		}
		if (Inventory.mainInstance == null || Inventory.mainInstance.getItemQtyX(GameConfig.CompoundSkillItemInfoId) <= 0)
		{
			if (showNotice)
			{
				showNoticePopup("compoundSkill", "No compound skill item left.");
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Spends one compound skill item (the caller then starts the skill).
	/// </summary>
	public void useCompoundSkill()
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null)
		{
			return;
		}
		foreach (InvItemData itemData in inventory.findItemData(GameConfig.CompoundSkillItemInfoId))
		{
			inventory.removeInvItemQtyAtSlot(itemData, 1, false);
			break;
		}
		if (compoundSkillInfo != null)
		{
			skillNameShowTime = Time.time;
		}
	}

	/// <summary>
	/// Shows the skill's name graphic for a moment.
	/// </summary>
	public void onSkillButton(Texture2D skillNameGraph)
	{
		this.skillNameGraph = skillNameGraph;
		skillNameShowTime = Time.time;
	}

	public bool dashLevelLimit()
	{
		return Inventory.mainInstance != null && Inventory.mainInstance.kingLevel < dashRequireKingLevel;
	}

	public void dashLevelLimitNotice()
	{
		showNoticePopup("dashLevelLimit", string.Format("Dash is available from king level {0}.", dashRequireKingLevel));
	}

	void showNoticePopup(string popupId, string text)
	{
		Debug.Log(text);
		if (GUIPopupStateHandler.Instance != null)
		{
			GUIPopupStateHandler.Instance.addPopup(PopupInfo.Create(null, popupId, text,
				PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 2f));
		}
	}

	public void cameraVibrate()
	{
		cameraVibrateEndTime = Time.time + CAMERA_VIBRATE_TIME;
	}

	public void cameraZoomIn()
	{
		cameraZoomed = true;
	}

	public void cameraZoomOut()
	{
		cameraZoomed = false;
	}

	/// <summary>
	/// Zoom moves the camera toward its pivot (its parent, which follows the player); vibrate
	/// shakes it around its place.
	/// </summary>
	void updateCamera()
	{
		if (cameraTransform == null)
		{
			Camera cam = Camera.main;
			if (cam == null || cam.transform.parent == null)
			{
				return;
			}
			cameraTransform = cam.transform;
			cameraBaseLocalPos = cameraTransform.localPosition;
		}
		float targetRatio = cameraZoomed ? CAMERA_ZOOM_IN_RATIO : 1f;
		float step = CAMERA_ZOOM_SPEED * Time.deltaTime;
		if (cameraZoomRatio < targetRatio)
		{
			cameraZoomRatio = Mathf.Min(cameraZoomRatio + step, targetRatio);
		}
		else
		{
			cameraZoomRatio = Mathf.Max(cameraZoomRatio - step, targetRatio);
		}
		Vector3 localPos = cameraBaseLocalPos * cameraZoomRatio;
		if (Time.time < cameraVibrateEndTime)
		{
			localPos += new Vector3((Random.value - 0.5f) * 2f * CAMERA_VIBRATE_AMOUNT,
				(Random.value - 0.5f) * 2f * CAMERA_VIBRATE_AMOUNT, 0);
		}
		cameraTransform.localPosition = localPos;
	}

	/// <summary>
	/// Battle HUD: HP / MP of the controlled unit, time, wave, enemies, kills, chain, cash, the
	/// skill name graphic and the result banner; nothing once the results screen reports.
	/// </summary>
	void OnGUI()
	{
		if (isReportState())
		{
			return;
		}
		if (playerUnit != null && playerUnit.unitAttribComponent != null)
		{
			UnitAttribCPN attrib = playerUnit.unitAttribComponent;
			GUI.Label(new Rect(10, 10, 300, 24), string.Format("HP {0}/{1}", attrib.CurHp, attrib.CurAttrib.hpMax));
			GUI.Label(new Rect(10, 34, 300, 24), string.Format("MP {0}/{1}", attrib.CurMp, attrib.CurAttrib.mpMax));
		}
		GUI.Label(new Rect(400, 10, 160, 24), string.Format("Time {0:00}:{1:00}", battleDuration / 60, battleDuration % 60));
		if (totalWave > 0)
		{
			GUI.Label(new Rect(700, 10, 250, 24), string.Format("Wave {0}/{1}", lastWaveNum, totalWave));
		}
		if (totalMobCount > 0)
		{
			GUI.Label(new Rect(700, 34, 250, 24), string.Format("Enemies {0}/{1}", spawnNumber, totalMobCount));
		}
		GUI.Label(new Rect(700, 58, 250, 24), string.Format("Kills {0}  Cash {1}", killCount, cashToAdd));
		if (curChainCount > 1)
		{
			GUI.Label(new Rect(700, 82, 250, 24), string.Format("Chain {0}", curChainCount));
		}
		if (skillNameGraph != null && Time.time - skillNameShowTime < SKILL_NAME_SHOW_TIME)
		{
			GUI.DrawTexture(new Rect(330, 200, 300, 80), skillNameGraph);
		}
		if (state == InterfaceState.STARTING && battleStart == null)
		{
			GUI.Label(new Rect(430, 300, 200, 24), "Get ready");
		}
		else if (state == InterfaceState.WINNING)
		{
			GUI.Label(new Rect(430, 300, 200, 24), "Victory");
		}
		else if (state == InterfaceState.LOSING)
		{
			GUI.Label(new Rect(430, 300, 200, 24), "Defeat");
		}
	}
}
