/*
 * Keeps one persistent component that turns web view messages into calls on a single listener.
 * Awake keeps the first instance, and Instance creates one on demand. setListener replaces any
 * earlier listener; with none set, messages are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class WebViewPluginMsgManager : MonoBehaviour
{
	/// <summary>
	/// WebView接收结果的Manager
	/// </summary>
	private static WebViewPluginMsgManager _instance;
	private IWebViewPluginListener _listener;
	public WebViewPluginMsgManager()
	{
		
	}
	
	private void Awake()
	{
		if (_instance != null) {
			Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
		DontDestroyOnLoad(this);
	}
	
	private void OnDestroy()
	{
		// Only the registered instance clears the static, so destroying a duplicate leaves it in
		// place.
		if (_instance == this) {
			_instance = null;
		}
	}
	
	public static WebViewPluginMsgManager Instance
	{
		get {
			if (_instance == null) {
				GameObject singletonGo = new GameObject("WebViewPluginMsgManager");
				_instance = singletonGo.AddComponent<WebViewPluginMsgManager>();
			}
			return _instance;
		}
	}
	
	public void setListener(IWebViewPluginListener listener)
	{
		_listener = listener;
	}
	
	/**
	适配网页返回结果"resultCode=****&data=******/
	private void OnComplete(string param)
	{
		//start编码结果转换过程
		Dictionary<string,string> resultDic = null;
		// "resultCode=0&data=abc" gives {resultCode:"0", data:"abc"}; a null param reaches the
		// listener as null. A pair without '=' or a repeated key throws, and a value containing
		// '=' keeps only the text before it.
		if (param != null) {
			resultDic = new Dictionary<string,string>();
			string[] pairs = param.Split('&');
			foreach (string pair in pairs) {
				string[] keyValue = pair.Split('=');
				resultDic.Add(keyValue[0],keyValue[1]);
			}
		}
		//end编码结果转换过程
		if (_listener != null) {
			_listener.OnWebViewComplete(resultDic);
		}
	}
	
	private void OnError(string param)
	{
		if (_listener != null) {
			_listener.OnWebViewError(param);
		}
	}

	private void OnCancel(string param)
	{
		if (_listener != null) {
			_listener.OnWebViewCancel(param);
		}
	}

	private void OnExit(string param)
	{
		if (_listener != null) {
			_listener.OnWebViewExit(param);
		}
	}
}
