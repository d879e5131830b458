/*
 * Receives login, registration and token results as named string messages and re-raises each one
 * as a static C# event for any subscriber. After a successful login it arms a timer in Update that
 * asks LoginDialog to extend the token every extendTokenTime seconds of real time.
 */
using UnityEngine;

public class LoginDialogMsgHandler : MonoBehaviour {
	public bool useAndroidPlugin = false;
	public float extendTokenTime = 12.0f;
	public delegate void OnLoginOKDelegate(int bypassId);
	public static event OnLoginOKDelegate loginOkEvent;

	public delegate void OnLoginFailDelegate(string param);
	public static event OnLoginFailDelegate loginFailEvent;

	public delegate void OnLoginCancelDelegate();
	public static event OnLoginCancelDelegate loginCancelEvent;

	public delegate void OnExtendTokenDelegate(bool result);
	public static event OnExtendTokenDelegate extendTokenEvent;

	public delegate void OnRegisterOKDelegate();
	public static event OnRegisterOKDelegate registerOkEvent;

	public delegate void OnRegisterFailDelegate(string param);
	public static event OnRegisterFailDelegate registerFailEvent;

	public delegate void OnLoadBypassListDelegate(string param);
	public static event OnLoadBypassListDelegate loadBypassListEvent;
	private float nextExtendTokenTime = -1;

	/// <summary>
	/// The object is renamed to the class name and kept across scene loads, because the private
	/// handlers below have no caller in this class and are reached by that name.
	/// </summary>
	void Awake(){
		gameObject.name = GetType().ToString();
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// A null id becomes 0, and a non-numeric one makes int.Parse throw before the timer is armed.
	/// The timer is armed only when there is a subscriber: logging in at real time 100 with the
	/// default 12 schedules the next extension for 112.
	/// </summary>
	private void OnLoginOK(string bypassId) {
		if(loginOkEvent != null){
			loginOkEvent(bypassId != null ? int.Parse(bypassId) : 0);
			nextExtendTokenTime = Time.realtimeSinceStartup + extendTokenTime;
		}
	}

	private void OnLoginFail(string param) {
		if(loginFailEvent != null){
			loginFailEvent(param);
		}
	}

	private void OnLoginCancel() {
		if(loginCancelEvent != null){
			loginCancelEvent();
		}
	}

	private void OnExtendToken(string param) {
		if(extendTokenEvent != null){
			// Only the exact string "1" counts as success; null or any other text gives false.
			extendTokenEvent(param == "1");
		}
	}

	private void OnRegisterOK() {
		if(registerOkEvent != null){
			registerOkEvent();
		}
	}

	private void OnRegisterFail(string param) {
		if(registerFailEvent != null){
			registerFailEvent(param);
		}
	}

	private void OnLoadBypassList(string param) {
		if(loadBypassListEvent != null){
			loadBypassListEvent(param);
		}
	}

	void Update(){
		// The value -1 means disarmed; once armed, this class never resets it, so extension
		// repeats each interval.
		if(nextExtendTokenTime > 0 && nextExtendTokenTime < Time.realtimeSinceStartup){
			extendToken();
			nextExtendTokenTime = Time.realtimeSinceStartup + extendTokenTime;
		}
	}

	void extendToken(){
		LoginDialog.instance().extendToken();
	}
}
