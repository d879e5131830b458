using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Writer half of the save format. The result (ToString) is one line of text, a sequence of tagged
/// tokens each ended by ';':
///   i:int  u:uint  l:long  b:0|1  s:"escaped text"  t:seconds since 0001-01-01 (DateTime to the second)
///   n:number (array element)  N (null)  { ... } (class object)  [count; ... ] (array)
/// Strings are quoted, with \ " and line breaks escaped, so the text never holds a line break (the save file keeps
/// it on one line). SaveDeserializer reads exactly this syntax back.
/// </summary>
public class SaveSerializer
{
	public const char TOKEN_END = ';';
	public const char NULL_MARK = 'N';
	public const char CLASS_START = '{';
	public const char CLASS_END = '}';
	public const char ARRAY_START = '[';
	public const char ARRAY_END = ']';

	private StringBuilder builder;

	public SaveSerializer()
	{
		builder = new StringBuilder();
	}

	private void writeToken(char tag, string value)
	{
		builder.Append(tag);
		builder.Append(':');
		builder.Append(value);
		builder.Append(TOKEN_END);
	}

	private void writeMark(char mark)
	{
		builder.Append(mark);
		builder.Append(TOKEN_END);
	}

	public void writeInt(int v)
	{
		writeToken('i', v.ToString(CultureInfo.InvariantCulture));
	}

	public void writeUInt(uint v)
	{
		writeToken('u', v.ToString(CultureInfo.InvariantCulture));
	}

	public void writeLong(long v)
	{
		writeToken('l', v.ToString(CultureInfo.InvariantCulture));
	}

	public void writeBool(bool v)
	{
		writeToken('b', v ? "1" : "0");
	}

	/// <summary>
	/// null is kept apart from the empty string.
	/// </summary>
	public void writeString(string v)
	{
		if (v == null)
		{
			writeMark(NULL_MARK);
			return;
		}
		writeToken('s', escape(v));
	}

	/// <summary>
	/// Whole seconds only; the DateTime kind is not kept (the game uses local times throughout).
	/// </summary>
	public void writeDateTimeSec(DateTime v)
	{
		long seconds = v.Ticks / TimeSpan.TicksPerSecond;
		writeToken('t', seconds.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Writes a start marker, the object's own values and an end marker; null writes a null marker
	/// (read back as null by readClassObject, readClassObjectArray and readClassObjectList).
	/// </summary>
	public void writeClassObject(ISaveSerializable obj)
	{
		if (obj == null)
		{
			writeMark(NULL_MARK);
			return;
		}
		writeMark(CLASS_START);
		obj.AppendSaveString(this);
		writeMark(CLASS_END);
	}

	/// <summary>
	/// Element count, then each element as a class object (null elements allowed).
	/// </summary>
	public void writeClassObjectArray<T>(IEnumerable<T> array) where T : ISaveSerializable
	{
		if (array == null)
		{
			writeMark(NULL_MARK);
			return;
		}
		List<T> items = new List<T>(array);
		writeArrayStart(items.Count);
		foreach (T item in items)
		{
			writeClassObject(item);
		}
		writeMark(ARRAY_END);
	}

	/// <summary>
	/// Numbers of any primitive numeric type, written with the invariant culture.
	/// </summary>
	public void writeNumArray<T>(IEnumerable<T> array)
	{
		if (array == null)
		{
			writeMark(NULL_MARK);
			return;
		}
		List<T> items = new List<T>(array);
		writeArrayStart(items.Count);
		foreach (T item in items)
		{
			writeToken('n', Convert.ToString(item, CultureInfo.InvariantCulture));
		}
		writeMark(ARRAY_END);
	}

	public void writeStringArray(IEnumerable<string> array)
	{
		if (array == null)
		{
			writeMark(NULL_MARK);
			return;
		}
		List<string> items = new List<string>(array);
		writeArrayStart(items.Count);
		foreach (string item in items)
		{
			writeString(item);
		}
		writeMark(ARRAY_END);
	}

	private void writeArrayStart(int count)
	{
		builder.Append(ARRAY_START);
		builder.Append(count.ToString(CultureInfo.InvariantCulture));
		builder.Append(TOKEN_END);
	}

	private static string escape(string v)
	{
		StringBuilder sb = new StringBuilder(v.Length + 2);
		sb.Append('"');
		foreach (char c in v)
		{
			switch (c)
			{
				case '\\': sb.Append("\\\\"); break;
				case '"': sb.Append("\\\""); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\u0085': sb.Append("\\u0085"); break;
				case '\u2028': sb.Append("\\u2028"); break;
				case '\u2029': sb.Append("\\u2029"); break;
				default: sb.Append(c); break;
			}
		}
		sb.Append('"');
		return sb.ToString();
	}

	/// <summary>
	/// The whole serialized text (Inventory.saveGame stores it as line 3 of the save file).
	/// </summary>
	public override string ToString()
	{
		return builder.ToString();
	}
}
