using UnityEngine;

/// <summary>
/// A finished store purchase: the product identifier (GameConfig.*_IDENTIFIER) that was bought.
/// </summary>
public class ItemmallPurchaseDetail
{
	public string _productIdentifier;
}
