/// <summary>
/// Button kinds of a popup. NONE must be 0: GUIPopupStateHandler picks the button textures of type N
/// at indexes (N-1)*2 and (N-1)*2+1 of the "btnTextureList" component.
/// </summary>
public enum PopupButtonType
{
	NONE = 0,
	OK = 1,
	CANCEL = 2
}
