/*
 * Runs a timed enemy spawn programme. Update walks the programme's events in order, and an event
 * fires once its spawn time has passed and the living head count and enemy weight limits allow it.
 * A fired event picks one spawn point by a score built from distance to the player, the point's
 * hot rate and a random term, then creates its units, an optional chest and an optional child
 * spawner. addUnitBorn, onUnitDie, addChestBorn and onChestDie keep the living and whole-tree
 * counters and pass them up to any parent spawner. A scene spawner also loads its programme and
 * NPC resources in Start and reports spawn and wave progress to BattleMain.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("battle field/EnemySpawner")]
public class EnemySpawner : MonoBehaviour {
	/// <summary>
	/// Half-extents, on X and Z, of a box around the player that is used to score spawn points.
	/// </summary>
	private const float SPAWN_POINT_DIST_X = 19f;
	private const float SPAWN_POINT_DIST_Z = 23f;
	
	public delegate void NotifySpawnEvent();
	public event NotifySpawnEvent programmeEndEvent;
	public event NotifySpawnEvent unitDieEvent;
	public event NotifySpawnEvent lastUnitDieEvent;
	public event NotifySpawnEvent bossSpawnEvent;
	
	public EnemySpawnerExtra spawnerExtraPrefab = null;
	
	public Transform npcUnitPrefab;
	public Transform npcBossUnitPrefab;
	public Transform chestPrefab;

	public BattleMain battleMain = null;	
	public bool isSceneSpawner = false;	
	public EnemySpawnProgramme spawnProgramme;
	/// <summary>
	/// Set only on child spawners created for an event's extraProgramme; every birth and death is
	/// forwarded to it.
	/// </summary>
	protected EnemySpawner parentSpawner = null;
	protected EnemySpawnPoint[] spawnPointArray;
	protected float spawnTimer;
	protected int programmeStep;
	/// <summary>
	/// Living counters are what the head count and weight limits check; tree counters also include
	/// the units of child spawners, whether or not those were reported as living.
	/// </summary>
	protected int livingHeadCount;
	protected int livingEnemyWeight;
	protected int treeHeadCount;
	protected int treeEnemyWeight;
	protected int livingChestCount;
	protected int treeChestCount;
	protected int totalSpawnNPCCount;
	
	void Awake()
	{
		spawnPointArray = GetComponentsInChildren<EnemySpawnPoint>();
		// The extra prefab's references override the prefabs set on this component.
		if (spawnerExtraPrefab != null) {
			npcUnitPrefab = spawnerExtraPrefab.npcUnitPrefab;
			npcBossUnitPrefab = spawnerExtraPrefab.npcBossUnitPrefab;
			chestPrefab = spawnerExtraPrefab.chestPrefab;
		}
		spawnTimer = 0f;
		programmeStep = 0;
		livingHeadCount = 0;
		livingEnemyWeight = 0;
		treeHeadCount = 0;
		treeEnemyWeight = 0;
		livingChestCount = 0;
		treeChestCount = 0;
		totalSpawnNPCCount = 0;
	}
	
	/// <summary>
	/// A coroutine so it can wait a frame after an additive level load and while NPC resources
	/// load.
	/// </summary>
	IEnumerator Start() {
		spawnTimer = 0f;
		programmeStep = 0;
		if (isSceneSpawner) {
			foreach (EnemySpawnPoint spawnPoint in spawnPointArray) {
				// Spawn point objects are deactivated, but their transforms are still used, since
				// spawnPointArray was collected in Awake.
				spawnPoint.gameObject.active = false;
			}
			StageInfo battleStageInfo = null;
			if (Inventory.mainInstance != null) {
				battleStageInfo = Inventory.mainInstance.battleStageInfo;
			}
			// If the named programme object is not in the scene, the wave level is loaded
			// additively and the lookup is retried one frame later, because an additive load
			// completes at the end of the frame.
			if (battleStageInfo != null && !string.IsNullOrEmpty(battleStageInfo.spawnProgrammeGameObjectName)) {
				GameObject spawnProgrammeGameObj = GameObject.Find(battleStageInfo.spawnProgrammeGameObjectName);
				if (spawnProgrammeGameObj == null && !string.IsNullOrEmpty(battleStageInfo.battleWaveName)) {
					Application.LoadLevelAdditive(battleStageInfo.battleWaveName);					
					yield return null;
					spawnProgrammeGameObj = GameObject.Find(battleStageInfo.spawnProgrammeGameObjectName);
				}
				if (spawnProgrammeGameObj != null) {
					EnemySpawnProgramme stageSpawnProgramme = spawnProgrammeGameObj.GetComponent<EnemySpawnProgramme>();
					if (stageSpawnProgramme != null) {
						spawnProgramme = stageSpawnProgramme;
					}
				}
			}
						
			if (battleMain != null && spawnProgramme != null) {
				// dyn load res
				for(int evIndex = 0; evIndex < spawnProgramme.spawnEvents.Length; evIndex++){
					NPCInfo[] loadInfoArr = { spawnProgramme.spawnEvents[evIndex].spawnNPCInfo, spawnProgramme.spawnEvents[evIndex].spawnNPCInfo2 };
					foreach (NPCInfo info in  loadInfoArr) {
						if (info == null) {
							continue;
						}
						// An info that is still loading is logged and skipped. One that has not
						// loaded is loaded here. One that already loaded successfully only gets
						// its reference count raised.
						if (info.isLoadResInProgress()) {
							Debug.LogError(string.Format("dynload npcInfo {0} but in progress", info.charInfoId));
						} else {
							if (!info.isLoadResFinish()) {
								IEnumerator enumtor = info.loadRes();
								// Stepping the nested enumerator by hand passes each of its yields
								// through this coroutine.
								while(enumtor.MoveNext()) {
									yield return enumtor.Current;
								}
							} else if (info.isLoadResSuccess()) {
								info.addLoadResRefCount();
							}
							if (!info.isLoadResSuccess()) {
								Debug.LogError(string.Format("dynload npcInfo {0} but failed", info.charInfoId));
							}
						}
					}
				}
				
				// totalMobCount sums both head counts of every event, and totalWave is the highest
				// waveNumber.
				int totalMobCount = 0;
				int totalWave = 0;
				for(int evIndex = 0; evIndex < spawnProgramme.spawnEvents.Length; evIndex++){
					totalMobCount += spawnProgramme.spawnEvents[evIndex].headCount + spawnProgramme.spawnEvents[evIndex].headCount2;
					totalWave = Mathf.Max(totalWave, spawnProgramme.spawnEvents[evIndex].waveNumber);
				}
				// Example: events with waves 1, 1, 2, 3 and a start wave of 2 set programmeStep to
				// 2 and count the heads of the first two events as already spawned. If no event
				// has exactly that wave number, programmeStep stays 0 but every event's heads are
				// still counted.
				int startWave = Mathf.Min(Inventory.mainInstance.battleStageStartWave, totalWave);
				totalSpawnNPCCount = 0;
				if (startWave > 0) {
					for(int evIndex = 0; evIndex < spawnProgramme.spawnEvents.Length; evIndex++){
						if (spawnProgramme.spawnEvents[evIndex].waveNumber == startWave) {
							programmeStep = evIndex;
							break;
						} else {
							totalSpawnNPCCount += spawnProgramme.spawnEvents[evIndex].headCount + spawnProgramme.spawnEvents[evIndex].headCount2;
						}
					}
				}
				// Both current values are raised to at least 1 before they are passed on.
				battleMain.setSpawnNumber(Mathf.Max(1, totalSpawnNPCCount), totalMobCount);
				battleMain.setWaveNumber(Mathf.Max(1, startWave), totalWave);
			}
		}
	}
	
	/// <summary>
	/// Runs at most one event per frame. While the due event is blocked by the limits, spawnTimer
	/// does not advance, so time spent blocked does not count toward later events' spawn times.
	/// </summary>
	void Update() {
		bool ableAddSpawnTimer = true;
		bool ableToNextStep = false;
		if (!isProgrammeEnd()) {
			EnemySpawnEvent ev = spawnProgramme.spawnEvents[programmeStep];
			if (spawnTimer >= ev.eventSpawnTime) {
				if (canExecuteSpawnEvent(ev)) {
					executeSpawnEvent(ev);
					programmeStep++;

					ableToNextStep = true;
				} else {
					ableAddSpawnTimer = false;
				}
			}
		}
		if (ableAddSpawnTimer) {
			spawnTimer += Time.deltaTime;
		}
		
		// onProgrammeEnd fires only on the frame the last event runs. It does not fire for a null
		// programme.
		if (ableToNextStep && programmeStep >= spawnProgramme.spawnEvents.Length){
			onProgrammeEnd();
		}
	}

	/// <summary>
	/// A limit of 0 on the event means the programme's initial limit is used. Example: 3 living,
	/// head counts 2 and 1, mostHeadCount 0 and initMostHeadCount 5 give 6 &gt; 5, so the event
	/// waits.
	/// </summary>
	bool canExecuteSpawnEvent(EnemySpawnEvent ev) {
		int afterSpawnLivingHeadCount = livingHeadCount + ev.headCount + ev.headCount2;
		int afterSpawnHeadCountLimit = (ev.mostHeadCount == 0 ? spawnProgramme.initMostHeadCount : ev.mostHeadCount);
		if (afterSpawnLivingHeadCount > afterSpawnHeadCountLimit) {
			return false;
		} 
		int afterSpawnLivingEnemyWeight = livingEnemyWeight + ev.headCount*ev.assignEnemyWeight + ev.headCount2*ev.assignEnemyWeight2;
		int afterSpawnEnemyWeightLimit = (ev.mostEnemyWeight == 0 ? spawnProgramme.initMostEnemyWeight : ev.mostEnemyWeight);
		if (afterSpawnLivingEnemyWeight > afterSpawnEnemyWeightLimit) {
			return false;
		}
		return true;
	}
	
	void executeSpawnEvent(EnemySpawnEvent ev) {
		// An event with no units, no chest and no extra programme spawns nothing, but Update still
		// moves past it.
		if (ev.headCount + ev.headCount2 > 0 || ev.spawnChest || ev.extraProgramme != null) {
			EnemySpawnPoint usingSpawnPoint = null;
			float bestScore = float.MaxValue;
			Vector3 playerPos = Vector3.zero;
			if (battleMain != null && battleMain.PlayerUnit != null) {
				playerPos = battleMain.PlayerUnit.transform.position;
			}
			foreach (EnemySpawnPoint spawnPoint in spawnPointArray) {
				Vector3 dir = spawnPoint.transform.position - playerPos;
				// Scoring on one axis: a point 38 away on X gives 1, which is outside, so the
				// value becomes max(0, 0) = 0. A point on the player gives -1 on both axes, so
				// each becomes 10 and the sum of squares is 200. Points between one and two box
				// widths away score 0, and points inside the box score worst.
				float scoreDist1 = Mathf.Abs(dir.x)/SPAWN_POINT_DIST_X - 1f;
				float scoreDist2 = Mathf.Abs(dir.z)/SPAWN_POINT_DIST_Z - 1f;
				if (scoreDist1 > 0f || scoreDist2 > 0f) {
					scoreDist1 = Mathf.Max(scoreDist1 - 1f, 0f);
					scoreDist2 = Mathf.Max(scoreDist2 - 1f, 0f);
				} else {
					scoreDist1 = 2f - scoreDist1*8f;
					scoreDist2 = 2f - scoreDist2*8f;
				}
				// The squared distance of the point's hot rate from the event's preferred rate is
				// weighted by 1.5. Random.value adds up to 1 to spread ties.
				float scoreHot = (spawnPoint.SpawnHotRate - ev.preferSpawnHotRate)*(spawnPoint.SpawnHotRate - ev.preferSpawnHotRate) * 1.5f;
				float finalScore = scoreDist1 * scoreDist1 + scoreDist2 * scoreDist2 + scoreHot + UnityEngine.Random.value;
				if (usingSpawnPoint == null || finalScore < bestScore) {
					usingSpawnPoint = spawnPoint;
					bestScore = finalScore;
				}
			}
			if (usingSpawnPoint != null) {
				if (isSceneSpawner) {
					totalSpawnNPCCount += ev.headCount + ev.headCount2;
					battleMain.setSpawnNumber(totalSpawnNPCCount, -1);
					if (ev.waveNumber > 0) {
						battleMain.setWaveNumber(ev.waveNumber, -1);
					}
				}
				// The chosen point's hot rate rises by 2 for multi-unit events and by 1 otherwise,
				// which changes its score for later events.
				usingSpawnPoint.SpawnHotRate +=  ev.headCount + ev.headCount2 > 1 ? 2f : 1f;
				EnemySpawnerExtra extraSpawner = null;
				if (ev.extraProgramme != null) {
					// The clone's Awake runs inside Instantiate, so these assignments replace what
					// it set, including its own spawn points. The clone is not a scene spawner, so
					// its Start loads nothing.
					extraSpawner = Instantiate(spawnerExtraPrefab) as EnemySpawnerExtra;
					extraSpawner.transform.parent = transform;
					extraSpawner.battleMain = battleMain;
					extraSpawner.parentSpawner = this;
					extraSpawner.spawnPointArray = spawnPointArray;
					extraSpawner.spawnProgramme = ev.extraProgramme;
					extraSpawner.isSceneSpawner = false;
				}
				UnitTeam team = null;
				// Units are grouped into a shared UnitTeam only when the event spawns two or more.
				if (ev.headCount + ev.headCount2 >= 2) {
					team = new UnitTeam();
				}
				for(int i = 0; i < ev.headCount; i++){
					Vector3 spawnPos = usingSpawnPoint.RandomPos();
					Transform usingUnitPrefab = npcUnitPrefab;
					// A non-null nameHGraph selects the boss prefab and raises bossSpawnEvent once
					// for each such unit.
					if (ev.spawnNPCInfo.nameHGraph != null) {
						if (bossSpawnEvent != null) {
							bossSpawnEvent();
						}
						usingUnitPrefab = npcBossUnitPrefab;
					}
					Transform instNPCTransform = Instantiate(usingUnitPrefab, spawnPos, Vector3B.EulerYQuaternion(Vector3B.EulerY(playerPos, spawnPos))) as Transform;
					NPCAttribCPN npcAttrib = instNPCTransform.gameObject.GetComponent<NPCAttribCPN>();
					npcAttrib.npcInfo = ev.spawnNPCInfo;
					UnitSpawned unitSpawn = instNPCTransform.gameObject.GetComponent<UnitSpawned>();
					if (unitSpawn == null) {
						unitSpawn = npcAttrib.gameObject.AddComponent<UnitSpawned>();
					}
					// The spawner and the per-unit weight go to UnitSpawned, and the extra
					// spawner, if any, is attached afterward.
					unitSpawn.init(this, ev.assignEnemyWeight);
					if (team != null) {
						Unit u = npcAttrib.GetComponent<Unit>();
						u.Team = team;
						team.Add(u);
					}
					if (extraSpawner != null) {
						unitSpawn.setExtraSpawner(extraSpawner);
					}
				}
				// Mirrors the first group, using spawnNPCInfo2 and assignEnemyWeight2.
				for(int i = 0; i < ev.headCount2; i++){
					Vector3 spawnPos = usingSpawnPoint.RandomPos();
					Transform usingUnitPrefab = npcUnitPrefab;
					if (ev.spawnNPCInfo2.nameHGraph != null) {
						if (bossSpawnEvent != null) {
							bossSpawnEvent();
						}
						usingUnitPrefab = npcBossUnitPrefab;
					}					
					Transform instNPCTransform = Instantiate(usingUnitPrefab, spawnPos, Vector3B.EulerYQuaternion(Vector3B.EulerY(playerPos, spawnPos))) as Transform;
					NPCAttribCPN npcAttrib = instNPCTransform.gameObject.GetComponent<NPCAttribCPN>();
					npcAttrib.npcInfo = ev.spawnNPCInfo2;
					UnitSpawned unitSpawn = instNPCTransform.gameObject.GetComponent<UnitSpawned>();
					if (unitSpawn == null) {
						unitSpawn = npcAttrib.gameObject.AddComponent<UnitSpawned>();
					}
					unitSpawn.init(this, ev.assignEnemyWeight2);
					if (team != null) {
						Unit u = npcAttrib.GetComponent<Unit>();
						u.Team = team;
						team.Add(u);					
					}
					if (extraSpawner != null) {
						unitSpawn.setExtraSpawner(extraSpawner);
					}
				}
				if (ev.spawnChest) {
					// Tries up to four random positions and skips any where a sphere scaled from
					// the chest collider's size overlaps an existing chest. If all four are
					// blocked, no chest spawns.
					int chestTestCount = 4;
					float chestRadiusSimple = chestPrefab.GetComponent<BoxCollider>().size.magnitude * 0.71f;
					while (chestTestCount-- > 0) {
						Vector3 chestPos = usingSpawnPoint.RandomPos();
						if (Physics.CheckSphere(chestPos, chestRadiusSimple, Chest.allChestsLayerMask)) {
							continue;
						}
						Transform instChestTransform = Instantiate(chestPrefab, chestPos, Vector3B.EulerYQuaternion(UnityEngine.Random.value*360f)) as Transform;
						Chest chestAttrib = instChestTransform.gameObject.GetComponent<Chest>();
						chestAttrib.init(ev.spawnChestInfo);
						ChestSpawned chestSpawn = instChestTransform.gameObject.GetComponent<ChestSpawned>();
						chestSpawn.init(this);
						break;
					}
				}
			}
		}	
	}
	
	/// <summary>
	/// The parent counts the unit as living only if it was living here and the programme reports
	/// units to its parent.
	/// </summary>
	public void addUnitBorn(UnitSpawned unitSpawn, bool addToLiving = true) {
		if (addToLiving) {
			livingHeadCount += 1;
			livingEnemyWeight += unitSpawn.EnemyWeight;
		}
		treeHeadCount += 1;
		treeEnemyWeight += unitSpawn.EnemyWeight;
		if (parentSpawner != null) {
			parentSpawner.addUnitBorn(unitSpawn, addToLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}
	
	/// <summary>
	/// After the counters are updated, lastUnitDieEvent fires when no living units remain and the
	/// programme has finished; otherwise unitDieEvent fires.
	/// </summary>
	public virtual void onUnitDie(UnitSpawned unitSpawn, bool subtractLiving = true) {
		treeHeadCount -= 1;
		treeEnemyWeight -= unitSpawn.EnemyWeight;
		if (subtractLiving) {
			livingHeadCount -= 1;
			livingEnemyWeight -= unitSpawn.EnemyWeight;
		}
		if (parentSpawner != null) {
			parentSpawner.onUnitDie(unitSpawn, subtractLiving && spawnProgramme.reportUnitToParentSpawner);
		}
		if (livingHeadCount <= 0 && isProgrammeEnd()) {
			onLastUnitDie();
		} else {
			onUnitDie();
		}
	}
	
	public void addChestBorn(ChestSpawned chestSpawn, bool addToLiving = true) {
		if (addToLiving) {
			livingChestCount++;
		}
		treeChestCount++;
		if (parentSpawner != null) {
			parentSpawner.addChestBorn(chestSpawn, addToLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}
	
	public virtual void onChestDie(ChestSpawned chestSpawn, bool subtractLiving = true) {
		treeChestCount--;
		if (subtractLiving) {
			livingChestCount--;
		}
		if (parentSpawner != null) {
			parentSpawner.onChestDie(chestSpawn, subtractLiving && spawnProgramme.reportUnitToParentSpawner);
		}
	}
	
	public virtual void onProgrammeEnd() {
		if (programmeEndEvent != null) {		
			programmeEndEvent();
		}
	}
	
	/// <summary>
	/// A null programme counts as ended, so Update never indexes into it.
	/// </summary>
	public bool isProgrammeEnd() {
		return (spawnProgramme == null || !(programmeStep < spawnProgramme.spawnEvents.Length));
	}
	
	public void onUnitDie() {
		if (unitDieEvent != null) {
			unitDieEvent();
		}
	}
	
	public void onLastUnitDie() {
		if (lastUnitDieEvent != null) {
			lastUnitDieEvent();
		}
	}
		
	/// <summary>
	/// Resets only the timer and the step. The living and tree counters are kept.
	/// </summary>
	public virtual void restart() {
		spawnTimer = 0f;
		programmeStep = 0;
	}
}
