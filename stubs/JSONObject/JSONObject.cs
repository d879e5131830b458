// Stand-in for the Unity community "JSONObject" class (see README): parses a JSON text into a tree with the
// subset its callers use (str, list, keys, GetField, this[int]). As in that library, a string's str is its raw
// text between the quotes (escapes such as \uXXXX are kept; Util.DecodeEncodedNonAsciiCharacters decodes them),
// and numbers, booleans, null, objects and arrays have a null str.
using System;
using System.Collections.Generic;

public class JSONObject
{
	private enum Kind { NULL, STRING, NUMBER, BOOL, OBJECT, ARRAY, BAD }

	private Kind _kind = Kind.NULL;

	public string str;
	public List<JSONObject> list;
	public List<string> keys;

	private JSONObject()
	{
	}

	public JSONObject(string str)
	{
		if (str == null)
		{
			_kind = Kind.NULL;
			return;
		}
		int pos = 0;
		try
		{
			JSONObject parsed = parseValue(str, ref pos);
			skipSpace(str, ref pos);
			if (pos != str.Length)
			{
				throw new FormatException("trailing characters");
			}
			_kind = parsed._kind;
			this.str = parsed.str;
			list = parsed.list;
			keys = parsed.keys;
		}
		catch (Exception e)
		{
			// The library logs an unparsable text and leaves an empty object.
			UnityEngine.Debug.Log("JSONObject: improper JSON formatting at " + pos + ": " + e.Message);
			_kind = Kind.BAD;
			this.str = null;
			list = null;
			keys = null;
		}
	}

	public JSONObject this[int index]
	{
		get
		{
			if (list != null && index >= 0 && index < list.Count)
			{
				return list[index];
			}
			return null;
		}
	}

	/// <summary>The value of an object's field, or null when this is no object or the field is absent.</summary>
	public JSONObject GetField(string name)
	{
		if (_kind == Kind.OBJECT && keys != null)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				if (keys[i] == name)
				{
					return list[i];
				}
			}
		}
		return null;
	}

	// ------------------------------------------------------------------ parser

	private static void skipSpace(string s, ref int pos)
	{
		while (pos < s.Length && char.IsWhiteSpace(s[pos]))
		{
			pos++;
		}
	}

	private static string parseRawString(string s, ref int pos)
	{
		// s[pos] == '"'
		int start = ++pos;
		while (pos < s.Length && s[pos] != '"')
		{
			if (s[pos] == '\\')
			{
				pos++;
			}
			pos++;
		}
		if (pos >= s.Length)
		{
			throw new FormatException("unterminated string");
		}
		string raw = s.Substring(start, pos - start);
		pos++;
		return raw;
	}

	private static JSONObject parseValue(string s, ref int pos)
	{
		skipSpace(s, ref pos);
		if (pos >= s.Length)
		{
			throw new FormatException("unexpected end");
		}
		JSONObject obj = new JSONObject();
		char c = s[pos];
		if (c == '{')
		{
			obj._kind = Kind.OBJECT;
			obj.list = new List<JSONObject>();
			obj.keys = new List<string>();
			pos++;
			skipSpace(s, ref pos);
			if (pos < s.Length && s[pos] == '}')
			{
				pos++;
				return obj;
			}
			while (true)
			{
				skipSpace(s, ref pos);
				if (pos >= s.Length || s[pos] != '"')
				{
					throw new FormatException("expected a field name");
				}
				string key = parseRawString(s, ref pos);
				skipSpace(s, ref pos);
				if (pos >= s.Length || s[pos] != ':')
				{
					throw new FormatException("expected ':'");
				}
				pos++;
				obj.keys.Add(key);
				obj.list.Add(parseValue(s, ref pos));
				skipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ',')
				{
					pos++;
					continue;
				}
				if (pos < s.Length && s[pos] == '}')
				{
					pos++;
					return obj;
				}
				throw new FormatException("expected ',' or '}'");
			}
		}
		if (c == '[')
		{
			obj._kind = Kind.ARRAY;
			obj.list = new List<JSONObject>();
			pos++;
			skipSpace(s, ref pos);
			if (pos < s.Length && s[pos] == ']')
			{
				pos++;
				return obj;
			}
			while (true)
			{
				obj.list.Add(parseValue(s, ref pos));
				skipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ',')
				{
					pos++;
					continue;
				}
				if (pos < s.Length && s[pos] == ']')
				{
					pos++;
					return obj;
				}
				throw new FormatException("expected ',' or ']'");
			}
		}
		if (c == '"')
		{
			obj._kind = Kind.STRING;
			obj.str = parseRawString(s, ref pos);
			return obj;
		}
		if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0)
		{
			obj._kind = Kind.BOOL;
			pos += 4;
			return obj;
		}
		if (string.CompareOrdinal(s, pos, "false", 0, 5) == 0)
		{
			obj._kind = Kind.BOOL;
			pos += 5;
			return obj;
		}
		if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0)
		{
			obj._kind = Kind.NULL;
			pos += 4;
			return obj;
		}
		int start = pos;
		while (pos < s.Length && ("+-.eE".IndexOf(s[pos]) >= 0 || char.IsDigit(s[pos])))
		{
			pos++;
		}
		double number;
		if (pos == start || !double.TryParse(s.Substring(start, pos - start), System.Globalization.NumberStyles.Float,
			System.Globalization.CultureInfo.InvariantCulture, out number))
		{
			throw new FormatException("unexpected character '" + c + "'");
		}
		obj._kind = Kind.NUMBER;
		return obj;
	}
}
