using UnityEngine;

/// <summary>
/// Base of MonoBehaviours that show text in the current language: Start switches to the
/// language LanguageMgr holds; subclasses say how to find and use the language's LanguageString.
/// </summary>
public class LanguageUI : MonoBehaviour
{
	protected virtual void Start()
	{
		changeLang(currentLangType());
	}

	protected virtual bool changeLang(Language.LangType langType)
	{
		return false;
	}

	protected virtual bool useLanguageString(LanguageString langString, Language.LangType langType)
	{
		return langString != null;
	}

	private static Language.LangType currentLangType()
	{
		string prefix = LanguageMgr.instance().getLanguagePrefix();
		foreach (Language.LangType langType in System.Enum.GetValues(typeof(Language.LangType)))
		{
			if (Language.LangTypeToString(langType) == prefix)
			{
				return langType;
			}
		}
		return Language.LangType.EN;
	}
}
