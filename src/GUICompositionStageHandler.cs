/*
 * Runs a character-composition screen for the recipe at _selectedIndex. It shows which required
 * characters are owned, then consumes them to grant the recipe's character. On each enterState,
 * checkQtyCountReq refreshes the per-slot flags in _checkQtyCount and updateSelected rebuilds the
 * preview card; the draw callback reads both. The composition button runs compositeChar, which
 * queues either a shortage popup or a confirm popup. OK on the confirm popup comes back through
 * onPopupButtonPressed into confirmCompositeChar. That method removes the materials, grants the
 * result, saves, refreshes the flags and queues a follow-up popup.
 */
using UnityEngine;

public class GUICompositionStageHandler : GUIStateHandler, PopupHandler
{
    /// <summary>
    /// Sizes _checkQtyCount, one entry per smallCard1..smallCard6 component drawn in
    /// onDummyDrawComponent.
    /// </summary>
    private const int MAX_REQ_COUNT = 6;

    /// <summary>
    /// Recipe table read from Inventory in init. checkQtyCountReq and updateSelected index it
    /// without a null check, so init must run before enterState.
    /// </summary>
    private CharCompositionInfoRes.CompositionInfo[] _charCompositionInfoArray;

    /// <summary>
    /// Set to 0 in init and not changed anywhere else in this class, so every method works on the
    /// first recipe.
    /// </summary>
    private int _selectedIndex;

    /// <summary>
    /// Preview of the composition result, created on the first updateSelected and reused
    /// afterwards; it stays null until then, which the draw and confirm code check.
    /// </summary>
    private ItemCharSupporterInfo _compositeItemCharSupporterInfo;

    /// <summary>
    /// One flag per requirement slot: true only when the slot has a requirement and
    /// getMinLevelQualityChar finds a candidate for it.
    /// </summary>
    private bool[] _checkQtyCount = new bool[MAX_REQ_COUNT];

    public override void init()
    {
        _charCompositionInfoArray = Inventory.mainInstance.charCompositionInfoRes.compositionInfoArray;
        _selectedIndex = 0;
    }

    public GUICompositionStageHandler() : base()
    {
    }

    public override string getName()
    {
        return "Composition";
    }

    public override void enterState(EnterStateParam param)
    {
        // Both are recomputed on every entry, so the slot overlays and the preview reflect
        // inventory changes made while other states were active.
        checkQtyCountReq();
        updateSelected();
    }

    public override void leaveState()
    {
    }

    /// <summary>
    /// Returns true for the three popup ids this handler creates, whichever button was pressed, and
    /// false for any other id. Cancel or NONE just falls through to true without acting.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "CompositeChar")
        {
            if (buttonType == PopupButtonType.OK)
            {
                confirmCompositeChar();
            }
            return true;
        }
        else if (popupId == "DrawEgg")
        {
            if (buttonType == PopupButtonType.OK)
            {
                // OK on the shortage popup switches the active state to GUIDrawEggStateHandler.
                GUIStateHandler newStateHandler = attachComponentTo<GUIDrawEggStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(newStateHandler);
            }
            return true;
        }
        else if (popupId == "BuZheng")
        {
            if (buttonType == PopupButtonType.OK)
            {
                // OK on the follow-up popup queued after a successful composition switches to
                // GUIBuZhengStateHandler.
                GUIStateHandler newStateHandler = attachComponentTo<GUIBuZhengStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(newStateHandler);
            }
            return true;
        }

        return false;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "composition")
        {
            if (componentName == "btnComposition")
            {
                compositeChar();
                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect drawRect = component._rect;

        if (groupName == "composition")
        {
            if (componentName == "smallCard1" || componentName == "smallCard2" || componentName == "smallCard3" || componentName == "smallCard4" || componentName == "smallCard5" || componentName == "smallCard6")
            {
                // The slot number is the last character of the name, e.g. "smallCard4" gives 4,
                // read at _checkQtyCount[3]; this relies on the six names each ending in one
                // digit.
                int cardIndex = int.Parse(componentName.Substring(componentName.Length - 1));

                GUI.DrawTexture(drawRect, component._texture2DList[_selectedIndex]);

                // A false flag draws overlay texture 3 on top and makes the card a button to
                // GUIDrawEggStateHandler. Empty requirement slots also have a false flag, so they
                // show the overlay too.
                if (!_checkQtyCount[cardIndex - 1])
                {
                    GUI.DrawTexture(drawRect, component._texture2DList[3]);

                    if (GUIMain.Instance.drawDummyButton(drawRect))
                    {
                        GUIStateHandler newStateHandler = attachComponentTo<GUIDrawEggStateHandler>(gameObject);
                        GUIMainEventHandler.Instance.updateState(newStateHandler);
                    }
                }

                return true;
            }
            else if (componentName == "card")
            {
                if (_compositeItemCharSupporterInfo != null)
                {
                    Vector2 cardPos = Vector2.zero;
                    cardPos.x = drawRect.x;
                    cardPos.y = drawRect.y;
                    // The card is drawn from the rect's top-left corner. Because of the &&
                    // short-circuit, the tap button is only drawn and tested when
                    // canDisplayPopupCard allows a popup for the preview.
                    GUIMainEventHandler.Instance._carMenu.drawCharCard(cardPos, _compositeItemCharSupporterInfo.CharAttrib);

                    if (ItemCharSupporterInfo.canDisplayPopupCard(_compositeItemCharSupporterInfo) && GUIMain.Instance.drawDummyButton(drawRect))
                    {
                        GUIPopupCardStateHandler.Instance.display(_compositeItemCharSupporterInfo);
                    }
                }

                return true;
            }
        }

        return false;
    }

    private void compositeChar()
    {
        // With no recipe table or an out-of-range index, nothing happens and no popup is shown.
        if ((null == _charCompositionInfoArray) || (_selectedIndex >= _charCompositionInfoArray.Length)) { return; }
        PopupInfo popup = null;

        CharCompositionInfoRes.CompositionInfo compositionInfo = _charCompositionInfoArray[_selectedIndex];
        // Only the first non-null requirement is tested: for reqCharInfo [null, A, B] the loop
        // skips the null, checks A, then breaks before B.
        foreach (CharInfo cInfo in compositionInfo.reqCharInfo)
        {
            if (null == cInfo) { continue; }        // Don't need to have 6 requirement.
            // Null means no character with this id exists outside the battle team.
            if (null == getMinLevelQualityChar(cInfo.charInfoId))
            {
                popup = PopupInfo.Create(this, "DrawEgg",
                                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 160),                    //玩家殘片數量不足
                                    PopupType.MANUAL_CANCEL,
                                    PopupButtonType.OK,
                                    PopupButtonType.NONE);
                GUIPopupStateHandler.Instance.addPopup(popup);
                // Returning here keeps the confirm popup from also being queued.
                return;
            }
            break;      // For now, only support 1 req.
        }

        // The answer arrives later through onPopupButtonPressed; Cancel closes it without
        // composing.
        popup = PopupInfo.Create(this, "CompositeChar",
                                        TextResLang.get(GameConfig.TextResGroupEnum.Popup, 161),                    //是否使用材料合成？
                                        PopupType.MANUAL_CANCEL,
                                        PopupButtonType.OK,
                                        PopupButtonType.CANCEL);
        GUIPopupStateHandler.Instance.addPopup(popup);
    }

    /// <summary>
    /// Runs after OK on the confirm popup. Every slot flag of a non-null requirement must be true;
    /// empty slots (null requirement) are skipped.
    /// </summary>
    private void confirmCompositeChar()
    {
        if (_compositeItemCharSupporterInfo == null)
        {
            return;
        }

        // checkI walks the slots in step with reqCharInfo and tests the flags from the last
        // checkQtyCountReq, not the live inventory; the loop below queries the inventory again.
        int checkI = 0;
        foreach (CharInfo reqInfo in _charCompositionInfoArray[_selectedIndex].reqCharInfo)
        {
            if (null != reqInfo && !_checkQtyCount[checkI])
            {
                return;
            }
            checkI++;
        }

        CharCompositionInfoRes.CompositionInfo compositionInfo = _charCompositionInfoArray[_selectedIndex];
        foreach (CharInfo cInfo in compositionInfo.reqCharInfo)
        {
            if (null == cInfo) { continue; }        // Don't need to have 6 requirement.
            // Each requirement consumes the lowest-level, then lowest-quality, character of that
            // id that is not in the battle team.
            CharAttrib cAttrib = getMinLevelQualityChar(cInfo.charInfoId);
            if (cAttrib == null)
            {
                return;
            }
            Inventory.mainInstance.removeCharAttrib(cAttrib);
        }
        // Add char using items.
        OfflineManager.Instance.addItemCharSupporter("char", compositionInfo.charInfo.charInfoId, compositionInfo.quality, 1);
        // Saved only after both the removals and the grant, so the stored game holds the finished
        // composition.
        Inventory.mainInstance.saveGame();
        // Refreshes the slot flags so the overlays show the materials just consumed.
        checkQtyCountReq();

        PopupInfo popup = PopupInfo.Create(this, "BuZheng",
                                                TextResLang.get(GameConfig.TextResGroupEnum.Popup, 173),
                                                PopupType.MANUAL_CANCEL,
                                                PopupButtonType.OK,
                                                PopupButtonType.CANCEL);
        GUIPopupStateHandler.Instance.addPopup(popup);
    }

    /// <summary>
    /// Linear scan over the character inventory, keeping the candidate with the lowest level and
    /// breaking ties by lower quality. For (level 3, q2), (1, q5), (1, q1) it returns (1, q1). It
    /// returns null when no character matches the id or every match is a battle character.
    /// </summary>
    private CharAttrib getMinLevelQualityChar(int charInfoId)
    {
        int minLevel = int.MaxValue;
        int minQuality = int.MaxValue;
        CharAttrib minCharAttrib = null;

        foreach (CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
        {
            if (charAttrib.charInfo.charInfoId == charInfoId && !Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
            {
                if (minCharAttrib == null || charAttrib.level < minCharAttrib.level ||
                    (charAttrib.level == minCharAttrib.level && charAttrib.quality < minCharAttrib.quality))
                {
                    minCharAttrib = charAttrib;
                }
            }
        }

        return minCharAttrib;
    }

    /// <summary>
    /// Sets one flag per entry of reqCharInfo; entries past its count keep their previous value,
    /// which starts as false.
    /// </summary>
    private void checkQtyCountReq()
    {
        int checkIndex = 0;
        CharCompositionInfoRes.CompositionInfo compositionInfo = _charCompositionInfoArray[_selectedIndex];
        foreach (CharInfo cInfo in compositionInfo.reqCharInfo)
        {
            if (null != cInfo && null != getMinLevelQualityChar(cInfo.charInfoId))
            {
                _checkQtyCount[checkIndex] = true;
            }
            else
            {
                _checkQtyCount[checkIndex] = false;
            }
            checkIndex++;
        }
    }

    /// <summary>
    /// Replaces the preview's CharAttrib with a new one built from the recipe's charInfo and
    /// quality; only the preview changes, and the inventory is not touched.
    /// </summary>
    private void updateSelected()
    {
        CharCompositionInfoRes.CompositionInfo selectedInfo = _charCompositionInfoArray[_selectedIndex];
        if (_compositeItemCharSupporterInfo == null)
        {
            _compositeItemCharSupporterInfo = new ItemCharSupporterInfo();
        }
        _compositeItemCharSupporterInfo.CharAttrib = CharAttrib.createCharAttrib(selectedInfo.charInfo, selectedInfo.quality);
    }
}
