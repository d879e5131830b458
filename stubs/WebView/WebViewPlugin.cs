// Stand-in for the native web-view plug-in (see README): it shows no page. open(url) logs the
// address and answers at once as the page would, by the plug-in's message names on the
// "WebViewPluginMsgManager" object (WebViewPluginMsgManager.Instance): OnComplete with the page's
// "key=value&key=value" result (pageResult), or OnExit("") when pageResult is null (the player
// closed the page). The draw-egg event page hands back a keycode: "action=usekeycode&keycode=EGGEVENT"
// (a code of src/Resources/Offline/Keycode.txt).
using UnityEngine;

public static class WebViewPlugin
{
	public const string DEFAULT_PAGE_RESULT = "action=usekeycode&keycode=EGGEVENT";

	/// <summary>What the next page sends back; null: the page is closed without a result.</summary>
	public static string pageResult = DEFAULT_PAGE_RESULT;

	public static void open(string url)
	{
		Debug.Log("WebView: open " + url);
		GameObject receiver = WebViewPluginMsgManager.Instance.gameObject;
		if (pageResult != null)
		{
			Debug.Log("WebView: page answered " + pageResult);
			receiver.SendMessage("OnComplete", pageResult);
		}
		else
		{
			receiver.SendMessage("OnExit", string.Empty);
		}
	}
}
