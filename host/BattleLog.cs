/*
 * Turns the running battle into text lines for the start program. Each LateUpdate compares the
 * game's live state with snapshots taken on earlier frames and prints only what changed. Units and
 * chests are found by scanning the scene each frame. Each unit gets a Seen record and a
 * subscription to its beingHitEvent, so hits can be printed with their attacker as they happen.
 * The frame scan then reports any HP loss, heal or death the hit events did not already cover.
 * Awake runs first and picks a stage when none was chosen.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Host
{
	// The start program's view of a fight: the game shows it only as models, numbers over heads and
	// the HUD, so this prints it from the game's own state every frame: countdown, battle state,
	// team and enemies appearing, hits (attacker, damage, HP left), deaths, waves, chests and their
	// items, the player's skills, dashes and walks. Put in the battle level by BuildBattleLevel.
	// A level started by itself (--scene) has no stage chosen: the first stage of that level is used.
	public class BattleLog : MonoBehaviour
	{
		/// <summary>
		/// A unit's values as last printed or seen. skillMp is -1 when no skill cost is waiting to
		/// be printed, or the MP the unit had just before it ordered a skill.
		/// </summary>
		class Seen
		{
			public string label;
			public int hp;
			public int mp;
			public int dashPt;
			public bool dead;
			public ActionEnum action;
			public int skillMp = -1;
		}

		readonly Dictionary<Unit, Seen> units = new Dictionary<Unit, Seen>();
		/// <summary>
		/// Running count per enemy kind, used for the "#n" suffix. It is never reset, so labels
		/// stay distinct across waves while this component lives.
		/// </summary>
		readonly Dictionary<string, int> kindCount = new Dictionary<string, int>();
		/// <summary>
		/// Each chest is reported once when it appears and once when it breaks, because HashSet.Add
		/// returns false for a chest already held.
		/// </summary>
		readonly HashSet<Chest> chests = new HashSet<Chest>();
		readonly HashSet<Chest> openedChests = new HashSet<Chest>();
		/// <summary>
		/// The position where each floor item was first seen. It is kept because the item's
		/// transform cannot be read once the item is destroyed.
		/// </summary>
		readonly Dictionary<ItemOnFloor, Vector3> items = new Dictionary<ItemOnFloor, Vector3>();
		/// <summary>
		/// Names are cached with "(Clone)" removed, for the same reason as the positions.
		/// </summary>
		readonly Dictionary<ItemOnFloor, string> itemNames = new Dictionary<ItemOnFloor, string>();
		BattleMain battleMain;
		BattleMain.InterfaceState state = BattleMain.InterfaceState.STARTING;
		Unit playerUnit;
		int wave;
		string countdown;

		static void Print(string line)
		{
			EngineHost.Output(line);
		}

		static string Pos(Vector3 p)
		{
			// Only x and z are printed, the ground plane, with one decimal. InvariantCulture keeps
			// the point as "1.5" in any locale.
			return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", p.x, p.z);
		}

		void Awake()
		{
			// This only acts when nothing set battleStageInfo beforehand. It picks the
			// non-survival stage of the loaded level with the lowest stageId; for example, stages
			// 12 and 7 on this level give 7.
			Inventory inventory = Inventory.mainInstance;
			if (inventory != null && inventory.battleStageInfo == null && inventory.stageInfoRes != null)
			{
				StageInfo first = null;
				foreach (StageInfo stage in inventory.stageInfoRes.stageInfoArray)
				{
					if (stage != null && stage.levelName == Application.loadedLevelName && !StageInfo.IsSurvivalStage(stage)
						&& (first == null || stage.stageId < first.stageId))
					{
						first = stage;
					}
				}
				if (first != null)
				{
					inventory.battleStageInfo = first;
					inventory.battleEndLevelName = "Rfo_chi_camp";
					inventory.battleStageStartWave = 0;
					Print("battle: no stage chosen, playing stage " + first.stageId);
				}
			}
		}

		void LateUpdate()
		{
			// BattleMain is looked up lazily and may not exist yet on the first frames. The stage
			// line is printed once, when it is first found.
			if (battleMain == null)
			{
				battleMain = BattleMain.findInstance;
				if (battleMain == null)
				{
					return;
				}
				StageInfo stage = Inventory.mainInstance != null ? Inventory.mainInstance.battleStageInfo : null;
				if (stage != null)
				{
					Print("battle: stage " + stage.stageId + ", programme " + stage.spawnProgrammeGameObjectName
						+ (Inventory.mainInstance.battleStageStartWave > 0 ? ", start wave " + Inventory.mainInstance.battleStageStartWave : ""));
				}
			}
			// A new countdown texture name means a new step. Only the part after the last '/' is
			// printed, or the whole name when there is no slash, since LastIndexOf then gives -1.
			if (battleMain.battleStart != null && battleMain.battleStart.guiTexture.texture != null
				&& battleMain.battleStart.guiTexture.texture.name != countdown)
			{
				countdown = battleMain.battleStart.guiTexture.texture.name;
				Print("battle: countdown " + countdown.Substring(countdown.LastIndexOf('/') + 1));
			}
			WatchUnits();
			WatchChests();
			if (battleMain.lastWaveNum != wave)
			{
				wave = battleMain.lastWaveNum;
				Print("wave " + wave);
			}
			// The first assignment is silent because playerUnit starts null. "takes over" is
			// printed only when control passes from one unit to another.
			if (battleMain.PlayerUnit != playerUnit)
			{
				if (playerUnit != null && battleMain.PlayerUnit != null)
				{
					Print("team: " + Label(battleMain.PlayerUnit) + " takes over");
				}
				playerUnit = battleMain.PlayerUnit;
			}
			// Printed on every change of the interface state, with the battle's running totals at
			// that moment.
			if (battleMain.state != state)
			{
				state = battleMain.state;
				Print(string.Format("battle: {0} (time {1}s, kills {2}, max chain {3}, cash {4}, team dead {5})",
					state, battleMain.battleDuration, battleMain.killCount, battleMain.maxChainCount, battleMain.cashToAdd,
					battleMain.playerTeamDeadCount()));
			}
		}

		string Label(Unit unit)
		{
			Seen seen;
			// A unit not yet registered, such as an attacker seen before its first scan, falls
			// back to its object name.
			return units.TryGetValue(unit, out seen) ? seen.label : unit.name;
		}

		void WatchUnits()
		{
			foreach (Unit unit in FindObjectsOfType<Unit>())
			{
				// Units are skipped until OnStartDone, so their attributes and CharInfo are
				// filled. Units already in the dictionary are skipped, so the hit handler is
				// attached only once.
				if (!unit.OnStartDone || units.ContainsKey(unit))
				{
					continue;
				}
				UnitAttribCPN attrib = unit.unitAttribComponent;
				CharInfo info = attrib.getCharInfo();
				// The kind falls back to "Char" plus the info id, or "Char0" when there is no
				// CharInfo.
				string kind = info != null && !string.IsNullOrEmpty(info.gameObjectName) ? info.gameObjectName : "Char" + (info != null ? info.charInfoId : 0);
				string label = kind;
				string name = info != null ? TextResLang.get(GameConfig.TextResGroupEnum.Char, info.charUniqueNameId) : null;
				if (unit.sideId == Unit.PLAYER_SIDEID)
				{
					label = string.IsNullOrEmpty(name) ? kind : name;
				}
				else
				{
					// Enemies are numbered per kind: the second enemy of a kind is labelled
					// "kind#2". Team members use their localized name when one exists.
					int count;
					kindCount.TryGetValue(kind, out count);
					kindCount[kind] = ++count;
					label = kind + "#" + count;
				}
				Seen seen = new Seen { label = label, hp = attrib.CurHp, mp = attrib.CurMp, dashPt = attrib.CurDashPt, action = unit.LatestActionEnum };
				units[unit] = seen;
				unit.beingHitEvent += attacker => OnHit(unit, attacker);
				if (unit.sideId == Unit.PLAYER_SIDEID)
				{
					Print(string.Format("team: {0} ({1}) appears at {2}, hp {3}, mp {4}/{5}, attack {6}, defence {7}",
						label, kind, Pos(unit.transform.position), attrib.CurHp, attrib.CurMp, attrib.CurAttrib.mpMax,
						attrib.CurAttrib.phyAtk, attrib.CurAttrib.phyDef));
				}
				else
				{
					Print(string.Format("enemy: {0} appears at {1}, hp {2}, attack {3}, defence {4}{5}",
						label, Pos(unit.transform.position), attrib.CurHp, attrib.CurAttrib.phyAtk, attrib.CurAttrib.phyDef,
						info != null && info.nameHGraph != null ? " (boss)" : ""));
				}
			}
			// The loop walks a copy because entries are removed while looping. Destroyed units
			// compare equal to null through Unity's operator and are dropped here.
			foreach (KeyValuePair<Unit, Seen> pair in new List<KeyValuePair<Unit, Seen>>(units))
			{
				Unit unit = pair.Key;
				Seen seen = pair.Value;
				if (unit == null)
				{
					units.Remove(unit);
					continue;
				}
				UnitAttribCPN attrib = unit.unitAttribComponent;
				// OnHit already moves seen.hp down for hits it prints. So this diff only reports
				// changes made without a hit event, such as heals.
				if (attrib.CurHp > seen.hp)
				{
					Print(string.Format("heal: {0} +{1}, hp {2}/{3}", seen.label, attrib.CurHp - seen.hp, attrib.CurHp, attrib.CurAttrib.hpMax));
				}
				else if (attrib.CurHp < seen.hp)
				{
					Print(string.Format("hp: {0} -{1}, hp {2}/{3}", seen.label, seen.hp - attrib.CurHp, attrib.CurHp, attrib.CurAttrib.hpMax));
				}
				seen.hp = attrib.CurHp;
				if (attrib.IsDead && !seen.dead)
				{
					Print("dies: " + seen.label);
				}
				seen.dead = attrib.IsDead;
				// WatchPlayer runs before mp and dashPt are refreshed, so it still sees last
				// frame's values to print "before -> after".
				if (unit == battleMain.PlayerUnit)
				{
					WatchPlayer(unit, seen);
				}
				seen.mp = attrib.CurMp;
				seen.dashPt = attrib.CurDashPt;
			}
		}

		// A hit: printed when the unit takes it, with who dealt it.
		void OnHit(Unit unit, IAttacker attacker)
		{
			Seen seen;
			// The event can fire for a unit whose Seen entry was already removed; such calls are
			// ignored.
			if (!units.TryGetValue(unit, out seen))
			{
				return;
			}
			UnitAttribCPN attrib = unit.unitAttribComponent;
			// An attacker that is not a Unit is printed as "?".
			Unit attackerUnit = attacker as Unit;
			string by = attackerUnit != null ? Label(attackerUnit) : "?";
			if (attrib.CurHp < seen.hp)
			{
				Print(string.Format("hit: {0} -> {1} damage {2}, hp {3}/{4}", by, seen.label, seen.hp - attrib.CurHp, attrib.CurHp, attrib.CurAttrib.hpMax));
				seen.hp = attrib.CurHp;
			}
			if (attrib.IsDead && !seen.dead)
			{
				seen.dead = true;
				Print("dies: " + seen.label + " (killed by " + by + ")");
			}
		}

		void WatchPlayer(Unit unit, Seen seen)
		{
			UnitAttribCPN attrib = unit.unitAttribComponent;
			SkillInfo skill = unit.CurActionSkillInfo;
			// Set on an earlier frame when the action became SKILL_ATTACK. It is printed on the
			// first frame with a current skill, then cleared. For example, 50 MP before ordering
			// and 30 now prints "mp 50 -> 30".
			if (seen.skillMp >= 0 && skill != null)
			{
				string skillName = TextResLang.get(GameConfig.TextResGroupEnum.Skill, skill.skillNameId);
				Print(string.Format("skill: {0} uses {1}, mp {2} -> {3}", seen.label,
					string.IsNullOrEmpty(skillName) ? skill.animationName : skillName, seen.skillMp, attrib.CurMp));
				seen.skillMp = -1;
			}
			ActionEnum action = unit.LatestActionEnum;
			if (action == seen.action)
			{
				return;
			}
			switch (action)
			{
			case ActionEnum.SKILL_ATTACK:
				// the cost is paid when the skill is ordered; it is printed when it starts
				seen.skillMp = seen.mp;
				break;
			case ActionEnum.DASH_STEP:
				Print(string.Format("dash: {0}, dash points {1} -> {2}", seen.label, seen.dashPt, attrib.CurDashPt));
				break;
			case ActionEnum.WALK:
				Print("move: " + seen.label + " walks from " + Pos(unit.transform.position));
				break;
			}
			// Leaving WALK prints the stop point whatever the new action is. This includes a
			// switch straight to a dash or a skill.
			if (seen.action == ActionEnum.WALK)
			{
				Print("move: " + seen.label + " stops at " + Pos(unit.transform.position));
			}
			seen.action = action;
		}

		void WatchChests()
		{
			foreach (Chest chest in FindObjectsOfType<Chest>())
			{
				// A chest is reported as broken the first frame it is seen dead, even if it was
				// never seen alive.
				if (chests.Add(chest))
				{
					Print("chest: appears at " + Pos(chest.transform.position));
				}
				if (chest.IsDead && openedChests.Add(chest))
				{
					Print("chest: broken at " + Pos(chest.transform.position));
				}
			}
			// Destroyed chests are dropped so the sets do not keep dead references.
			chests.RemoveWhere(c => c == null);
			openedChests.RemoveWhere(c => c == null);
			foreach (ItemOnFloor item in FindObjectsOfType<ItemOnFloor>())
			{
				if (!items.ContainsKey(item))
				{
					items[item] = item.transform.position;
					itemNames[item] = item.name.Replace("(Clone)", "");
					Print("item: " + itemNames[item] + " drops at " + Pos(item.transform.position));
				}
			}
			// Only items that have become null, meaning destroyed, are handled below. Live items
			// are skipped.
			foreach (KeyValuePair<ItemOnFloor, Vector3> pair in new List<KeyValuePair<ItemOnFloor, Vector3>>(items))
			{
				if (pair.Key != null)
				{
					continue;
				}
				items.Remove(pair.Key);
				string name = itemNames[pair.Key];
				itemNames.Remove(pair.Key);
				string by = null;
				// The pickup is given to the first living player unit within 1.6 units of where
				// the item was first seen. y is zeroed so height does not count. With no such unit
				// the item is printed as vanished.
				foreach (Unit unit in Unit.livingUnits)
				{
					Vector3 delta = unit.transform.position - pair.Value;
					delta.y = 0;
					if (unit != null && unit.isPlayer() && delta.magnitude <= 1.6f)
					{
						by = Label(unit);
						break;
					}
				}
				Print(by != null ? "item: " + name + " picked up by " + by : "item: " + name + " vanished");
			}
		}
	}
}
