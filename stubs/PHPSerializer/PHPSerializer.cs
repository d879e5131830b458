// Stand-in for the C# PHP-serialize library (see README): reads and writes PHP serialize() data
// (N; b: i: d: s: a: O: C: r: R:), strings as UTF-8 byte counts, as the game server's answers use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

/// <summary>
/// Serialize() walks a value recursively into a MemoryStream and picks the tag from the value's
/// runtime type in a fixed order: Serializable before IDictionary before ICollection. Any other
/// object is written as O: with its public instance fields, named by its full type name with '+'
/// turned into '_'. Nesting more than 256 levels below the top throws. UnSerialize() parses with a
/// Reader that records values in a 1-based table, which r: and R: point back into. Arrays keyed 0,
/// 1, 2… become ArrayList and other arrays become Hashtable. convert() then fills the requested
/// type's fields or properties by name, ordering Hashtable values by key when a list or array is
/// wanted.
/// </summary>
public class PHPSerializer
{
	private static readonly Encoding encoding = new UTF8Encoding(false);

	// ---------------------------------------------------------------- Serialize

	public static byte[] Serialize(object obj)
	{
		MemoryStream stream = new MemoryStream();
		writeValue(stream, obj, 0);
		return stream.ToArray();
	}

	private static void writeAscii(MemoryStream stream, string s)
	{
		byte[] b = Encoding.ASCII.GetBytes(s);
		stream.Write(b, 0, b.Length);
	}

	private static void writeString(MemoryStream stream, byte[] bytes)
	{
		writeAscii(stream, "s:" + bytes.Length + ":\"");
		stream.Write(bytes, 0, bytes.Length);
		writeAscii(stream, "\";");
	}

	private static string doubleText(double d)
	{
		if (double.IsNaN(d)) return "NAN";
		if (double.IsPositiveInfinity(d)) return "INF";
		if (double.IsNegativeInfinity(d)) return "-INF";
		return d.ToString("R", CultureInfo.InvariantCulture);
	}

	private static void writeKey(MemoryStream stream, object key)
	{
		if (key is int || key is long || key is short || key is byte || key is sbyte || key is ushort || key is uint)
		{
			writeAscii(stream, "i:" + Convert.ToInt64(key, CultureInfo.InvariantCulture) + ";");
		}
		else
		{
			writeString(stream, encoding.GetBytes(Convert.ToString(key, CultureInfo.InvariantCulture)));
		}
	}

	private static void writeValue(MemoryStream stream, object obj, int depth)
	{
		if (depth > 256)
		{
			throw new InvalidOperationException("PHPSerializer: nesting too deep (cyclic data?)");
		}
		if (obj == null)
		{
			writeAscii(stream, "N;");
		}
		else if (obj is bool)
		{
			writeAscii(stream, (bool)obj ? "b:1;" : "b:0;");
		}
		else if (obj is int || obj is long || obj is short || obj is byte || obj is sbyte || obj is ushort || obj is uint)
		{
			writeAscii(stream, "i:" + Convert.ToInt64(obj, CultureInfo.InvariantCulture) + ";");
		}
		else if (obj is ulong)
		{
			ulong u = (ulong)obj;
			if (u <= long.MaxValue) writeAscii(stream, "i:" + u + ";");
			else writeAscii(stream, "d:" + u.ToString(CultureInfo.InvariantCulture) + ";");
		}
		else if (obj is float)
		{
			// float -> double via its shortest text keeps 2.1f as 2.1, not 2.0999999046325684
			writeAscii(stream, "d:" + doubleText(double.Parse(((float)obj).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)) + ";");
		}
		else if (obj is double)
		{
			writeAscii(stream, "d:" + doubleText((double)obj) + ";");
		}
		else if (obj is decimal)
		{
			writeAscii(stream, "d:" + ((decimal)obj).ToString(CultureInfo.InvariantCulture) + ";");
		}
		else if (obj is char)
		{
			writeString(stream, encoding.GetBytes(obj.ToString()));
		}
		else if (obj is string)
		{
			writeString(stream, encoding.GetBytes((string)obj));
		}
		else if (obj is byte[])
		{
			writeString(stream, (byte[])obj);
		}
		else if (obj is DateTime)
		{
			writeString(stream, encoding.GetBytes(((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
		}
		else if (obj is Enum)
		{
			writeAscii(stream, "i:" + Convert.ToInt64(obj, CultureInfo.InvariantCulture) + ";");
		}
		else if (obj is Serializable)
		{
			byte[] data = ((Serializable)obj).Serialize() ?? new byte[0];
			byte[] name = encoding.GetBytes(className(obj.GetType()));
			writeAscii(stream, "C:" + name.Length + ":\"");
			stream.Write(name, 0, name.Length);
			writeAscii(stream, "\":" + data.Length + ":{");
			stream.Write(data, 0, data.Length);
			writeAscii(stream, "}");
		}
		else if (obj is IDictionary)
		{
			IDictionary dict = (IDictionary)obj;
			writeAscii(stream, "a:" + dict.Count + ":{");
			foreach (DictionaryEntry entry in dict)
			{
				writeKey(stream, entry.Key);
				writeValue(stream, entry.Value, depth + 1);
			}
			writeAscii(stream, "}");
		}
		else if (obj is ICollection)
		{
			ICollection list = (ICollection)obj;
			writeAscii(stream, "a:" + list.Count + ":{");
			int index = 0;
			foreach (object item in list)
			{
				writeAscii(stream, "i:" + index + ";");
				writeValue(stream, item, depth + 1);
				index++;
			}
			writeAscii(stream, "}");
		}
		else
		{
			// Any other object: its public instance fields as a PHP object.
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			byte[] name = encoding.GetBytes(className(obj.GetType()));
			writeAscii(stream, "O:" + name.Length + ":\"");
			stream.Write(name, 0, name.Length);
			writeAscii(stream, "\":" + fields.Length + ":{");
			foreach (FieldInfo field in fields)
			{
				writeString(stream, encoding.GetBytes(field.Name));
				writeValue(stream, field.GetValue(obj), depth + 1);
			}
			writeAscii(stream, "}");
		}
	}

	private static string className(Type type)
	{
		return type.FullName.Replace('+', '_');
	}

	// ---------------------------------------------------------------- UnSerialize

	public static object UnSerialize(byte[] ss, Type type)
	{
		if (ss == null)
		{
			throw new ArgumentNullException("ss");
		}
		Reader reader = new Reader(ss);
		object value = reader.readValue();
		return convert(value, type);
	}

	private class Reader
	{
		private readonly byte[] _data;
		private int _pos;
		private readonly List<object> _refs = new List<object>();

		public Reader(byte[] data)
		{
			_data = data;
			_pos = 0;
		}

		private Exception error(string msg)
		{
			return new FormatException("PHPSerializer: " + msg + " at byte " + _pos);
		}

		private byte next()
		{
			if (_pos >= _data.Length) throw error("unexpected end of data");
			return _data[_pos++];
		}

		private void expect(char c)
		{
			byte b = next();
			if (b != (byte)c) throw error("expected '" + c + "' but found '" + (char)b + "'");
		}

		private string readUntil(char end)
		{
			int start = _pos;
			while (_pos < _data.Length && _data[_pos] != (byte)end) _pos++;
			if (_pos >= _data.Length) throw error("missing '" + end + "'");
			string s = Encoding.ASCII.GetString(_data, start, _pos - start);
			_pos++;
			return s;
		}

		private int readLength(char end)
		{
			int n;
			if (!int.TryParse(readUntil(end), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) || n < 0)
				throw error("bad length");
			return n;
		}

		private byte[] readBytes(int count)
		{
			if (_pos + count > _data.Length) throw error("string longer than the data");
			byte[] b = new byte[count];
			Array.Copy(_data, _pos, b, 0, count);
			_pos += count;
			return b;
		}

		private string readQuoted()
		{
			int len = readLength(':');
			expect('"');
			string s = encoding.GetString(readBytes(len));
			expect('"');
			return s;
		}

		private object readKey()
		{
			byte tag = next();
			expect(':');
			if (tag == (byte)'i')
			{
				return parseInteger(readUntil(';'));
			}
			if (tag == (byte)'s')
			{
				string s = readQuoted();
				expect(';');
				return s;
			}
			throw error("bad array key type '" + (char)tag + "'");
		}

		private object parseInteger(string text)
		{
			long l;
			if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
			{
				double d;
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
				throw error("bad integer '" + text + "'");
			}
			if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
			return l;
		}

		public object readValue()
		{
			byte tag = next();
			switch ((char)tag)
			{
			case 'N':
				expect(';');
				_refs.Add(null);
				return null;
			case 'b':
			{
				expect(':');
				string s = readUntil(';');
				bool b = s != "0";
				_refs.Add(b);
				return b;
			}
			case 'i':
			{
				expect(':');
				object v = parseInteger(readUntil(';'));
				_refs.Add(v);
				return v;
			}
			case 'd':
			{
				expect(':');
				string s = readUntil(';');
				double d;
				if (s == "NAN") d = double.NaN;
				else if (s == "INF") d = double.PositiveInfinity;
				else if (s == "-INF") d = double.NegativeInfinity;
				else if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) throw error("bad float '" + s + "'");
				_refs.Add(d);
				return d;
			}
			case 's':
			{
				expect(':');
				string s = readQuoted();
				expect(';');
				_refs.Add(s);
				return s;
			}
			case 'r':
			case 'R':
			{
				expect(':');
				int index = readLength(';');
				if (index < 1 || index > _refs.Count) throw error("bad back-reference " + index);
				object v = _refs[index - 1];
				if (tag == (byte)'r') _refs.Add(v);
				return v;
			}
			case 'a':
			{
				expect(':');
				int count = readLength(':');
				expect('{');
				int slot = _refs.Count;
				_refs.Add(null);
				List<object> keys = new List<object>(count);
				List<object> values = new List<object>(count);
				bool isList = true;
				for (int i = 0; i < count; i++)
				{
					object key = readKey();
					object value = readValue();
					if (!(key is int) || (int)key != i) isList = false;
					keys.Add(key);
					values.Add(value);
				}
				expect('}');
				object result;
				if (isList)
				{
					result = new ArrayList(values);
				}
				else
				{
					Hashtable table = new Hashtable();
					for (int i = 0; i < keys.Count; i++) table[keys[i]] = values[i];
					result = table;
				}
				_refs[slot] = result;
				return result;
			}
			case 'O':
			{
				expect(':');
				string name = readQuoted();
				expect(':');
				int count = readLength(':');
				expect('{');
				int slot = _refs.Count;
				_refs.Add(null);
				Type type = findType(name);
				object target = null;
				if (type != null)
				{
					try { target = Activator.CreateInstance(type); } catch (Exception) { target = null; }
				}
				Hashtable table = new Hashtable();
				_refs[slot] = target ?? table;
				for (int i = 0; i < count; i++)
				{
					object key = readKey();
					object value = readValue();
					string fieldName = Convert.ToString(key, CultureInfo.InvariantCulture);
					// private "\0Class\0name" and protected "\0*\0name" members
					int cut = fieldName.LastIndexOf('\0');
					if (cut >= 0) fieldName = fieldName.Substring(cut + 1);
					if (target != null) setMember(target, fieldName, value);
					else table[fieldName] = value;
				}
				expect('}');
				return target ?? table;
			}
			case 'C':
			{
				expect(':');
				string name = readQuoted();
				expect(':');
				int len = readLength(':');
				expect('{');
				byte[] raw = readBytes(len);
				expect('}');
				Type type = findType(name);
				if (type == null || !typeof(Serializable).IsAssignableFrom(type))
					throw error("unknown Serializable class '" + name + "'");
				Serializable obj = (Serializable)Activator.CreateInstance(type);
				obj.UnSerialize(raw);
				_refs.Add(obj);
				return obj;
			}
			default:
				throw error("unknown type tag '" + (char)tag + "'");
			}
		}
	}

	private static Type findType(string name)
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type t = assembly.GetType(name, false);
			if (t == null && name.IndexOf('_') >= 0)
			{
				// nested classes are written with '_' in place of '+'
				t = assembly.GetType(name.Replace('_', '+'), false);
			}
			if (t != null) return t;
		}
		return null;
	}

	private static void setMember(object target, string name, object value)
	{
		Type type = target.GetType();
		FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (field != null)
		{
			field.SetValue(target, convert(value, field.FieldType));
			return;
		}
		PropertyInfo prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (prop != null && prop.CanWrite)
		{
			prop.SetValue(target, convert(value, prop.PropertyType), null);
		}
	}

	/// <summary>Converts an unserialized value (int, long, double, bool, string, ArrayList, Hashtable, object) to the requested type.</summary>
	private static object convert(object value, Type type)
	{
		if (type == null || type == typeof(object) || value == null)
		{
			return value;
		}
		if (type.IsInstanceOfType(value))
		{
			return value;
		}
		Type nullable = Nullable.GetUnderlyingType(type);
		if (nullable != null)
		{
			return convert(value, nullable);
		}
		if (type == typeof(string))
		{
			if (value is bool) return (bool)value ? "1" : "";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (type == typeof(byte[]) && value is string)
		{
			return encoding.GetBytes((string)value);
		}
		if (type.IsEnum)
		{
			if (value is string) return Enum.Parse(type, (string)value, true);
			return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
		if (type == typeof(bool))
		{
			if (value is string) return (string)value != "" && (string)value != "0";
			return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
		}
		if (type == typeof(char) && value is string && ((string)value).Length == 1)
		{
			return ((string)value)[0];
		}
		if (type == typeof(DateTime) && value is string)
		{
			return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
		}
		if (type.IsPrimitive || type == typeof(decimal))
		{
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
		ICollection items = null;
		if (value is ArrayList) items = (ArrayList)value;
		else if (value is Hashtable) items = sortedValues((Hashtable)value);
		if (type.IsArray && items != null)
		{
			Type elementType = type.GetElementType();
			Array array = Array.CreateInstance(elementType, items.Count);
			int i = 0;
			foreach (object item in items) array.SetValue(convert(item, elementType), i++);
			return array;
		}
		if (type == typeof(ArrayList) && items != null)
		{
			return new ArrayList(items);
		}
		if (type == typeof(Hashtable) && value is ArrayList)
		{
			Hashtable table = new Hashtable();
			ArrayList list = (ArrayList)value;
			for (int i = 0; i < list.Count; i++) table[i] = list[i];
			return table;
		}
		if (type.IsGenericType && items != null)
		{
			Type def = type.GetGenericTypeDefinition();
			Type[] args = type.GetGenericArguments();
			if (def == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items) list.Add(convert(item, args[0]));
				return list;
			}
			if (def == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(type);
				if (value is Hashtable)
				{
					foreach (DictionaryEntry entry in (Hashtable)value) dict[convert(entry.Key, args[0])] = convert(entry.Value, args[1]);
				}
				else
				{
					ArrayList list = (ArrayList)value;
					for (int i = 0; i < list.Count; i++) dict[convert(i, args[0])] = convert(list[i], args[1]);
				}
				return dict;
			}
		}
		if (value is Hashtable && !type.IsAbstract && !type.IsInterface)
		{
			object target = Activator.CreateInstance(type);
			foreach (DictionaryEntry entry in (Hashtable)value)
			{
				setMember(target, Convert.ToString(entry.Key, CultureInfo.InvariantCulture), entry.Value);
			}
			return target;
		}
		if (value is ArrayList && ((ArrayList)value).Count == 0 && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
		{
			// PHP writes an empty map as an empty list
			return Activator.CreateInstance(type);
		}
		throw new InvalidCastException("PHPSerializer: cannot convert " + value.GetType().Name + " to " + type.Name);
	}

	private static ICollection sortedValues(Hashtable table)
	{
		List<object> keys = new List<object>();
		foreach (object key in table.Keys) keys.Add(key);
		keys.Sort(delegate(object a, object b)
		{
			if (a is int && b is int) return ((int)a).CompareTo((int)b);
			return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
		});
		ArrayList values = new ArrayList();
		foreach (object key in keys) values.Add(table[key]);
		return values;
	}
}
