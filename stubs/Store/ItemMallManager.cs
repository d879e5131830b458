// Stand-in for the item-mall store plug-in (Apple StoreKit bridge, see README): no store exists here, so every purchase answers unpaid; it never reports a successful purchase.
using UnityEngine;
using System.Collections.Generic;

public class ItemMallManager : MonoBehaviour
{
	public enum IOSPayMethod
	{
		APPLE_STORE,
	}

	public const string UNPAID = "unpaid";

	// Purchase log shown by DrawGUI (newest last).
	private List<string> _logList = new List<string>();

	/// <summary>
	/// Asks the store for a product. No payment can be made here: the listener is told the
	/// purchase failed ("unpaid"), and the attempt is logged.
	/// </summary>
	public void buyProduct(string productIdentifier, ItemmallPayStateListener listener)
	{
		string line = productIdentifier + ": " + UNPAID;
		_logList.Add(line);
		Debug.Log("ItemMallManager: purchase " + line);
		if (listener != null)
		{
			listener.purchaseFailed(UNPAID);
		}
	}

	/// <summary>
	/// Draws the purchase log: the background texture, then the last log lines, one a row.
	/// </summary>
	public void DrawGUI(Rect rect, Texture2D texture)
	{
		if (texture != null)
		{
			GUI.DrawTexture(rect, texture);
		}
		const float lineHeight = 24f;
		int maxLines = Mathf.Max(1, (int)(rect.height / lineHeight));
		int first = Mathf.Max(0, _logList.Count - maxLines);
		for (int i = first; i < _logList.Count; i++)
		{
			GUI.Label(new Rect(rect.x, rect.y + (i - first) * lineHeight, rect.width, lineHeight), _logList[i]);
		}
	}
}
