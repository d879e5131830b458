/*
 * Base class that serves both as a GUI state and as the holder of the current state. A holder
 * forwards button, list-item and draw events to its current state and returns true when that state
 * handled them. updateState leaves the old state and stores the new one. It then shows the
 * component group named by the new state's getName and calls its enterState. attachComponentTo
 * fetches or adds a component and runs init only on newly added handlers.
 */
using UnityEngine;
using System;

public class GUIStateHandler : MonoBehaviour
{
	/// <summary>
	/// Null until the first updateState; before that, every forwarded event returns false.
	/// </summary>
	protected GUIStateHandler _curStateHandler;
	
    public virtual void init() {}

    public virtual String getName() {return "Default";}	
	public virtual void enterState(EnterStateParam param) {}
	public virtual void leaveState() {}

    public virtual bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
		if (_curStateHandler != null) {
			if (_curStateHandler.onButtonPressed(componentGroup, listItemIndex, component)) {
				return true;
			}
		}
		return false;
	}

    public virtual bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
		if (_curStateHandler != null) {
			if (_curStateHandler.onListItemPressed(componentGroup, listItemIndex, component)) {
				return true;
			}
		}
		return false;
	}

    public virtual bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
		if (_curStateHandler != null) {
			if (_curStateHandler.onDummyDrawComponent(componentGroup, listItemIndex, component)) {
				return true;
			}
		}
		return false;
	}

    // 切换状态
    public virtual void updateState(GUIStateHandler stateHandler, EnterStateParam param = null)
    {
		// A null state is ignored and the current state stays active.
		if (stateHandler == null) {
			return;
		}
		
		// 离开当前状态
		if (_curStateHandler != null) {
			_curStateHandler.leaveState();
		}

		// 进入新状态
		_curStateHandler = stateHandler;
		
		// 设置可视的组件
		GUIMain.Instance.setVisibleComponentGroup(_curStateHandler.getName());
		
		_curStateHandler.enterState(param);
    }
	
	public void initGUIStateHandler() {
		// GetComponentsInChildren also returns handlers on this GameObject itself, so their init
		// runs here too.
		GUIStateHandler[] guiStateHandlerArray = GetComponentsInChildren<GUIStateHandler>();
		
		for (int i = guiStateHandlerArray.Length - 1; i >= 0 ; i--) {
			guiStateHandlerArray[i].init();
		}
	}
	
	public GUIStateHandler CurStateHandler {
		get {
			return _curStateHandler;
		}
	}
	
	// 绑定组件
	public static T attachComponentTo<T> (GameObject gameObject) where T : Component
	{
		if (gameObject != null) {
			// An existing component is returned as is, so init is not run a second time.
			Component script = (Component)gameObject.GetComponent<T>();
			if (script != null) {
				return (T)script;
			}
			
			script = (Component)gameObject.AddComponent<T>();
			if (script is GUIStateHandler) {
				((GUIStateHandler)script).init();
			}
			return (T)script;
		}
		return null;
	}
}
