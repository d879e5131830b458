using UnityEngine;

/// <summary>
/// Receives the outcome of an item-mall (store) purchase.
/// </summary>
public interface ItemmallPayStateListener
{
	void purchaseSuccessful(ItemmallPurchaseDetail itemmallPurchaseDetail);
	void purchaseCancelled();
	void purchaseFailed(string error);
}
