using UnityEngine;

namespace Host
{
	// The scenes, built in code as the Unity editor would have saved them: root objects, their
	// components and serialized fields (bulky data from Resources, see GameData).
	public partial class Runner
	{
		partial void RegisterScenes()
		{
			EngineHost.RegisterScene("Rfo_chi_begin", BuildBegin);
			EngineHost.RegisterScene("Rfo_chi_camp", BuildCamp);
			EngineHost.RegisterScene(GUILoadindPageEventHandler.LOADING_LEVEL_NAME, BuildLoading);
			RegisterBattleScenes();
			RegisterDebugScenes();
		}

		partial void RegisterBattleScenes();
		partial void RegisterDebugScenes();

		static T Add<T>(GameObject go) where T : Component
		{
			T component = go.AddComponent<T>();
			GameData.UnityDefaults(component, 0);
			return component;
		}

		static Texture2D Art(string name)
		{
			return Resources.Load(name, typeof(Texture2D)) as Texture2D;
		}

		// The scene's GUIMain with its layout (Resources/Layout/<scene>.json) and the root handler.
		static GUIMain AddGUIMain(GameObject go, string layout, GUIStateHandler root)
		{
			GUIMain gui = Add<GUIMain>(go);
			gui._guiSkin = new GUISkin();
			gui._guiSkin.customStyles = new GUIStyle[12];
			for (int i = 0; i < gui._guiSkin.customStyles.Length; i++)
			{
				gui._guiSkin.customStyles[i] = new GUIStyle();
			}
			gui._dummyTexture = Art("dummy");
			gui._eventHandler = root;
			GameData.Populate("Layout/" + layout + ".json", gui);
			SizeTextureLists(gui._guiComponentGroupList, false);
			foreach (GUIMain.NonFreezableGUIComponentGroup overlay in gui._nonFreezableComponentGroupList)
			{
				if (overlay._guiComponentGroupData != null)
				{
					SizeTextureLists(overlay._guiComponentGroupData._componentGroupdList, true);
				}
			}
			return gui;
		}

		// Each component has a texture slot per path, filled by GUIMain when its group shows; an
		// overlay's or shared group's data asset holds its textures itself.
		static void SizeTextureLists(GUIMain.GUIComponentGroup[] groups, bool loaded)
		{
			foreach (GUIMain.GUIComponentGroup group in groups)
			{
				GameData.UnityDefaults(group, 0);
				foreach (GUIMain.GUIComponent component in group._guiComponentList)
				{
					component._texture2DList = new Texture2D[component._texturePathList.Length];
					for (int i = 0; loaded && i < component._texture2DList.Length; i++)
					{
						component._texture2DList[i] = Art("GUIMain/" + component._texturePathList[i]);
					}
				}
				if (group._shareGUIComponentGroupData != null)
				{
					SizeTextureLists(group._shareGUIComponentGroupData._componentGroupdList, true);
				}
			}
		}

		// What every scene holds so it can start by itself: the persistent inventory with its data
		// tables, the text tables, the nickname translator and the service singletons.
		static void AddShared()
		{
			Inventory inventory = Add<Inventory>(new GameObject("inventory"));
			inventory.persistentInstance = true;
			inventory.charInfoRes = GameData.Table<CharInfoRes>();
			inventory.supporterInfoRes = GameData.Table<SupporterInfoRes>();
			inventory.invItemInfoRes = GameData.Table<InvItemInfoRes>();
			inventory.stageInfoRes = GameData.Table<StageInfoRes>();
			inventory.charCompositionInfoRes = GameData.Table<CharCompositionInfoRes>();
			inventory.itemCompoundInfoRes = GameData.Table<ItemCompoundInfoRes>();
			inventory.slotItemCompoundInfoRes = GameData.Table<SlotItemCompoundInfoRes>();
			GameData.Populate("Data/Inventory.json", inventory);

			CampMain campMain = Add<CampMain>(new GameObject("CampMain"));
			campMain.textRes = EngineHost.NewPrefab("textRes").AddComponent<LanguageString>();

			GameLangTranslator translator = Add<GameLangTranslator>(new GameObject("GameLangTranslator"));
			translator._share = Resources.Load("Text/TranslatorShare", typeof(TextAsset)) as TextAsset;
			translator._chsSortByChs = Resources.Load("Text/TranslatorChsSortByChs", typeof(TextAsset)) as TextAsset;
			translator._chtSortByChs = Resources.Load("Text/TranslatorChtSortByChs", typeof(TextAsset)) as TextAsset;
			translator._chsSortByCht = Resources.Load("Text/TranslatorChsSortByCht", typeof(TextAsset)) as TextAsset;
			translator._chtSortByCht = Resources.Load("Text/TranslatorChtSortByCht", typeof(TextAsset)) as TextAsset;
			Add<LoginDialogMsgHandler>(new GameObject("LoginDialogMsgHandler"));
			Add<RankingManager>(new GameObject("RankingManager"));
		}

		static void BuildBegin()
		{
			GameObject go = new GameObject("GUIMain");
			GUIStartPageEventHandler root = Add<GUIStartPageEventHandler>(go);
			root._blackTexture = Art("black");
			AddGUIMain(go, "Rfo_chi_begin", root);
			Add<AudioSource>(go);
			// the music has a source of its own (GUIMain plays its button sound through the one above)
			root._musicAudioSource = Add<AudioSource>(new GameObject("Music"));
			root._musicAudioSource.clip = Resources.Load("Sound/music", typeof(AudioClip)) as AudioClip;
			Add<GUIPopupStateHandler>(go);
			Add<GUIPopupSettingStateHandler>(go);
			Add<GUIPopupWaitServerStateHandler>(go);
			Add<GUIGameConnectionEventHandler>(go);
			AddShared();
		}

		static void BuildCamp()
		{
			GameObject go = new GameObject("GUIMain");
			GUIMainEventHandler root = Add<GUIMainEventHandler>(go);
			AddGUIMain(go, "Rfo_chi_camp", root);
			Add<AudioSource>(go);
			// the music has a source of its own (GUIMain plays its button sound through the one above)
			root._musicAudioSource = Add<AudioSource>(new GameObject("Music"));
			root._musicAudioSource.clip = Resources.Load("Sound/music", typeof(AudioClip)) as AudioClip;
			Add<GUIMenuHandler>(go);
			Add<GUIPopupStateHandler>(go);
			Add<GUIPopupSettingStateHandler>(go);
			Add<GUIPopupSortStateHandler>(go);
			Add<GUIPopupWaitServerStateHandler>(go);
			Add<GUITutorStateHandler>(go);
			Add<GUIGameConnectionEventHandler>(go);
			Add<GUIPopupCardStateHandler>(go);
			root._carMenu = Add<CardMenu>(new GameObject("CardMenu"));
			GameData.Populate("Data/CardMenu.json", root._carMenu);
			root._unitPreviewer = Add<UnitPreviewer>(new GameObject("UnitPreviewer"));
			root._unitPreviewer.playerUnitPrefab = BattlePrefabs.Get().playerUnit;
			GameObject previewCamera = new GameObject("PreviewCamera");
			previewCamera.transform.parent = root._unitPreviewer.transform;
			root._unitPreviewer.viewCamera = Add<Camera>(previewCamera);
			// The number fonts the camp screens ask the root for by name (no glyph art: drawn as labels).
			root._guiTextureFontList = new GuiTextureFont[] {
				Add<GuiTextureFont>(new GameObject("fontCardNum")), Add<GuiTextureFont>(new GameObject("fontItemQty")) };
			AddShared();
		}

		static void BuildLoading()
		{
			Add<GUILoadindPageEventHandler>(new GameObject("LoadingPage"));
		}
	}
}
