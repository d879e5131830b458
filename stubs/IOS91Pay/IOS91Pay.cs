// Stand-in for the 91 store SDK (iOS native plug-in, see README): there is no 91 account service here, so nobody is ever logged in and login() only records the request.
using UnityEngine;

public class IOS91Pay
{
	public static bool isLogined()
	{
		return false;
	}

	/// <summary>
	/// The SDK would open its login screen and answer through IOS91PayManager.loginNotification;
	/// with no SDK nothing answers.
	/// </summary>
	public static void login()
	{
		Debug.Log("IOS91Pay: login requested (no 91 SDK)");
	}
}
