/*
 * Converts characters between simplified and traditional Chinese using lookup tables loaded from
 * text assets. Static methods work through one persistent instance. Start sets the instance and
 * builds the char arrays. available checks whether a character already belongs to the current
 * language, and translate maps single characters, or the unmatched characters of a string, through
 * paired tables.
 */
using UnityEngine;
using System.Text;

public class GameLangTranslator : MonoBehaviour
{
	/// <summary>
	/// In each sortBy pair, position i of one table matches position i of its partner; the table
	/// named by the sort key must be sorted for Array.BinarySearch to find anything.
	/// </summary>
	public TextAsset _share;
	public TextAsset _chsSortByChs;
	public TextAsset _chtSortByChs;
	public TextAsset _chsSortByCht;
	public TextAsset _chtSortByCht;
	
	private static GameLangTranslator _instance = null;

	private char[] _shareArray = null;
	private char[] _chsSortByChsArray = null;
	private char[] _chtSortByChsArray = null;
	private char[] _chsSortByChtArray = null;
	private char[] _chtSortByChtArray = null;

	private void Start()
	{
		// A later instance destroys its own game object, so only the first one survives scene
		// loads.
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		DontDestroyOnLoad(gameObject);
		_instance = this;

		if (_share != null)
		{
			_shareArray = _share.text.ToCharArray();
		}
		
		if (_chsSortByChs != null && _chtSortByChs != null)
		{
			// Mismatched lengths are only logged; the arrays are still loaded.
			if (_chsSortByChs.text.Length != _chtSortByChs.text.Length)
			{
				Debug.Log("CHS: " + _chsSortByChs.text.Length);
				Debug.Log("CHT: " + _chtSortByChs.text.Length);
				Debug.Log("not correct translator lang textasset");
			}

			_chsSortByChsArray = _chsSortByChs.text.ToCharArray();
			_chtSortByChsArray = _chtSortByChs.text.ToCharArray();
		}

		if (_chsSortByCht != null && _chtSortByCht != null)
		{
			if (_chsSortByCht.text.Length != _chtSortByCht.text.Length)
			{
				Debug.Log("CHS: " + _chsSortByCht.text.Length);
				Debug.Log("CHT: " + _chtSortByCht.text.Length);
				Debug.Log("not correct translator lang textasset");
			}
			
			_chsSortByChtArray = _chsSortByCht.text.ToCharArray();
			_chtSortByChtArray = _chtSortByCht.text.ToCharArray();
		}
	}
	
	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
	
	/// <summary>
	/// Returns true if input is in the shared table (unless ignoreShareArray is set) or in the
	/// table for the current language; returns false with no instance or any other language.
	/// </summary>
	public static bool available(char input, bool ignoreShareArray)
	{
		if (_instance == null)
		{
			return false;
		}
		
		int pos = -1;
		
		// 共享字元表
		if (_instance._shareArray != null && ignoreShareArray == false)
		{
			pos = System.Array.BinarySearch(_instance._shareArray, input);
			
			if (pos >= 0 && pos < _instance._shareArray.Length)
			{
				return true;
			}
		}
		
		if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHS
		|| GameConfig.GameLangVersion == GameConfig.LangVersion.CHN)
		{
			if (_instance._chsSortByChsArray == null)
			{
				return false;
			}
			
			pos = System.Array.BinarySearch(_instance._chsSortByChsArray, input);
			
			return pos >= 0 && pos < _instance._chsSortByChsArray.Length;
		}
		else if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHT)
		{
			if (_instance._chtSortByChtArray == null)
			{
				return false;
			}
			
			pos = System.Array.BinarySearch(_instance._chtSortByChtArray, input);
			
			return pos >= 0 && pos < _instance._chtSortByChtArray.Length;
		}
		
		return false;
	}
	
	public static char translate(char input)
	{
		// All four arrays are required even though each language uses only two of them; '\0' means
		// no mapping.
		if (_instance == null
		|| _instance._chsSortByChsArray == null
		|| _instance._chtSortByChsArray == null
		|| _instance._chsSortByChtArray == null
		|| _instance._chtSortByChtArray == null)
		{
			return '\0';
		}
		
		int pos = 0;

		// 繁體
		if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHS
		|| GameConfig.GameLangVersion == GameConfig.LangVersion.CHN)
		{
			// In CHS or CHN mode, a traditional character is found in its sorted table and the
			// simplified character at the same index is returned; a hit at index 5 returns
			// _chsSortByChtArray[5].
			pos = System.Array.BinarySearch(_instance._chtSortByChtArray, input);
			
			if (pos < 0 || pos >= _instance._chtSortByChtArray.Length)
			{
				return '\0';
			}
			
			return _instance._chsSortByChtArray[pos];
		}
		// 簡體
		else if (GameConfig.GameLangVersion == GameConfig.LangVersion.CHT)
		{
			// In CHT mode the mapping runs the other way, from simplified to traditional.
			pos = System.Array.BinarySearch(_instance._chsSortByChsArray, input);
			
			if (pos < 0 || pos >= _instance._chsSortByChsArray.Length)
			{
				return '\0';
			}
			
			return _instance._chtSortByChsArray[pos];
		}
				
		return '\0';
	}
	
	public static string translate(string input)
	{
		// Null and empty strings come back unchanged.
		if (input == null)
		{
			return input;
		}
		
		if (input.Length == 0)
		{
			return input;
		}
		
		StringBuilder sb = new StringBuilder();
		
		char dest = '\0';
		foreach (char src in input)
		{
			// Characters already valid for the current language, or with no mapping, are copied as
			// they are.
			if (available(src, false) == false)
			{
				if ((dest = translate(src)) != '\0')
				{
					sb.Append(dest);
					continue;
				}
			}
			
			sb.Append(src);
		}
		
		return sb.ToString();
	}
}
