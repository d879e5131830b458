using UnityEngine;

/// <summary>
/// Languages a LanguageString can carry content (fonts) for.
/// </summary>
public class Language
{
	public enum LangType
	{
		EN,
		CHS,
		CHT,
	}

	/// <summary>
	/// The name used for LanguageString.getContent and for the language object prefix.
	/// </summary>
	public static string LangTypeToString(Language.LangType langType)
	{
		switch (langType)
		{
		case LangType.CHS:
			return "chs";
		case LangType.CHT:
			return "cht";
		default:
			return "en";
		}
	}
}
