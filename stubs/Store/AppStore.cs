// Stand-in for the app store billing plug-in (Apple StoreKit bridge, see README): there is no store here, so every purchase request is answered "unpaid" (failed) and nothing is ever paid. Only a test's own call (payNextPurchaseForTest) can make it report one payment.
using UnityEngine;

public static class AppStore
{
	public delegate void PurchaseSucceededDelegate(string productIdentifier);
	public delegate void PurchaseFailedDelegate(string productIdentifier, string error);

	public const string UNPAID = "unpaid";

	// Set only by a test: the next purchase of this product is reported paid, once.
	static string _testPaidProductIdentifier;

	/// <summary>
	/// Asks the store to sell a product. The store answers through one of the two callbacks:
	/// here always onFailed(productIdentifier, "unpaid").
	/// </summary>
	public static void purchaseProduct(string productIdentifier, PurchaseSucceededDelegate onSucceeded, PurchaseFailedDelegate onFailed)
	{
		if (_testPaidProductIdentifier != null && _testPaidProductIdentifier == productIdentifier)
		{
			_testPaidProductIdentifier = null;
			Debug.Log("AppStore: " + productIdentifier + " paid (test)");
			if (onSucceeded != null)
			{
				onSucceeded(productIdentifier);
			}
			return;
		}
		Debug.Log("AppStore: " + productIdentifier + " " + UNPAID);
		if (onFailed != null)
		{
			onFailed(productIdentifier, UNPAID);
		}
	}

	/// <summary>
	/// For tests only (nothing in the game, the host or the data calls it): the next purchase of
	/// productIdentifier is reported as paid.
	/// </summary>
	public static void payNextPurchaseForTest(string productIdentifier)
	{
		_testPaidProductIdentifier = productIdentifier;
	}
}
