using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helper the team screens attach to themselves: keeps the battle team as four card slots
/// (0-2 the battle characters in Inventory.battleCharUniqueIds order, 3 the battle supporter; an
/// empty slot is null), draws their head icons, the battle items, and whole cards through the
/// scene's CardMenu, scaled into the given rect. enterState rebuilds the slots from the inventory.
/// </summary>
public class GUICharIconHandler : GUIStateHandler
{
	public const int CARD_SLOT_COUNT = 4;
	public const int SUPPORTER_SLOT = 3;

	private List<ItemCharSupporterInfo> _charCardInfoList = new List<ItemCharSupporterInfo>();
	private CardMenu _cardMenu;

	public override void init()
	{
		updateCharCardInfoList();
	}

	public override void enterState(EnterStateParam param)
	{
		updateCharCardInfoList();
	}

	private void updateCharCardInfoList()
	{
		_charCardInfoList.Clear();
		Inventory inventory = Inventory.mainInstance;
		for (int i = 0; i < CARD_SLOT_COUNT; i++)
		{
			ItemCharSupporterInfo info = null;
			if (inventory != null)
			{
				if (i < SUPPORTER_SLOT)
				{
					if (inventory.battleCharUniqueIds != null && i < inventory.battleCharUniqueIds.Count)
					{
						CharAttrib charAttrib = inventory.getCharAttrib(inventory.battleCharUniqueIds[i]);
						if (charAttrib != null)
						{
							info = new ItemCharSupporterInfo();
							info.CharAttrib = charAttrib;
						}
					}
				}
				else if (!string.IsNullOrEmpty(inventory.battleSupporterUniqueId))
				{
					SupporterAttrib supporterAttrib = inventory.getSupporterAttrib(inventory.battleSupporterUniqueId);
					if (supporterAttrib != null)
					{
						info = new ItemCharSupporterInfo();
						info.SupporterAttrib = supporterAttrib;
					}
				}
			}
			_charCardInfoList.Add(info);
		}
	}

	/// <summary>
	/// The card in team slot index, or null for an empty or unknown slot.
	/// </summary>
	public ItemCharSupporterInfo getCharCardInfoList(int index)
	{
		if (index < 0 || index >= _charCardInfoList.Count)
		{
			return null;
		}
		return _charCardInfoList[index];
	}

	/// <summary>
	/// Draws the head icon of team slot index in the component's rect; false for an empty slot.
	/// </summary>
	public bool drawHeadIcon(GUIMain.GUIComponent component, int index)
	{
		ItemCharSupporterInfo info = getCharCardInfoList(index);
		if (info == null || info.isEmpty())
		{
			return false;
		}

		Texture2D headIcon = null;
		if (info._isChar)
		{
			headIcon = info.CharAttrib.charInfo.headIcon;
		}
		else if (info._isSupporter)
		{
			headIcon = info.SupporterAttrib.supporterInfo.headIcon;
		}
		else if (info._isItem)
		{
			headIcon = info.ItemData.itemInfo.iconTexture;
		}

		if (headIcon != null)
		{
			GUI.DrawTexture(component._rect, headIcon);
		}
		return true;
	}

	private int getBattleItemId(int index)
	{
		Inventory inventory = Inventory.mainInstance;
		if (inventory == null || inventory.battleItemIds == null || index < 0 || index >= inventory.battleItemIds.Count)
		{
			return 0;
		}
		return inventory.battleItemIds[index];
	}

	/// <summary>
	/// Draws the icon of battle item slot index; false when the slot holds no item.
	/// </summary>
	public bool drawBattleItemIcon(Rect rect, int index)
	{
		int itemId = getBattleItemId(index);
		if (itemId <= 0)
		{
			return false;
		}
		InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes != null ? Inventory.mainInstance.invItemInfoRes.getItemInfo(itemId) : null;
		if (itemInfo == null)
		{
			return false;
		}
		Texture2D icon = itemInfo.iconTexture;
		if (icon != null)
		{
			GUI.DrawTexture(rect, icon);
		}
		return true;
	}

	/// <summary>
	/// How many of the item in battle item slot index the player holds.
	/// </summary>
	public int getBattleItemQty(int index)
	{
		int itemId = getBattleItemId(index);
		if (itemId <= 0)
		{
			return 0;
		}
		return Inventory.mainInstance.getItemQtyX(itemId);
	}

	/// <summary>
	/// Draws the card of team slot cardIndex in the component's rect (front or back); false for an
	/// empty slot.
	/// </summary>
	public bool drawCard(GUIMain.GUIComponentGroup componentGroup, GUIMain.GUIComponent component, int cardIndex, bool front, bool drawPortrait)
	{
		return drawCard(component._rect, getCharCardInfoList(cardIndex), front, drawPortrait, false);
	}

	/// <summary>
	/// Draws any card (item, character or supporter) in rect; false when there is nothing to draw.
	/// drawPortrait only applies to a character front, drawAttr only to an item front.
	/// </summary>
	public bool drawCard(Rect rect, ItemCharSupporterInfo info, bool front = true, bool drawPortrait = true, bool drawAttr = false)
	{
		if (info == null || info.isEmpty())
		{
			return false;
		}
		if (info._isItem)
		{
			return drawItemCardInRect(rect, info.ItemData, front, drawAttr);
		}
		else if (info._isChar)
		{
			return drawCharCardInRect(rect, info.CharAttrib, front, drawPortrait);
		}
		return drawSupporterCardInRect(rect, info.SupporterAttrib, front);
	}

	public void drawItemCard(Rect rect, InvItemData itemData, bool front)
	{
		drawItemCardInRect(rect, itemData, front, false);
	}

	private bool drawItemCardInRect(Rect rect, InvItemData itemData, bool front, bool drawAttr)
	{
		CardMenu cardMenu = getCardMenu();
		if (itemData == null || cardMenu == null)
		{
			return false;
		}
		Matrix4x4 matrix = beginCardRect(cardMenu, rect);
		Vector2 cardPos = new Vector2(rect.x, rect.y);
		if (front)
		{
			cardMenu.drawItemCard(cardPos, itemData, TextResLang.textResInstance, drawAttr);
		}
		else
		{
			cardMenu.drawItemBackCard(cardPos, itemData, TextResLang.textResInstance);
		}
		GUI.matrix = matrix;
		return true;
	}

	public void drawCharCard(Rect rect, CharAttrib charAttrib, bool front, bool drawPortrait)
	{
		drawCharCardInRect(rect, charAttrib, front, drawPortrait);
	}

	private bool drawCharCardInRect(Rect rect, CharAttrib charAttrib, bool front, bool drawPortrait)
	{
		CardMenu cardMenu = getCardMenu();
		if (charAttrib == null || cardMenu == null)
		{
			return false;
		}
		Matrix4x4 matrix = beginCardRect(cardMenu, rect);
		Vector2 cardPos = new Vector2(rect.x, rect.y);
		if (front)
		{
			cardMenu.drawCharCard(cardPos, charAttrib, drawPortrait);
		}
		else
		{
			// The back lists the team effects, so it is given the battle team.
			cardMenu.drawCharCardBack(cardPos, charAttrib, TextResLang.textResInstance, getTeamChars(), getTeamSupporters());
		}
		GUI.matrix = matrix;
		return true;
	}

	public void drawSupporterCharCard(Rect rect, SupporterAttrib supporterAttrib, bool front)
	{
		drawSupporterCardInRect(rect, supporterAttrib, front);
	}

	private bool drawSupporterCardInRect(Rect rect, SupporterAttrib supporterAttrib, bool front)
	{
		CardMenu cardMenu = getCardMenu();
		if (supporterAttrib == null || cardMenu == null)
		{
			return false;
		}
		Matrix4x4 matrix = beginCardRect(cardMenu, rect);
		Vector2 cardPos = new Vector2(rect.x, rect.y);
		if (front)
		{
			cardMenu.drawSupporterCard(cardPos, supporterAttrib, TextResLang.textResInstance);
		}
		else
		{
			cardMenu.drawSupporterCardBack(cardPos, supporterAttrib, TextResLang.textResInstance);
		}
		GUI.matrix = matrix;
		return true;
	}

	/// <summary>
	/// CardMenu draws cards at its own cardSize; the GUI is scaled about the rect's corner so the
	/// card fills rect. Returns the matrix to restore.
	/// </summary>
	private Matrix4x4 beginCardRect(CardMenu cardMenu, Rect rect)
	{
		Matrix4x4 matrix = GUI.matrix;
		if (cardMenu.cardSize.x > 0f && cardMenu.cardSize.y > 0f)
		{
			GUIUtility.ScaleAroundPivot(new Vector2(rect.width / cardMenu.cardSize.x, rect.height / cardMenu.cardSize.y), new Vector2(rect.x, rect.y));
		}
		return matrix;
	}

	private List<CharAttrib> getTeamChars()
	{
		List<CharAttrib> list = new List<CharAttrib>();
		for (int i = 0; i < SUPPORTER_SLOT; i++)
		{
			ItemCharSupporterInfo info = getCharCardInfoList(i);
			if (info != null && info._isChar)
			{
				list.Add(info.CharAttrib);
			}
		}
		return list;
	}

	private List<SupporterAttrib> getTeamSupporters()
	{
		List<SupporterAttrib> list = new List<SupporterAttrib>();
		ItemCharSupporterInfo info = getCharCardInfoList(SUPPORTER_SLOT);
		if (info != null && info._isSupporter)
		{
			list.Add(info.SupporterAttrib);
		}
		return list;
	}

	/// <summary>
	/// The camp's CardMenu (GUIMainEventHandler._carMenu), else one on this object or below it.
	/// </summary>
	private CardMenu getCardMenu()
	{
		if (_cardMenu == null)
		{
			if (GUIMainEventHandler.Instance != null && GUIMainEventHandler.Instance._carMenu != null)
			{
				_cardMenu = GUIMainEventHandler.Instance._carMenu;
			}
			else
			{
				_cardMenu = GetComponentInChildren<CardMenu>();
			}
		}
		return _cardMenu;
	}
}
