using System;

/// <summary>
/// Popup kinds, used as bit flags: bit 2 gives the popup a dismiss timer (PopupInfo.Create keeps
/// dismissTime only then; GUIPopupStateHandler runs it only for popups without buttons), bit 64 marks
/// the front popup as replaceable (a new popup overwrites it instead of queueing behind it).
/// </summary>
[Flags]
public enum PopupType
{
	// Stays until a button is pressed (or it is removed by id).
	MANUAL_CANCEL = 1,
	// Goes away by itself after its dismiss time.
	AUTO_DISMISS = 2,
	// Error/notice without buttons that cancels itself after its dismiss time.
	AUTO_CANCEL = 4 | AUTO_DISMISS,
	// Loading notice; removed by id when the work ends, and replaced by the next popup.
	LOADING = 8 | 64,
	// Loading notice with text; as LOADING.
	LOADING_TXT = 16 | 64,
	// Short notice drawn with the popup components; goes away by itself.
	GUI_COMPONENT = 32 | AUTO_DISMISS
}
