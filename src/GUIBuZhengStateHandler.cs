/*
 * Runs a team screen of four card slots, chosen through head icons, with a card or 3D view, team
 * totals, weapon icon and three battle items for the selected slot. enterState turns on the shared
 * UnitPreviewer, computes team attack, defence and power, pushes the power into the ranking score,
 * then calls changeSelected to refresh the weapon icon and preview. Button presses change
 * _selectedCardIndex, flip _displayModel, or switch to GUIZhuangBeiStateHandler or
 * GUICangKuStateHandler, passing the selected card info and the pressed component's name.
 * onDummyDrawComponent draws each frame from these cached fields, and leaveState disables the
 * previewer.
 */
using UnityEngine;

public class GUIBuZhengStateHandler : GUIStateHandler
{
	
	GUICharIconHandler _charIconHandler;
		
	UnitPreviewer _unitPreviewer;
	
	/// <summary>
	/// Not reset in enterState, so the chosen slot survives leaving and returning. It starts at 0.
	/// </summary>
	int _selectedCardIndex;
	
	/// <summary>
	/// _totalAtk, _totalDef and _totalPower are computed once per enterState. The totalZhanLi label
	/// reads Inventory.mainInstance.totalZhanLi, not _totalPower.
	/// </summary>
	int _totalAtk;
	
	int _totalDef;

    int _totalPower;
	
	/// <summary>
	/// true shows the 3D model and false the card art. Set back to true on every entry.
	/// </summary>
	bool _displayModel;
	
	GuiTextureFont _itemQtyTextureFont;
	
	/// <summary>
	/// Set by updateEquipButtonIcon to the selected slot's first weapon icon, or null; the "eq"
	/// drawing falls back to placeholders when it is null.
	/// </summary>
	Texture2D _equipItemTexture;
	
	bool _hasEquipIcon;
	
	
	/// <summary>
	/// Cached so that updateModel can hide it for the slots at or above SUPPORTER_SLOT.
	/// </summary>
	GUIMain.GUIComponent _btn3D;
	
	/// <summary>
	/// Needs a GUIMainEventHandler on the same GameObject to supply the previewer and the
	/// "fontItemQty" font.
	/// </summary>
	public override void init ()
	{
		_charIconHandler = attachComponentTo<GUICharIconHandler> (gameObject);
		
		
		GUIMainEventHandler guiMainEventHandler = gameObject.GetComponent<GUIMainEventHandler> ();
		
		_unitPreviewer = guiMainEventHandler._unitPreviewer;
		
		
		_itemQtyTextureFont = guiMainEventHandler.getGUITextureFont ("fontItemQty");
		
		GUIMain.GUIComponentGroup buZhengAGroup = GUIMain.Instance.getGUIComponentGroup ("buZhengA");
		
		
		_btn3D = GUIMain.Instance.getGUIComponent (buZhengAGroup, "btn3D");
		
		GUIMain.Instance.selectGUIComponent (buZhengAGroup, "btn3D");
	}

	public override string getName ()
	{
		return "BuZheng";
	}

	public override void enterState (EnterStateParam param)
	{
		
		// Turned on first. changeSelected may turn it off again if the selected slot is not a
		// character.
		_unitPreviewer.enabled = true;
		
		
		
		_charIconHandler.enterState (param);
		
		
		// Power is computed before updateRankingScore so that the ranking gets this entry's value.
		Inventory.mainInstance.calcTeamTotalAtkDef (out _totalAtk, out _totalDef);

        Inventory.mainInstance.calcTeamTotalPower(out _totalPower);

        Inventory.mainInstance.updateRankingScore(RankingScoreEnum.TOTAL_ZHAN_LI, _totalPower);

		_displayModel = true;
		
		changeSelected ();
		
	}
	
	public override void leaveState ()
	{
		
		if (_unitPreviewer != null) {
			_unitPreviewer.enabled = false;
		}
		
	}

	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "buZhengA") {

			if (componentName == "btnCg") {

				// In card mode updateModel leaves the previewer alone, and the unitPreview drawing
				// skips it because _displayModel is false.
				_displayModel = false;

				updateModel ();


				return true;

			} else if (componentName == "btn3D") {

				_displayModel = true;

				updateModel ();

				return true;

			}



		} else if (groupName == "buZhengRadEquip") {
			
			// The five equip radio names pass through unchanged as _action for the next state.
			if (componentName == "radWuQi" ||
			    componentName == "radTouKui" ||
			    componentName == "radKuiJia" ||
			    componentName == "radTuiJia" ||
			    componentName == "radShiPin") {
				
				GUIStateHandler state = attachComponentTo<GUIZhuangBeiStateHandler> (gameObject);


				if (state != null) {


					EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam ();
										
					param._selectedItemCharSupporterInfo = getSelectedCharSupporter ();

					param._action = componentName;

					GUIMainEventHandler.Instance.updateState (state, param);
				}

				return true;
			}
			
		} else if(groupName == "buZhengRadEquipSupporter") {
			
			
			if (componentName == "radSupporterWuQi" || 
			    componentName == "radSupporterFaBao") {
				
				GUIStateHandler state = attachComponentTo<GUIZhuangBeiStateHandler> (gameObject);

				if (state != null) {


					EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam ();
					
					param._selectedItemCharSupporterInfo = getSelectedCharSupporter ();
					
					param._action = componentName;
					
					GUIMainEventHandler.Instance.updateState (state, param);
				}
				
				return true;
			}
			
		} else if (groupName == "buZhengRadB") {

			if (componentName == "btnCg3D") {

				changeView ();

				return true;
			} else if (componentName == "btnEq") {
				// Only leaves the screen when the selected slot holds a card; _equipType is
				// "btnEq".
				ItemCharSupporterInfo itemCharSupporterInfo = _charIconHandler.getCharCardInfoList (_selectedCardIndex);

				if (itemCharSupporterInfo != null) {

                    GUIMainEventHandler.Instance.updateState(attachComponentTo<GUICangKuStateHandler>(gameObject), new EnterStateFilterQiangFaParam {
                        _stringParam = "btnWuQi",
                        _selectedItemCharSupporterInfo = itemCharSupporterInfo,
                        _isFilterZhuangBei = true,
                        _equipType = componentName
                    });

					
				}
				
				return true;
				
				
				
			} else if (componentName == "btnChangeChar") {
				
				ItemCharSupporterInfo itemCharSupporterInfo = _charIconHandler.getCharCardInfoList (_selectedCardIndex);
				
				
                // The supporter slot opens the "btnJunShi" filter and other slots "btnWuJiang".
                // The slot index is appended to _equipType, so slot 2 gives "btnChangeChar2". This
                // runs even when the slot is empty.
                GUIMainEventHandler.Instance.updateState(attachComponentTo<GUICangKuStateHandler>(gameObject), new EnterStateFilterQiangFaParam {
                    _stringParam = _selectedCardIndex == GUICharIconHandler.SUPPORTER_SLOT ? "btnJunShi" : "btnWuJiang",
                    _equipType = componentName + _selectedCardIndex.ToString(),
                    _isFilterZhuangBei = true,
                    _selectedItemCharSupporterInfo = itemCharSupporterInfo
                });
				
				return true;
				
				
				
			} else if (componentName == "btnItem1" ||
			           componentName == "btnItem2" ||
			           componentName == "btnItem3") {
				// The pressed name, btnItem1..3, is passed as _equipType so the next state knows
				// which item slot to fill.
				ItemCharSupporterInfo itemCharSupporterInfo = _charIconHandler.getCharCardInfoList (_selectedCardIndex);


                GUIMainEventHandler.Instance.updateState(attachComponentTo<GUICangKuStateHandler>(gameObject), new EnterStateFilterQiangFaParam {
                    _stringParam = "btnJunXu",
                    _isFilterZhuangBei = true,
                    _equipType = componentName,
                    _selectedItemCharSupporterInfo = itemCharSupporterInfo
                });

				return true;
				
				
				
			}
			
			
			
		} else if (groupName == "buZhengHeadIcon") {
			
			
			// Each head icon sets its slot 0..3 and then refreshes the weapon icon and the
			// preview.
			if (componentName == "btnHeadIcon1") {
				
				_selectedCardIndex = 0;
				
				changeSelected ();
				
				return true;
				
			} else if (componentName == "btnHeadIcon2") {
				
				_selectedCardIndex = 1;
				
				changeSelected ();
				
				return true;
				
			} else if (componentName == "btnHeadIcon3") {
				
				_selectedCardIndex = 2;
				
				changeSelected ();
				
				return true;
				
			} else if (componentName == "btnHeadIcon4") {
				
				_selectedCardIndex = 3;
				
				changeSelected ();
				
				return true;
				
			} 
		}

		return false;
	}

	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect componentRect = component._rect;
		if (groupName == "buZhengA") {
			
			
			
			if (componentName == "cardFront") {
				
				// Falls back to texture 0 when drawCard returns false. With the last argument
				// !_displayModel, the card art is asked for only in card mode.
				if (!_charIconHandler.drawCard (componentGroup, component, _selectedCardIndex, true, !_displayModel)) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [0]);
				}				
					
				return true;
				
			} else if (componentName == "cardBack") {
				
				_charIconHandler.drawCard (componentGroup, component, _selectedCardIndex, false, true);
				
				return true;
				
			} else if (componentName == "totalAtk") {
				GUI.Label (componentRect, _totalAtk.ToString (), GUIMain._middleCenterNumLabel);
				
				return true;
			} else if (componentName == "totalDefense") {
				
				GUI.Label (componentRect, _totalDef.ToString (), GUIMain._middleCenterNumLabel);
				
				return true;
			} else if (componentName == "totalZhanLi") {
				
				GUI.Label (componentRect, Inventory.mainInstance.totalZhanLi.ToString (), GUIMain._middleCenterNumLabel);
				
				return true;
			} else if (componentName == "unitPreview") {
				
				ItemCharSupporterInfo itemCharSupporterInfo = _charIconHandler.getCharCardInfoList (_selectedCardIndex);
				
				// The model is drawn only in 3D mode and only for character cards.
				if (_displayModel && itemCharSupporterInfo != null && itemCharSupporterInfo._isChar && _unitPreviewer != null) {
					
					_unitPreviewer.drawGUI (componentRect);

              
				}

				return true;


			}
			
			
		} else if (groupName == "buZhengHeadIcon") {
			
			// Texture 1 marks the selected slot and texture 0 the others. The fourth icon tests
			// against SUPPORTER_SLOT instead of a literal.
			if (componentName == "btnHeadIcon1") {
				
				if (_selectedCardIndex == 0) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [1]);
				} else {
					GUI.DrawTexture (componentRect, component._texture2DList [0]);
				}
				
				
				_charIconHandler.drawHeadIcon (component, 0);
				
				
				return true;
				
			} else if (componentName == "btnHeadIcon2") {
				
				if (_selectedCardIndex == 1) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [1]);
				} else {
					GUI.DrawTexture (componentRect, component._texture2DList [0]);
				}
				
				_charIconHandler.drawHeadIcon (component, 1);

				
				return true;
				
			} else if (componentName == "btnHeadIcon3") {
				
				if (_selectedCardIndex == 2) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [1]);
				} else {
					GUI.DrawTexture (componentRect, component._texture2DList [0]);
				}
				
				_charIconHandler.drawHeadIcon (component, 2);

				
				return true;
				
			} else if (componentName == "btnHeadIcon4") {
				
				if (_selectedCardIndex == GUICharIconHandler.SUPPORTER_SLOT) {
					
					GUI.DrawTexture (componentRect, component._texture2DList [1]);
				} else {
					GUI.DrawTexture (componentRect, component._texture2DList [0]);
				}
				
				_charIconHandler.drawHeadIcon (component, 3);

				
				return true;
				
			}
			
			
		} else if (groupName == "buZhengRadB") {

		    if (componentName == "eq") {

                
                // Shows the weapon icon when a slot with a weapon is selected; otherwise it stacks
                // two placeholder textures 20 pixels apart.
                if (getSelectedCharSupporter() != null && _equipItemTexture != null)
                {
                    GUI.DrawTexture(componentRect, _equipItemTexture);

                    return true;
                }

				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				componentRect.y += 20;
				
				GUI.DrawTexture (componentRect, component._texture2DList [1]);
				
				return true;
			
			} else if (componentName == "item1") {


				// Battle item branches 0..2 match. The quantity is drawn 60 pixels right of the
				// icon, and placeholders are used when no icon is drawn.
				if (_charIconHandler.drawBattleItemIcon (componentRect, 0)) {
					
					
					
					componentRect.x += 60;
					
					
					
					_itemQtyTextureFont.drawString (componentRect, _charIconHandler.getBattleItemQty (0).ToString (), 1, 1, TextAnchor.LowerLeft);
					
					
					
					return true;
				}

				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				componentRect.y += 20;
				
				GUI.DrawTexture (componentRect, component._texture2DList [1]);
				
				return true;
				
				
			} else if (componentName == "item2") {


				if (_charIconHandler.drawBattleItemIcon (componentRect, 1)) {
					
					
					
					componentRect.x += 60;
					
					
					
					_itemQtyTextureFont.drawString (componentRect, _charIconHandler.getBattleItemQty (1).ToString (), 1, 1, TextAnchor.LowerLeft);
					
					
					
					return true;
				}

				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				componentRect.y += 20;
				
				GUI.DrawTexture (componentRect, component._texture2DList [1]);
				
				return true;
				
				
			} else if (componentName == "item3") {


				if (_charIconHandler.drawBattleItemIcon (componentRect, 2)) {
					
					
					
					componentRect.x += 60;

					
					
					_itemQtyTextureFont.drawString (componentRect, _charIconHandler.getBattleItemQty (2).ToString (), 1, 1, TextAnchor.LowerLeft);
					
					
					
					return true;
				}

				
				GUI.DrawTexture (componentRect, component._texture2DList [0]);
				
				componentRect.y += 20;
				
				GUI.DrawTexture (componentRect, component._texture2DList [1]);
				
				return true;
				
				
			}
			
		}
		
		return false;
	}

	ItemCharSupporterInfo getSelectedCharSupporter ()
	{
		return _charIconHandler.getCharCardInfoList (_selectedCardIndex);
	}
	
	/// <summary>
	/// The weapon icon is refreshed before the model, and both follow the current
	/// _selectedCardIndex.
	/// </summary>
	void changeSelected ()
	{
		
		updateEquipButtonIcon (getSelectedCharSupporter ());

		updateModel ();

	}

	/// <summary>
	/// Cleared first so that a card without a weapon shows the placeholder. It then takes the first
	/// non-null WEAPON item from the character or supporter equipment.
	/// </summary>
	public void updateEquipButtonIcon (ItemCharSupporterInfo selectedInfo)
	{
		_equipItemTexture = null;

		_hasEquipIcon = false;

		if (selectedInfo != null) {
			
			if (selectedInfo._isChar) {
				
				foreach(InvItemData equippedItem in selectedInfo.CharAttrib.equipment)
				{
					
					if (equippedItem == null) {
						continue;
					}
					
					
					if (equippedItem.itemInfo.itemSubClass == InvItemSubClass.WEAPON) {
						
						_equipItemTexture = equippedItem.itemInfo.iconTexture;

						_hasEquipIcon = true;

						break;
					}
				}

			} else if (selectedInfo._isSupporter) {

				foreach(InvItemData equippedItem in selectedInfo.SupporterAttrib.equipment)
				{
					
					if (equippedItem == null) {
						continue;
					}
					
					
					if (equippedItem.itemInfo.itemSubClass == InvItemSubClass.WEAPON) {
						
						_equipItemTexture = equippedItem.itemInfo.iconTexture;

						_hasEquipIcon = true;

						break;
					}
				}
			}

		}
	}

	/// <summary>
	/// Flips between card and model. Turning the model off leaves the previewer's enabled state
	/// unchanged.
	/// </summary>
	void changeView ()
	{
		_displayModel = !_displayModel;

		updateModel ();
	}

	void updateModel ()
	{
		
		// btn3D is visible only for slot indices below SUPPORTER_SLOT.
		_btn3D._visible = _selectedCardIndex < GUICharIconHandler.SUPPORTER_SLOT;

		// In model mode, the previewer is enabled and fed the CharAttrib only for a character
		// card; any other slot disables it.
		if (_displayModel && _unitPreviewer != null) {
			
			
			ItemCharSupporterInfo itemCharSupporterInfo = _charIconHandler.getCharCardInfoList (_selectedCardIndex);
			
			if (itemCharSupporterInfo != null && itemCharSupporterInfo._isChar) {
				_unitPreviewer.enabled = true;
				
				_unitPreviewer.setPendingCharAttrib (itemCharSupporterInfo.CharAttrib, null);
			} else {
				_unitPreviewer.enabled = false;
			}
		}
		
	}

}
