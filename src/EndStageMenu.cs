/*
 * Draws the post-battle result screen with Unity's immediate-mode GUI in a fixed 960x640 layout,
 * which OnGUI scales and letterboxes to the real screen. A caller either calls init with the
 * battle outcome, or OnEnable falls back to the team in BattleMain. Both paths snapshot character
 * levels and copy the Inventory into inventoryState, and drawing reads that copy until
 * updateInventoryState runs again. Two ChestBoxState objects drive a free reward roulette and a
 * paid box roulette through start, timeup polling, set reward, stop and close calls. Modal dialogs
 * live in dialogStack; OnGUI dims the screen beneath them, and drawDialogs handles only the
 * topmost one, firing its callback when it returns a result.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("battle field/EndStageMenu")]
public class EndStageMenu : MonoBehaviour 
{
	/// <summary>
	/// Every Rect and Vector2 position in this class is in this 960x640 layout space; OnGUI maps it
	/// to the screen with one uniform scale.
	/// </summary>
	public const int		BASE_GUI_WIDTH = 960;
	public const int		BASE_GUI_HEIGHT = 640;

	/// <summary>
	/// Group ids for textResInstance.defLang[group][index] lookups; the index picks the string
	/// within the group.
	/// </summary>
	public const int		EXTRA_NAME_GROUP_ID = 15;
	public const int		POPUP_NAME_GROUP_ID = 16;
	/// <summary>
	/// Seconds over which the roulette fades in; the timeup checks report true once this much time
	/// has passed since the roulette started.
	/// </summary>
	public const float		ROULETTE_TIME = 3;
	/// <summary>
	/// Roulette frames per second: the shown item changes every 0.1 s, so 1.25 s after the start
	/// gives frame 12.
	/// </summary>
	public const float		ROULETTE_FLASH_FREQ = 10;

	/// <summary>
	/// Serializable so a texture and the rect it is drawn at can be set together in the inspector.
	/// </summary>
	[Serializable]
	public class TextureRect
	{
		public Texture2D texture;
		public Rect rect;
	}

	/// <summary>
	/// Snapshot drawn by OnGUI. updateInventoryState fills it with clones of the team data, so
	/// later changes to the live objects appear only after another call to that method.
	/// </summary>
	public class InventoryState
	{
		public string playerName;			// 用户名称
		public int fame;				// 名声容量
		public int rank;				// 名声等级
		public int kingLevel;			// 国王等级
		public int exp;				// 国王经验
		public int cash;				// 元宝
		public int goldcoin;			// 金钱
		public int battleEnergy;		// 战斗金币/体力
		public int versusEnergy;		// 风云榜耐力
		public IEnumerable<CharAttrib> charAttribArray;	// 人物结果表现
		public SupporterAttrib supporterAttrib;		// 内助结果表现
	}

	public InventoryState inventoryState;

    #region dialogTypes

	/// <summary>
	/// Types from 100 to 110 are drawn by drawDialog itself; any other type, such as
	/// DialogMenu.TYPE_OK, falls through to dialogMenu.drawGUI.
	/// </summary>
	public const int DIALOGTYPE_MIN = 100;
	public const int DIALOGTYPE_BASE_ROULETTE = 100;
	public const int DIALOGTYPE_PAID_ROULETTE = 101;
	public const int DIALOGTYPE_LOSE_ADVICE = 102;
	public const int DIALOGTYPE_CARD_VIEW = 103;
	public const int DIALOGTYPE_CONFIRM_PAID_BOX = 104;
	public const int DIALOGTYPE_MAX = 110;

	/// <summary>
	/// One entry of dialogStack. openDialog fills it and may reuse it; closeDialog sets
	/// dialogClosed only when it actually removes it, so a holder can poll whether its dialog has
	/// gone.
	/// </summary>
	public class DialogHandle
	{
		internal int dialogType;
		internal string contentText;
		internal OnButtonDelegate confirmCallback;
		internal OnButtonDelegate denyCallback;
		public bool dialogClosed;
	}

    /// <summary>
    /// Ordered bottom to top. Only the last entry is drawn and gets input; the entries below stay
    /// hidden until it is removed.
    /// </summary>
    public List<DialogHandle> dialogStack = new List<DialogHandle>();

    public DialogHandle TopDialog
	{
		get
		{
            return dialogStack.Count > 0 ? dialogStack[dialogStack.Count - 1] : null;
		}
	}

	public DialogHandle connectionDialog;

	#endregion // dialogTypes

#region Public Interface
	
	/// <summary>
	/// Forwards to baseBox, so baseBox must be assigned. If this is left null, startBaseRoulette
	/// fills it from the current stage info.
	/// </summary>
	public RewardItemRec[] BaseRouletteItemList
	{
        set { baseBox.rouletteItemList = value; }
        get { return baseBox.rouletteItemList; }
	}

	public RewardItemRec[] PaidBoxRouletteItemList
	{
        set { paidBox.rouletteItemList = value; }
        get { return paidBox.rouletteItemList; }
	}

	/// <summary>
	/// init resets this to false, so it has to be set after init for the paid box's open button to
	/// show.
	/// </summary>
	public bool ShowPaidBox
	{
        set { paidBox.showOpenButton = value; }
		get
		{
            return paidBox.showOpenButton;
		}
	}

	public delegate void OnButtonDelegate();

#endregion //Public Interface

	/// <summary>
	/// Two-section .NET format: the first section covers positive values and zero, the second
	/// negative ones, so 25 gives "+25", 0 gives "+0" and -5 gives "-5".
	/// </summary>
	public static string toAddNumFormat = "+#0;-#";

    public Texture2D fillBlackTex;
    public Texture2D bgTex;
    public Texture2D userNameBgTex;
    public GUIStyle nameStyle;
    public Texture2D expBarBgTex;
    public Texture2D expBarFgTex;
    public Texture2D levelBgTex;
    public TextureRect addCashTexBg;
    public TextureRect addCashTex;
    public TextureRect addExpTexBg;
    public TextureRect addExpTex;

    public GuiTextureFont fontSmallNum;
    public GuiTextureFont fontLevel;

    public GUIStyle backButtonStyle;
    public GUIStyle loseAdviceStyle;
    public GUIStyle toEquipButtonStyle;
    public GUIStyle toEnhanceButtonStyle;
    public GUIStyle toShopButtonStyle;


	#region baseRouletteField

	public Rect bgRect = new Rect(0, 0, 960, 640);
	public Rect userNameBgRect = new Rect(175, 4, 194, 46);
	public Rect userNameRect = new Rect(181, 10, 175, 28);
	public Rect expBarBgRect = new Rect(161, 72, 242, 23);
	public Rect expBarFgRect = new Rect(161, 72, 242, 23);
	public Rect expValueRect = new Rect(221, 69, 120, 25);
	public Rect levelBgRect = new Rect(0, 0, 182, 166);
	public Rect levelValueRect = new Rect(0, 15, 102, 43);
	public Rect expToAddRect = new Rect(200, 163, 120, 18);
	public Rect cashToAddRect = new Rect(200, 188, 120, 18);
	public Rect backButtonRect = new Rect(820, 25, 105, 53);
	
	public Rect loseAdviceBgRect = new Rect(280, 207, 400, 226);
	public Rect toEquipButtonRect = new Rect(40, 105, 93, 105);
	public Rect toEnhanceButtonRect = new Rect(153, 105, 93, 105);
	public Rect toShopButtonRect = new Rect(266, 105, 93, 105);
	
	public GUIStyle moneyStyle;

	public Rect cashIconRect = new Rect(604, 0, 24, 24);
	public Rect cashValueRect = new Rect(648, 0, 120, 28);
	public Rect goldCoinIconRect = new Rect(787, 0, 31, 22);
	public Rect goldCoinValueRect = new Rect(836, 0, 90, 28);

    public TextureRect cashExpBgTexBg;

	public Texture2D cashIconTex;
	public Texture2D goldCoinIconTex;
	public Texture2D itemReceivedTex;
	
	public Rect itemReceivedRect = new Rect(400, 140, 72, 70);
	
	public GUIStyle itemGroupBgFrame;
	public GUIStyle payItemButtonStyle;
	
	public Rect itemGroupBgRect = new Rect(480, 80, 446, 130);
	public Rect itemGroupLabel1Rect = new Rect(512, 88, 200, 37);
	public Rect itemGroupLabel2Rect = new Rect(512, 130, 260, 54);
	public Rect payItemButtonRect = new Rect(760, 90, 135, 118);
	
	public Texture2D itemGroupLabel1Tex;
	public Texture2D itemGroupLabel2Tex;

	#endregion // baseRouletteField

	public Rect paidBoxItemReceivedRect = new Rect(790, 112, 72, 70);
	
	public Rect paidBoxCostGroupRect = new Rect(578, 168, 108, 30);
	public Rect paidBoxCashIconRect = new Rect(0, 2, 24, 24);
	public Rect paidBoxCashValueRect = new Rect(31, 0, 80, 28);
	public Rect paidBoxGoldCoinIconRect = new Rect(0, 2, 31, 24);
	public Rect paidBoxGoldCoinValueRect = new Rect(39, 0, 80, 28);
	
	
	public GUIStyle confirmPaidBoxDialogInnerFrameStyle;
	public GUIStyle confirmPaidBoxSlideStyle;
	public GUIStyle confirmPaidBoxThumbStyle;

	public Rect confirmPaidBoxDialogRect = new Rect(80, 30, 800, 580);
	public Rect confirmPaidBoxDialogInnerFrameRect = new Rect(30, 30, 740, 460);
	public Rect confirmPaidBoxItemsRect = new Rect(55, 107, 378, 368);
	/// <summary>
	/// Distance between neighbouring cells of the paid-box item grid, in x and y.
	/// </summary>
	public Vector2 confirmPaidBoxItemsPitch = new Vector2(76, 74);
    public Vector2 confirmPaidBoxCardPos = new Vector2(447, 54);
	
	public Rect confirmPaidBoxYesButtonRect = new Rect(210, 500, 131, 60);
	public Rect confirmPaidBoxNoButtonRect = new Rect(459, 500, 131, 60);

    public Rect confirmPaidBoxSlideRect = new Rect(431, 107, 16, 368);

    public Texture2D selectItemFrame;
    public Rect selectItemFrameRect = new Rect(0, 0, 71, 70);
    /// <summary>
    /// Index into paidBox.rouletteItemList of the highlighted cell; -1 means none. openDialog and
    /// the Yes and No buttons reset it.
    /// </summary>
    public int confirmPaidBoxActiveIndex = -1;
	public Vector2 confirmPaidBoxItemsScroll;

	/// <summary>
	/// Preview shown to the right of the grid in the confirm dialog; set when a grid cell is
	/// clicked, cleared by Yes or No.
	/// </summary>
	RewardItemReceived confirmPaidBoxCardViewTarget;
	/// <summary>
	/// While true the preview shows the card's back face. openDialog sets it back to true each time
	/// the confirm dialog opens.
	/// </summary>
	bool confirmPaidBoxCardBack = true;
	
	
	public GUIStyle transparentStyle;

	public AudioClip rouletteStartSound;
	public AudioClip rouletteStopSound;
	
	
	public Vector2 charCardFirstPos = new Vector2(30, 225);
	public int charCardSpacingX = 10;
	public const int charCardMax = 3;
	public CardMenu cardMenu;	// 公用卡牌显示类

    public Texture2D vacantCardTex;
    public Texture2D charLevelupTex;
	public const float LEVEL_UP_FLASH_DURATION = 5;
	public const float LEVEL_UP_FLASH_FREQ = 8;
    public Color[] charLevelupColors = new Color[] { Color.red, Color.white };
    public Rect charLevelupRect = new Rect(62, 303, 208, 57);
    public AudioClip levelupSound;
	public BattleMain battleMain;

	/// <summary>
	/// Set by init. While true, OnEnable does not read the team from BattleMain and OnDisable keeps
	/// the character data.
	/// </summary>
	public bool isInited = false;

	public IEnumerable<CharAttrib> charAttribArray;
	/// <summary>
	/// Character levels taken before any rewards are applied, in the same order as charAttribArray
	/// yields its entries; drawCharCards compares against them by index.
	/// </summary>
	public int[] charAttribBeforeLevels;
	/// <summary>
	/// Per-card time the level-up flash began; 0 means not started yet, and drawCharCards fills it
	/// on the first repaint that sees a level-up.
	/// </summary>
	public float[] charLvUpStartTime;
	/// <summary>
	/// Yields the supporter once if one is set, otherwise nothing, so callers can loop over it like
	/// a team list.
	/// </summary>
	public IEnumerable<SupporterAttrib> enumTeamSupporter()
	{
		if (supporterAttrib != null)
			yield return supporterAttrib;
	}
	public SupporterAttrib supporterAttrib;
	public bool levelupSoundPlayed = false;
	
	
	public int fameToAdd = 0;
	public int expToAdd = 0;
	public int cashToAdd = 0;
	
    public DialogMenu dialogMenu;
    public GUIStyle rewardQtyStyle;
    public Texture2D cardQualityOffTex;
    public Texture2D cardQualityOnTex;
    public Texture2D expIconTex;

	public Rect rewardQtyRect = new Rect(5, 42, 65, 18);
	public Rect rewardCharIconRect = new Rect(2, 2, 62, 62);
	public Rect cardQualityRect = new Rect(0, 47, 27, 24);
	public int cardQualityPitchX = 11;

	public GUIStyle chestBoxDialogBgStyle;
	public GUIStyle chestBoxDialogBoxStyle;
	public GUIStyle chestBoxDialogStatusStyle;
	public GUIStyle chestBoxDialogNameStyle;
	public GUIStyle chestBoxDialogOkButtonStyle;

	public Rect chestBoxDialogRect = new Rect(237, 147, 495, 346);
	public Rect chestBoxDialogBoxRect = new Rect(20, 100, 455, 140);
	public Rect chestBoxDialogItemReceivedRect = new Rect(40, 120, 72, 70);
	public Rect chestBoxDialogStatusRect = new Rect(20, 30, 455, 50);
	public Rect chestBoxDialogCharIconRect = new Rect(42, 122, 62, 62);
	public Rect chestBoxDialogItemNameRect = new Rect(128, 124, 158, 28);
	public Rect chestBoxDialogQualityRect = new Rect(280, 126, 27, 24);
	public int chestBoxDialogQualityPitch = 27;
	public Rect chestBoxDialogQtyRect = new Rect(280, 124, 135, 28);
	public Rect chestBoxDialogRareRect = new Rect(415, 123, 48, 28);
	public Rect chestBoxDialogOkRect = new Rect(158, 256, 170, 78);

	public Vector2 cardFrontPos = new Vector2(192, 117);
	public Vector2 cardBackPos = new Vector2(480, 117);

	public bool isWinReport = true;
	public bool showBackButton = true;

	/// <summary>
	/// State of the two chest boxes. Their fields drive both the on-screen slots and the roulette
	/// dialogs, so both must be assigned before init or OnGUI.
	/// </summary>
	public ChestBoxState baseBox;
	public ChestBoxState paidBox;
	public OnButtonDelegate backButtonCallback;
	public OnButtonDelegate paidBoxButtonCallback;
	/// <summary>
	/// Card shown by the card-view dialog; startCardViewDialog fills it, onCardViewDialogOk clears
	/// it.
	/// </summary>
	public RewardItemReceived cardViewTarget;
	public DialogHandle cardViewDialog;

	public LanguageString textResInstance;

	
	void Start()
	{
		// Turns off the GUILayout pass, so OnGUI is not called for Layout events; everything here
		// uses absolute GUI rects.
		useGUILayout = false;
	}
	
	/// <summary>
	/// Sets up the screen for one result. Reward amounts are stored as given, level snapshots are
	/// taken from charAttribs, both boxes are reset to idle without a reward, and inventoryState is
	/// refreshed; any open dialogs are dropped.
	/// </summary>
	public void init(bool isWin, IEnumerable<CharAttrib> charAttribs, SupporterAttrib teamSupporter, int fame, int exp, int cash, bool backButtonOn, OnButtonDelegate funcBackButton)
	{
		isInited = true;

		isWinReport = isWin;
		fameToAdd = fame;
		expToAdd = exp;
		cashToAdd = cash;
		
		charAttribArray = charAttribs;
		// charAttribs is enumerated here and again in updateInventoryState, and the before-level
		// at index i must belong to the i-th card, so the sequence has to give the same order each
		// time.
		if (charAttribs != null)
		{
			List<int> beforeLevels = new List<int>();
			foreach (CharAttrib charAttrib in charAttribArray)
				beforeLevels.Add(charAttrib.level);
			charAttribBeforeLevels = beforeLevels.ToArray();
			charLvUpStartTime = new float[charAttribBeforeLevels.Length];
		}
		else
		{
			charAttribBeforeLevels = null;
		}
		supporterAttrib = teamSupporter;
		
		// Clears any roulette or reward left from a previous result; the item lists and costs are
		// kept.
		baseBox.rouletteOn = false;
		baseBox.hasRewardItem = false;
		
		showBackButton = backButtonOn;
		backButtonCallback = funcBackButton;
		
		paidBox.showOpenButton = false;
		paidBox.rouletteOn = false;
		paidBox.hasRewardItem = false;
		
		// Done before the rewards are applied, so the screen first shows the old totals and
		// levels; calling updateInventoryState again later reveals the new ones and triggers the
		// level-up flash.
		updateInventoryState();

        // Drops handles from a previous result so no stale dialog covers the new screen.
        dialogStack.Clear();
	}
	
	/// <summary>
	/// When init was not called, fills the team from the active BattleMain: each team unit's
	/// CharAttribCPN gives the live attributes, and their current levels become the before-levels.
	/// </summary>
	void OnEnable()
	{
		if (!isInited)
		{
			BattleMain battleMain = BattleMain.findInstance;
			if (battleMain != null)
			{
				CharAttrib[] teamCharAttribs = new CharAttrib[battleMain.TeamUnits.Count];
				charAttribBeforeLevels = new int[battleMain.TeamUnits.Count];
				
				int charAttribIndex = 0;
				foreach (Unit teamCharUnit in battleMain.TeamUnits)
				{
					// Each team unit is expected to carry a CharAttribCPN component; its
					// charAttrib is used directly, not copied.
					teamCharAttribs[charAttribIndex] = teamCharUnit.GetComponent<CharAttribCPN>().charAttrib;
					charAttribBeforeLevels[charAttribIndex] = teamCharAttribs[charAttribIndex].level;
					++charAttribIndex;
				}
				
				charAttribArray = teamCharAttribs;
				charLvUpStartTime = new float[charAttribBeforeLevels.Length];
				supporterAttrib = battleMain.TeamSupporter;
			}
			
			// Runs even when no BattleMain is found, so inventoryState exists before OnGUI reads
			// it.
			updateInventoryState();
		}

		if (textResInstance == null)
		{
			textResInstance = BattleMain.textResInstance;
		}
		
		// Forgets any left button state from before the component was disabled, since a release
		// that happened meanwhile was never seen.
		lastMouseDownButtonFlag = 0;
	}
	
	/// <summary>
	/// Data read from BattleMain in OnEnable is dropped so the next enable reads it again; data
	/// given through init is kept.
	/// </summary>
	void OnDisable()
	{
		if (!isInited)
		{
			charAttribArray = null;
			charAttribBeforeLevels = null;
			charLvUpStartTime = null;
		}
	}
	
	#region baseRouletteMethods
	[ContextMenu("startBaseRoulette")]
	public void startBaseRoulette()
	{
		startBaseRoulette(null);
	}
	
	/// <summary>
	/// Starts the free roulette. If no item list was set, the stage's first-clear list is used when
	/// the stage is not yet cleared, otherwise its replay list. It then opens or moves to the top
	/// the box's dialog, whose confirm callback is baseBox.onRouletteDialogOk, and records the
	/// start time and seed that all roulette frames are derived from.
	/// </summary>
	public void startBaseRoulette(OnButtonDelegate closeDialogCallback)
	{
		if (baseBox.rouletteItemList == null
			 && Inventory.mainInstance != null
			  && Inventory.mainInstance.battleStageInfo != null)
		{
			if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId))
			{
				baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
			}
			else
			{
				baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
			}
		}
		baseBox.rouletteOn = true;
        // Passing the old handle reuses it if it is still in dialogStack, so a repeated start does
        // not stack a second roulette dialog.
        baseBox.dialogHandle = openDialog(baseBox.dialogHandle, DIALOGTYPE_BASE_ROULETTE, null, new OnButtonDelegate(baseBox.onRouletteDialogOk), null);
        baseBox.closeDialogCallback = closeDialogCallback;
		baseBox.rouletteStartTime = Time.realtimeSinceStartup;
		// The current global seed becomes the base for every frame's reseed, so the same frame
		// number always shows the same item and quantity.
		baseBox.rouletteRandomSeed = UnityEngine.Random.seed;
		
		// The clip is assigned even when sound effects are off, so stopBaseRoulette's Stop call
		// always refers to this clip.
		audio.clip = rouletteStartSound;
		if (GameConfig.EnableSoundEffect)
		{
			audio.Play();
		}
	}
    
    /// <summary>
    /// Ends the spin: with rouletteOn false, the slot and the dialog switch to the hasRewardItem
    /// branch, so the reward should be set by then or the dialog shows no item.
    /// </summary>
    public void stopBaseRoulette()
	{
		baseBox.rouletteOn = false;
		audio.Stop();
		if (GameConfig.EnableSoundEffect)
		{
			audio.PlayOneShot(rouletteStopSound);
		}
	}
	
	/// <summary>
	/// True only while the roulette runs and at least ROULETTE_TIME seconds of real time have
	/// passed; the caller polls this to know when to stop.
	/// </summary>
	public bool isBaseRouletteTimeup()
	{
		return baseBox.rouletteOn && (Time.realtimeSinceStartup - baseBox.rouletteStartTime)
                >= ROULETTE_TIME;
	}
	
	/// <summary>
	/// Reuses baseBox.itemReceived if it exists and overwrites its source record and quantity, then
	/// marks the box as having a reward.
	/// </summary>
	public void setRewardItem(RewardItemRec rewardItem, int itemQty)
	{
		if (baseBox.itemReceived == null)
        {
            baseBox.itemReceived = new RewardItemReceived();
        }

        baseBox.itemReceived.sourceRec = rewardItem;
		baseBox.itemReceived.rewardItemQty = itemQty;
		baseBox.hasRewardItem = true;
	}
	
	public void setRewardItemReceived(RewardItemReceived rewardItem)
	{
		baseBox.itemReceived = rewardItem;
		baseBox.hasRewardItem = true;
	}
	
	/// <summary>
	/// Also forgets the handle, so the next startBaseRoulette opens a new dialog instead of reusing
	/// this one.
	/// </summary>
	public void closeBaseRouletteDialog()
	{
        closeDialog(baseBox.dialogHandle);
        baseBox.dialogHandle = null;
	}
	#endregion // baseRouletteMethods

	#region paidBoxMethods
	[ContextMenu("startPaidBoxRoulette")]
	public void startPaidBoxRoulette()
	{
		startPaidBoxRoulette(null);
	}
	
	/// <summary>
	/// Same sequence as startBaseRoulette, but the item list is always taken from the stage's
	/// paid-box list when unset.
	/// </summary>
	public void startPaidBoxRoulette(OnButtonDelegate closeDialogCallback)
	{
		if (paidBox.rouletteItemList == null
			 && Inventory.mainInstance != null
			  && Inventory.mainInstance.battleStageInfo != null)
		{
			paidBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.paidBoxRandomItems;
		}
		paidBox.rouletteOn = true;
        paidBox.dialogHandle = openDialog(paidBox.dialogHandle, DIALOGTYPE_PAID_ROULETTE, null, new OnButtonDelegate(paidBox.onRouletteDialogOk), null);
        paidBox.closeDialogCallback = closeDialogCallback;
		paidBox.rouletteStartTime = Time.realtimeSinceStartup;
		paidBox.rouletteRandomSeed = UnityEngine.Random.seed;
		
		audio.clip = rouletteStartSound;
		if (GameConfig.EnableSoundEffect)
		{
			audio.Play();
		}
	}
    
    public void stopPaidBoxRoulette()
	{
		paidBox.rouletteOn = false;
		audio.Stop();
		if (GameConfig.EnableSoundEffect)
		{
			audio.PlayOneShot(rouletteStopSound);
		}
	}
	
	public bool isPaidBoxRouletteTimeup()
	{
		return paidBox.rouletteOn && (Time.realtimeSinceStartup - paidBox.rouletteStartTime) 
            >= ROULETTE_TIME;
	}
	
	public void setPaidBoxRewardItemReceived(RewardItemReceived rewardItem)
	{
		paidBox.itemReceived = rewardItem;
		paidBox.hasRewardItem = true;
	}
	
	/// <summary>
	/// A cost of 0 hides that currency in the price row and skips its balance check when the box is
	/// bought.
	/// </summary>
	public void setPaidBoxCost(int paidBoxCash, int paidBoxGoldCoin)
	{
		paidBox.costCash = paidBoxCash;
		paidBox.costGoldCoin = paidBoxGoldCoin;
	}
	
	public void closePaidRouletteDialog()
	{
        closeDialog(paidBox.dialogHandle);
        paidBox.dialogHandle = null;
	}
	#endregion // paidBoxMethods

	/// <summary>
	/// Runs for every GUI event. It sets up the scaled matrix, draws the result screen dimmed when
	/// a dialog is open, then draws the dialogs at full colour; the mouse-drag helpers bracket the
	/// whole pass so they see the event type before any control uses it.
	/// </summary>
	void OnGUI()
	{		
		beginFixMouseDrag();
		
		Matrix4x4 saveMatrix = GUI.matrix;
		Vector3 guiScaleVector = Vector3.one;
		Vector3 translateVector = Vector3.zero;
		
		// Compares aspect ratios without division. A screen taller than 3:2 is scaled by width
		// with black bars above and below: at 1024x768 the scale is about 1.067, the layout is
		// about 683 px high and each bar about 43 px. Otherwise it is scaled by height with side
		// bars: at 1136x640 the scale is 1 and each bar is 88 px wide.
		if (Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT)
        {
            guiScaleVector.x = guiScaleVector.y = (float)Screen.width / BASE_GUI_WIDTH;
            translateVector.y = (Screen.height - BASE_GUI_HEIGHT * guiScaleVector.y) / 2;
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Mathf.CeilToInt(translateVector.y)), fillBlackTex);
            GUI.DrawTexture(new Rect(0, Screen.height - translateVector.y, Screen.width, translateVector.y), fillBlackTex);
        }
        else
        {
            guiScaleVector.x = guiScaleVector.y = (float)Screen.height / BASE_GUI_HEIGHT;
            translateVector.x = (Screen.width - BASE_GUI_WIDTH * guiScaleVector.x) / 2;
            GUI.DrawTexture(new Rect(0, 0, Mathf.CeilToInt(translateVector.x), Screen.height), fillBlackTex);
            GUI.DrawTexture(new Rect(Screen.width - translateVector.x, 0, translateVector.x, Screen.height), fillBlackTex);
        }
		
		// From here on, all rects are in layout units; the matrix offsets them by the bar size and
		// scales them by the factor above.
		GUI.matrix = Matrix4x4.TRS(
			translateVector, Quaternion.identity, guiScaleVector);
		
		Color prevColor = GUI.color;
		// Multiplying by gray darkens everything drawn below the dialogs; prevColor is restored
		// before drawDialogs, so dialogs are drawn undimmed.
		if (isDialogOpen())
		{
			GUI.color = prevColor * Color.gray;
		}

		// Base colour the roulette fade and the level-up flash multiply into and then restore.
		Color unmodulatedColor = GUI.color;
		
		GUI.DrawTexture(bgRect, bgTex);

        drawInventoryMain(inventoryState);

		GUI.DrawTexture(addCashTexBg.rect, addCashTexBg.texture);
        GUI.DrawTexture(addCashTex.rect, addCashTex.texture);
		GUI.DrawTexture(addExpTexBg.rect, addExpTexBg.texture);
		GUI.DrawTexture(addExpTex.rect, addExpTex.texture);
		// Numbers are right-aligned in their rects and signed through toAddNumFormat.
		fontSmallNum.drawString(expToAddRect, expToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);
		fontSmallNum.drawString(cashToAddRect, cashToAdd.ToString(toAddNumFormat), 1, 1, TextAnchor.MiddleRight);

		drawCharCards();

		// The free box's on-screen slot is drawn only while the box is enabled and its dialogOn
		// flag is clear.
		if (baseBox.enabled && !baseBox.dialogOn)
		{
            GUI.DrawTexture(itemReceivedRect, itemReceivedTex);
			if (baseBox.rouletteOn
				 && baseBox.rouletteItemList.Length > 0)
			{
				// The global random state is saved and restored around the preview, so reseeding
				// for display does not change what other code draws from Random.
				int prevRandomSeed = UnityEngine.Random.seed;
				
				// flash counts tenths of a second since the start: 0.35 s gives 3, and with 5
				// items the slot shows item 3 % 5 = 3.
				int flash = Mathf.FloorToInt((Time.realtimeSinceStartup - baseBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
				// Reseeding with seed + frame makes qtyRandom return the same quantity for every
				// GUI event within one 0.1 s frame, so the number does not flicker between
				// repaints.
				UnityEngine.Random.seed = baseBox.rouletteRandomSeed + flash;
				
				// Two draws advance the reseeded generator before qtyRandom reads from it.
				UnityEngine.Random.Range(0, 10);
				UnityEngine.Random.Range(0, 10);
				
				// Brightness rises linearly from 0 to 1 over ROULETTE_TIME and then stays at 1;
				// 1.5 s in gives 0.5.
				float alpha = Mathf.Clamp(((Time.realtimeSinceStartup - baseBox.rouletteStartTime) / ROULETTE_TIME), 0, 1);
				GUI.color = unmodulatedColor * new Color(alpha, alpha, alpha, 1);
				drawRewardItem(
					itemReceivedRect,
					baseBox.rouletteItemList[flash % baseBox.rouletteItemList.Length],
					baseBox.rouletteItemList[flash % baseBox.rouletteItemList.Length].qtyRandom());
				GUI.color = unmodulatedColor;
				
				UnityEngine.Random.seed = prevRandomSeed;
			}
			else if (baseBox.hasRewardItem)
			{
				drawRewardItem(itemReceivedRect, baseBox.rewardItem, baseBox.rewardItemQty);
				
				// The transparent button over the slot opens the card view; it reacts only while
				// no dialog is open.
				if (!isDialogOpen() && GUI.Button(itemReceivedRect, string.Empty, transparentStyle))
				{
					startCardViewDialog(baseBox.itemReceived);
				}
			}
		}

		if (paidBox.enabled)
		{
			// Shows the offer panel while the open button is enabled and there is at least one
			// item to win.
			if (paidBox.showOpenButton
				 && paidBox.rouletteItemList.Length > 0)
			{
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);
				
				// Each shown currency occupies one group of the cost rect's width and moves the
				// next one right: with the default width of 108, cash sits at x 578 and gold coins
				// at 686; gold coins alone take the first place.
				Rect costRect = paidBoxCostGroupRect;
				if (paidBox.costCash > 0)
				{
					GUI.BeginGroup(costRect);
					GUI.DrawTexture(paidBoxCashIconRect, cashIconTex);
					GUI.Box(paidBoxCashValueRect, paidBox.costCash.ToString(), moneyStyle);
					costRect.x += costRect.width;
					GUI.EndGroup();
				}
				if (paidBox.costGoldCoin > 0)
				{
					GUI.BeginGroup(costRect);
					GUI.DrawTexture(paidBoxGoldCoinIconRect, goldCoinIconTex);
					GUI.Box(paidBoxGoldCoinValueRect, paidBox.costGoldCoin.ToString(), moneyStyle);
					costRect.x += costRect.width;
					GUI.EndGroup();
				}

				// The button is drawn and processed first; the click is acted on only when no
				// dialog is open.
				if (GUI.Button(payItemButtonRect, string.Empty, payItemButtonStyle) && !isDialogOpen())
				{
					// With no inventory or a full bag, an OK message from the popup group is
					// shown; with too little of either priced currency, another OK message;
					// otherwise the confirm dialog opens with paidBoxButtonCallback as its Yes
					// action.
					if (Inventory.mainInstance == null
						 || Inventory.mainInstance.isInvBagSizeFull())
					{
                        openDialog(null, DialogMenu.TYPE_OK, textResInstance.defLang[POPUP_NAME_GROUP_ID][64], null, null);
					}
					else if ((paidBox.costCash > 0 && Inventory.mainInstance.cash < paidBox.costCash)
				         || (paidBox.costGoldCoin > 0 && Inventory.mainInstance.goldcoin < paidBox.costGoldCoin))
					{
                        openDialog(null, DialogMenu.TYPE_OK, textResInstance.defLang[EXTRA_NAME_GROUP_ID][8], null, null);
					}
					else
					{
                        openDialog(null, DIALOGTYPE_CONFIRM_PAID_BOX, textResInstance.defLang[EXTRA_NAME_GROUP_ID][7], paidBoxButtonCallback, null);
					}
				}
				// While a dialog is open, the button is drawn again in its plain state on repaint,
				// over the version GUI.Button drew.
				if (isDialogOpen() && Event.current.type == EventType.Repaint)
                {
                    payItemButtonStyle.Draw(payItemButtonRect, string.Empty, false, false, false, false); 
                }
			}
			else if (paidBox.rouletteOn)
			{
				// During the paid spin, the panel stays and the buy button is drawn in its pressed
				// look without taking input.
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);
				
				if (Event.current.type == EventType.Repaint)
                {
                    payItemButtonStyle.Draw(payItemButtonRect, string.Empty, true, true, false, false); 
                }
				if (!paidBox.dialogOn)
				{
                    GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
					int prevRandomSeed = UnityEngine.Random.seed;
					
					int flash = Mathf.FloorToInt((Time.realtimeSinceStartup - paidBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
					UnityEngine.Random.seed = paidBox.rouletteRandomSeed + flash;
					
					UnityEngine.Random.Range(0, 10);
					UnityEngine.Random.Range(0, 10);
					
					float alpha = Mathf.Clamp(((Time.realtimeSinceStartup - paidBox.rouletteStartTime) / ROULETTE_TIME), 0, 1);
					GUI.color = unmodulatedColor * new Color(alpha, alpha, alpha, 1);
					drawRewardItem(
						paidBoxItemReceivedRect,
						paidBox.rouletteItemList[flash % paidBox.rouletteItemList.Length],
						paidBox.rouletteItemList[flash % paidBox.rouletteItemList.Length].qtyRandom());
					GUI.color = unmodulatedColor;
					
					UnityEngine.Random.seed = prevRandomSeed;
				}
			}
			else if (paidBox.hasRewardItem)
			{
				// After the paid spin, the won item replaces the spin in the slot, and clicking it
				// opens the card view like the free box's slot.
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);
				
				if (Event.current.type == EventType.Repaint)
				{
                    payItemButtonStyle.Draw(payItemButtonRect, string.Empty, true, true, false, false);
                }
				if (!paidBox.dialogOn)
				{
                    GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
					drawRewardItem(paidBoxItemReceivedRect, paidBox.rewardItem, paidBox.rewardItemQty);
					
					
					if (!isDialogOpen() && GUI.Button(paidBoxItemReceivedRect, string.Empty, transparentStyle))
					{
						startCardViewDialog(paidBox.itemReceived);
					}
				}
			}
		}
		
		// While a dialog is open, the back button is only painted, so it stays visible but cannot
		// be pressed.
		if (showBackButton)
		{
			if (!isDialogOpen())
			{
                if (GUI.Button(backButtonRect, string.Empty, backButtonStyle))
				{
					if (backButtonCallback != null)
                    {
						backButtonCallback();
                    }
				}
			}
			else if (Event.current.type == EventType.Repaint)
            {
                backButtonStyle.Draw(backButtonRect, false, false, false, false);
            }
		}

        // Restores the undimmed colour before the dialogs; the scaling matrix stays in place for
        // them.
        GUI.color = prevColor;

        if (isDialogOpen())
        {
            drawDialogs();
        }
		
		// Restores the caller's matrix so GUI drawn by other components after this one is not
		// scaled.
		GUI.matrix = saveMatrix;
		
		endFixMouseDrag();
	}

	/// <summary>
	/// Event type captured before any control runs, because a control that handles the event
	/// changes Event.current.type to Used, and endFixMouseDrag still needs the original type.
	/// </summary>
	EventType beginEventType;
	/// <summary>
	/// Bit 0 is set while the left button is held, as seen by this component's own events.
	/// </summary>
	public int lastMouseDownButtonFlag = 0;
	Vector2 lastMouseDownScreenPos;
	public Vector2 startMouseDownScreenPos;

	/// <summary>
	/// For a left-button drag whose delta arrives as zero while the button is held, replaces the
	/// delta with the movement since the last recorded position, converted back into GUI space.
	/// </summary>
	public void beginFixMouseDrag()
	{
		beginEventType = Event.current.type;
		if (Event.current.type == EventType.MouseDrag )
		{
			if (Event.current.delta.x == 0 && Event.current.delta.y == 0
				 && Event.current.button == 0 && lastMouseDownButtonFlag != 0)
			{
				{
					Event.current.delta = Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
				}
			}
		}
	}
	/// <summary>
	/// After the pass, records where the left button is now in screen space. The first press also
	/// becomes startMouseDownScreenPos, which the confirm dialog uses to decide whether a drag
	/// began inside its list; a left release clears the held bit.
	/// </summary>
	public void endFixMouseDrag()
	{
		if (beginEventType == EventType.MouseDown || beginEventType == EventType.MouseDrag)
		{
			if (Event.current.button == 0)
			{
				lastMouseDownScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);

				// Only the first event of a press sets the start point; later drags leave it
				// unchanged.
				if ((lastMouseDownButtonFlag & (1 << 0)) == 0)
				{
					startMouseDownScreenPos = lastMouseDownScreenPos;
				}

				lastMouseDownButtonFlag |= 1 << 0;
			}
		}
		else if (beginEventType == EventType.MouseUp)
		{
			if (Event.current.button == 0)
			{
				lastMouseDownButtonFlag &= ~(1 << 0);
			}
		}
	}
	
	/// <summary>
	/// get the mouse drag amount between from start to end of current Event
	/// Event.current.delta is a little unreliable, risky to use!!!
	/// </summary>
	/// <returns>The fix mouse drag.</returns>
	public Vector2 getFixMouseDrag()
	{
		// Gives the same correction as beginFixMouseDrag without changing the event, and otherwise
		// returns the event's own delta.
		if (beginEventType == EventType.MouseDrag && lastMouseDownButtonFlag != 0)
		{
			if (Event.current.delta.x == 0 && Event.current.delta.y == 0)
			{
				{
					return Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
				}
			}
		}
		return Event.current.delta;
	}

	/// <summary>
	/// Copies the current totals from Inventory.mainInstance and clones the team, so the screen
	/// keeps these values until the next call. Without an Inventory, the previous snapshot stays,
	/// or an empty one on the first call.
	/// </summary>
	[ContextMenu("updateInventoryState")]
	public void updateInventoryState()
	{
		if (inventoryState == null)
        {
            inventoryState = new InventoryState();
        }

		if (Inventory.mainInstance != null)
		{
            inventoryState.playerName = Inventory.mainInstance.playerName;
            inventoryState.fame = Inventory.mainInstance.fame;
            inventoryState.rank = Inventory.mainInstance.rank;
            inventoryState.kingLevel = Inventory.mainInstance.kingLevel;
            inventoryState.exp = Inventory.mainInstance.exp;
            inventoryState.cash = Inventory.mainInstance.cash;
            inventoryState.goldcoin = Inventory.mainInstance.goldcoin;
            inventoryState.battleEnergy = Inventory.mainInstance.battleEnergy;
            inventoryState.versusEnergy = Inventory.mainInstance.versusEnergy;
			// Clones are stored, so drawCharCards sees a level change only after this method runs
			// again.
			if (charAttribArray != null)
			{
				List<CharAttrib> charAttribs = new List<CharAttrib>();
				foreach (CharAttrib charAttrib in charAttribArray)
					charAttribs.Add(charAttrib.Clone());
                inventoryState.charAttribArray = charAttribs;
			}
			else
			{
                inventoryState.charAttribArray = null;
			}
            
			if (supporterAttrib != null)
			{
                inventoryState.supporterAttrib = supporterAttrib.Clone();
			}
			else
			{
                inventoryState.supporterAttrib = null;
			}
		}
		
	}

	/// <summary>
	/// Draws the player header: name, exp bar with percentage, level badge and the cash and gold
	/// coin totals.
	/// </summary>
	public void drawInventoryMain(InventoryState inventory)
	{
		GUI.DrawTexture(userNameBgRect, userNameBgTex);
		GUI.Label(userNameRect, inventory.playerName, nameStyle);

		GUI.DrawTexture(expBarBgRect, expBarBgTex);
		// The bar and its percentage are skipped when the level is past the end of the exp table.
		if (inventory.kingLevel < CharAttrib.expTable.Length)
		{
			float expRatio = GuiProgressBar.safeDiv(inventory.exp, CharAttrib.expTable[inventory.kingLevel]);
			// The group clips a full-width texture instead of squashing it: with width 242 and a
			// ratio of 0.25, 60.5 px of the bar show and the label reads "25%".
			GUI.BeginGroup(new Rect(expBarFgRect.x, expBarFgRect.y, expBarFgRect.width * expRatio, expBarFgRect.height));
			GUI.DrawTexture(new Rect(0, 0, expBarFgRect.width, expBarFgRect.height), expBarFgTex);
			GUI.EndGroup();
			// The percentage is floored, so 0.999 shows as 99%.
			fontSmallNum.drawString(expValueRect, Mathf.FloorToInt(expRatio * 100).ToString() + "%", 1, 1, TextAnchor.MiddleCenter);
		}
		
		GUI.DrawTexture(levelBgRect, levelBgTex);
		fontLevel.drawString(levelValueRect, inventory.kingLevel.ToString(), 1, 1, TextAnchor.MiddleCenter);
		
		GUI.DrawTexture(cashExpBgTexBg.rect, cashExpBgTexBg.texture);
		
		GUI.DrawTexture(cashIconRect, cashIconTex);
		GUI.Box(cashValueRect, inventory.cash.ToString(), moneyStyle);
		GUI.DrawTexture(goldCoinIconRect, goldCoinIconTex);
		GUI.Box(goldCoinValueRect, inventory.goldcoin.ToString(), moneyStyle);
	}

	/// <summary>
	/// On repaint only, draws up to charCardMax team cards from left to right, each card width plus
	/// charCardSpacingX apart, flashes a level-up badge on cards whose level grew past the
	/// snapshot, and fills unused places with the vacant card texture.
	/// </summary>
	public void drawCharCards()
	{
		Color unmodulatedColor = GUI.color;
		Vector2 curPos = charCardFirstPos;
		
		if (inventoryState.charAttribArray != null
			 && Event.current.type == EventType.Repaint)
		{
			int charAttribIndex = 0;
            foreach (CharAttrib charAttrib in inventoryState.charAttribArray)
			{
				// Cards beyond charCardMax are not drawn.
				if (charAttribIndex >= charCardMax)
                {
                    break;
                }

                cardMenu.drawCharCard(curPos, charAttrib, true);

				// Index i of the cloned list is matched to the i-th before-level, which is why
				// both lists must be built in the same order.
				if (charAttrib.level > charAttribBeforeLevels[charAttribIndex])
				{
					if (charLvUpStartTime[charAttribIndex] == 0)
					{
						charLvUpStartTime[charAttribIndex] = Time.realtimeSinceStartup;
					}

					float charFlashTime = (Time.realtimeSinceStartup - charLvUpStartTime[charAttribIndex]);
					if (charFlashTime <= LEVEL_UP_FLASH_DURATION)
					{
						// During the first LEVEL_UP_FLASH_DURATION seconds the tint cycles through
						// charLevelupColors at 8 steps a second; with the two default colours it
						// switches between red and white every 0.125 s.
						GUI.color = unmodulatedColor * charLevelupColors[
							(int)(Time.realtimeSinceStartup * LEVEL_UP_FLASH_FREQ) % charLevelupColors.Length];
					}
					else
					{
						// After the flash period, the badge stays tinted with the first colour.
						GUI.color = unmodulatedColor * charLevelupColors[0];
					}
					
					GUI.DrawTexture(new Rect(curPos.x + charLevelupRect.x, curPos.y + charLevelupRect.y, charLevelupRect.width, charLevelupRect.height), charLevelupTex);
					
					GUI.color = unmodulatedColor;
						
					// The level-up sound is played at most once, however many cards level up or
					// repaints happen.
					if (!levelupSoundPlayed)
					{
						if (GameConfig.EnableSoundEffect)
						{
							audio.PlayOneShot(levelupSound);
						}
							
						levelupSoundPlayed = true;
					}
				}

				++charAttribIndex;
				curPos.x += cardMenu.cardSize.x + charCardSpacingX;
			}
			
			while(charAttribIndex < charCardMax)
			{
				GUI.DrawTexture(new Rect(curPos.x, curPos.y, cardMenu.cardSize.x, cardMenu.cardSize.y), vacantCardTex);
				++charAttribIndex;
				curPos.x += cardMenu.cardSize.x + charCardSpacingX;
			}
		}
	}

    /// <summary>
    /// Draws one reward inside baseRect, with all inner rects relative to it. Resource rewards show
    /// an icon, when there is one, and the amount. Slot items show maxQuality + 1 quality marks,
    /// quantity items show the amount, and other items and characters show qty + 1 marks spaced
    /// cardQualityPitchX apart.
    /// </summary>
    public virtual void drawRewardItem(Rect baseRect, RewardItemRec randomItem, int qty)
    {
        GUI.BeginGroup(baseRect);
        if (randomItem.resourceType != Inventory.QuantityResourceEnum.NONE)
        {
            switch (randomItem.resourceType)
            {
                case Inventory.QuantityResourceEnum.CASH:
                    GUI.Box(rewardCharIconRect, cashIconTex, rewardQtyStyle);
                    break;
                case Inventory.QuantityResourceEnum.GOLDCOIN:
                    GUI.Box(rewardCharIconRect, goldCoinIconTex, rewardQtyStyle);
                    break;
                case Inventory.QuantityResourceEnum.FAME:
                    break;
                case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
                    break;
                case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
                    break;
                case Inventory.QuantityResourceEnum.EXP:
                    GUI.Box(rewardCharIconRect, expIconTex, rewardQtyStyle);
                    break;
            }
            // The amount is shown for every resource type, including those without an icon.
            fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
        }
        else if (randomItem.itemInfo != null)
        {
            GUI.DrawTexture(rewardCharIconRect, randomItem.itemInfo.iconTexture);
            if (randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                Rect cardQualityIconRect = cardQualityRect;
                for (int i = 0; i <= randomItem.itemInfo.maxQuality; ++i)
                {
                    GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                    cardQualityIconRect.x += cardQualityPitchX;
                }
            }
            else if (InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass))
            {
                // For a quantity item, qty is the count; in the branches below it is instead used
                // as the quality level.
                fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
            }
            else
            {
                Rect cardQualityIconRect = cardQualityRect;
                // The loop is inclusive, so qty 2 draws 3 marks at x 0, 11 and 22 with the default
                // pitch.
                for (int i = 0; i <= qty; ++i)
                {
                    GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                    cardQualityIconRect.x += cardQualityPitchX;
                }
            }
        }
        else if (randomItem.charBaseInfo != null)
        {
            GUI.DrawTexture(rewardCharIconRect, randomItem.charBaseInfo.headIcon);
            Rect cardQualityIconRect = cardQualityRect;
            for (int i = 0; i <= qty; ++i)
            {
                GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                cardQualityIconRect.x += cardQualityPitchX;
            }
        }
        GUI.EndGroup();
    }

    /// <summary>
    /// Draws the roulette dialog for a box and returns true only when its OK button is pressed
    /// after a reward is known; drawDialog turns that into RESULT_OK, which closes the dialog and
    /// calls the box's onRouletteDialogOk.
    /// </summary>
    public bool drawChestBoxDialog(ChestBoxState boxState)
	{
		bool okValue = false;

		GUI.Box(chestBoxDialogRect, string.Empty, chestBoxDialogBgStyle);
		GUI.BeginGroup(chestBoxDialogRect);

		GUI.Box(chestBoxDialogBoxRect, string.Empty, chestBoxDialogBoxStyle);
		GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);

		GUI.DrawTexture(chestBoxDialogItemReceivedRect, itemReceivedTex);
		// Same reseeding and fade timing as the on-screen slot, but without the fade and with a
		// different index rule.
		if (boxState.rouletteOn
			 && boxState.rouletteItemList.Length > 0)
		{
			int prevRandomSeed = UnityEngine.Random.seed;
			int flash = Mathf.FloorToInt((Time.realtimeSinceStartup - boxState.rouletteStartTime) * ROULETTE_FLASH_FREQ);
			UnityEngine.Random.seed = boxState.rouletteRandomSeed + flash;
			
			UnityEngine.Random.Range(0, 10);
			UnityEngine.Random.Range(0, 10);
			
			// The index comes from seed + frame, cast to uint so a negative sum still gives a
			// valid index in the list.
			RewardItemRec displayItem = boxState.rouletteItemList[
                (uint)(boxState.rouletteRandomSeed + flash) %  boxState.rouletteItemList.Length];
			drawChestBoxDialogItem(
				displayItem,
				displayItem.qtyRandom(),
				false);
			
			UnityEngine.Random.seed = prevRandomSeed;
		}
		else if (boxState.hasRewardItem)
		{
			drawChestBoxDialogItem(boxState.rewardItem, boxState.rewardItemQty, true);
			// The OK button exists only once the spin has stopped and a reward is set.
			okValue = GUI.Button(chestBoxDialogOkRect, string.Empty, chestBoxDialogOkButtonStyle);
		}
		else
		{
			// Neither spinning nor rewarded: only the empty status box is drawn.
			GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);
		}

		GUI.EndGroup();

		return okValue;
    }

    /// <summary>
    /// Draws a reward's icon, name and amount or quality marks inside the chest dialog. When
    /// drawStatusLine is true, the status line also shows the reward's name through the format
    /// string at index 52 of the extra text group.
    /// </summary>
    public virtual void drawChestBoxDialogItem(RewardItemRec randomItem, int qty, bool drawStatusLine)
    {
        if (randomItem.resourceType != Inventory.QuantityResourceEnum.NONE)
        {
            string statusName = string.Empty;
            switch (randomItem.resourceType)
            {
                case Inventory.QuantityResourceEnum.CASH:
                    GUI.Box(chestBoxDialogCharIconRect, cashIconTex, rewardQtyStyle);
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][8];
                    break;
                case Inventory.QuantityResourceEnum.GOLDCOIN:
                    GUI.Box(chestBoxDialogCharIconRect, goldCoinIconTex, rewardQtyStyle);
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][9];
                    break;
                case Inventory.QuantityResourceEnum.FAME:
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][4];
                    break;
                case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][10];
                    break;
                case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][11];
                    break;
                case Inventory.QuantityResourceEnum.EXP:
                    GUI.Box(chestBoxDialogCharIconRect, expIconTex, rewardQtyStyle);
                    statusName = textResInstance.defLang[Inventory.ATTRIB_NAME_GROUP_ID][7];
                    break;
            }
            // Only the final result gets the status line; spinning frames pass false.
            if (drawStatusLine)
            {
                GUI.Box(chestBoxDialogStatusRect,
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52], statusName),
                    chestBoxDialogStatusStyle);
            }
            GUI.Label(chestBoxDialogItemNameRect, statusName, chestBoxDialogNameStyle);
            GUI.Label(chestBoxDialogQtyRect, qty.ToString(), chestBoxDialogNameStyle);
        }
        else if (randomItem.itemInfo != null)
        {
            if (drawStatusLine)
            {
                GUI.Box(chestBoxDialogStatusRect,
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52],
                        textResInstance.defLang[InvItemInfo.ITEM_NAME_GROUP_ID][randomItem.itemInfo.itemNameId]),
                    chestBoxDialogStatusStyle);
            }
            GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.itemInfo.iconTexture);
            GUI.Label(chestBoxDialogItemNameRect,
                    textResInstance.defLang[InvItemInfo.ITEM_NAME_GROUP_ID][randomItem.itemInfo.itemNameId],
                    chestBoxDialogNameStyle);
            // Slot items light maxQuality + 1 marks, spaced chestBoxDialogQualityPitch apart.
            if (randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
            {
                Rect cardQualityIconRect = chestBoxDialogQualityRect;
                for (int i = 0; i <= randomItem.itemInfo.maxQuality; ++i)
                {
                    GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                    cardQualityIconRect.x += chestBoxDialogQualityPitch;
                }
            }
            else if (InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass))
            {
                GUI.Label(chestBoxDialogQtyRect,
                        "X " + qty.ToString(),
                        chestBoxDialogNameStyle);
            }
            else
            {
                // Other items light qty + 1 marks and fill up to maxQuality with unlit ones: qty 1
                // with maxQuality 3 gives two lit and two unlit marks.
                Rect cardQualityIconRect = chestBoxDialogQualityRect;
                int maxQuality = randomItem.itemInfo.maxQuality;
                for (int i = 0; i <= qty; ++i)
                {
                    GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                    cardQualityIconRect.x += chestBoxDialogQualityPitch;
                }
                for (int i = qty + 1; i <= maxQuality; ++i)
                {
                    GUI.DrawTexture(cardQualityIconRect, cardQualityOffTex);
                    cardQualityIconRect.x += chestBoxDialogQualityPitch;
                }
            }
        }
        else if (randomItem.charBaseInfo != null)
        {
            if (drawStatusLine)
            {
                GUI.Box(chestBoxDialogStatusRect,
                    string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52],
                        textResInstance.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][randomItem.charBaseInfo.charUniqueNameId]),
                    chestBoxDialogStatusStyle);
            }
            GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.charBaseInfo.headIcon);
            GUI.Label(chestBoxDialogItemNameRect,
                    textResInstance.defLang[CharBaseInfo.CHAR_NAME_GROUP_ID][randomItem.charBaseInfo.charUniqueNameId],
                    chestBoxDialogNameStyle);
            // For a base info that is neither CharInfo nor SupporterInfo, maxQuality stays equal
            // to qty, so no unlit marks are drawn.
            int maxQuality = qty;
            int generalRare = 0;
            if (randomItem.charBaseInfo is CharInfo)
            {
                maxQuality = (randomItem.charBaseInfo as CharInfo).MaxQuality;
                generalRare = (randomItem.charBaseInfo as CharInfo).rare;
            }
            else if (randomItem.charBaseInfo is SupporterInfo)
            {
                maxQuality = (randomItem.charBaseInfo as SupporterInfo).MaxQuality;
                generalRare = (randomItem.charBaseInfo as SupporterInfo).rare;
            }
            Rect cardQualityIconRect = chestBoxDialogQualityRect;
            for (int i = 0; i <= qty; ++i)
            {
                GUI.DrawTexture(cardQualityIconRect, cardQualityOnTex);
                cardQualityIconRect.x += chestBoxDialogQualityPitch;
            }
            for (int i = qty + 1; i <= maxQuality; ++i)
            {
                GUI.DrawTexture(cardQualityIconRect, cardQualityOffTex);
                cardQualityIconRect.x += chestBoxDialogQualityPitch;
            }
        }
    }
	
	/// <summary>
	/// Builds cardViewTarget from a received reward and opens the card-view dialog. It returns
	/// false without opening anything for null or resource rewards, or when neither concrete data
	/// nor a source item or character is available.
	/// </summary>
	public bool startCardViewDialog(RewardItemReceived itemReceived)
	{
		if (itemReceived == null || itemReceived.sourceRec.resourceType != Inventory.QuantityResourceEnum.NONE)
        {
            return false;
        }
        
        
        bool cardDataOk = false;
		// When the reward already carries full item, character or supporter data, a clone of it is
		// shown as it is.
		if (itemReceived.itemData != null
			 || (itemReceived.charData != null && itemReceived.charData.charInfo != null)
			  || (itemReceived.supporterData != null && itemReceived.supporterData.supporterInfo != null))
		{
			cardDataOk = true;
			cardViewTarget = (RewardItemReceived)itemReceived.Clone();
			// For quantity items, the shown count is the reward quantity.
			if (itemReceived.itemData != null && itemReceived.itemData.isQtyItem)
			{
				cardViewTarget.itemData.qty = itemReceived.rewardItemQty;
			}
		}
		else if (itemReceived.sourceRec.itemInfo != null)
		{
			cardDataOk = true;
			cardViewTarget = (RewardItemReceived)itemReceived.Clone();
			// Without concrete data, item data is made from the source info: quantity items get
			// the reward quantity as their count, other items get a count of 1 with the reward
			// quantity as the third argument.
			if (InvItemInfo.isQtyItem(itemReceived.sourceRec.itemInfo.itemClass))
			{
				cardViewTarget.itemData = InvItemData.createItemData(
					itemReceived.sourceRec.itemInfo, itemReceived.rewardItemQty, 0);
			}
			else
			{
				cardViewTarget.itemData = InvItemData.createItemData(
					itemReceived.sourceRec.itemInfo, 1, itemReceived.rewardItemQty);
			}
		}
		else if (itemReceived.sourceRec.charBaseInfo != null)
		{
			if (itemReceived.sourceRec.charBaseInfo is CharInfo)
			{
				CharInfo charInfo = itemReceived.sourceRec.charBaseInfo as CharInfo;
				// A preview character is built at its base level with 0 exp, no added attributes
				// and empty equipment slots, with the reward quantity as its quality.
				CharAttrib charData = new CharAttrib();
				charData.charInfo = charInfo;
				charData.kingdomNameId = charInfo.kingdomNameId;
				charData.quality = itemReceived.rewardItemQty;
				charData.level = charInfo.initLevel;
				charData.exp = 0;
				charData.addCharPrimaryAttrib = new CharPrimaryAttrib();
				charData.addUnitAttrib = new UnitAttrib();
				charData.equipment = new InvItemData[CharAttrib.EQUIP_SLOT_COUNT];
				
				cardDataOk = true;
				cardViewTarget = (RewardItemReceived)itemReceived.Clone();
				cardViewTarget.charData = charData;
			}
			else if (itemReceived.sourceRec.charBaseInfo is SupporterInfo)
			{
				SupporterInfo supporterInfo = itemReceived.sourceRec.charBaseInfo as SupporterInfo;
				SupporterAttrib supporterData = new SupporterAttrib();
				supporterData.supporterInfo = supporterInfo;
				supporterData.kingdomNameId = supporterInfo.kingdomNameId;
				supporterData.quality = itemReceived.rewardItemQty;
				supporterData.equipment = new InvItemData[SupporterAttrib.EQUIP_SLOT_COUNT];
				
				cardDataOk = true;
				cardViewTarget = (RewardItemReceived)itemReceived.Clone();
				cardViewTarget.supporterData = supporterData;
			}
		}
		
		if (!cardDataOk)
        {
            return false;
        }
        
        // Reuses cardViewDialog if it is still open, moving it to the top instead of adding a
        // second card view.
        cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, new OnButtonDelegate(onCardViewDialogOk), null);
        return cardDataOk;
    }
    
    /// <summary>
    /// Same as the overload above for a bare reward record, always building fresh preview data from
    /// itemRec; the confirm dialog uses this to preview grid items.
    /// </summary>
    public bool startCardViewDialog(RewardItemRec itemRec, int itemQty)
    {
        if (itemRec == null || itemRec.resourceType != Inventory.QuantityResourceEnum.NONE)
        {
            return false;
        }
        
        
        bool cardDataOk = false;
		if (itemRec.itemInfo != null)
		{
			cardDataOk = true;
			cardViewTarget = new RewardItemReceived();
			cardViewTarget.sourceRec = itemRec;
			cardViewTarget.rewardItemQty = itemQty;
			if (InvItemInfo.isQtyItem(itemRec.itemInfo.itemClass))
			{
				cardViewTarget.itemData = InvItemData.createItemData(
					itemRec.itemInfo, itemQty, 0);
			}
			else
			{
				cardViewTarget.itemData = InvItemData.createItemData(
					itemRec.itemInfo, 1, itemQty);
			}
		}
		else if (itemRec.charBaseInfo != null)
		{
			if (itemRec.charBaseInfo is CharInfo)
			{
				CharInfo charInfo = itemRec.charBaseInfo as CharInfo;
				CharAttrib charData = new CharAttrib();
				charData.charInfo = charInfo;
				charData.kingdomNameId = charInfo.kingdomNameId;
				charData.quality = itemQty;
				charData.level = charInfo.initLevel;
				charData.exp = 0;
				charData.addCharPrimaryAttrib = new CharPrimaryAttrib();
				charData.addUnitAttrib = new UnitAttrib();
				charData.equipment = new InvItemData[CharAttrib.EQUIP_SLOT_COUNT];
				
				cardDataOk = true;
				cardViewTarget = new RewardItemReceived();
				cardViewTarget.sourceRec = itemRec;
				cardViewTarget.rewardItemQty = itemQty;
				cardViewTarget.charData = charData;
			}
			else if (itemRec.charBaseInfo is SupporterInfo)
			{
				SupporterInfo supporterInfo = itemRec.charBaseInfo as SupporterInfo;
				SupporterAttrib supporterData = new SupporterAttrib();
				supporterData.supporterInfo = supporterInfo;
				supporterData.kingdomNameId = supporterInfo.kingdomNameId;
				supporterData.quality = itemQty;
				supporterData.equipment = new InvItemData[SupporterAttrib.EQUIP_SLOT_COUNT];
				
				cardDataOk = true;
				cardViewTarget = new RewardItemReceived();
				cardViewTarget.sourceRec = itemRec;
				cardViewTarget.rewardItemQty = itemQty;
				cardViewTarget.supporterData = supporterData;
			}
		}
		
		if (!cardDataOk)
        {
            return false;
        }
        
        cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, new OnButtonDelegate(onCardViewDialogOk), null);
        return cardDataOk;
    }
    

    /// <summary>
    /// Draws the front and back of cardViewTarget. It returns true, which closes the dialog, on any
    /// mouse press or when there is nothing to draw.
    /// </summary>
    public bool drawCardViewDialog()
    {
        bool cardDataOk = false;
        if (cardViewTarget.sourceRec.itemInfo != null)
        {
        	if (cardViewTarget.itemData != null)
			{
				// Only equipment and slot items have a front face; other items show just the back.
				if (cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.EQUIP
					|| cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
				{
					cardMenu.drawItemCard(cardFrontPos, cardViewTarget.itemData, textResInstance, false);
				}
				cardMenu.drawItemBackCard(cardBackPos, cardViewTarget.itemData, textResInstance);
				
				cardDataOk = true;
			}
        }
        else if (cardViewTarget.sourceRec.charBaseInfo != null
				 && cardViewTarget.sourceRec.charBaseInfo is CharInfo)
        {
            if (cardViewTarget.charData != null)
			{
				cardMenu.drawCharCard(cardFrontPos, cardViewTarget.charData, textResInstance);
				cardMenu.drawCharCardBack(cardBackPos, cardViewTarget.charData, textResInstance, null, null);
				
				cardDataOk = true;
			}
        }
        else if (cardViewTarget.sourceRec.charBaseInfo != null
				 && cardViewTarget.sourceRec.charBaseInfo is SupporterInfo
				  && cardViewTarget.supporterData != null)
		{
				cardMenu.drawSupporterCard(cardFrontPos, cardViewTarget.supporterData, textResInstance);
				cardMenu.drawSupporterCardBack(cardBackPos, cardViewTarget.supporterData, textResInstance);
				
				cardDataOk = true;
		}
		
		// Any mouse press anywhere dismisses the card view; drawDialogs then runs
		// onCardViewDialogOk.
		return !cardDataOk || Event.current.type == EventType.MouseDown;
	}
	
	/// <summary>
	/// Confirm callback of the card view; clears the shared fields so the next startCardViewDialog
	/// starts fresh.
	/// </summary>
	public void onCardViewDialogOk()
	{
        cardViewDialog = null;
        cardViewTarget = null;
	}
	
	/// <summary>
	/// Draws the preview in the confirm-paid-box dialog: the front face when confirmPaidBoxCardBack
	/// is false and one exists, otherwise the back, and the vacant card texture when there is no
	/// drawable preview.
	/// </summary>
	public bool drawConfirmPaidDialogCard()
	{
		bool cardDataOk = false;
		bool vacantCard = true;
		
		RewardItemReceived previewTarget = confirmPaidBoxCardViewTarget;
		if (previewTarget != null)
		{
			if (previewTarget.sourceRec.itemInfo != null)
			{
				if (previewTarget.itemData != null)
				{
					// Items without a front face fall through to the back face even when the front
					// is requested.
					if (!confirmPaidBoxCardBack)
					{
						if (previewTarget.itemData.itemInfo.itemClass == InvItemClass.EQUIP
							|| previewTarget.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)
						{
							cardMenu.drawItemCard(confirmPaidBoxCardPos, previewTarget.itemData, textResInstance, false);
							vacantCard = false;
						}
					}
					if (vacantCard)
					{
						cardMenu.drawItemBackCard(confirmPaidBoxCardPos, previewTarget.itemData, textResInstance);
						vacantCard = false;
					}
				}
			}
			else if (previewTarget.sourceRec.charBaseInfo != null
			         && previewTarget.sourceRec.charBaseInfo is CharInfo)
			{
				if (previewTarget.charData != null)
				{
					if (!confirmPaidBoxCardBack)
					{
						cardMenu.drawCharCard(confirmPaidBoxCardPos, previewTarget.charData, textResInstance);
						vacantCard = false;
					}
					else
					{
						cardMenu.drawCharCardBack(confirmPaidBoxCardPos, previewTarget.charData, textResInstance, null, null);
						vacantCard = false;
					}
				}
			}
			else if (previewTarget.sourceRec.charBaseInfo != null
			         && previewTarget.sourceRec.charBaseInfo is SupporterInfo
			         && previewTarget.supporterData != null)
			{
			    if (!confirmPaidBoxCardBack)
				{
					cardMenu.drawSupporterCard(confirmPaidBoxCardPos, previewTarget.supporterData, textResInstance);
					vacantCard = false;
				}
				else
				{
					cardMenu.drawSupporterCardBack(confirmPaidBoxCardPos, previewTarget.supporterData, textResInstance);
					vacantCard = false;
				}
			}
		}
		if (vacantCard)
		{
			GUI.DrawTexture(new Rect(confirmPaidBoxCardPos.x, confirmPaidBoxCardPos.y,
				cardMenu.cardSize.x, cardMenu.cardSize.y), vacantCardTex);
		}
		
		return cardDataOk;
	}
	
	
	/// <summary>
	/// Opens, or moves to the top, the advice shown after a loss; confirming it runs
	/// onLoseAdviceAction.
	/// </summary>
	public void showLoseAdviceDialog()
	{
		loseAdviceDialogHandle = openDialog(loseAdviceDialogHandle, DIALOGTYPE_LOSE_ADVICE, textResInstance.defLang[EXTRA_NAME_GROUP_ID][55],
            new OnButtonDelegate(onLoseAdviceAction), null);
	}
	
	public DialogHandle loseAdviceDialogHandle;
	
	/// <summary>
	/// Forgets the handle so the next showLoseAdviceDialog makes a new dialog, then leaves through
	/// the back button callback.
	/// </summary>
	public void onLoseAdviceAction()
	{
		Debug.Log("onLoseAdviceAction");
		loseAdviceDialogHandle = null;
		
		if (backButtonCallback != null)
        {
            backButtonCallback();
        }
	}
	
	/// <summary>
	/// Returns true when any of its buttons is pressed. drawDialog then reports RESULT_OK, so each
	/// of the three state buttons also ends up calling backButtonCallback through
	/// onLoseAdviceAction.
	/// </summary>
	public bool drawLoseAdviceDialog()
	{
		bool isAdviceActionPerformed = false;
		
		GUI.Box(loseAdviceBgRect, textResInstance.defLang[EXTRA_NAME_GROUP_ID][55], loseAdviceStyle);
		GUI.BeginGroup(loseAdviceBgRect);
		// Button rects are relative to loseAdviceBgRect because of the group; each of the three
		// buttons passes its own state name to GUIMainEventHandler.DefaultState.
		if (GUI.Button(toEquipButtonRect, string.Empty, toEquipButtonStyle))
		{
            GUIMainEventHandler.DefaultState("BuZheng");
			isAdviceActionPerformed = true;
		}
		
		if (GUI.Button(toEnhanceButtonRect, string.Empty, toEnhanceButtonStyle))
		{
            GUIMainEventHandler.DefaultState("QiangFa");
			isAdviceActionPerformed = true;
		}
		
		if (GUI.Button(toShopButtonRect, string.Empty, toShopButtonStyle))
		{
            GUIMainEventHandler.DefaultState("ShangCheng");
			isAdviceActionPerformed = true;
		}
		
		GUI.EndGroup();

		// Sits where the screen's back button is, which is only painted while a dialog is open, so
		// this is the one that takes the click.
		if (GUI.Button(backButtonRect, string.Empty, backButtonStyle))
		{
			isAdviceActionPerformed = true;
		}
		
		return isAdviceActionPerformed;
	}

    /// <summary>
    /// Pushes a dialog onto the top of dialogStack and returns its handle. A handle already in the
    /// stack is moved to the top and refilled; a null handle, or one no longer in the stack, is
    /// replaced by a new one, so callers must store the returned handle.
    /// </summary>
    public DialogHandle openDialog(DialogHandle existingHandle, int diaType, string diaText, OnButtonDelegate confirmCallback, OnButtonDelegate denyCallback = null)
    {
        if (existingHandle == null
            || !dialogStack.Remove(existingHandle))
        {
            existingHandle = new DialogHandle();
        }
        existingHandle.dialogType = diaType;
        existingHandle.contentText = diaText;
        existingHandle.confirmCallback = confirmCallback;
        existingHandle.denyCallback = denyCallback;

        dialogStack.Add(existingHandle);

        existingHandle.dialogClosed = false;
        // Stops the drawDialogs pass in progress, so the stack changed by a callback is not drawn
        // again within the same event.
        dialogStackBreakTraverse = true;

        // Each time the confirm dialog opens, the grid starts scrolled to the top, with nothing
        // selected and the preview showing its back face.
        if (diaType == DIALOGTYPE_CONFIRM_PAID_BOX)
        {
            confirmPaidBoxItemsScroll = Vector2.zero;
            confirmPaidBoxActiveIndex = -1;
            confirmPaidBoxCardBack = true;
        }

        return existingHandle;
    }

    /// <summary>
    /// Removes the handle if it is in the stack; null or already closed handles are ignored, so
    /// calling this twice is harmless.
    /// </summary>
    public void closeDialog(DialogHandle existingHandle)
    {
        if (existingHandle != null 
            && dialogStack.Remove(existingHandle))
        {
            existingHandle.dialogClosed = true;
            dialogStackBreakTraverse = true;
        }
    }

    public bool isDialogOpen()
    {
        return dialogStack.Count > 0;
    }

    /// <summary>
    /// Set by openDialog and closeDialog to end the current drawDialogs loop.
    /// </summary>
    bool dialogStackBreakTraverse;

    /// <summary>
    /// Draws the topmost dialog only. On Yes or OK it closes that dialog and then calls its confirm
    /// callback, on No its deny callback; the callback is read before closing, and the dialog is
    /// closed before the call, so a callback may open a new dialog.
    /// </summary>
    public void drawDialogs()
    {
        dialogStackBreakTraverse = false;
        // Starts at the last index, so normally only one entry is drawn; the break flag ends the
        // loop early if the stack changes meanwhile.
        for (int i = dialogStack.Count - 1; i < dialogStack.Count && !dialogStackBreakTraverse; ++i)
        {
            DialogHandle dialog = dialogStack[i];
            int diaout = drawDialog(dialog);
            if (diaout == DialogMenu.RESULT_YES
                || diaout == DialogMenu.RESULT_OK)
            {
                OnButtonDelegate callback = dialog.confirmCallback;
                closeDialog(dialog);
                if (callback != null)
                {
                    callback();
                }
                break;
            }
            else if (diaout == DialogMenu.RESULT_NO)
            {
                OnButtonDelegate callback = dialog.denyCallback;
                closeDialog(dialog);
                if (callback != null)
                {
                    callback();
                }
                break;
            }
            else if (Event.current.type == EventType.MouseDown)
            {
                // A press that produced no result is used up, so controls of other GUI components
                // do not react to it.
                Event.current.Use();
            }
        }
    }

    /// <summary>
    /// Draws one dialog by type and returns a DialogMenu result code, or 0 while it stays open;
    /// built-in types map their true result to RESULT_OK.
    /// </summary>
    public virtual int drawDialog(DialogHandle dialog)
    {
        int diaout = 0;
        switch (dialog.dialogType)
        {
            case DIALOGTYPE_BASE_ROULETTE:
                diaout = drawChestBoxDialog(baseBox) ? DialogMenu.RESULT_OK : 0;
                break;
            
            case DIALOGTYPE_PAID_ROULETTE:
                diaout = drawChestBoxDialog(paidBox) ? DialogMenu.RESULT_OK : 0;
                break;
            
            case DIALOGTYPE_LOSE_ADVICE:
                diaout = drawLoseAdviceDialog() ? DialogMenu.RESULT_OK : 0;
                break;
            
            case DIALOGTYPE_CARD_VIEW:
                diaout = drawCardViewDialog() ? DialogMenu.RESULT_OK : 0;
                break;
            
            case DIALOGTYPE_CONFIRM_PAID_BOX:
                // Cells that fit in one row: with the default rects, floor((378 - 72) / 76) + 1 =
                // 5.
                int numPerRow = Mathf.FloorToInt((confirmPaidBoxItemsRect.width - itemReceivedRect.width)/ confirmPaidBoxItemsPitch.x) + 1;
                // Rounds up: 23 items in rows of 5 take 5 rows.
                int numRows = (paidBox.rouletteItemList.Length + numPerRow - 1) / numPerRow;
                // Offset at which the last row's bottom meets the list's bottom; with the
                // defaults, 30 items in 6 rows give 368 - 370 - 70 = -72, so the list scrolls
                // between -72 and 0, while 20 items give +76 and no scrolling.
                float scrollLowerBound = confirmPaidBoxItemsRect.height - (numRows - 1) * confirmPaidBoxItemsPitch.y - itemReceivedRect.height;
                if (scrollLowerBound < 0)
                {
                    if (GUI.enabled && Event.current.type == EventType.MouseDrag)
                    {
                        // Only drags whose press began inside the list scroll it; scroll.y stays
                        // between scrollLowerBound and 0.
                        if (confirmPaidBoxItemsRect.Contains(GUIUtility.ScreenToGUIPoint(startMouseDownScreenPos)))
                        {
                            confirmPaidBoxItemsScroll.y = 
                                Mathf.Clamp(confirmPaidBoxItemsScroll.y + getFixMouseDrag().y, 
                                    scrollLowerBound,
                                    0);
                        }
				    }
				}
				else
				{
					// A list that fits is pinned to the top.
					confirmPaidBoxItemsScroll.y = 0;
				}
			
				GUI.Box(confirmPaidBoxDialogRect, string.Empty, dialogMenu.dialogStyle);
				GUI.BeginGroup(confirmPaidBoxDialogRect);
				GUI.Box(confirmPaidBoxDialogInnerFrameRect, dialog.contentText, confirmPaidBoxDialogInnerFrameStyle);
				
				GUI.BeginGroup(confirmPaidBoxItemsRect);
				// First row that can be visible; with scroll -72 and pitch 74 it is row 0, drawn
				// at y -72 and partly clipped by the group.
				int rowIndex = Mathf.FloorToInt((-confirmPaidBoxItemsScroll.y) / confirmPaidBoxItemsPitch.y);
				int columnIndex = 0;
				Rect itemRect = new Rect(confirmPaidBoxItemsScroll.x, confirmPaidBoxItemsScroll.y + confirmPaidBoxItemsPitch.y * rowIndex,
					itemReceivedRect.width, itemReceivedRect.height);
				
				// Starts at the first item of that row and lays cells left to right, wrapping
				// every numPerRow items.
				for (int itemListIndex = rowIndex * numPerRow; itemListIndex < paidBox.rouletteItemList.Length; ++itemListIndex)
				{
					RewardItemRec item = paidBox.rouletteItemList[itemListIndex];
                    GUI.DrawTexture(itemRect, itemReceivedTex);
					drawRewardItem(itemRect, item, item.qtyMin);
					if (confirmPaidBoxActiveIndex == itemListIndex)
					{
						Rect selectIconRect = new Rect(itemRect.x + selectItemFrameRect.x, itemRect.y + selectItemFrameRect.y,
							selectItemFrameRect.width, selectItemFrameRect.height);
						GUI.DrawTexture(selectIconRect, selectItemFrame);
					}
					else if (GUI.Button(itemRect, string.Empty, transparentStyle))
					{
						confirmPaidBoxActiveIndex = itemListIndex;
						// On success, startCardViewDialog has pushed a card-view dialog; it is
						// closed at once and its target kept as the in-panel preview, then
						// onCardViewDialogOk clears the shared card-view fields.
						if (startCardViewDialog((RewardItemRec)item.Clone(), item.qtyMin))
						{
							closeDialog(cardViewDialog);
							confirmPaidBoxCardViewTarget = cardViewTarget;
							onCardViewDialogOk();
						}
						else
						{
							confirmPaidBoxCardViewTarget = null;
						}
					}
					itemRect.x += confirmPaidBoxItemsPitch.x;
					++columnIndex;
					if (columnIndex >= numPerRow)
					{
						itemRect.x = confirmPaidBoxItemsScroll.x;
						itemRect.y += confirmPaidBoxItemsPitch.y;
						columnIndex = 0;
						// Stops once the next row starts below the visible list, since later rows
						// would be clipped anyway.
						if (itemRect.y >= confirmPaidBoxItemsRect.height)
                        {
                            break;
                        }
					}
				}
				GUI.EndGroup();
				if (scrollLowerBound < 0)
				{
					// The slider's returned value is not read back; it draws the current position,
					// -scroll within 0 to -scrollLowerBound.
					GUI.VerticalSlider(confirmPaidBoxSlideRect, -confirmPaidBoxItemsScroll.y, 0, -scrollLowerBound,
						confirmPaidBoxSlideStyle, confirmPaidBoxThumbStyle);
				}
				
				drawConfirmPaidDialogCard();
				
				// Yes and No both clear the selection and preview; drawDialogs then calls
				// paidBoxButtonCallback on Yes, or the deny callback, if any, on No.
				if (GUI.Button(confirmPaidBoxYesButtonRect, string.Empty, dialogMenu.dialogYesButtonStyle))
				{
					diaout = DialogMenu.RESULT_YES;
					confirmPaidBoxActiveIndex = -1;
					confirmPaidBoxCardViewTarget = null;
				}
				if (GUI.Button(confirmPaidBoxNoButtonRect, string.Empty, dialogMenu.dialogNoButtonStyle))
				{
					diaout = DialogMenu.RESULT_NO;
					confirmPaidBoxActiveIndex = -1;
					confirmPaidBoxCardViewTarget = null;
				}
				GUI.EndGroup();
                break;
        default:
            // Other types, such as DialogMenu.TYPE_OK, use the shared dialog at its default
            // position, with the handle's text.
            diaout = dialogMenu.drawGUI(DialogMenu.defaultPos, dialog.contentText, dialog.dialogType);
            break;
        }

        return diaout;
	}
}
