using UnityEngine;

/// <summary>
/// Static access to the game's text tables: get(group, id) = textResInstance.defLang[(int)group][id].
/// textResInstance is the persistent "textResI" LanguageString that CampMain keeps; when no scene
/// has made it yet, it is made here the same way (a DontDestroyOnLoad object named "textResI"),
/// so CampMain finds and reuses it later.
/// </summary>
public class TextResLang
{
	public const string TEXT_RES_OBJECT_NAME = "textResI";

	public static LanguageString textResInstance
	{
		get
		{
			LanguageString instance = CampMain.textResInstance;
			if (instance == null)
			{
				GameObject textResObj = GameObject.Find(TEXT_RES_OBJECT_NAME);
				if (textResObj != null)
				{
					instance = textResObj.GetComponent<LanguageString>();
				}
				if (instance == null)
				{
					textResObj = new GameObject(TEXT_RES_OBJECT_NAME);
					instance = textResObj.AddComponent<LanguageString>();
					Object.DontDestroyOnLoad(textResObj);
				}
			}
			// Awake may not have run yet (objects made while a scene is being built).
			instance.ensureLoaded();
			return instance;
		}
	}

	public static string get(GameConfig.TextResGroupEnum group, int id)
	{
		LanguageString.TextGroup[] defLang = textResInstance.defLang;
		int index = (int)group;
		if (defLang == null || index < 0 || index >= defLang.Length || defLang[index] == null)
		{
			return string.Empty;
		}
		return defLang[index][id];
	}
}
