using UnityEngine;

/// <summary>
/// Card-detail overlay (non-freezable group "PopupCard"): shows one card big over the frozen
/// screen. With canFlip the card can be turned (tap on it) to show its back; btnClose (or a tap on
/// a card that cannot be turned) closes the overlay.
/// Groups: "popupCardBg" (bg), "popupCard" (card, btnClose).
/// </summary>
public class GUIPopupCardStateHandler : GUIStateHandler
{
	static GUIPopupCardStateHandler _instance;

	ItemCharSupporterInfo _itemCharSupporterInfo;
	bool _canFlip;
	bool _front = true;
	bool _displaying;
	GUICharIconHandler _charIconHandler;

	public static GUIPopupCardStateHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public override void init()
	{
		_charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
	}

	public override string getName()
	{
		return "PopupCard";
	}

	/// <summary>
	/// Shows info's card, front side first; nothing happens for an empty card.
	/// </summary>
	public void display(ItemCharSupporterInfo info, bool canFlip = true)
	{
		if (info == null || info.isEmpty())
		{
			return;
		}
		if (_charIconHandler == null)
		{
			init();
		}
		_itemCharSupporterInfo = info;
		_canFlip = canFlip;
		_front = true;
		_displaying = true;
		GUIMain.Instance.setNonFreezableComponentGroup(getName());
		GUIMain.Instance.setFreezeGUI(true);
	}

	public void hide()
	{
		_displaying = false;
		_itemCharSupporterInfo = null;
		GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
		GUIMain.Instance.setFreezeGUI(false);
	}

	public bool isDisplaying()
	{
		return _displaying;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		if (componentGroup._groupName == "popupCard" && component._name == "btnClose")
		{
			hide();
			return true;
		}
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		if (groupName == "popupCardBg")
		{
			if (componentName == "bg")
			{
				// Darkens the whole screen behind the card (same way as the popup backdrop).
				GUI.EndGroup();
				Matrix4x4 originMatrix = GUI.matrix;
				GUI.matrix = Matrix4x4.identity;
				Rect fullRect = new Rect(0, 0, Screen.width, Screen.height);
				if (component._texture2DList != null && component._texture2DList.Length > 0 && component._texture2DList[0] != null)
				{
					GUI.DrawTexture(fullRect, component._texture2DList[0]);
				}
				GUI.matrix = originMatrix;
				GUI.BeginGroup(rect);
				return true;
			}
		}
		else if (groupName == "popupCard")
		{
			if (componentName == "card")
			{
				if (!_displaying || _itemCharSupporterInfo == null)
				{
					return true;
				}
				_charIconHandler.drawCard(rect, _itemCharSupporterInfo, _front, true, true);
				if (GUIMain.Instance.drawDummyButton(rect))
				{
					if (_canFlip)
					{
						_front = !_front;
					}
					else
					{
						hide();
					}
				}
				return true;
			}
		}
		return false;
	}
}
