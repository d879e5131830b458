// Stand-in for the 91 store SDK's notification receiver (see README): the SDK is absent, so these notifications are never raised.
using System;
using UnityEngine;

public class IOS91PayManager
{
#pragma warning disable 0067
	// "error=0&result=1" (logged in) / "error=-12&result=0" (cancelled) from the SDK.
	public static event Action<string> loginNotification;
	public static event Action<string> versionUpdateFinishedNotification;
#pragma warning restore 0067
}
