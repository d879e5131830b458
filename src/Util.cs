using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Small text helpers.
/// </summary>
public class Util
{
	/// <summary>
	/// Turns "\uXXXX" escapes (as left in JSON strings) back into their characters; other text is
	/// kept as it is. Null stays null.
	/// </summary>
	public static string DecodeEncodedNonAsciiCharacters(string value)
	{
		if (value == null)
		{
			return null;
		}
		return Regex.Replace(value, @"\\u(?<Value>[a-fA-F0-9]{4})",
			m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString());
	}
}
