using System.Collections;
using UnityEngine;

/// <summary>
/// Root handler of the loading scene. The static helpers note the scene(s) to open and load the
/// loading scene; once that scene has started (and the previous scene is gone), its root loads the
/// noted level, plus the battle's wave scene additively for a stage.
/// </summary>
public class GUILoadindPageEventHandler : GUIStateHandler
{
	/// <summary>
	/// Scene name under which the loading scene is built.
	/// </summary>
	public const string LOADING_LEVEL_NAME = "Rfo_chi_loading";

	static string _targetLevelName;
	static string _targetAdditiveLevelName;

	/// <summary>
	/// Seconds the loading page stays up before the target level is loaded.
	/// </summary>
	public float _minDisplayTime = 0.1f;

	/// <summary>
	/// Goes to levelName through the loading scene (back from a battle).
	/// </summary>
	public static void helpLoadLevel(string levelName)
	{
		startLoading(levelName, null);
	}

	/// <summary>
	/// Goes to the camp scene levelName through the loading scene.
	/// </summary>
	public static void helpLoadCampLevel(string levelName)
	{
		startLoading(levelName, null);
	}

	/// <summary>
	/// Goes to a battle through the loading scene: levelName, then battleWaveName added to it.
	/// </summary>
	public static void helpLoadZhengTaoLevel(string levelName, string battleWaveName)
	{
		startLoading(levelName, battleWaveName);
	}

	static void startLoading(string levelName, string additiveLevelName)
	{
		_targetLevelName = levelName;
		_targetAdditiveLevelName = additiveLevelName;
		Application.LoadLevel(LOADING_LEVEL_NAME);
	}

	public override string getName()
	{
		return "LoadingPage";
	}

	void Start()
	{
		initGUIStateHandler();
		if (GUIMain.Instance != null)
		{
			if (GUIMain.Instance._eventHandler == null)
			{
				GUIMain.Instance._eventHandler = this;
			}
			GUIMain.Instance.setVisibleComponentGroup(getName());
		}
		StartCoroutine(loadTargetLevel());
	}

	IEnumerator loadTargetLevel()
	{
		// One frame with the loading page on screen before the (slow) load starts.
		yield return null;
		if (_minDisplayTime > 0f)
		{
			yield return new WaitForSeconds(_minDisplayTime);
		}

		string levelName = _targetLevelName;
		string additiveLevelName = _targetAdditiveLevelName;
		_targetLevelName = null;
		_targetAdditiveLevelName = null;

		if (string.IsNullOrEmpty(levelName))
		{
			Debug.LogError("loading page: no level to load");
			yield break;
		}

		Application.LoadLevel(levelName);
		if (!string.IsNullOrEmpty(additiveLevelName))
		{
			Application.LoadLevelAdditive(additiveLevelName);
		}
	}
}
