using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Text tables of the game: defLang[group][id], group = (int)GameConfig.TextResGroupEnum.
/// The tables are read from a plain text file under Resources (default "Text/LanguageString",
/// i.e. Resources/Text/LanguageString.txt). File format, one entry a line (UTF-8):
///   # comment                  (lines starting with '#' and empty lines are skipped)
///   [Popup]                    starts a group: a TextResGroupEnum name or its number ([16])
///   12=Some text {0}           id=text inside the current group; ids need not be contiguous,
///                              ids left out read as an empty string
/// In a text "\n" is a line break, "\t" a tab and "\\" a backslash; everything else is kept as
/// written (format items such as {0} included). A later line with the same group and id wins.
/// </summary>
[AddComponentMenu ("language/LanguageString")]
public class LanguageString : MonoBehaviour
{
	/// <summary>
	/// One text group: the texts by id (_textArray is dense, missing ids are empty strings).
	/// </summary>
	[Serializable]
	public class TextGroup
	{
		public string[] _textArray = new string[0];

		/// <summary>
		/// An id outside the table reads as an empty string.
		/// </summary>
		public string this[int index]
		{
			get
			{
				if (_textArray == null || index < 0 || index >= _textArray.Length || _textArray[index] == null)
				{
					return string.Empty;
				}
				return _textArray[index];
			}
		}
	}

	/// <summary>
	/// Per-language display settings (only the font is used).
	/// </summary>
	[Serializable]
	public class LangStringContent
	{
		public string _lang;
		public Font _font;
	}

	public const string DEFAULT_RESOURCE_PATH = "Text/LanguageString";

	public string textResourcePath = DEFAULT_RESOURCE_PATH;
	public TextGroup[] defLang;
	public LangStringContent[] langContents;

	// Parsed tables by resource path, so copies of the component (Instantiate) share one parse.
	private static Dictionary<string, TextGroup[]> _loadedTables = new Dictionary<string, TextGroup[]>();

	void Awake ()
	{
		ensureLoaded();
	}

	/// <summary>
	/// Content for a language name (Language.LangTypeToString); null when none is set for it.
	/// </summary>
	public LangStringContent getContent(string lang)
	{
		if (langContents == null)
		{
			return null;
		}
		foreach (LangStringContent content in langContents)
		{
			if (content != null && content._lang == lang)
			{
				return content;
			}
		}
		return null;
	}

	/// <summary>
	/// Loads the tables from textResourcePath unless defLang is already filled.
	/// </summary>
	internal void ensureLoaded()
	{
		if (defLang != null && defLang.Length > 0)
		{
			return;
		}
		string path = string.IsNullOrEmpty(textResourcePath) ? DEFAULT_RESOURCE_PATH : textResourcePath;
		TextGroup[] table;
		if (!_loadedTables.TryGetValue(path, out table))
		{
			TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			if (textAsset == null)
			{
				Debug.LogError("LanguageString: text resource not found: " + path);
				table = parse(string.Empty);
			}
			else
			{
				table = parse(textAsset.text);
			}
			_loadedTables[path] = table;
		}
		defLang = table;
	}

	/// <summary>
	/// Parses the text-table format described at the top of this class. The result always has at
	/// least one group per GameConfig.TextResGroupEnum value.
	/// </summary>
	public static TextGroup[] parse(string text)
	{
		List<Dictionary<int, string>> groups = new List<Dictionary<int, string>>();
		int groupCount = Enum.GetValues(typeof(GameConfig.TextResGroupEnum)).Length;
		for (int i = 0; i < groupCount; i++)
		{
			groups.Add(new Dictionary<int, string>());
		}

		int curGroup = -1;
		string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		for (int lineNo = 0; lineNo < lines.Length; lineNo++)
		{
			string line = lines[lineNo];
			if (lineNo == 0 && line.Length > 0 && line[0] == '\uFEFF')
			{
				line = line.Substring(1);
			}
			string trimmed = line.Trim();
			if (trimmed.Length == 0 || trimmed[0] == '#')
			{
				continue;
			}
			if (trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']')
			{
				string name = trimmed.Substring(1, trimmed.Length - 2).Trim();
				curGroup = parseGroup(name);
				if (curGroup < 0)
				{
					Debug.LogWarning("LanguageString: unknown group [" + name + "] at line " + (lineNo + 1));
				}
				else
				{
					while (groups.Count <= curGroup)
					{
						groups.Add(new Dictionary<int, string>());
					}
				}
				continue;
			}
			int eq = line.IndexOf('=');
			int id;
			if (curGroup < 0 || eq <= 0 || !int.TryParse(line.Substring(0, eq).Trim(), out id) || id < 0)
			{
				Debug.LogWarning("LanguageString: line " + (lineNo + 1) + " skipped: " + line);
				continue;
			}
			groups[curGroup][id] = unescape(line.Substring(eq + 1));
		}

		TextGroup[] result = new TextGroup[groups.Count];
		for (int g = 0; g < groups.Count; g++)
		{
			int size = 0;
			foreach (int id in groups[g].Keys)
			{
				size = Math.Max(size, id + 1);
			}
			TextGroup textGroup = new TextGroup();
			textGroup._textArray = new string[size];
			for (int i = 0; i < size; i++)
			{
				string value;
				textGroup._textArray[i] = groups[g].TryGetValue(i, out value) ? value : string.Empty;
			}
			result[g] = textGroup;
		}
		return result;
	}

	private static int parseGroup(string name)
	{
		int number;
		if (int.TryParse(name, out number))
		{
			return number >= 0 ? number : -1;
		}
		foreach (GameConfig.TextResGroupEnum value in Enum.GetValues(typeof(GameConfig.TextResGroupEnum)))
		{
			if (string.Equals(value.ToString(), name, StringComparison.OrdinalIgnoreCase))
			{
				return (int)value;
			}
		}
		return -1;
	}

	private static string unescape(string value)
	{
		if (value.IndexOf('\\') < 0)
		{
			return value;
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c == '\\' && i + 1 < value.Length)
			{
				char n = value[i + 1];
				if (n == 'n') { sb.Append('\n'); i++; continue; }
				if (n == 't') { sb.Append('\t'); i++; continue; }
				if (n == '\\') { sb.Append('\\'); i++; continue; }
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
