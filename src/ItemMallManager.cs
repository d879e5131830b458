using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's side of the item mall's real-money purchases: hands a product to the store chosen by
/// GameConfig.iosPayMethod and tells the listener how it ended (purchaseSuccessful with the
/// product, purchaseFailed with the store's error). DrawGUI shows the purchase log.
/// </summary>
public class ItemMallManager : MonoBehaviour
{
	public enum IOSPayMethod
	{
		APPLE_STORE,
	}

	// Purchase log shown by DrawGUI (newest last).
	private List<string> _logList = new List<string>();

	/// <summary>
	/// Buys a product from the store; the store's answer goes to listener.
	/// </summary>
	public void buyProduct(string productIdentifier, ItemmallPayStateListener listener)
	{
		switch (GameConfig.iosPayMethod)
		{
		case IOSPayMethod.APPLE_STORE:
			AppStore.purchaseProduct(productIdentifier,
				delegate(string paidProductIdentifier)
				{
					_logList.Add(paidProductIdentifier + ": paid");
					if (listener != null)
					{
						ItemmallPurchaseDetail detail = new ItemmallPurchaseDetail();
						detail._productIdentifier = paidProductIdentifier;
						listener.purchaseSuccessful(detail);
					}
				},
				delegate(string failedProductIdentifier, string error)
				{
					_logList.Add(failedProductIdentifier + ": " + error);
					if (listener != null)
					{
						listener.purchaseFailed(error);
					}
				});
			break;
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
