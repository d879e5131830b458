/*
 * Builds small harness scenes by name, each creating just the GameObjects and components its test
 * component reads and wiring their fields. Two builders share AddInventory to get an Inventory
 * loaded with the data tables. The versus builder also scripts a five-record log. The VersusReplay
 * component plays that log in its Start coroutine while its Update ticks every soldier each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	// The debug scenes of the given harness components (--scene NAME), each as a test scene opened in
	// the editor: just that component and what it reads. Their OnGUI buttons are pressed with
	// `tapat X Y` at the rects their OnGUI gives.
	public partial class Runner
	{
		/// <summary>
		/// Each call maps a scene name to the builder that creates its contents when that scene is
		/// loaded.
		/// </summary>
		partial void RegisterDebugScenes()
		{
			EngineHost.RegisterScene("GameConnectionTestGUI", BuildGameConnectionTestGUI);
			EngineHost.RegisterScene("guiTest", BuildGuiTest);
			EngineHost.RegisterScene("TestDrawCard", BuildTestDrawCard);
			EngineHost.RegisterScene("TestAdditiveAnimation", BuildTestAdditiveAnimation);
			EngineHost.RegisterScene("TestPhpSerializer", BuildTestPhpSerializer);
			EngineHost.RegisterScene("captureScreenshot", BuildCaptureScreenshot);
			EngineHost.RegisterScene("FPSTextMesh", BuildFPSTextMesh);
			EngineHost.RegisterScene("versus", BuildVersus);
		}

		// The inventory object with the data tables it reads (as AddShared makes it).
		static Inventory AddInventory()
		{
			Inventory inventory = Add<Inventory>(new GameObject("inventory"));
			// The tables are assigned first, then the object is populated from
			// Data/Inventory.json.
			inventory.persistentInstance = true;
			inventory.charInfoRes = GameData.Table<CharInfoRes>();
			inventory.supporterInfoRes = GameData.Table<SupporterInfoRes>();
			inventory.invItemInfoRes = GameData.Table<InvItemInfoRes>();
			inventory.stageInfoRes = GameData.Table<StageInfoRes>();
			inventory.charCompositionInfoRes = GameData.Table<CharCompositionInfoRes>();
			inventory.itemCompoundInfoRes = GameData.Table<ItemCompoundInfoRes>();
			inventory.slotItemCompoundInfoRes = GameData.Table<SlotItemCompoundInfoRes>();
			GameData.Populate("Data/Inventory.json", inventory);
			return inventory;
		}

		// Game-server harness: init, sign in, game login; the login reply goes into "inventory".
		static void BuildGameConnectionTestGUI()
		{
			Add<GameConnectionTestGUI>(new GameObject("GameConnectionTestGUI"));
			Add<LoginDialogMsgHandler>(new GameObject("LoginDialogMsgHandler"));
			AddInventory();
		}

		// Game-center harness: its LanguageUI base looks up "<prefix>LanguageString" for the font.
		static void BuildGuiTest()
		{
			Add<guiTest>(new GameObject("guiTest"));
			Add<LoginDialogMsgHandler>(new GameObject("LoginDialogMsgHandler"));
			// The object name is the language prefix plus "LanguageString". The content's _lang is
			// set to the same prefix.
			LanguageString text = Add<LanguageString>(new GameObject(LanguageMgr.instance().getLanguagePrefix() + "LanguageString"));
			LanguageString.LangStringContent content = new LanguageString.LangStringContent();
			content._lang = LanguageMgr.instance().getLanguagePrefix();
			content._font = Resources.Load("Font/GameFont", typeof(Font)) as Font;
			text.langContents = new[] { content };
		}

		// Card preview: the CardMenu draws the first character of the table and its back.
		static void BuildTestDrawCard()
		{
			TestDrawCard test = Add<TestDrawCard>(new GameObject("TestDrawCard"));
			test.carMenu = Add<CardMenu>(new GameObject("CardMenu"));
			GameData.Populate("Data/CardMenu.json", test.carMenu);
			test.langString = Add<LanguageString>(new GameObject("textRes"));
			List<CharAttrib> chars = new List<CharAttrib>();
			// Every non-null character becomes a CharAttrib at its default quality.
			foreach (CharInfo info in GameData.Table<CharInfoRes>().charInfoArray)
			{
				if (info != null)
				{
					chars.Add(CharAttrib.createCharAttrib(info, info.defaultQuality));
				}
			}
			test.charAttribArray = chars.ToArray();
			// Only the first non-null item is used. With none, itemInfo stays unset.
			foreach (InvItemInfo info in GameData.Table<InvItemInfoRes>().itemInfoArray)
			{
				if (info != null)
				{
					test.itemInfo = info;
					break;
				}
			}
		}

		// A character model with the bones the component mixes: Reference/Hips/{LeftUpLeg,RightUpLeg,Spine}.
		static void BuildTestAdditiveAnimation()
		{
			GameObject model = new GameObject("TestAdditiveAnimation");
			Add<Animation>(model);
			Transform reference = Bone("Reference", model.transform);
			Transform hips = Bone("Hips", reference);
			Bone("LeftUpLeg", hips);
			Bone("RightUpLeg", hips);
			Bone("Spine", hips);
			// The component is added after the Reference/Hips bones exist under the model.
			Add<TestAdditiveAnimation>(model);
		}

		static Transform Bone(string name, Transform parent)
		{
			Transform bone = new GameObject(name).transform;
			bone.parent = parent;
			return bone;
		}

		static void BuildTestPhpSerializer()
		{
			Add<TestPhpSerializer>(new GameObject("TestPhpSerializer"));
		}

		static void BuildCaptureScreenshot()
		{
			Add<captureScreenshot>(new GameObject("captureScreenshot"));
		}

		// The counter sits on the camera (OnPostRender) and writes into a 3-D text.
		static void BuildFPSTextMesh()
		{
			GameObject camera = new GameObject("Main Camera");
			// The tag marks this as the main camera.
			camera.tag = "MainCamera";
			Add<Camera>(camera);
			FPSTextMesh fps = Add<FPSTextMesh>(camera);
			fps.targetTextMesh = Add<TextMesh>(new GameObject("FPS"));
		}

		// Versus replay (inferred, see README): the two sides from the inventory's versus fields,
		// one SoldierGroup per character, its Soldiers made from a Soldier prefab with billboard
		// frame sets, and a short VersusLogRec list played through them.
		static void BuildVersus()
		{
			Inventory inventory = AddInventory();
			List<CharInfo> infos = new List<CharInfo>();
			foreach (CharInfo info in inventory.charInfoRes.charInfoArray)
			{
				if (info != null)
				{
					infos.Add(info);
				}
			}
			VersusMain versusMain = Add<VersusMain>(new GameObject("VersusMain"));
			VersusReplay replay = Add<VersusReplay>(versusMain.gameObject);
			replay.versusMain = versusMain;
			replay.inventory = inventory;
			replay.soldierPrefab = SoldierPrefab();
			replay.leftFrameset = Frameset("left", false);
			replay.rightFrameset = Frameset("right", true);
			// With no characters it logs an error and returns. The replay component is already
			// added, but the versus sides are not set.
			if (infos.Count == 0)
			{
				Debug.LogError("versus: no characters in Data/CharInfoRes.json");
				return;
			}
			inventory.versusLeftPlayerName = "Left";
			inventory.versusRightPlayerName = "Right";
			// The modulo wraps the index when there are fewer than four characters. With two
			// characters, L1 and R1 use the first and L2 and R2 the second. With one, all four are
			// the same.
			inventory.versusLeftChars = new[] { VersusChar(infos[0], "L1"), VersusChar(infos[1 % infos.Count], "L2") };
			inventory.versusRightChars = new[] { VersusChar(infos[2 % infos.Count], "R1"), VersusChar(infos[3 % infos.Count], "R2") };
			// L1 hits R1, R2 hits L1, L2's skill finishes R1, L1 finishes R2; the left side wins.
			int l1 = Sp(inventory.versusLeftChars[0]), r1 = Sp(inventory.versusRightChars[0]), r2 = Sp(inventory.versusRightChars[1]);
			// Integer division: r1 = 30 gives hit 10 and leaves R1 at 20, which the skill then
			// deals in full. l1 = 40 gives back 10, leaving L1 at 30.
			int hit = r1 / 3, back = l1 / 4;
			replay.log = new List<VersusLogRec>
			{
				Rec(VersusAction.ATTACK, 0, "L1", "R1", DamageResult.HIT, hit, r1 - hit),
				Rec(VersusAction.ATTACK, 0, "R2", "L1", DamageResult.HIT, back, l1 - back),
				Rec(VersusAction.SKILL, 1, "L2", "R1", DamageResult.HIT | DamageResult.CRITICAL | DamageResult.KILL, r1 - hit, 0),
				Rec(VersusAction.ATTACK, 0, "L1", "R2", DamageResult.HIT | DamageResult.KILL, r2, 0),
				Rec(VersusAction.END, 0, null, null, DamageResult.NOEFFECT, 0, 0),
			};
		}

		// A side's soldier points: its general's spMax (what SoldierGroup.CurSp starts from).
		static int Sp(CharAttrib charAttrib)
		{
			// Works out the full attributes into a fresh UnitAttrib, with null as the second
			// argument, and returns its spMax.
			UnitAttrib attrib = new UnitAttrib();
			charAttrib.calcCurAttrib(attrib, null);
			return attrib.spMax;
		}

		static CharAttrib VersusChar(CharInfo info, string uniqueId)
		{
			CharAttrib attrib = CharAttrib.createCharAttrib(info, info.defaultQuality);
			attrib.charUniqueId = uniqueId;
			return attrib;
		}

		static VersusLogRec Rec(VersusAction action, int para, string source, string target, DamageResult flags, int damage, int spResult)
		{
			VersusLogRec rec = new VersusLogRec();
			rec.actionType = action;
			rec.actionPara = para;
			rec.sourceUniqueId = source;
			rec.targetUniqueId = target;
			// The damage amount is ORed into the flag value. Play reads it back with the mask
			// 0xFFFFFF. SP change is stored as the negative damage.
			rec.targetDamageResult = flags | (DamageResult)damage;
			rec.targetSpChange = -damage;
			rec.targetSpResult = spResult;
			return rec;
		}

		static Soldier SoldierPrefab()
		{
			// A Soldier prefab with two child billboard renderers, one per facing.
			GameObject go = EngineHost.NewPrefab("Soldier");
			Soldier soldier = go.AddComponent<Soldier>();
			soldier.leftBillboard = Billboard("leftBillboard", go.transform);
			soldier.rightBillboard = Billboard("rightBillboard", go.transform);
			return soldier;
		}

		static MeshRenderer Billboard(string name, Transform parent)
		{
			GameObject go = EngineHost.NewPrefab(name);
			go.transform.parent = parent;
			return go.AddComponent<MeshRenderer>();
		}

		// A staticRes frame set: four frames per motion, placeholder materials named side_motion_frame.
		static SoldierFrameset Frameset(string side, bool right)
		{
			SoldierFrameset frameset = EngineHost.NewPrefab("SoldierFrameset_" + side).AddComponent<SoldierFrameset>();
			frameset.isRightTeam = right;
			frameset.idleAnim = Anim(side, "idle");
			frameset.walkAnim = Anim(side, "walk");
			frameset.attackAnim = Anim(side, "attack");
			frameset.dieAnim = Anim(side, "die");
			frameset.hittedAnim = Anim(side, "hitted");
			return frameset;
		}

		static SoldierFrameset.Anim Anim(string side, string motion)
		{
			SoldierFrameset.Anim anim = new SoldierFrameset.Anim();
			anim.frames = new Texture2D[4];
			anim.frameMaterials = new Material[4];
			for (int i = 0; i < 4; i++)
			{
				// Each frame is loaded by a name such as "Versus/left_idle_0". A missing resource
				// gives null through the as cast.
				string name = "Versus/" + side + "_" + motion + "_" + i;
				anim.frames[i] = Resources.Load(name, typeof(Texture2D)) as Texture2D;
				anim.frameMaterials[i] = Resources.Load(name, typeof(Material)) as Material;
			}
			return anim;
		}
	}

	// Plays a versus log through the soldiers (inferred: the given code holds the soldiers and the
	// log record, not the match). Each record: the source's soldiers attack, the target's are hit, or
	// die when its SP result is 0; END names the winning side. Soldier.update runs every frame.
	public class VersusReplay : MonoBehaviour
	{
		/// <summary>
		/// Soldiers made for each character's group.
		/// </summary>
		public const int SOLDIERS_PER_GROUP = 3;
		/// <summary>
		/// Seconds between log records, and before the first one.
		/// </summary>
		public const float ACTION_TIME = 1f;

		public VersusMain versusMain;
		public Inventory inventory;
		public Soldier soldierPrefab;
		public SoldierFrameset leftFrameset;
		public SoldierFrameset rightFrameset;
		public List<VersusLogRec> log;

		public SoldierGroupTeam leftTeam = new SoldierGroupTeam();
		public SoldierGroupTeam rightTeam = new SoldierGroupTeam();
		public readonly List<Soldier> soldiers = new List<Soldier>();
		/// <summary>
		/// played counts records played so far. finished is set once the whole log has run.
		/// </summary>
		public int played;
		public bool finished;

		readonly Dictionary<string, SoldierGroup> groups = new Dictionary<string, SoldierGroup>();

		IEnumerator Start()
		{
			// Nothing is built when either side is missing.
			if (inventory.versusLeftChars == null || inventory.versusRightChars == null)
			{
				yield break;
			}
			MakeTeam(leftTeam, inventory.versusLeftChars, false);
			MakeTeam(rightTeam, inventory.versusRightChars, true);
			foreach (Soldier soldier in soldiers)
			{
				// Each soldier's loading coroutine is stepped here and its yields passed through.
				// Soldiers load one after another, and each gets onLoadResStateFinish once its own
				// loading ends.
				IEnumerator loading = soldier.loadRes();
				while (loading.MoveNext())
				{
					yield return loading.Current;
				}
				soldier.onLoadResStateFinish();
			}
			Debug.Log("versus: " + inventory.versusLeftPlayerName + " (" + Sides(leftTeam) + ") against "
				+ inventory.versusRightPlayerName + " (" + Sides(rightTeam) + ")");
			foreach (Soldier soldier in soldiers)
			{
				soldier.startAnim(Soldier.AnimEnum.WALK);
			}
			// Ordering: everyone walks, then after one second each record plays with ACTION_TIME
			// after it. The five scripted records take about 6 s after loading.
			yield return new WaitForSeconds(ACTION_TIME);
			foreach (VersusLogRec rec in log)
			{
				Play(rec);
				played++;
				yield return new WaitForSeconds(ACTION_TIME);
				foreach (Soldier soldier in soldiers)
				{
					// Soldiers left in ATTACK or HITTED are restarted after each record. Those in
					// DIE are not.
					if (soldier.CurAnim == Soldier.AnimEnum.ATTACK || soldier.CurAnim == Soldier.AnimEnum.HITTED)
					{
						soldier.restart();
					}
				}
			}
			finished = true;
		}

		void Update()
		{
			foreach (Soldier soldier in soldiers)
			{
				soldier.update();
			}
		}

		void MakeTeam(SoldierGroupTeam team, CharAttrib[] chars, bool right)
		{
			foreach (CharAttrib charAttrib in chars)
			{
				SoldierGroup group = new GameObject("SoldierGroup " + charAttrib.charUniqueId).AddComponent<SoldierGroup>();
				group.versusMain = versusMain;
				group.charAttrib = charAttrib;
				// x is -5 for the left side and +5 for the right. z is 3 times the team's size
				// before this group is added, so groups sit at 0, 3, and so on.
				group.transform.position = new Vector3(right ? 5 : -5, 0, team.Count * 3);
				team.Add(group);
				// Groups are keyed by charUniqueId; a repeated id replaces the earlier group in
				// the lookup.
				groups[charAttrib.charUniqueId] = group;
				for (int i = 0; i < SOLDIERS_PER_GROUP; i++)
				{
					Soldier soldier = Soldier.CreateInstance(soldierPrefab);
					soldier.charAttrib = charAttrib;
					soldier.init(group, leftFrameset, rightFrameset, right, i);
					soldier.FaceReverse = right;
					soldier.Row = 0;
					soldier.SoldierInRow = i;
					// The three soldiers sit at local z -1, 0 and 1.
					soldier.localPosition = new Vector3(0, 0, i - 1);
					soldiers.Add(soldier);
				}
			}
		}

		string Sides(SoldierGroupTeam team)
		{
			List<string> names = new List<string>();
			foreach (SoldierGroup group in team)
			{
				names.Add(group.charAttrib.charUniqueId + " sp " + group.CurSp);
			}
			return string.Join(", ", names.ToArray());
		}

		void Anim(string uniqueId, Soldier.AnimEnum anim)
		{
			SoldierGroup group;
			// A null or unknown id, as on the END record, does nothing.
			if (uniqueId == null || !groups.TryGetValue(uniqueId, out group))
			{
				return;
			}
			foreach (Soldier soldier in group.GetComponentsInChildren<Soldier>())
			{
				soldier.startAnim(anim);
			}
		}

		void Play(VersusLogRec rec)
		{
			switch (rec.actionType)
			{
			case VersusAction.ATTACK:
			case VersusAction.SKILL:
				Anim(rec.sourceUniqueId, Soldier.AnimEnum.ATTACK);
				// A target whose SP result is 0 or less plays DIE; otherwise it plays HITTED.
				Anim(rec.targetUniqueId, rec.targetSpResult <= 0 ? Soldier.AnimEnum.DIE : Soldier.AnimEnum.HITTED);
				Debug.Log("versus: " + rec.sourceUniqueId + (rec.actionType == VersusAction.SKILL ? " skill " + rec.actionPara : " attacks")
					+ " " + rec.targetUniqueId + ": " + ((int)rec.targetDamageResult & 0xFFFFFF) + " damage"
					+ ((rec.targetDamageResult & DamageResult.CRITICAL) != 0 ? " (critical)" : "")
					+ ", sp " + rec.targetSpResult + (rec.targetSpResult <= 0 ? ", defeated" : ""));
				break;
			case VersusAction.END:
				// A winSide of 0 names the left player; any other value names the right.
				Debug.Log("versus: " + (rec.winSide == 0 ? inventory.versusLeftPlayerName : inventory.versusRightPlayerName) + " wins");
				break;
			}
		}
	}
}
