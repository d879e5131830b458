using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

/// <summary>
/// Reader half of the save format written by SaveSerializer (syntax described there). Values must
/// be read in the order they were written; a value of another kind, a broken string or the end of
/// the text throws SerializationException.
/// </summary>
public class SaveDeserializer
{
	/// <summary>
	/// Version of the file being read (line 2 of the save file), set by the caller before reading so
	/// that records can skip fields that older versions did not write.
	/// </summary>
	public int saveVersion;

	private string data;
	private int pos;

	public SaveDeserializer(string data)
	{
		this.data = data ?? string.Empty;
		this.pos = 0;
	}

	#region tokens

	private SerializationException error(string what)
	{
		return new SerializationException(string.Format("save data: {0} at {1}", what, pos));
	}

	private char peekChar()
	{
		if (pos >= data.Length)
		{
			throw error("unexpected end");
		}
		return data[pos];
	}

	/// <summary>
	/// True (and consumed) when the next token is the given one-character mark.
	/// </summary>
	private bool tryReadMark(char mark)
	{
		if (pos + 1 < data.Length && data[pos] == mark && data[pos + 1] == SaveSerializer.TOKEN_END)
		{
			pos += 2;
			return true;
		}
		return false;
	}

	private void readMark(char mark)
	{
		if (!tryReadMark(mark))
		{
			throw error("expected '" + mark + "'");
		}
	}

	private string readRaw(char tag)
	{
		if (peekChar() != tag || pos + 1 >= data.Length || data[pos + 1] != ':')
		{
			throw error("expected value of kind '" + tag + "'");
		}
		int start = pos + 2;
		int end = data.IndexOf(SaveSerializer.TOKEN_END, start);
		if (end < 0)
		{
			throw error("unterminated value");
		}
		pos = end + 1;
		return data.Substring(start, end - start);
	}

	private long readInteger(char tag, long min, long max)
	{
		string raw = readRaw(tag);
		long v;
		if (!long.TryParse(raw, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v) || v < min || v > max)
		{
			throw error("bad number '" + raw + "'");
		}
		return v;
	}

	/// <summary>
	/// Reads "[count;" and returns count, or -1 for a null marker.
	/// </summary>
	private int readArrayStart()
	{
		if (tryReadMark(SaveSerializer.NULL_MARK))
		{
			return -1;
		}
		if (peekChar() != SaveSerializer.ARRAY_START)
		{
			throw error("expected array");
		}
		int end = data.IndexOf(SaveSerializer.TOKEN_END, pos);
		if (end < 0)
		{
			throw error("unterminated array");
		}
		int count;
		if (!int.TryParse(data.Substring(pos + 1, end - pos - 1), NumberStyles.None, CultureInfo.InvariantCulture, out count))
		{
			throw error("bad array count");
		}
		pos = end + 1;
		return count;
	}

	#endregion

	public int readInt()
	{
		return (int)readInteger('i', int.MinValue, int.MaxValue);
	}

	public uint readUInt()
	{
		return (uint)readInteger('u', uint.MinValue, uint.MaxValue);
	}

	public long readLong()
	{
		return readInteger('l', long.MinValue, long.MaxValue);
	}

	public bool readBool()
	{
		string raw = readRaw('b');
		if (raw == "1") return true;
		if (raw == "0") return false;
		throw error("bad bool '" + raw + "'");
	}

	public string readString()
	{
		if (tryReadMark(SaveSerializer.NULL_MARK))
		{
			return null;
		}
		if (peekChar() != 's' || pos + 2 >= data.Length || data[pos + 1] != ':' || data[pos + 2] != '"')
		{
			throw error("expected string");
		}
		pos += 3;
		StringBuilder sb = new StringBuilder();
		while (true)
		{
			char c = peekChar();
			pos++;
			if (c == '"')
			{
				break;
			}
			if (c == '\\')
			{
				char e = peekChar();
				pos++;
				switch (e)
				{
					case '\\': sb.Append('\\'); break;
					case '"': sb.Append('"'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 'u':
						if (pos + 4 > data.Length)
						{
							throw error("bad escape");
						}
						int code;
						if (!int.TryParse(data.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							throw error("bad escape");
						}
						sb.Append((char)code);
						pos += 4;
						break;
					default:
						throw error("bad escape");
				}
				continue;
			}
			sb.Append(c);
		}
		if (peekChar() != SaveSerializer.TOKEN_END)
		{
			throw error("expected ';' after string");
		}
		pos++;
		return sb.ToString();
	}

	/// <summary>
	/// Local time, to the second, as written.
	/// </summary>
	public DateTime readDateTimeSec()
	{
		long seconds = readInteger('t', 0, DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond);
		return new DateTime(seconds * TimeSpan.TicksPerSecond, DateTimeKind.Local);
	}

	/// <summary>
	/// Reads the start of a class object: true when an object follows (its values, then
	/// readClassObjectEnd), false when a null was written in its place.
	/// </summary>
	public bool readClassObjectStart()
	{
		if (tryReadMark(SaveSerializer.NULL_MARK))
		{
			return false;
		}
		readMark(SaveSerializer.CLASS_START);
		return true;
	}

	public void readClassObjectEnd()
	{
		readMark(SaveSerializer.CLASS_END);
	}

	/// <summary>
	/// One class object read by loader (a LoadSaveStringA factory), or default(T) for a null.
	/// </summary>
	public T readClassObject<T>(Func<SaveDeserializer, T> loader)
	{
		if (!readClassObjectStart())
		{
			return default(T);
		}
		T obj = loader(this);
		readClassObjectEnd();
		return obj;
	}

	/// <summary>
	/// An array of exactly count elements: the saved elements in order (the ones past count are read
	/// and dropped, missing ones stay null). A null written in place of the array gives count nulls.
	/// </summary>
	public T[] readClassObjectArray<T>(Func<SaveDeserializer, T> loader, int count)
	{
		int savedCount = readArrayStart();
		T[] result = new T[count];
		if (savedCount < 0)
		{
			return result;
		}
		for (int i = 0; i < savedCount; i++)
		{
			T obj = readClassObject(loader);
			if (i < count)
			{
				result[i] = obj;
			}
		}
		readMark(SaveSerializer.ARRAY_END);
		return result;
	}

	/// <summary>
	/// All saved elements (null elements included); a null array gives an empty list.
	/// </summary>
	public List<T> readClassObjectList<T>(Func<SaveDeserializer, T> loader)
	{
		int savedCount = readArrayStart();
		List<T> result = new List<T>(Math.Max(savedCount, 0));
		for (int i = 0; i < savedCount; i++)
		{
			result.Add(readClassObject(loader));
		}
		if (savedCount >= 0)
		{
			readMark(SaveSerializer.ARRAY_END);
		}
		return result;
	}

	/// <summary>
	/// Numbers written by writeNumArray, converted to T; a null array gives an empty list.
	/// </summary>
	public List<T> readNumList<T>()
	{
		int savedCount = readArrayStart();
		List<T> result = new List<T>(Math.Max(savedCount, 0));
		for (int i = 0; i < savedCount; i++)
		{
			string raw = readRaw('n');
			try
			{
				result.Add((T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				throw new SerializationException("save data: bad number '" + raw + "'", e);
			}
		}
		if (savedCount >= 0)
		{
			readMark(SaveSerializer.ARRAY_END);
		}
		return result;
	}

	public List<int> readIntList()
	{
		return readNumList<int>();
	}

	public List<string> readStringList()
	{
		int savedCount = readArrayStart();
		List<string> result = new List<string>(Math.Max(savedCount, 0));
		for (int i = 0; i < savedCount; i++)
		{
			result.Add(readString());
		}
		if (savedCount >= 0)
		{
			readMark(SaveSerializer.ARRAY_END);
		}
		return result;
	}
}
