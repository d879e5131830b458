using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Receives the results of the web-view plug-in through WebViewPluginMsgManager.
/// OnWebViewComplete gets the "key=value&amp;key=value" result as a dictionary.
/// </summary>
public interface IWebViewPluginListener
{
	void OnWebViewComplete(Dictionary<string, string> param);
	void OnWebViewError(string param);
	void OnWebViewCancel(string param);
	void OnWebViewExit(string param);
}
