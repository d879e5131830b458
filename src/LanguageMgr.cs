using UnityEngine;

/// <summary>
/// Keeps the current language; its prefix names the per-language text object
/// (prefix + "LanguageString", e.g. "enLanguageString").
/// </summary>
public class LanguageMgr
{
	private static LanguageMgr _instance;

	private Language.LangType _langType = Language.LangType.EN;

	public static LanguageMgr instance()
	{
		if (_instance == null)
		{
			_instance = new LanguageMgr();
		}
		return _instance;
	}

	public string getLanguagePrefix()
	{
		return Language.LangTypeToString(_langType);
	}
}
