using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	// The battle scenes as the editor would have saved them: the level (StageInfo.levelName) with
	// BattleMain, its unit prefabs, the camera, the scene EnemySpawner and the battle GUIMain; the
	// wave scene (StageInfo.battleWaveName) with one EnemySpawnProgramme object per programme name.
	// Units, enemies, skills, chests and programmes come from Resources/Data/Battle.json.
	public partial class Runner
	{
		partial void RegisterBattleScenes()
		{
			// The tables refer to earlier ones by id: read in the order of DATA_FORMAT.
			GameData.Table<CharInfoRes>();
			GameData.Table<SupporterInfoRes>();
			GameData.Table<InvItemInfoRes>();
			StageInfoRes stages = GameData.Table<StageInfoRes>();
			foreach (StageInfo stage in stages.stageInfoArray)
			{
				if (stage == null)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(stage.levelName))
				{
					EngineHost.RegisterScene(stage.levelName, BuildBattleLevel);
				}
				if (!string.IsNullOrEmpty(stage.battleWaveName))
				{
					EngineHost.RegisterScene(stage.battleWaveName, BuildBattleWave);
				}
			}
		}

		static void BuildBattleLevel()
		{
			BattlePrefabs prefabs = BattlePrefabs.Get();

			// GUI: the end-stage root holds "Default" during the fight; the results screens follow it.
			GameObject guiObject = new GameObject("GUIMain");
			GUIEndStageEventHandler root = Add<GUIEndStageEventHandler>(guiObject);
			AddGUIMain(guiObject, "Battle", root);
			// the number font of the results screens (no glyph art: drawn as labels)
			root._itemQtyFont = Add<GuiTextureFont>(new GameObject("fontItemQty"));
			root._audioUpLevelEquip = Resources.Load("Sound/upLevelEquip", typeof(AudioClip)) as AudioClip;
			root._audioUpLevelRobot = Resources.Load("Sound/upLevelRobot", typeof(AudioClip)) as AudioClip;
			Add<AudioSource>(guiObject);
			Add<GUIPopupStateHandler>(guiObject);
			Add<GUITutorStateHandler>(guiObject);
			Add<GUIPopupCardStateHandler>(guiObject);
			// the card drawer of the results screens' reward card and the level-up grid (GUICharIconHandler
			// finds it under the GUIMain object)
			GameObject cardMenuObject = new GameObject("CardMenu");
			cardMenuObject.transform.parent = guiObject.transform;
			GameData.Populate("Data/CardMenu.json", Add<CardMenu>(cardMenuObject));

			AddShared();

			// Camera: a pivot that the player's UnitPlayer moves to the unit, the camera behind and above it.
			GameObject cameraRoot = new GameObject("CameraRoot");
			GameObject cameraObject = new GameObject("Main Camera");
			cameraObject.tag = "MainCamera";
			cameraObject.transform.parent = cameraRoot.transform;
			cameraObject.transform.localPosition = new Vector3(0, 12, -11);
			cameraObject.transform.localRotation = Quaternion.Euler(45, 0, 0);
			Add<Camera>(cameraObject);

			// The 3-2-1 countdown.
			GameObject startObject = new GameObject("BattleStart");
			startObject.transform.position = new Vector3(0.5f, 0.5f, 0);
			Add<GUITexture>(startObject);
			Animation startAnimation = Add<Animation>(startObject);
			startAnimation.AddClip(Clip("countDownSec", 1f), "countDownSec");
			startAnimation.AddClip(Clip("battleStart", 1f), "battleStart");
			BattleStart battleStart = Add<BattleStart>(startObject);
			battleStart.textureList = new Texture2D[] { Art("Battle/1"), Art("Battle/2"), Art("Battle/3"), Art("Battle/Go") };

			// BattleMain with its prefabs and the on-screen controls (960x640: stick bottom left,
			// buttons bottom right).
			GameObject battleObject = new GameObject("BattleMain");
			Add<AudioSource>(battleObject);
			BattleMain battleMain = Add<BattleMain>(battleObject);
			battleMain.battleStartSound = Resources.Load("Sound/battleStart", typeof(AudioClip)) as AudioClip;
			battleMain.cashSound = Resources.Load("Sound/cash", typeof(AudioClip)) as AudioClip;
			battleMain.playerUnitPrefab = prefabs.playerUnit;
			battleMain.guestUnitPrefab = prefabs.guestUnit;
			battleMain.battleStart = battleStart;
			battleMain.compoundSkillInfo = prefabs.data.compoundSkill;
			GameObject controls = new GameObject("Controls");
			controls.transform.parent = battleObject.transform;
			battleMain.moveJoystick = Add<Joystick>(controls);
			battleMain.moveJoystick.rect = new Rect(0, 340, 300, 300);
			battleMain.moveJoystick.backTexture = Art("Battle/joystickBack");
			battleMain.moveJoystick.thumbTexture = Art("Battle/joystickThumb");
			battleMain.attackButton = Button(controls, "Battle/btnAttack", 820, 500, 130, 130);
			battleMain.skillButton = Button(controls, "Battle/btnSkill", 690, 530, 110, 100);
			battleMain.dashButton = Button(controls, "Battle/btnDash", 830, 380, 110, 100);
			battleMain.buyCompoundSkillButton = Button(controls, "Battle/btnCompoundSkill", 850, 260, 100, 100);
			battleMain.stepUpButton = Button(controls, "Battle/btnStepUp", 570, 420, 50, 50);
			battleMain.stepDownButton = Button(controls, "Battle/btnStepDown", 570, 580, 50, 50);
			battleMain.stepLeftButton = Button(controls, "Battle/btnStepLeft", 510, 500, 50, 50);
			battleMain.stepRightButton = Button(controls, "Battle/btnStepRight", 630, 500, 50, 50);

			// The scene spawner and its spawn points around the player's start.
			GameObject spawnerObject = new GameObject("EnemySpawner");
			EnemySpawner spawner = Add<EnemySpawner>(spawnerObject);
			spawner.isSceneSpawner = true;
			spawner.battleMain = battleMain;
			spawner.npcUnitPrefab = prefabs.npcUnit.transform;
			spawner.npcBossUnitPrefab = prefabs.npcBossUnit.transform;
			spawner.chestPrefab = prefabs.chest.transform;
			battleMain.sceneSpawner = spawner;
			foreach (Vector3 pos in prefabs.data.spawnPoints)
			{
				GameObject point = new GameObject("SpawnPoint");
				point.transform.parent = spawnerObject.transform;
				point.transform.position = pos;
				Add<EnemySpawnPoint>(point).spawnRadius = prefabs.data.spawnRadius;
			}

			// Prints the fight for the player of the start program (BattleLog.cs).
			Add<BattleLog>(new GameObject("BattleLog"));
		}

		static void BuildBattleWave()
		{
			BattlePrefabs prefabs = BattlePrefabs.Get();
			foreach (BattleData.Programme programme in prefabs.data.programmes)
			{
				GameObject go = new GameObject(programme.name);
				EnemySpawnProgramme spawnProgramme = Add<EnemySpawnProgramme>(go);
				spawnProgramme.initMostHeadCount = programme.initMostHeadCount;
				spawnProgramme.initMostEnemyWeight = programme.initMostEnemyWeight;
				spawnProgramme.spawnEvents = programme.spawnEvents;
			}
		}

		static GuiButton Button(GameObject go, string texture, float x, float y, float width, float height)
		{
			GuiButton button = Add<GuiButton>(go);
			button.rect = new Rect(x, y, width, height);
			button.texture = Art(texture);
			button.pressedTexture = Art(texture + "Down");
			return button;
		}

		static AnimationClip Clip(string name, float length)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = name;
			clip.length = length;
			return clip;
		}
	}

	// Resources/Data/Battle.json: what the battle's prefabs and the wave scene hold.
	public class BattleData
	{
		// Lengths of the animation clips of the placeholder models (1 s when not listed).
		public Dictionary<string, float> clipLengths;
		// The enemy kinds (a set nameHGraphRef makes a boss).
		public NPCInfo[] npcs;
		// The skill of a dash step (UnitPlayer.stepSkillInfo) and the team's compound skill.
		public SkillInfo stepSkill;
		public SkillInfo compoundSkill;
		// Where the scene spawner's points are, and their radius.
		public Vector3[] spawnPoints;
		public float spawnRadius = 2f;
		// The spawn programmes of the wave scene, named as StageInfo.spawnProgrammeGameObjectName.
		public Programme[] programmes;

		[Serializable]
		public class Programme
		{
			public string name;
			public int initMostHeadCount = 10;
			public int initMostEnemyWeight = 100;
			public EnemySpawnEvent[] spawnEvents;
		}
	}

	// The battle's prefabs, made once per program like assets: unit prefabs, chest, placeholder
	// models (an Animation with the clips Unit plays, a "Reference" root bone with hand bones) and
	// the battle data joined to the data tables.
	public class BattlePrefabs
	{
		static BattlePrefabs instance;

		public BattleData data;
		public Unit playerUnit;
		public Unit guestUnit;
		public Unit npcUnit;
		public Unit npcBossUnit;
		public Chest chest;

		public static BattlePrefabs Get()
		{
			if (instance == null)
			{
				instance = new BattlePrefabs();
				instance.Make();
			}
			return instance;
		}

		void Make()
		{
			data = new BattleData();
			GameData.Populate("Data/Battle.json", data);
			if (data.clipLengths == null)
			{
				data.clipLengths = new Dictionary<string, float>();
			}

			Transform hitGround = EngineHost.NewPrefab("Effect/HitGround").transform;
			hitGround.gameObject.AddComponent<AutoDestroy>().delayDestroyTime = 1f;

			playerUnit = MakeUnit("PlayerUnit", hitGround, Unit.PLAYER_SIDEID, typeof(CharAttribCPN), typeof(UnitPlayer));
			playerUnit.gameObject.tag = "Player";
			playerUnit.unitControllerComponent.stepSkillInfo = data.stepSkill;
			guestUnit = MakeUnit("GuestUnit", hitGround, Unit.PLAYER_SIDEID, typeof(CharAttribCPN), typeof(UnitControllerBase));
			npcUnit = MakeUnit("NpcUnit", hitGround, Unit.HOSTILE_SIDEID, typeof(NPCAttribCPN), typeof(UnitControllerBase));
			npcBossUnit = MakeUnit("NpcBossUnit", hitGround, Unit.HOSTILE_SIDEID, typeof(NPCAttribCPN), typeof(UnitControllerBase));

			// A breakable chest: box collider on its own layer, opening animation.
			GameObject chestObject = EngineHost.NewPrefab("Chest");
			chestObject.layer = LayerMask.NameToLayer("Chest");
			BoxCollider box = chestObject.AddComponent<BoxCollider>();
			box.size = new Vector3(1.2f, 1f, 1f);
			box.center = new Vector3(0, 0.5f, 0);
			Animation chestAnimation = chestObject.AddComponent<Animation>();
			chestAnimation.clip = ClipOf("open");
			chest = chestObject.AddComponent<Chest>();
			chestObject.AddComponent<ChestSpawned>();

			foreach (NPCInfo npcInfo in data.npcs)
			{
				Prepare(npcInfo, npcInfo.gameObjectName);
			}
			foreach (CharInfo charInfo in GameData.Table<CharInfoRes>().charInfoArray)
			{
				if (charInfo != null)
				{
					Prepare(charInfo, charInfo.gameObjectName);
				}
			}
		}

		// The model the unit instantiates (CharInfo.modelPrefabRef): a placeholder when none is set,
		// and a blank one gets the clips and bones a model has.
		void Prepare(CharInfo charInfo, string modelName)
		{
			if (charInfo.modelPrefabRef == null)
			{
				charInfo.modelPrefabRef = EngineHost.NewPrefab("ModelRef/" + modelName).AddComponent<DynLoadedAnimation>();
			}
			if (charInfo.modelPrefabRef.resRef == null)
			{
				charInfo.modelPrefabRef.resRef = EngineHost.NewPrefab("Model/" + modelName).AddComponent<Animation>();
			}
			FillModel(charInfo.modelPrefabRef.resRef, charInfo);
			if (charInfo.bodyRadius <= 0)
			{
				charInfo.bodyRadius = 1f;
			}
			if (charInfo.bodyHeight <= 0)
			{
				charInfo.bodyHeight = Unit.PREFAB_BODY_HEIGHT;
			}
		}

		static Unit MakeUnit(string name, Transform hitGround, int sideId, Type attribType, Type controllerType)
		{
			GameObject go = EngineHost.NewPrefab(name);
			Unit unit = go.AddComponent<Unit>();
			unit.sideId = sideId;
			unit.hitGroundEffectPrefab = hitGround;
			unit.junkEffectPrefabArray = new Transform[0];
			unit.unitAttribComponent = (UnitAttribCPN)go.AddComponent(attribType);
			unit.unitControllerComponent = (UnitControllerBase)go.AddComponent(controllerType);
			unit.partChangerComponent = go.AddComponent<UnitPartChanger>();
			unit.characterController = go.AddComponent<CharacterController>();
			go.AddComponent<Rigidbody>();
			go.AddComponent<AudioSource>();
			return unit;
		}

		// A blank model gets the clips Unit plays (the action table's and every animation the skills and
		// hit reactions name) and a "Reference" root bone with the bones weapons and effects attach to.
		void FillModel(Animation animation, CharInfo charInfo)
		{
			if (animation.GetEnumerator().MoveNext() || animation.transform.Find(Unit.ROOT_BONE_NAME) != null)
			{
				return;
			}
			GameObject model = animation.gameObject;
			List<string> clipNames = new List<string>();
			foreach (ActionEnumInfo info in ActionEnumInfo.table)
			{
				clipNames.Add(info.animationName);
			}
			clipNames.Add(Unit.TRANSFORMING_ANIMNAME);
			foreach (WeaponOnHandCategory category in charInfo.weaponCategories)
			{
				clipNames.Add(category.idleAnimName);
				foreach (SkillInfo skill in category.normalAttackSeq) AddSkillClips(clipNames, skill);
			}
			foreach (SkillInfo skill in charInfo.skillAttacks) AddSkillClips(clipNames, skill);
			AddSkillClips(clipNames, data.stepSkill);
			AddSkillClips(clipNames, data.compoundSkill);
			foreach (string clipName in new HashSet<string>(clipNames))
			{
				if (!string.IsNullOrEmpty(clipName))
				{
					animation.AddClip(ClipOf(clipName), clipName);
				}
			}
			Transform reference = EngineHost.NewPrefab(Unit.ROOT_BONE_NAME).transform;
			reference.parent = model.transform;
			reference.localPosition = Vector3.zero;
			foreach (string bone in SkillInfo.attachBoneNames)
			{
				if (bone.Length > 0)
				{
					EngineHost.NewPrefab(bone).transform.parent = reference;
				}
			}
			EngineHost.NewPrefab("Bip01 R Hand").transform.parent = reference;
			EngineHost.NewPrefab("Bip01 L Hand").transform.parent = reference;
		}

		static void AddSkillClips(List<string> clipNames, SkillInfo skill)
		{
			if (skill == null)
			{
				return;
			}
			clipNames.Add(skill.animationName);
			clipNames.Add(skill.endAnimationName);
			clipNames.Add(skill.moveAnimationName);
			foreach (SkillEvent skillEvent in skill.events)
			{
				if (skillEvent != null && skillEvent.attackHitInfo != null)
				{
					foreach (AttackHitData hitData in skillEvent.attackHitInfo.hitDataArray)
					{
						clipNames.Add(hitData.beingHitAnimName);
						clipNames.Add(hitData.endAnimName);
					}
				}
			}
		}

		AnimationClip ClipOf(string clipName)
		{
			float length;
			AnimationClip clip = new AnimationClip();
			clip.name = clipName;
			clip.length = data.clipLengths.TryGetValue(clipName, out length) ? length : 1f;
			return clip;
		}
	}
}
