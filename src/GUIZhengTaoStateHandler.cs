/*
 * Popup callback that reports every button press as handled.
 */
using UnityEngine;

public class GUIZhengTaoStateHandler : GUIStateHandler, PopupHandler {
        
	public bool onPopupButtonPressed (string popupId, PopupButtonType buttonType) {
		return true;	
	}	
}
