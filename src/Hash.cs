using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Digest helpers.
/// </summary>
public class Hash
{
	/// <summary>
	/// Lowercase hex MD5 of the UTF-8 bytes of s (32 characters); null hashes as the empty string.
	/// </summary>
	public static string md5(string s)
	{
		byte[] digest;
		using (MD5 md5 = MD5.Create())
		{
			digest = md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty));
		}
		StringBuilder sb = new StringBuilder(digest.Length * 2);
		foreach (byte b in digest)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
