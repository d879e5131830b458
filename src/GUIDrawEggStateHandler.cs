/*
 * Runs an egg-draw screen: it sets up three weighted prize pools, takes a coin or ticket payment,
 * picks a pool and then a prize per draw, and plays a glow animation that ends on the chosen egg
 * before showing the prize card. startDrawEgg fills the parallel _gotDrawInfoList and
 * _gotEggIndexList and sets _drawMode, and onDummyDrawComponent, called every GUI frame, moves
 * _drawMode through START_DRAW, POPUP_DRAW and END_DRAW back to DEFAULT using _startTime. A static
 * counter forces a golden pool after a random run of 25 to 29 non-golden pool picks. In offline
 * mode each prize is granted locally and the game is saved, and a web view keycode result
 * refreshes the draw buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIDrawEggStateHandler : GUIStateHandler, PopupHandler, IWebViewPluginListener
{
    /// <summary>
    /// Pool arrays are sized by MAX_POOL and indexed by casting PoolType, so it has to stay equal
    /// to PoolType.POOL_COUNT.
    /// </summary>
    private  const	int			MAX_POOL					= 3;
    /// <summary>
    /// Number of eggs on screen, and so the number of 7-int records in _eggRectArray.
    /// </summary>
    private 	const 	int 		MAX_EGG						= 12;

	/// <summary>
	/// Animation phase; button handlers act only in DEFAULT, so a draw in progress can't be
	/// restarted or paid for twice.
	/// </summary>
	private DrawMode			_drawMode;
	/// <summary>
	/// Draws still to reveal; the popup shows _gotDrawInfoList[_drawCount - 1] and END_DRAW counts
	/// it down.
	/// </summary>
	private int					_drawCount;
	/// <summary>
	/// Lerp target for the glow sweep: two full laps (24) plus the chosen egg, so index % MAX_EGG
	/// lands on that egg.
	/// </summary>
	private int					_loopingEggIndex;
	/// <summary>
	/// Time.realtimeSinceStartup when the current phase began; each phase times itself from it.
	/// </summary>
	private float				_startTime;
	
	/// <summary>
	/// One prize list per pool, indexed by PoolType.
	/// </summary>
	private List<DrawInfo>[]	_drawPoolList;
	/// <summary>
	/// Pool weights; randomPoolIndex picks a pool in proportion to these.
	/// </summary>
	private int[]				_drawPoolProbabilityArray;
	/// <summary>
	/// Flat records of 7 ints per egg: [0] texture index into the egg component, [1],[2] egg
	/// position, [3],[4] glow box position, [5],[6] glow box width and height.
	/// </summary>
	private int[]				_eggRectArray;
	
	/// <summary>
	/// Prizes from the last draw, in draw order; parallel to _gotEggIndexList.
	/// </summary>
	private List<DrawInfo>		_gotDrawInfoList;
	
	private List<int>			_gotEggIndexList;
	
	private GUIMain.GUIComponent _btnUseDrawEggTicket;
	private GUIMain.GUIComponent _btnEventGainTicket;
	private GUIMain.GUIComponent _btnDraw1;
	
	public enum DrawMode
	{
		DEFAULT,
		START_DRAW,
		POPUP_DRAW,
		END_DRAW,
	};
	
	public enum PoolType
	{
		GOLDEN						= 0,
		SILVER						= 1,
		COPPER						= 2,
		POOL_COUNT					= 3,
	};
	
	/// <summary>
	/// One prize entry with its weight inside its pool; the constructor also builds the display
	/// info used for icons and the card popup.
	/// </summary>
	public class DrawInfo
	{
		public string _type;
		public int _itemOrCharInfoId = 0;
		public int _qty = 0;
		public int _quality = 0;
		public int _probability;
		
		public ItemCharSupporterInfo _itemCharSupporterInfo;
		
		public DrawInfo(string type, int itemOrCharInfoId, int qty, int quality, int probability)
		{
			_type = type;
			_itemOrCharInfoId = itemOrCharInfoId;
			_qty = qty;
			_quality = quality;
			_probability = probability;
			// Only "item", "char" and "supporter" get display info; any other type leaves
			// _itemCharSupporterInfo null, which the icon grid skips and POPUP_DRAW treats as no
			// card to show.
			if(_type == "item")
			{
				// Reads Inventory resource tables, so DrawInfo objects can be built only once
				// those are loaded, as init does.
				InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(_itemOrCharInfoId);
				InvItemData itemData = InvItemData.createItemData(itemInfo, _qty, _quality);
				
				_itemCharSupporterInfo = new ItemCharSupporterInfo();
				_itemCharSupporterInfo.ItemData = itemData;
			}
			else if(_type == "char")
			{
				CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(_itemOrCharInfoId);
				CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, _quality);
				
				_itemCharSupporterInfo = new ItemCharSupporterInfo();
				_itemCharSupporterInfo.CharAttrib = charAttrib;
			}
			else if(_type == "supporter")
			{
				SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(itemOrCharInfoId);
				SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, _quality);
				
				_itemCharSupporterInfo = new ItemCharSupporterInfo();
				_itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
			}
		}
	}
	
	public override void init()
	{
		// The button lookups must come before updateDrawButton below, which writes their _visible
		// flags.
		GUIMain.GUIComponentGroup guiComponentGroup = GUIMain.Instance.getGUIComponentGroup("drawEgg");
		_btnUseDrawEggTicket = GUIMain.Instance.getGUIComponent(guiComponentGroup, "btnUseDrawEggTicket");
		_btnEventGainTicket = GUIMain.Instance.getGUIComponent(guiComponentGroup, "eventBtnGain");
		_btnDraw1 = GUIMain.Instance.getGUIComponent(guiComponentGroup, "btnDraw1");
		if(GameConfig.DISABLE_WEB_LINK)
		{
			_btnEventGainTicket._visible = false;
		}

		// currently remove from the event
		_btnEventGainTicket._visible = false;
		updateDrawButton();
		
		_drawPoolList = new List<DrawInfo>[MAX_POOL];
		
		for (int i = 0; i < MAX_POOL; i++)
		{
			_drawPoolList[i] = new List<DrawInfo>();
		}
		
		_gotDrawInfoList = new List<DrawInfo>();
		_gotEggIndexList = new List<int>();
		
		// Three source lines of four 7-int records each, giving 12 records in all to match
		// MAX_EGG.
		_eggRectArray = new int[]{
			0, 521,   25, 497,  113,  175,  132, 2, 701,  106, 689,  153, 107,  62, 1, 812,  167,  799,  213, 107,  62,   2, 844,  291,  830,  338, 107,  62,
			0, 781,  415, 757,  502,  175, 132, 2, 657,  516,  644,  563, 107,  62, 1, 546,  516,  534,  563, 107,  62, 2, 430,  516,  417,  563, 107,  62,
			0, 261,  415, 238,  502,  175, 132, 2, 266,  291,  251,  340, 107,  62, 1, 292,  167,  278,  215, 107,  62, 2, 400,  106,  386,  152, 107,  62,};
			
		
		// Weights total 1000, so a single pick is GOLDEN 1%, SILVER 20%, COPPER 79%.
		_drawPoolProbabilityArray = new int[MAX_POOL];
		
		_drawPoolProbabilityArray[(int)PoolType.GOLDEN] = 10;
		_drawPoolProbabilityArray[(int)PoolType.SILVER] = 200;
		_drawPoolProbabilityArray[(int)PoolType.COPPER] = 790;
		
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1002, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1005, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1023, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1026, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1029, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("char", 1041, 1,	3, 5));
		_drawPoolList[(int)PoolType.GOLDEN].Add(new DrawInfo("item", 4238, 1, 	3, 5));

		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4177, 1,	3, 25));
		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4179, 1,	3, 25));
		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4223, 1,	3, 25));
		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4229, 1,	3, 25));
		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4233, 1,	3, 25));
		_drawPoolList[(int)PoolType.SILVER].Add(new DrawInfo("item", 4234, 1,	3, 25));

		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4217, 1,	0, 20));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4218, 1,	0, 20));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4219, 1,	0, 20));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4222, 1, 	0, 20));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4035, 10, 0, 5));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4041, 10, 0, 5));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4046, 1, 	0, 5));
		_drawPoolList[(int)PoolType.COPPER].Add(new DrawInfo("item", 4076, 1, 	0, 5));
		
		// Seeds the static pity counter so the first forced golden pool comes after 25 to 29
		// non-golden picks.
		updateGotGoldenEggRandomCount();
	}
	
	public override string getName()
	{
		return "DrawEgg";
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Entering always starts idle, dropping any animation that was running when the state was
		// left.
		_drawMode = DrawMode.DEFAULT;
		
		updateDrawButton();
	}
	
	public override void leaveState()
	{
	
	}
	
	/// <summary>
	/// Returns true for btnBack, btnDraw1 and btnDraw10; the ticket and event buttons fall through
	/// and return false.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string btnName = component._name;
		
		if(groupName == "drawEgg")
		{
			if(btnName == "btnBack")
			{
				if(_drawMode == DrawMode.DEFAULT)
				{
					GUIMainStateHandler guiMainStateHandler = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(gameObject);
					GUIMainEventHandler.Instance.updateState(guiMainStateHandler);
				}
				return true;
			}
			else if(btnName == "btnDraw1")
			{
				if(_drawMode == DrawMode.DEFAULT)
				{
					startDrawEgg(1);
				}
				return true;
			}
			else if(btnName == "btnDraw10")
			{
				return true;
			}
			else if(btnName == "btnUseDrawEggTicket")
			{
				if(_drawMode == DrawMode.DEFAULT)
				{
					// Ticket draws go through the same startDrawEgg path, with payment taken from
					// the ticket item instead of gold coins.
					startDrawEgg(1, true);
				}
			}
			else if(btnName == "eventBtnGain")
			{
				if(_drawMode == DrawMode.DEFAULT)
				{
					Application.OpenURL("http://downloads.example:18000/");
				}
			}
		}
		
		return false;
	}
	
	#region implement via PopupHandler
	/// <summary>
	/// Accepts every popup button press without acting on it.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		return true;
	}
	#endregion
	
	/// <summary>
	/// Returns true for every component in the "drawEgg" group, so this method does the drawing for
	/// all of them.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compoName = component._name;
		
		Rect orgRect = component._rect;
		
		if(groupName == "drawEgg")
		{
			if(compoName == "bg")
			{
				// Leaving the group lifts its clipping and offset so the background can fill the
				// whole screen, and resetting the matrix makes Screen.width and Screen.height real
				// pixels; both are put back before returning.
				GUI.EndGroup(); // end group for indent control
				
				Matrix4x4 orgMatrix = GUI.matrix;
				GUI.matrix = Matrix4x4.identity;
				
				Rect bgRect = orgRect;
				
				bgRect.x = bgRect.y = 0;
				bgRect.width = Screen.width;
				bgRect.height = Screen.height;
				GUI.DrawTexture(bgRect, component._texture2DList[0]);
				
				GUI.matrix = orgMatrix;
				
				GUI.BeginGroup(componentGroup._groupRect); // begin group again for indent control
				return true;
			}
			else if(compoName == "glow" ||
					compoName == "btnDrawAnim")
			{
				// Pivot is the component's center in the group's parent space, since orgRect is
				// relative to the group.
				Vector2 pivot = new Vector2(componentGroup._groupRect.x + orgRect.x + orgRect.width / 2, componentGroup._groupRect.y + orgRect.y + orgRect.height / 2);
				
				float angle = Time.time * 180;
				
				Matrix4x4 orgMatrix = GUI.matrix;
    			// Translate to pivot, rotate, translate back: the texture spins in place at 90
    			// degrees per second (angle / 2).
    			GUI.matrix = GUI.matrix * Matrix4x4.TRS(pivot, Quaternion.Euler(0, 0, angle / 2), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one);
				
				GUI.DrawTexture(orgRect, component._texture2DList[0]);
				GUI.matrix = orgMatrix;
				
				return true;
			}
			else if(compoName == "icon")
			{
				// draw holders
				int count = _drawPoolList[(int)PoolType.GOLDEN].Count;
				// Two-column grid with a 90-pixel step: entry 3 is at column 1, row 1, so it is
				// shifted by +90 in both x and y.
				for(int i = 0 ; i < count ; i++)
				{
					Rect iconRect = orgRect;
					iconRect.x += (i % 2) * 90;
					iconRect.y += (i / 2) * 90;
					
					GUI.DrawTexture(iconRect, component._texture2DList[0]);
					
					ItemCharSupporterInfo itemCharSupporterInfo = _drawPoolList[(int)PoolType.GOLDEN][i]._itemCharSupporterInfo;
					if(itemCharSupporterInfo != null)
					{
						GUI.DrawTexture(iconRect, itemCharSupporterInfo.getDisplayIcon());
						
						// Only entries with display info can be clicked, and a click opens that
						// entry's card popup.
						if(GUIMain.Instance.drawDummyButton(iconRect))
						{
							GUIPopupCardStateHandler.Instance.display(itemCharSupporterInfo);
						}
					}
				}
				
				return true;
			}
			else if(compoName == "egg")
			{
				// draw the egg
				Texture2D tex = null;
				// Every egg is drawn at its table position shifted by (-220, -10), at the
				// texture's own size.
				for(int i = 0 ; i < MAX_EGG ; i++)
				{
					int startIndex = i * 7;
					tex = component._texture2DList[_eggRectArray[startIndex]];
					orgRect.x = _eggRectArray[startIndex + 1] - 220;
					orgRect.y = _eggRectArray[startIndex + 2] - 10;
					orgRect.width = tex.width;
					orgRect.height = tex.height;
					GUI.DrawTexture(orgRect, tex);
				}
				
				
				// draw glow boxes
				switch(_drawMode)
				{
				case DrawMode.START_DRAW:
					float elapseTime = Time.realtimeSinceStartup - _startTime;
					if(elapseTime < 2.5f)
					{
						// Lerp clamps its fraction, so the glow index climbs from 0 to
						// _loopingEggIndex over 2.5 s; for chosen egg 4 the target is 28, and at
						// 1.25 s Lerp gives 14, which is egg 2.
						int eggIndex = (int)Mathf.Lerp(0, _loopingEggIndex, elapseTime / 2.5f) % MAX_EGG;
						if(eggIndex <= MAX_EGG)
						{
							int startIndex = eggIndex * 7;
							
							tex = component._texture2DList[3];
							orgRect.x = _eggRectArray[startIndex + 3] - 220;
							orgRect.y = _eggRectArray[startIndex + 4] - 10;
							orgRect.width = _eggRectArray[startIndex + 5];
							orgRect.height = _eggRectArray[startIndex + 6];
							GUI.DrawTexture(orgRect, tex);
						}
					}
					else
					{
						// After 2.5 s the glow stays on the chosen egg and a 1.5 s pause starts
						// before the prize is shown.
						_drawMode = DrawMode.POPUP_DRAW;
						_startTime = Time.realtimeSinceStartup;
						GUIMainEventHandler.Instance.audio.PlayOneShot(GUIMainEventHandler.Instance._audioUpLevelRobot);
					}
					
					break;
				case DrawMode.POPUP_DRAW:
					// Same modulo as the sweep's end point, so the glow stays where the sweep
					// stopped.
					int popupEggIndex = _loopingEggIndex % MAX_EGG;
					int popupStartIndex = popupEggIndex * 7;
					
					tex = component._texture2DList[3];
					orgRect.x = _eggRectArray[popupStartIndex + 3] - 220;
					orgRect.y = _eggRectArray[popupStartIndex + 4] - 10;
					orgRect.width = _eggRectArray[popupStartIndex + 5];
					orgRect.height = _eggRectArray[popupStartIndex + 6];
					GUI.DrawTexture(orgRect, tex);
					
					float popupElapseTime = Time.realtimeSinceStartup - _startTime;
					if(popupElapseTime >= 1.5f)
					{
						// Shows the prize for the draw still being revealed; entries with no
						// display info skip the card and END_DRAW and go straight back to idle.
						if(_gotDrawInfoList[_drawCount - 1]._itemCharSupporterInfo != null)
						{
							GUIPopupCardStateHandler.Instance.display(_gotDrawInfoList[_drawCount - 1]._itemCharSupporterInfo);
							_drawMode = DrawMode.END_DRAW;
							_startTime = Time.realtimeSinceStartup;
						}
						else
						{
							_drawMode = DrawMode.DEFAULT;
							_startTime = Time.realtimeSinceStartup;
						}
					}
					break;
					
				case DrawMode.END_DRAW:
					if(!GUIMain.Instance._freezeGUI)
					// NOTE waiting for egg getting popup close
					{
						// Runs once the GUI is unfrozen; a positive count restarts the sweep for
						// the next prize.
						_drawCount--;
						if(_drawCount > 0)
						{
							_drawMode = DrawMode.START_DRAW;
							_startTime = Time.realtimeSinceStartup;
						}
						else
						{
							_drawMode = DrawMode.DEFAULT;
							_startTime = Time.realtimeSinceStartup;
						}
					}
					break;
				}
			}

			return true;
		}
		
		return false;
	}
	
	private const int	MULTI_DRAW_COUNT = 10;
	private const int	GOLDEN_EGG_COUNT_COST = 20;
	private const int	GOLDEN_EGG_MULTI_COUNT_COST = 200;
	
	/// <summary>
	/// Returns true only after taking payment. Tickets need at least count items, and gold is
	/// priced only for 1 draw (20) or MULTI_DRAW_COUNT draws (200); any other count returns false.
	/// </summary>
	private bool payDrawEgg(int count, bool useTicket = false)
	{
		if(useTicket)
		{
			if(Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId) < count)
			{
				return false;
			}
			else
			{
				Inventory.mainInstance.removeInvItemQty(Inventory.mainInstance.invItemInfoRes.getItemInfo(GameConfig.DrawEggTicketItemInfoId), count, false);
				updateDrawButton();
				return true;
			}
		}
		else
		{
			if(count == 1)
			{
				if(Inventory.mainInstance.goldcoin < GOLDEN_EGG_COUNT_COST)
				{
					// Not enough gold opens the gold purchase offer instead of drawing; the ticket
					// path has no such offer.
					GUIMain.Instance.callBuyGoldBox();
					return false;
				}
				else
				{
					Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, GOLDEN_EGG_COUNT_COST);
					return true;
				}
			}
			else if(count == MULTI_DRAW_COUNT)
			{
				if(Inventory.mainInstance.goldcoin < GOLDEN_EGG_MULTI_COUNT_COST)
				{
					GUIMain.Instance.callBuyGoldBox();
					return false;
				}
				else
				{
					Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, GOLDEN_EGG_MULTI_COUNT_COST);
					return true;
				}
			}
		}
		
		return false;
	}

	private int randomPoolIndex()
	{
		// generate base depend on total probability
		int totalProbability = 0;
		for(int i = 0 ; i < MAX_POOL ; i++)
		{
			totalProbability += _drawPoolProbabilityArray[i];
		}
		
		// Range gives 0 to total-1, and each pool takes a slice the size of its weight: 5 falls in
		// GOLDEN (5-10 < 0), and 150 falls in SILVER (150-10 = 140, then 140-200 < 0).
		int baseRnd = UnityEngine.Random.Range(0, totalProbability);
		
		// start from first pool
		for(int i = 0 ; i < MAX_POOL ; i++)
		{
			baseRnd -= _drawPoolProbabilityArray[i];
			if(baseRnd < 0)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Picks one entry from the given pool by its _probability weight; returns false, with null and
	/// -1 outputs, if the index is out of range.
	/// </summary>
	private bool randomDrawInfo(int poolIndex, out DrawInfo drawInfo, out int listIndex)
	{
		drawInfo = null;
		listIndex = -1;
		
		if(_drawPoolList.Length <= poolIndex || poolIndex < 0)
		{
			return false;
		}
		
		List<DrawInfo> drawInfoList = _drawPoolList[poolIndex];
		
		// generate base depend on total probability
		int totalProbability = 0;
		for(int i = 0 ; i < drawInfoList.Count ; i++)
		{
			totalProbability += drawInfoList[i]._probability;
		}
		
		// This uses the same subtract-until-below-0 walk as the pool pick, but over the entry weights.
		// For COPPER the weights sum to 100.
		int baseRnd = UnityEngine.Random.Range(0, totalProbability);
		
		// start from first entry
		for(int i = 0 ; i < drawInfoList.Count ; i++)
		{
			baseRnd -= drawInfoList[i]._probability;
			if(baseRnd < 0)
			{
				drawInfo = drawInfoList[i];
				listIndex = i;
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Static, so the count of non-golden picks left before a forced golden carries over between
	/// instances of this handler.
	/// </summary>
	private static int _gotGoldenEggRandomCount = 0;
	
	private void startDrawEgg(int count, bool useTicket = false)
	{
		// Payment comes first; if it fails nothing changes and no animation starts.
		if(!payDrawEgg(count, useTicket))
		{
			return;
		}
		
		_gotDrawInfoList.Clear();
		_gotEggIndexList.Clear();
		
		for(int i = 0; i < count; i++)
		{
			// random for choose pool
			int drawPoolIndex = randomPoolIndex();
			
			// golden egg random
			if(drawPoolIndex != (int)PoolType.GOLDEN)
			{
				// Counts down on each non-golden pick; at 0 the pick becomes GOLDEN. With the
				// counter at 25, the 25th non-golden pick in a row is turned golden.
				_gotGoldenEggRandomCount--;
				if(_gotGoldenEggRandomCount <= 0)
				{
					drawPoolIndex = (int)PoolType.GOLDEN;
					updateGotGoldenEggRandomCount();
				}
			}
			else
			{
				// A natural golden pick also resets the countdown.
				updateGotGoldenEggRandomCount();
			}
			
			// random for get prize
			DrawInfo drawInfo;
			int drawInfoListIndex;
			if(!randomDrawInfo(drawPoolIndex, out drawInfo, out drawInfoListIndex))
			{
				return;
			}
			
			// get prize
			getPrize(drawInfo);
			_gotDrawInfoList.Add(drawInfo);
			
			// determine glow egg box index
			switch(drawPoolIndex)
			{
			case (int)PoolType.GOLDEN:
				int[] goldenEggIndex = new int[]{0, 4, 8};
				_gotEggIndexList.Add(goldenEggIndex[UnityEngine.Random.Range(0, goldenEggIndex.Length)]);
				break;
			case (int)PoolType.SILVER:
				int[] silverEggIndex = new int[]{2, 6, 10};
				_gotEggIndexList.Add(silverEggIndex[UnityEngine.Random.Range(0, silverEggIndex.Length)]);
				break;
			case (int)PoolType.COPPER:
				int[] copperEggIndex = new int[]{1, 3, 5, 7, 9, 11};
				_gotEggIndexList.Add(copperEggIndex[UnityEngine.Random.Range(0, copperEggIndex.Length)]);
				break;
			default:
				Debug.LogError("dont support pool index");
				break;
			}
		}
		
		// The animation starts only if every draw produced both a prize and an egg index.
		if(_gotEggIndexList.Count > 0 && _gotDrawInfoList.Count == _gotEggIndexList.Count)
		{
			_drawMode = DrawMode.START_DRAW;
			
			_drawCount = count;
			// Built from the last draw's egg, the same entry the first popup reveals.
			_loopingEggIndex = (MAX_EGG * 2) + _gotEggIndexList[_drawCount - 1];

			_startTime = Time.realtimeSinceStartup;
			
			StartCoroutine(delayPlaySound());
		}
	}

	/// <summary>
	/// Plays the draw sound five times, at 0, 0.5, 1.0, 1.5 and 2.0 s, during the 2.5 s glow sweep.
	/// </summary>
	private IEnumerator delayPlaySound()
	{
		for(int loopTime = 5; loopTime > 0; loopTime--)
		{
			GUIMainEventHandler.Instance.audio.PlayOneShot(GUIMainEventHandler.Instance._audioDrawEgg);
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	
	/// <summary>
	/// Grants the prize and saves only in offline mode; in online mode this method does nothing.
	/// </summary>
	private void getPrize(DrawInfo drawInfo)
	{
		if(!GameConfig.OnlineMode)
		{
			if(drawInfo._type == "item")
			{
				OfflineManager.Instance.addItemCharSupporter(
					"item",
					drawInfo._itemOrCharInfoId,
					drawInfo._quality,
					drawInfo._qty);
			}
			else if(drawInfo._type == "char")
			{
				OfflineManager.Instance.addItemCharSupporter(
					"char",
					drawInfo._itemOrCharInfoId,
					drawInfo._quality,
					drawInfo._qty);
			}
			else if(drawInfo._type == "supporter")
			{
				OfflineManager.Instance.addItemCharSupporter(
					"supporter",
					drawInfo._itemOrCharInfoId,
					drawInfo._quality,
					drawInfo._qty);
			}
			else if(drawInfo._type == "cash")
			{
				Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.CASH, drawInfo._qty);
			}
			else if(drawInfo._type == "goldcoin")
			{
				Inventory.mainInstance.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, drawInfo._qty);
			}
			
			Inventory.mainInstance.saveGame();
		}
	}
	
	private void updateGotGoldenEggRandomCount()
	{
		// Integer Range excludes the upper bound, so the value is 25 to 29.
		_gotGoldenEggRandomCount = UnityEngine.Random.Range(25, 30);
	}

	public void OnWebViewComplete(Dictionary<string, string> param)
	{
		// Acts only on an offline "usekeycode" result that carries a "keycode" entry; any other
		// web view result is ignored.
		if(param != null
			&& param.ContainsKey("action")
			&& param["action"] == "usekeycode"
			&& param.ContainsKey("keycode")
			&& !GameConfig.OnlineMode)
		{
			OfflineManager.Instance.useKeycode(param["keycode"], useKeycodeProductResult);
		}
	}
	
	public void OnWebViewError(string param)
	{
		
	}
	
	public void OnWebViewCancel(string param)
	{
		
	}
	
	public void OnWebViewExit(string param)
	{
		
	}
	
	/// <summary>
	/// A successful keycode may have added tickets, so the ticket and draw buttons are refreshed.
	/// </summary>
	public void useKeycodeProductResult(bool result, string statusCode, GameKeycodeProductData keycodeProductData)
	{
		if(result)
		{
			updateDrawButton();
		}
	}
	
	private void updateDrawButton()
	{
		// Exactly one of the two buttons is visible: the ticket button when web links are allowed
		// and at least one ticket is held, otherwise the single gold-coin draw button.
		_btnUseDrawEggTicket._visible = !GameConfig.DISABLE_WEB_LINK
			&& Inventory.mainInstance.getItemQtyX(GameConfig.DrawEggTicketItemInfoId) > 0;
		_btnDraw1._visible = !_btnUseDrawEggTicket._visible;
	}
}
