/// <summary>
/// Receives the button presses of the popups it created (PopupInfo._handler). Returning true lets
/// GUIPopupStateHandler remove the popup; false keeps it on screen.
/// </summary>
public interface PopupHandler
{
	bool onPopupButtonPressed(string popupId, PopupButtonType buttonType);
}
