using UnityEngine;
using System;

/// <summary>
/// A texture held by path inside an info record and loaded with Resources.Load on first use.
/// assetPath is written like the DynLoadedRes paths ("Assets/Resources/Icon/Head01.png" loads
/// "Icon/Head01"); a path without that prefix is used as it is, minus its extension. A texture
/// already assigned in resRef is used without loading.
/// </summary>
[Serializable]
public class ResourcesLoadedInlineTexture2D
{
	private const string RESOURCES_PREFIX = "Assets/Resources/";

	public string assetPath;
	public Texture2D resRef;

	/// <summary>
	/// The texture, or null when no path is set or loading failed (logged once per attempt).
	/// </summary>
	public Texture2D getResLoaded()
	{
		if (resRef == null && !string.IsNullOrEmpty(assetPath))
		{
			string path = resourcesLoadPath();
			resRef = Resources.Load(path, typeof(Texture2D)) as Texture2D;
			if (resRef == null)
			{
				Debug.LogError(string.Format("Resoures.Load {0} failed", path));
			}
		}
		return resRef;
	}

	private string resourcesLoadPath()
	{
		int start = assetPath.StartsWith(RESOURCES_PREFIX, StringComparison.InvariantCultureIgnoreCase) ? RESOURCES_PREFIX.Length : 0;
		int end = assetPath.LastIndexOf('.');
		if (end < start)
		{
			end = assetPath.Length;
		}
		return assetPath.Substring(start, end - start);
	}
}
