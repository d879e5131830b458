/// <summary>
/// Holds the data for one popup: its handler, id, text, type, two button kinds, dismiss time and
/// image index. Create fills every field in one call.
/// </summary>
public class PopupInfo
{
  public PopupHandler _handler;
  public string _popupId;

  public string _tips;

  public PopupType _popupType;

  public PopupButtonType _btnType1;
  public PopupButtonType _btnType2;

  public float _dismissTime;

  public int _imgIndex;

  public PopupInfo()
  {
  }

  public static PopupInfo Create(PopupHandler handler, string popupId, string tips, PopupType popupTyle
		= PopupType.MANUAL_CANCEL, PopupButtonType btn1 = PopupButtonType.NONE, PopupButtonType btn2 = PopupButtonType.NONE,
		float dismissTime = 1, int imgIndex = -1)
  {
    // dismissTime is kept only when the popup type's integer value has bit 2 set; any other type
    // stores -1.
    PopupInfo info = new PopupInfo()
    {
      _handler = handler,
      _popupId = popupId,
      _tips = tips,

      _popupType = popupTyle,

      _btnType1 = btn1,
      _btnType2 = btn2,

      _dismissTime = ((int)popupTyle & 2) > 0 ? dismissTime : -1,

      _imgIndex = imgIndex
    };

    return info;
  }
}
