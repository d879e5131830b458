/*
 * Holds the player's whole saved game state as a single Unity component: currencies, energy,
 * characters, supporters, items, stage progress, tutorial flags and daily counters. Awake keeps
 * the first instance as mainInstance and passes resource tables from later duplicates to it. Once
 * all four checked tables are present, finishedResourceLoad loads the save file or builds a new
 * game, relinks equipment to inventory objects and raises the unique-id counters past loaded ids.
 * Saving writes four text lines (header, version, serialized fields, HMAC-MD5 digest), and loading
 * checks each before reading fields back in the same order. Energy regenerates from elapsed time
 * in generateEnergy, which saves whenever anything changed.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

[AddComponentMenu ("inventory/Inventory")]
public class Inventory : MonoBehaviour , ISaveSerializable
{
	/// <summary>
	/// Each value indexes tutorFlags, and COUNT (22) sets that array's length in Awake.
	/// TutorBitFlag packs one flag per bit of a uint, so lessons added before COUNT must keep it at
	/// 32 or below.
	/// </summary>
	public enum TutorLesson
	{
		PROLOGUE, BASIC_CONTROL, CHAR_SKILL, SUPPORTER_SKILL, USE_BATTLE_ITEM, 
		GUI_START_BATTLE_1, GUI_UP_LEVEL_1, GUI_START_BATTLE_2, GUI_UP_LEVEL_2, 
		GUI_BU_ZHENG, GUI_COMPOUND, 
		DUMMY_10, DUMMY_11, DUMMY_12, DUMMY_13, DUMMY_14, DUMMY_15, DUMMY_16, DUMMY_17, DUMMY_18, DUMMY_19, DUMMY_20, 
		COUNT, 
	}
	
	/// <summary>
	/// The numbers are part of the data format: convertToRewardItemRec casts a server resource type
	/// straight into this enum. A value of 0 (NONE) there means the reward is an item, character or
	/// supporter rather than a quantity.
	/// </summary>
	public enum QuantityResourceEnum
	{
		NONE = 0, CASH = 1, GOLDCOIN = 2, FAME = 3, BATTLE_ENERGY = 4, VERSUS_ENERGY = 5, EXP = 6,
	}
	
	/// <summary>
	/// Joined to Application.persistentDataPath by both saveGame and loadGame, so the two always
	/// use the same file.
	/// </summary>
	public const string saveFilename = "ThreeKingdomSOK.sav";
	/// <summary>
	/// Written as the first line of the save, and loadGame rejects any file whose first line does
	/// not equal it exactly.
	/// </summary>
	private const string SAVE_HEADER = "ZenvaLia-Threekingdom-Sok";
	/// <summary>
	/// Written as the second line. loadGame refuses files with a higher number and reads the
	/// trailing fields only when the stored version is above 1 or above 2. A new field must be
	/// appended at the end of AppendSaveString and read in LoadSaveString under a matching version
	/// check.
	/// </summary>
	private const int SAVE_VERSION = 3;
	private const int MAX_INV_ITEM_DATA = 500;

	public const int ATTRIB_NAME_GROUP_ID = 0;
	public const int RANK_NAME_GROUP_ID = 13;
	
	private const int TUTOR_LESSON_COUNT = (int)TutorLesson.COUNT;

	/// <summary>
	/// Number of salary claims per day. The claim that reaches it moves takeSalaryAvailableTime to
	/// the next midnight, and generateEnergy sets the counter back to 0 once that time has passed.
	/// </summary>
	public const int SALARY_TAKEN_MAX = 3;
	
	/// <summary>
	/// In offline mode finishedResourceLoad cuts fameTable and salaryTable to MAX_RANK + 1 entries,
	/// so rank ends at 12. It cuts the character exp table to MAX_CHAR_LEVEL + 1 entries, which
	/// caps kingLevel at 60 in gainExp.
	/// </summary>
	private const int MAX_RANK = 12;
	private const int MAX_CHAR_LEVEL = 60;
	private const int MAX_MOD_LEVEL = 59;
	
	public CharInfoRes			charInfoRes;
	public SupporterInfoRes		supporterInfoRes;
	public InvItemInfoRes		invItemInfoRes;
	public StageInfoRes			stageInfoRes;
	public SlotItemCompoundInfoRes slotItemCompoundInfoRes;
	public ItemCompoundInfoRes itemCompoundInfoRes;
	public CharCompositionInfoRes charCompositionInfoRes;
	/// <summary>
	/// When false, finishedResourceLoad always starts a new game. When true, offline mode tries the
	/// save file first and starts a new game only if loading fails.
	/// </summary>
	public bool					initLoadGame;
	/// <summary>
	/// When set, the surviving instance is marked DontDestroyOnLoad so it lasts across scene loads.
	/// </summary>
	public bool					persistentInstance;
	
	/// <summary>
	/// Zero means no game data: GameDataLoaded reports false and saveGame writes nothing.
	/// newGameItem always sets a positive value, and loading restores the saved one.
	/// </summary>
	public int					gameLocalUid = 0;
	public string				playerName;
	/// <summary>
	/// Saved as a 64-bit number through Int64.Parse, so it must be empty or numeric. An empty id is
	/// written as 0 and is read back as the string "0", not as empty.
	/// </summary>
	public string			playerUniqueId;
	public int					kingdomNameId = 0;
	public int					fame = 0;
	public int					rank = 0;
	/// <summary>
	/// Drives BattleEnergyMax and VersusEnergyMax. gainExp lifts it to at least 1 before applying
	/// experience.
	/// </summary>
	public int					kingLevel;
	public int					exp = 0;					// kingLevel exp
	public int					cash = 0;					// 現金
	public int					goldcoin = 0;				// 元宝
	public int					battleEnergy = 0;
	public int					versusEnergy = 0;
	public int					salaryTaken = 0;
	/// <summary>
	/// fameTable[rank] is both the fame spent by levelUpRank and the cap MaxFame applies to fame.
	/// Offline mode keeps only the first 13 entries.
	/// </summary>
	public static int[] fameTable = new int[] {
			150, 700, 1700, 3400, 5850, 9300, 13800, 19600, 26750, 35500,
			45900, 58200, 72450, 88900, 107600, 128800, 152550, 179100, 208500, 241000,
			276650, 315700, 358200, 404400, 454350 };
	/// <summary>
	/// Indexed by rank in SalaryCash, so rank 2 pays 1300 per claim. Ranks past the end pay the
	/// last entry.
	/// </summary>
	public static int[] salaryTable = new int[] {
			1150, 1225, 1300, 1375, 1450, 1525, 1600, 1675, 1750, 1825,
			2415, 2510, 2600, 2700, 2850, 3000, 3300, 3750, 4750, 5260, 5780, 6310, 6850, 8500, 10000, 12000};




	/// <summary>
	/// Dropped back to 0, together with useVipLevelChar, when finishedResourceLoad finds
	/// vipLevelAvailableTime earlier than today.
	/// </summary>
	public int				vipLevel = 0;
	public int				useVipLevelChar = 0;
	DateTime					lastLoginTime;
	/// <summary>
	/// Energy reference points. generateEnergy advances them only by the time that produced whole
	/// points, so partial progress toward the next point carries over.
	/// </summary>
	DateTime					lastGenBattleEnergyTime;
	DateTime					lastGenVersusEnergyTime;
	DateTime					lastResetSalaryTakenDay;
	/// <summary>
	/// Salary becomes claimable when DateTime.Now reaches this value. takeSalary sets it, and
	/// syncSalaryAvailableTime can overwrite it.
	/// </summary>
	DateTime					takeSalaryAvailableTime;
	DateTime					resetStageAvailableTime;
	public DateTime					vipLevelAvailableTime;
	public DateTime				lastPlaySurvivalTime;
	public DateTime				lastDrawPrizeTime;

	
	/// <summary>
	/// Loaded characters hold equipment references that finishedResourceLoad swaps for the matching
	/// objects in invItemDataArray, so equipped items are shared with the inventory.
	/// </summary>
	public List<CharAttrib>		charAttribArray;
	public List<SupporterAttrib>supporterAttribArray;
	public List<InvItemData>	invItemDataArray;						// 裝備
	public int 				invBagSize;
	/// <summary>
	/// Kept sorted: every lookup uses BinarySearch with a probe StageProgress, and every insert
	/// goes at the complement of the failed search index. Adding entries any other way would break
	/// the later searches.
	/// </summary>
	public List<StageProgress>	stageProgressArray;						// 每關闖關記錄
	/// <summary>
	/// Resized to TUTOR_LESSON_COUNT in Awake and saved as the bit mask from TutorBitFlag.
	/// </summary>
	public bool[] tutorFlags;
	/// <summary>
	/// Parallel to newgameInvItemQty: entry i gets quantity newgameInvItemQty[i], so the quantity
	/// array must be at least as long.
	/// </summary>
	public InvItemInfo[]		newgameInvItemInfo;
	public int[]				newgameInvItemQty;
	/// <summary>
	/// When false, newGameItem equips newgameEquipment on the first character in charAttribArray
	/// only. When true, it equips every character.
	/// </summary>
	public bool					newgameEquipmentApplyAll;
	public InvItemInfo[]		newgameEquipment;
	public int charGetCount = 0;
	public int maxCharLevel = 0;
	public int battleWinCount = 0;
	public int totalKoCount = 0;
	public int maxChainCount = 0;
	public int maxDamage = 0;
	
	/// <summary>
	/// Saved through Convert.ToInt64, so each entry must parse as a 64-bit number. Loading turns
	/// the numbers back into strings.
	/// </summary>
	public List<string>			battleCharUniqueIds;
	/// <summary>
	/// Empty means no supporter. It is written as 0 and read back as an empty string.
	/// </summary>
	public string				battleSupporterUniqueId;
	public List<int>			battleItemIds;						// 可携帶多項道具
	
	
	public List<string>			versusCharUniqueIds;
	public string				versusSupporterUniqueId;
	
	public StageInfo			battleStageInfo;
	public string				battleEndLevelName;
	public long				battleStageRecordId;
	public int					battleStageStartWave;
	public CharAttrib[]			battleGuestCharArray;
	public string				battleGuestPlayerId;
	public int					battleGuestPlayerIsAlly;

	public int				totalAchievementPoint;
	
	
	
	
	public int					totalZhanLi = 0;
	
	public int					versusMySide;
	public string				versusRightPlayerName;
	public CharAttrib[]			versusRightChars;
	public SupporterAttrib		versusRightSupporter;
	public SoldierAttrib[]		versusRightAttribs;
	public int[][]				versusRightModifiers;
	
	public string				versusLeftPlayerName;
	public CharAttrib[]			versusLeftChars;
	public SupporterAttrib		versusLeftSupporter;
	public SoldierAttrib[]		versusLeftAttribs;
	public int[][] versusLeftModifiers;
	
	public int					versusRightExpToAdd;
	public int					versusRightCashToAdd;
	public int					versusRightFameToAdd;
	public int					versusLeftExpToAdd;
	public int					versusLeftCashToAdd;
	public int					versusLeftFameToAdd;
	
	public long					versusPVPRecordId;
	
	
	/// <summary>
	/// Bit set of MessageFlag values.
	/// </summary>
	public uint			serverMsgFlag;
	public enum MessageFlag
	{
		VERSUS_MESSAGE = 1 << 0,
		UPDATE_PENDING_RESOURCE = 1 << 1,
		NEW_ACHIEVEMENT = 1 << 2,
		BACKING_MESSAGE = 1 << 3,
	}
	/// <summary>
	/// True when either the versus-message bit or the pending-resource bit is set.
	/// ClearMessageFlagXiaoXi clears exactly those two bits and leaves NEW_ACHIEVEMENT and
	/// BACKING_MESSAGE alone.
	/// </summary>
	public bool MessageFlagXiaoXi
	{
		get
		{
			return 0 != (serverMsgFlag & (uint)MessageFlag.VERSUS_MESSAGE)
				|| 0 != (serverMsgFlag & (uint)MessageFlag.UPDATE_PENDING_RESOURCE);
		}
	}
	public void ClearMessageFlagXiaoXi()
	{
		serverMsgFlag &= ~(uint)MessageFlag.VERSUS_MESSAGE;
		serverMsgFlag &= ~(uint)MessageFlag.UPDATE_PENDING_RESOURCE;
	}
	
	
	
	public int canGotDayLoginGiftFlag;
	public int canGotPayDayLoginGiftFlag;
	public int canGotVip1LoginGiftFlag;
	public int canGotVip2LoginGiftFlag;
	public int canGotVip3LoginGiftFlag;
	
	public string		dayLoginStartDate;
	public int			gotDayLoginGiftCount;
	public int			gotPayDayLoginGiftCount;
	public int gotVip1LoginGiftCount;
	public int gotVip2LoginGiftCount;
	public int gotVip3LoginGiftCount;
	
	public int dayPlaySurvivalCount;
	public int dayPlaySurvivalBestRecord;
	public int dayDrawPrizeCount;
	
	public string payDayLoginGiftProductIdentifier;
	public string		vipLoginStartDate;
	
	
	public int				totalVersusCount;
	public int				totalVersusWinCount;
	public int				totalVersusWinCash;
	public int				totalVersusWinFame;
	public int				totalVersusByCount;
	public int				totalVersusByWinCount;			// 受侵犯遭反扑的次数
	public int				totalVersusByLoseCash;
	public int				totalVersusByLoseFame;
	
	
	
	
	
	public int				allyPoint = 0;
	public int lastBackingAllyCount;
	public int lastBackingNonAllyCount;
	public int lastBackingAllyPoint;
	/// <summary>
	/// Kept sorted for BinarySearch in getAchievementOwnCharSupporter, which also inserts missing
	/// entries in order.
	/// </summary>
	public List<AchievementOwnCharSupporter> achievementOwnCharSupporterArray;
	public List<AchievementQuest> achievementQuestArray;
	public DateTime		lastGotDayLoginGiftDate;
	public DateTime		lastGotPayDayLoginGiftDate;
	public DateTime lastGotVip1LoginGiftDate;
	public DateTime lastGotVip2LoginGiftDate;
	public DateTime lastGotVip3LoginGiftDate;



	public List<int> purchasedItemmallArray;
	/// <summary>
	/// Parallel to keycodeUsedArray. Loading pads it with a count of 1 for every keycode that has
	/// no stored count.
	/// </summary>
	public List<string> keycodeUsedArray;
	public List<int> keycodeUsedCountArray;
	/// <summary>
	/// Indexed by RankingScoreEnum. Loading pads it to at least 4 entries so those indices exist.
	/// </summary>
	public List<int> rankingScoreArray;
	/// <summary>
	/// Caches per item id for the three getCompound methods. They are created in Awake, before
	/// anything can query them.
	/// </summary>
	public Dictionary<int, InvItemData> compoundItemDataArray;
	public Dictionary<int, CharAttrib> compoundCharAttribArray;
	public Dictionary<int, SupporterAttrib> compoundSupporterAttribArray;
	
	
	

	/// <summary>
	/// The first Inventory to wake. Later instances hand over resources and destroy themselves.
	/// </summary>
	public static Inventory		mainInstance;

	public delegate void FinishedResourceLoadDelegate();
	/// <summary>
	/// Raised at the end of finishedResourceLoad, after the game is loaded or created and the VIP
	/// expiry check has run.
	/// </summary>
	public static event FinishedResourceLoadDelegate finishedResourceLoadEvent;
	
	/// <summary>
	/// Version number read by the last loadGame call. It chooses the HMAC key and which trailing
	/// fields LoadSaveString reads.
	/// </summary>
	private int				saveVersion;

	/// <summary>
	/// Writes fields in exactly the order LoadSaveString reads them. Reordering, inserting or
	/// removing a write makes every later field load into the wrong variable.
	/// </summary>
	void ISaveSerializable.AppendSaveString( SaveSerializer serializer )
	{
		serializer.writeInt(		gameLocalUid );
		serializer.writeString(		playerName );
		serializer.writeLong(!string.IsNullOrEmpty(playerUniqueId) ? Int64.Parse(playerUniqueId) : 0 );
		serializer.writeInt(		kingdomNameId );
		serializer.writeInt(		fame );
		serializer.writeInt(		rank );
		serializer.writeInt(		kingLevel );
		serializer.writeInt(		exp );
		serializer.writeInt(		cash );
		serializer.writeInt(		goldcoin );
		serializer.writeInt(		battleEnergy );
		serializer.writeInt(		versusEnergy );
		serializer.writeInt(		salaryTaken );
		serializer.writeInt(		vipLevel );
		serializer.writeDateTimeSec(lastLoginTime );
		serializer.writeDateTimeSec(lastGenBattleEnergyTime );
		serializer.writeDateTimeSec(lastGenVersusEnergyTime );
		serializer.writeDateTimeSec(lastResetSalaryTakenDay );
		serializer.writeDateTimeSec(takeSalaryAvailableTime );
		
		serializer.writeDateTimeSec(vipLevelAvailableTime );
		serializer.writeDateTimeSec(lastPlaySurvivalTime );
		serializer.writeDateTimeSec(lastDrawPrizeTime );
		
		serializer.writeClassObjectArray(charAttribArray );
		serializer.writeClassObjectArray(supporterAttribArray );
		serializer.writeClassObjectArray(invItemDataArray );
		serializer.writeInt(		invBagSize );
		serializer.writeClassObjectArray(stageProgressArray );
		
		// The tutorial flags go out as one packed uint, not as an array.
		serializer.writeUInt(		TutorBitFlag );
		serializer.writeInt(		charGetCount );
		serializer.writeInt(		maxCharLevel );
		serializer.writeInt(		battleWinCount );
		serializer.writeInt(		totalKoCount );
		serializer.writeInt(		maxChainCount );
		serializer.writeInt(		maxDamage );
		
		// Character ids are written as numbers, and LoadSaveString converts them back with
		// Convert.ToString.
		serializer.writeNumArray(	battleCharUniqueIds.ConvertAll<Int64>(Convert.ToInt64) );
		serializer.writeLong(!string.IsNullOrEmpty(battleSupporterUniqueId) ? Int64.Parse(battleSupporterUniqueId) : 0 );
		serializer.writeNumArray(	battleItemIds );

		serializer.writeNumArray(	versusCharUniqueIds.ConvertAll<Int64>(Convert.ToInt64) );
		serializer.writeLong(!string.IsNullOrEmpty(versusSupporterUniqueId) ? Int64.Parse(versusSupporterUniqueId) : 0 );
		
		serializer.writeInt(totalAchievementPoint);

		serializer.writeString(dayLoginStartDate);
		serializer.writeInt(gotDayLoginGiftCount);
		serializer.writeInt(gotPayDayLoginGiftCount);
		serializer.writeString(vipLoginStartDate);
		serializer.writeInt(gotVip1LoginGiftCount);
		serializer.writeInt(gotVip2LoginGiftCount);
		serializer.writeInt(dayPlaySurvivalCount);
		serializer.writeInt(dayPlaySurvivalBestRecord);
		serializer.writeInt(dayDrawPrizeCount);
		serializer.writeClassObjectArray(achievementOwnCharSupporterArray);
		serializer.writeClassObjectArray(achievementQuestArray);
		serializer.writeDateTimeSec(lastGotDayLoginGiftDate);
		serializer.writeDateTimeSec(lastGotPayDayLoginGiftDate);
		serializer.writeDateTimeSec(lastGotVip1LoginGiftDate);
		serializer.writeDateTimeSec(lastGotVip2LoginGiftDate);
		serializer.writeNumArray(purchasedItemmallArray);
		serializer.writeStringArray(keycodeUsedArray);
		serializer.writeNumArray(rankingScoreArray);
		
		// These four fields belong to save versions 2 and 3. They must stay last because older
		// files end before them and LoadSaveString reads them only under version checks.
		serializer.writeInt(useVipLevelChar);
		serializer.writeInt(gotVip3LoginGiftCount);
		serializer.writeDateTimeSec(lastGotVip3LoginGiftDate);
		serializer.writeNumArray(keycodeUsedCountArray);
	}
	
	public bool GameDataLoaded
	{
		// Zero is the value before any new game or load, so this reports whether either has
		// happened.
		get { return gameLocalUid !=0; }
	}
	
	public int BattleEnergyMax
	{
		// Grows by 2 per king level, for example 68 at level 10. generateEnergy,
		// addQuantityResource and the reward methods cap battleEnergy here.
		get { return 48 + kingLevel*2; }
	}
	public int VersusEnergyMax
	{
		// Integer division adds one point per five king levels: level 14 gives 3 + 2 = 5.
		get { return 3 + kingLevel/5*1; }
	}
	
	public int SalaryTaken
	{
		get { return salaryTaken; }
	}
	public int SalaryCash
	{
		// Out-of-range ranks fall back to the last table entry rather than throwing.
		get { return rank < salaryTable.Length ? salaryTable[rank] : salaryTable[salaryTable.Length-1]; }
	}
	
	/// <summary>
	/// Bit i mirrors tutorFlags[i]: flags 0 and 2 set give 5. The setter only reads as many bits as
	/// tutorFlags has entries, so the array must already be sized when a save is loaded.
	/// </summary>
	public uint TutorBitFlag		// bit operator
	{
		get
		{
			uint tutorFlag = 0;
			for( int i=0; i<tutorFlags.Length; i++ )
			{
				tutorFlag |= (uint)((tutorFlags[i] ? 1 : 0) << i);
			}
			return tutorFlag;
		}
		set
		{
			for( int i=0; i<tutorFlags.Length; i++ )
			{
				tutorFlags[i] = (value & (1 << i)) != 0;
			}
		}
	}

	/// <summary>
	/// Enforces a single live instance. A later instance passes on any of the four resource tables
	/// the main one lacks and then destroys itself. The first instance sets up the caches and
	/// tutorial flags and starts the load as soon as its tables are complete.
	/// </summary>
	void Awake()
	{
		if( mainInstance != null )
		{
			bool needFinishedResourceCall = false;

			// Only the four references checked by testResourceLoadFinished are handed over.
			// Everything else on the duplicate is discarded when its GameObject is destroyed.
			if( mainInstance.charInfoRes == null && charInfoRes != null )
			{
				mainInstance.charInfoRes = charInfoRes;
				needFinishedResourceCall = true;
			}
			if( mainInstance.supporterInfoRes == null && supporterInfoRes != null )
			{
				mainInstance.supporterInfoRes = supporterInfoRes;
				needFinishedResourceCall = true;
			}
			if( mainInstance.invItemInfoRes == null && invItemInfoRes != null )
			{
				mainInstance.invItemInfoRes = invItemInfoRes;
				needFinishedResourceCall = true;
			}
			if( mainInstance.stageInfoRes == null && stageInfoRes != null )
			{
				mainInstance.stageInfoRes = stageInfoRes;
				needFinishedResourceCall = true;
			}
			
			// The check looks at mainInstance. needFinishedResourceCall keeps the load from
			// running again when this duplicate supplied nothing new.
			if( needFinishedResourceCall && testResourceLoadFinished() )
			{
				mainInstance.finishedResourceLoad();
			}

			GameObject.Destroy( gameObject );
			return;
		}
		mainInstance = this;
		
		// Created before finishedResourceLoad can run, because the getCompound methods rely on
		// them existing.
		compoundItemDataArray = new Dictionary<int, InvItemData>();
		compoundCharAttribArray = new Dictionary<int, CharAttrib>();
		compoundSupporterAttribArray = new Dictionary<int, SupporterAttrib>();
		
		// Array.Resize creates the array if it is null, keeps existing values, and pads with false
		// or trims to the lesson count.
		Array.Resize(ref tutorFlags, TUTOR_LESSON_COUNT);
		
		// If the inspector already supplied all four tables, loading happens right away. Otherwise
		// it waits for a duplicate instance to supply the missing ones.
		if( testResourceLoadFinished() )
		{
			mainInstance.finishedResourceLoad();
		}
		
		if( persistentInstance )
		{
			GameObject.DontDestroyOnLoad(gameObject);
		}
	}
	
	private bool testResourceLoadFinished()
	{
		// Checks mainInstance rather than this, so a duplicate can ask whether the main instance
		// is now complete.
		if( mainInstance != null && mainInstance.charInfoRes != null && mainInstance.supporterInfoRes != null
			&& mainInstance.invItemInfoRes != null && mainInstance.stageInfoRes != null )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs once the resource tables are present. It trims static tables in offline mode, loads or
	/// creates the game, repairs references and id counters, expires VIP status, and then notifies
	/// listeners.
	/// </summary>
	private void finishedResourceLoad()
	{
		if( !GameConfig.OnlineMode )
		{
			// These resizes change static arrays shared by every instance. Array.Resize pads with
			// zeros if a table is shorter than the target.
			Array.Resize(ref fameTable, MAX_RANK + 1);
			Array.Resize(ref salaryTable, MAX_RANK + 1);
			
			Array.Resize( ref CharAttrib.expTable, MAX_CHAR_LEVEL+1 );
			Array.Resize( ref InvItemInfo.modExpTable, MAX_MOD_LEVEL+1 );
		}
		
		// The && binds before ||, so a new game starts when initLoadGame is off, or when offline
		// and loadGame fails. Online with initLoadGame on, neither happens here.
		if( !initLoadGame || !GameConfig.OnlineMode && !loadGame() )
		{
			newGameItem();
		}
		
		
		
		// Deserialized equipment entries are separate objects. Each is replaced by the inventory
		// item with the same unique id, so equipment and inventory share objects. An id not found
		// in the inventory leaves null in that slot.
		foreach( CharAttrib tempCharAttrib in charAttribArray )
		{
			Int64 old_id = Int64.Parse( tempCharAttrib.charUniqueId );
			// Raises the static counter past every loaded id so new characters never reuse one.
			// Loaded ids 5 and 9 with a counter of 3 give a counter of 10.
			if( old_id >= CharAttrib.nextUniqueId )
			{
				CharAttrib.nextUniqueId = old_id + 1;
			}
			for( int i=0; i<CharAttrib.EQUIP_SLOT_COUNT; i++ )
			{
				InvItemData invItemData = tempCharAttrib.equipment[i];
				if( invItemData != null )
				{
					tempCharAttrib.equipment[i] = getItemData( invItemData.itemUniqueId );
				}
			}
		}
		
		foreach( SupporterAttrib tempSupporterAttrib in supporterAttribArray )
		{
			Int64 old_id = Int64.Parse( tempSupporterAttrib.charUniqueId );
			if( old_id >= SupporterAttrib.nextUniqueId )
			{
				SupporterAttrib.nextUniqueId = old_id + 1;
			}
			for( int i=0; i<SupporterAttrib.EQUIP_SLOT_COUNT; i++ )
			{
				InvItemData invItemData = tempSupporterAttrib.equipment[i];
				if( invItemData != null )
				{
					tempSupporterAttrib.equipment[i] = getItemData( invItemData.itemUniqueId );
				}
			}
		}
		
		// Items get the same treatment, so addInvItemNewSlot hands out ids above every loaded
		// item.
		foreach( InvItemData invItemData in invItemDataArray )
		{
			Int64 old_id = Int64.Parse( invItemData.itemUniqueId );
			if( old_id >= InvItemData.nextUniqueId )
			{
				InvItemData.nextUniqueId = old_id + 1;
			}
		}
		
		
		// VIP lapses only once vipLevelAvailableTime falls before today's midnight. The reset is
		// saved immediately, so it persists even if nothing else changes.
		if( vipLevel > 0 && vipLevelAvailableTime < DateTime.Today )
		{
			vipLevel = 0;
			useVipLevelChar = 0;
			saveGame();
		}
		
		if( finishedResourceLoadEvent != null )
		{
			finishedResourceLoadEvent();
		}
	}
	
	/// <summary>
	/// Builds a fresh game: a positive local uid, every timer started now, gift and VIP dates set
	/// to yesterday, starting items, and starting equipment.
	/// </summary>
	private void newGameItem()
	{
		{
			string dateString = DateTime.Now.Ticks.ToString("x");
			string temp_source = "P7u;" + dateString;
			// The uid is the string hash of a fixed prefix plus the current tick count in hex. A
			// hash at or below zero becomes 1 - h/2, which is always positive: -10 gives 6 and 0
			// gives 1.
			gameLocalUid = temp_source.GetHashCode();
			if( gameLocalUid <= 0 )
			{
				gameLocalUid = 1 - (gameLocalUid / 2);
			}
			// Editor builds divide large uids by 1000, so any value of 10,000,000 or more drops
			// below that.
			if(Application.isEditor && gameLocalUid>=10000000)
			{
				gameLocalUid /= 1000;
			}
		}
		
		int count;

		// All energy and salary clocks start now. Energy starts accruing from this moment, and
		// salary can be claimed at once.
		lastLoginTime =
		lastGenBattleEnergyTime =
		lastGenVersusEnergyTime =
		takeSalaryAvailableTime =
		resetStageAvailableTime =
			DateTime.Now;
		lastResetSalaryTakenDay = DateTime.Today;
		dayLoginStartDate = DateTime.Today.ToShortDateString();
		// These dates are yesterday rather than today, so they already read as earlier than today.
		// vipLevelAvailableTime set to yesterday means the VIP check treats the new player as
		// having no VIP, and generateEnergy's daily resets see the survival and draw dates as
		// past.
		lastGotDayLoginGiftDate = DateTime.Today.AddDays(-1);
		lastGotPayDayLoginGiftDate = DateTime.Today.AddDays(-1);
		lastGotVip1LoginGiftDate = DateTime.Today.AddDays(-1);
		lastGotVip2LoginGiftDate = DateTime.Today.AddDays(-1);
		lastGotVip3LoginGiftDate = DateTime.Today.AddDays(-1);
		vipLevelAvailableTime = DateTime.Today.AddDays(-1);
		lastPlaySurvivalTime = lastDrawPrizeTime = DateTime.Today.AddDays(-1);
		vipLoginStartDate = DateTime.Today.ToShortDateString();

		// allowFewer is true, so starting items are added regardless of bag space.
		for( count = 0; count < newgameInvItemInfo.Length; count++ )
		{
			addInvItemQty(newgameInvItemInfo[count], newgameInvItemQty[count], 0, true);
		}
		
		// Records achievement progress for characters already in charAttribArray, which in a new
		// game can only have come from the component's serialized data.
		if( OfflineManager.Instance != null )
		{
			foreach( CharAttrib charAttrib in charAttribArray )
			{
				OfflineManager.Instance.updateAchievementQuest( "QUALITY_CHAR_GE", charAttrib.quality, 1 );
				OfflineManager.Instance.updateAchievementQuest( "LEVEL_CHAR_GE", charAttrib.level, 0 );
				OfflineManager.Instance.updateAchievementOwnCharSupporter( "CHAR", charAttrib.charInfo.charInfoId, 1 );
			}
		}
		
		InvItemData replacedItemData;
		// The first equipItem call passes false and only tests whether the item fits (a
		// non-negative result). The item is then registered, which gives it a unique id, before
		// the second call equips it for real.
		foreach( CharAttrib tempCharAttrib in charAttribArray )
		{
			for( count = 0; count < newgameEquipment.Length; count++ )
			{
				InvItemData tempInvItemData = InvItemData.createItemData(newgameEquipment[count], 1,0);
				if( tempCharAttrib.equipItem( tempInvItemData, -1, out replacedItemData, false ) >= 0 )
				{
					addInvItemNewSlot( tempInvItemData );
					
					tempCharAttrib.equipItem( tempInvItemData, -1, out replacedItemData, true );
				}
			}
			if( !newgameEquipmentApplyAll )
			{
				break;
			}
		}
	}
	
	/// <summary>
	/// Writes four lines: header, version, serialized state, and a Base64 HMAC-MD5 of that state.
	/// Nothing is written while gameLocalUid is 0, so no file appears before a game exists.
	/// </summary>
	public void saveGame()
	{
		if( gameLocalUid == 0 )
		{
			Debug.Log("saveGame skipped");
			return;
		}
		string path = Application.persistentDataPath + "/" + saveFilename;

		// The same BOM-less UTF-8 encoder produces the hashed bytes and the file text, and
		// loadGame reads and hashes with the same settings.
		Encoding encoder = new UTF8Encoding(false);
		
		SaveSerializer serializer = new SaveSerializer();
		serializer.writeClassObject(this);
		String dataString = serializer.ToString();
		
		byte[] hmackey = generateHmackey(SAVE_VERSION);
		HMACMD5 md5 = new HMACMD5(hmackey);
		byte[] hash = md5.ComputeHash(encoder.GetBytes(dataString));
		
		// One array entry per file line. The serialized string must contain no line break, or
		// loadGame would read the hash from the wrong line.
		String[] temp_save_string_array = new String[4];
		temp_save_string_array[0] = SAVE_HEADER;
		temp_save_string_array[1] = SAVE_VERSION.ToString();
		temp_save_string_array[2] = dataString;
		temp_save_string_array[3] = Convert.ToBase64String(hash);
		
		// Write failures are only logged. The method returns normally and callers get no signal.
		try
		{
			System.IO.File.WriteAllLines( path, temp_save_string_array, encoder );
		}
		catch(System.IO.IOException e)
		{
			Debug.Log("saveGame fail " + e);
		}
		catch(SystemException e)
		{
			Debug.Log("saveGame fail " + e);
		}
	}
	
	/// <summary>
	/// Validates header, version (1 to SAVE_VERSION), data line and digest in that order, then
	/// deserializes and regenerates energy. Returns false on any failure or exception, and
	/// finishedResourceLoad then starts a new game.
	/// </summary>
	private bool loadGame()
	{
		string path = Application.persistentDataPath + "/" + saveFilename;
		
		Debug.Log("loadGame from " + path);
		try
		{
			Encoding encoder = new UTF8Encoding(false);
			string[] temp_save_array = System.IO.File.ReadAllLines(path,encoder);
			
			if( temp_save_array.Length < 1 || !temp_save_array[0].Equals(SAVE_HEADER) )
			{
				Debug.Log("loadGame fail, inappropriate game header");
				return false;
			}
			
			// TryParse writes the saveVersion field directly, so it holds the file's number even
			// when later checks fail.
			if( temp_save_array.Length < 2 || !int.TryParse(temp_save_array[1],out saveVersion) || saveVersion<=0 )
			{
				Debug.Log("loadGame fail, unrecognized save version");
				return false;
			}
			if( saveVersion > SAVE_VERSION )
			{
				Debug.Log("loadGame fail, incorrect save game version");
				return false;
			}
			
			if( temp_save_array.Length < 3  )
			{
				Debug.Log("loadGame fail, missing data");
				return false;
			}
			string temp_data = temp_save_array[2];
			
			if( temp_save_array.Length < 4  )
			{
				Debug.Log("loadGame fail, missing hash");
				return false;
			}
			string temp_hash = temp_save_array[3];
			
			
			// The key is derived from the version read from the file, the same way saveGame
			// derives it.
			byte[] hmackey = generateHmackey(saveVersion);
			HMACMD5 md5 = new HMACMD5(hmackey);
			byte[] digest = md5.ComputeHash(encoder.GetBytes(temp_data));
			// Any edit to the data line changes the digest, so the file is rejected before any
			// field is read.
			if( ! Convert.ToBase64String(digest).Equals(temp_hash) )
			{
				Debug.Log("loadGame fail, hash incorrect");
				return false;
			}
			
			SaveDeserializer deserializer = new SaveDeserializer(temp_data);
			deserializer.saveVersion = saveVersion;
			LoadSaveString(deserializer);
			Debug.Log("load game finish");

			// Credits energy and daily resets for the time since the last save. If anything
			// changed, it saves again right away.
			generateEnergy();

			return true;
		}
		catch(System.IO.IOException e)
		{
			Debug.Log("loadGame fail " + e);
			return false;
		}
		catch(System.ApplicationException e)
		{
			Debug.Log("loadGame fail " + e);
			return false;
		}
		catch(SerializationException e)
		{
			Debug.Log("loadGame fail " + e);
			return false;
		}
		catch(Exception e)
		{
			Debug.Log("loadGame fail " + e);
			return false;
		}
	}

	/// <summary>
	/// Reads every field into locals in AppendSaveString's order, then assigns them all at once. A
	/// read that throws leaves the current fields untouched. A missing object marker throws
	/// SerializationException, which loadGame catches.
	/// </summary>
	private void LoadSaveString( SaveDeserializer deserializer )
	{
		if( deserializer.readClassObjectStart())
		{
			int temp_gameLocalUid = deserializer.readInt();
			string	temp_playerName	= deserializer.readString();
			// A stored 0 becomes the string "0" here, unlike the supporter ids below, which map 0
			// back to empty.
			string	temp_playerUniqueId	= deserializer.readLong().ToString();
			int		temp_kingdomNameId = deserializer.readInt();
			int		temp_fame	= deserializer.readInt();
			int		temp_rank	= deserializer.readInt();
			int		temp_kingLevel = deserializer.readInt();
			int		temp_exp = deserializer.readInt();
			int		temp_cash = deserializer.readInt();
			int		temp_goldcoin = deserializer.readInt();
			int		temp_battleEnergy = deserializer.readInt();
			int		temp_versusEnergy	= deserializer.readInt();
			int temp_salaryTaken				= deserializer.readInt();
			int		temp_vipLevel				= deserializer.readInt();
			DateTime temp_lastLoginTime			= deserializer.readDateTimeSec();
			DateTime temp_lastGenBattleEnergyTime= deserializer.readDateTimeSec();
			DateTime temp_lastGenVersusEnergyTime= deserializer.readDateTimeSec();
			DateTime temp_lastResetSalaryTakenDay = deserializer.readDateTimeSec();
			DateTime temp_takeSalaryAvailableTime = deserializer.readDateTimeSec();
			
			DateTime temp_vipLevelAvailableTime = deserializer.readDateTimeSec();
			DateTime temp_lastPlaySurvivalTime = deserializer.readDateTimeSec();
			DateTime temp_lastDrawPrizeTime = deserializer.readDateTimeSec();

			List<CharAttrib> temp_charAttribArray			 = deserializer.readClassObjectList<CharAttrib>(CharAttrib.LoadSaveStringA);
			List<SupporterAttrib> temp_supporterAttribArray  = deserializer.readClassObjectList<SupporterAttrib>(SupporterAttrib.LoadSaveStringA);
			List<InvItemData> temp_invItemDataArray			 = deserializer.readClassObjectList<InvItemData>(InvItemData.LoadSaveStringA);
			int temp_invBagSize 							= deserializer.readInt();
			List<StageProgress> temp_stageProgressArray		= deserializer.readClassObjectList<StageProgress>(StageProgress.LoadSaveStringA);

			uint									temp_tutorFlag 	= deserializer.readUInt();
			int temp_charGetCount							= deserializer.readInt();
			int temp_maxCharLevel							= deserializer.readInt();
			int temp_battleWinCount							= deserializer.readInt();
			int temp_totalKoCount							= deserializer.readInt();
			int temp_maxChainCount							= deserializer.readInt();
			int temp_maxDamage								= deserializer.readInt();

			List<string>				temp_battleCharUniqueIds	= deserializer.readNumList<long>().ConvertAll<string>(Convert.ToString);
			long					temp_battleSupporterId		= deserializer.readLong();
			// 0 was written for an empty supporter id, so it is turned back into an empty string.
			string					temp_battleSupporterUniqueId= ((temp_battleSupporterId!=0) ? temp_battleSupporterId.ToString() : String.Empty);
			List<int>				temp_battleItemIds			= deserializer.readIntList();
			
			List<string>				temp_versusCharUniqueIds	= deserializer.readNumList<long>().ConvertAll<string>(Convert.ToString);
			long					temp_versusSupporterId		= deserializer.readLong();
			string					temp_versusSupporterUniqueId= ((temp_versusSupporterId!=0) ? temp_versusSupporterId.ToString() : String.Empty);
						
			int temp_totalAchievementPoint						= deserializer.readInt();

			string temp_dayLoginStartDate						= deserializer.readString();
			int temp_gotDayLoginGiftCount						= deserializer.readInt();
			int temp_gotPayDayLoginGiftCount					= deserializer.readInt();
			
			string temp_vipLoginStartDate						= deserializer.readString();
			int temp_gotVip1LoginGiftCount						= deserializer.readInt();
			int temp_gotVip2LoginGiftCount						= deserializer.readInt();
			int temp_dayPlaySurvivalCount						= deserializer.readInt();
			int temp_dayPlaySurvivalBestRecord					= deserializer.readInt();
			int temp_dayDrawPrizeCount = deserializer.readInt();
			
			List<AchievementOwnCharSupporter> temp_achievementOwnCharSupporterArray = deserializer.readClassObjectList<AchievementOwnCharSupporter>(AchievementOwnCharSupporter.LoadSaveStringA);
			List<AchievementQuest> temp_achievementQuestArray = deserializer.readClassObjectList<AchievementQuest>(AchievementQuest.LoadSaveStringA);
			DateTime temp_lastGotDayLoginGiftDate				= deserializer.readDateTimeSec();
			DateTime temp_lastGotPayDayLoginGiftDate			= deserializer.readDateTimeSec();
			DateTime temp_lastGotVip1LoginGiftDate				= deserializer.readDateTimeSec();
			DateTime temp_lastGotVip2LoginGiftDate				= deserializer.readDateTimeSec();
			
			List<int> temp_purchasedItemmallArray				= deserializer.readIntList();
			List<string> temp_keycodeUsedArray					= deserializer.readStringList();
			List<int> temp_rankingScoreArray					= deserializer.readIntList();
			// Older saves may hold fewer ranking scores. Padding to 4 zero entries keeps the
			// RankingScoreEnum indices valid: a list of 2 becomes [a, b, 0, 0].
			for( int i=temp_rankingScoreArray.Count; i<4; i++ )
			{
				temp_rankingScoreArray.Add(0);
			}
			
			// Defaults for version-1 files, which end before these fields. The VIP3 gift date
			// defaults to yesterday, as in newGameItem.
			int temp_useVipLevelChar						= 0;
			int temp_gotVip3LoginGiftCount					= 0;
			DateTime temp_lastGotVip3LoginGiftDate			= DateTime.Today.AddDays(-1);
			List<int> temp_keycodeUsedCountArray			= null;
			
			if( saveVersion > 1 )
			{
				temp_useVipLevelChar						= deserializer.readInt();
				temp_gotVip3LoginGiftCount					= deserializer.readInt();
				temp_lastGotVip3LoginGiftDate				= deserializer.readDateTimeSec();
			}
			if( saveVersion > 2 )
			{
				temp_keycodeUsedCountArray					= deserializer.readIntList();
			}

			// Checks the object end marker before any field is overwritten.
			deserializer.readClassObjectEnd();

			gameLocalUid				= temp_gameLocalUid;
			playerName					= temp_playerName;
			playerUniqueId				= temp_playerUniqueId;
			kingdomNameId				= temp_kingdomNameId;
			fame						= temp_fame;
			rank						= temp_rank;
			kingLevel					= temp_kingLevel;
			exp							= temp_exp;
			cash						= temp_cash;
			goldcoin					= temp_goldcoin;
			battleEnergy				= temp_battleEnergy;
			versusEnergy				= temp_versusEnergy;
			salaryTaken				= temp_salaryTaken;
			vipLevel					= temp_vipLevel;
			lastLoginTime				= temp_lastLoginTime;
			lastGenBattleEnergyTime	= temp_lastGenBattleEnergyTime;
			lastGenVersusEnergyTime	= temp_lastGenVersusEnergyTime;
			lastResetSalaryTakenDay	= temp_lastResetSalaryTakenDay;
			takeSalaryAvailableTime	= temp_takeSalaryAvailableTime;
			
			vipLevelAvailableTime		= temp_vipLevelAvailableTime;
			lastPlaySurvivalTime		= temp_lastPlaySurvivalTime;
			lastDrawPrizeTime		= temp_lastDrawPrizeTime;
			charAttribArray				= temp_charAttribArray;
			supporterAttribArray		= temp_supporterAttribArray;
			invItemDataArray			= temp_invItemDataArray;
			invBagSize					= temp_invBagSize;
			stageProgressArray			= temp_stageProgressArray;
			// Goes through the TutorBitFlag setter, which fills the existing tutorFlags array
			// rather than replacing it.
			TutorBitFlag				= temp_tutorFlag;
			charGetCount					= temp_charGetCount;
			maxCharLevel					= temp_maxCharLevel;
			battleWinCount					= temp_battleWinCount;
			totalKoCount					= temp_totalKoCount;
			maxChainCount					= temp_maxChainCount;
			maxDamage						= temp_maxDamage;

			battleCharUniqueIds			= temp_battleCharUniqueIds;
			battleSupporterUniqueId		= temp_battleSupporterUniqueId;
			battleItemIds					= temp_battleItemIds;
			
			versusCharUniqueIds			= temp_versusCharUniqueIds;
			versusSupporterUniqueId		= temp_versusSupporterUniqueId;
				
			totalAchievementPoint			= temp_totalAchievementPoint;

			dayLoginStartDate				= temp_dayLoginStartDate;
			gotDayLoginGiftCount			= temp_gotDayLoginGiftCount;
			gotPayDayLoginGiftCount		= temp_gotPayDayLoginGiftCount;
			vipLoginStartDate				= temp_vipLoginStartDate;
			gotVip1LoginGiftCount			= temp_gotVip1LoginGiftCount;
			gotVip2LoginGiftCount			= temp_gotVip2LoginGiftCount;
			dayPlaySurvivalCount			= temp_dayPlaySurvivalCount;
			dayPlaySurvivalBestRecord		= temp_dayPlaySurvivalBestRecord;
			dayDrawPrizeCount			= temp_dayDrawPrizeCount;
			
			achievementOwnCharSupporterArray	= temp_achievementOwnCharSupporterArray;
			achievementQuestArray	= temp_achievementQuestArray;
			lastGotDayLoginGiftDate		= temp_lastGotDayLoginGiftDate;
			lastGotPayDayLoginGiftDate		= temp_lastGotPayDayLoginGiftDate;
			lastGotVip1LoginGiftDate		= temp_lastGotVip1LoginGiftDate;
			lastGotVip2LoginGiftDate		= temp_lastGotVip2LoginGiftDate;

			purchasedItemmallArray		= temp_purchasedItemmallArray;
			keycodeUsedArray			= temp_keycodeUsedArray;
			rankingScoreArray			= temp_rankingScoreArray;
			
			useVipLevelChar								= temp_useVipLevelChar;
			gotVip3LoginGiftCount						= temp_gotVip3LoginGiftCount;
			lastGotVip3LoginGiftDate						= temp_lastGotVip3LoginGiftDate;

			// Files before version 3 have no counts, so the current list is cleared. It must
			// therefore already exist.
			if( temp_keycodeUsedCountArray != null ) {
				keycodeUsedCountArray		= temp_keycodeUsedCountArray;
			} else  {
				keycodeUsedCountArray.Clear();
			}
			// Pads counts to match the used keycodes, one each: 3 keycodes and no counts give [1,
			// 1, 1].
			for( int i=keycodeUsedCountArray.Count; i<keycodeUsedArray.Count; i++ ) {	// 舊存檔相容機制
				keycodeUsedCountArray.Add(1);
			}
		}
		else
		{
			throw new SerializationException("Inventory cannot null");
		}
	}

	/// <summary>
	/// Builds a fixed 64-byte HMAC key that saveGame and loadGame both use. Any change to the
	/// derivation makes every existing save fail the digest check.
	/// </summary>
	private static byte[] generateHmackey( int saveVersion )
	{
		byte[] key = new byte[64];
		key[0] = 0x00;
		key[1] = 0x00;
		key[2] = 0x00;
		key[3] = 0x00;
		key[4] = 0x00;
		key[5] = 0x00;
		key[6] = 0x00;
		key[7] = 0x00;
		for( int i=1; i<7; i++ )
		{
			key[i] ^= 100;
		}
		for( int i=8; i<64; i++ )
		{
			key[i] = (byte)(key[i-8] + 54);
			key[i] = (byte)(key[i] ^ key[i-7] ^ 26);
		}
		key[0] |= 1;
		key[63] |= 1;
		
		return key;
	}
	
	#region energy
	
	/// <summary>
	/// Public fields, so Unity can set them per instance in the inspector. Every energy method
	/// divides by them, so they must not be zero.
	/// </summary>
	public float BATTLE_ENERGY_PER_HOUR = 5;
	public float VERSUS_ENERGY_PER_HOUR = 1;
	
	/// <summary>
	/// Moves the battle-energy reference point to now plus the given seconds. A negative value
	/// places it in the past, so the next generateEnergy credits that time.
	/// </summary>
	public void syncLastGenBattleEnergyTime(long seconds)
	{
		lastGenBattleEnergyTime = DateTime.Now.AddSeconds(seconds);
	}
	public void syncLastGenVersusEnergyTime(long seconds)
	{
		lastGenVersusEnergyTime = DateTime.Now.AddSeconds(seconds);
	}
	
	/// <summary>
	/// Hours to full = missing points / rate - hours already accrued. With max 68, energy 58 and 5
	/// per hour that is 2 hours; after 0.5 hours accrued, 1.5 hours remain. Returns zero when full
	/// or already due.
	/// </summary>
	public TimeSpan fullBattleEnergyTime()
	{
		int tempEnergyMax = BattleEnergyMax;
		if( battleEnergy < tempEnergyMax )
		{
			DateTime nowTime = DateTime.Now;
			double needHours = (tempEnergyMax-battleEnergy)*1f/BATTLE_ENERGY_PER_HOUR - (nowTime-lastGenBattleEnergyTime).TotalHours;
			if( needHours > 0 )
			{
				return TimeSpan.FromHours(needHours);
			}
		}
		return new TimeSpan(0);
	}
	public TimeSpan fullVersusEnergyTime()
	{
		int tempEnergyMax = VersusEnergyMax;
		if( versusEnergy < tempEnergyMax )
		{
			DateTime nowTime = DateTime.Now;
			double needHours = (tempEnergyMax-versusEnergy)*1f/VERSUS_ENERGY_PER_HOUR - (nowTime-lastGenVersusEnergyTime).TotalHours;
			if( needHours > 0 )
			{
				return TimeSpan.FromHours(needHours);
			}
		}
		return new TimeSpan(0);
	}
	
	/// <summary>
	/// One point takes 1 / rate hours, so at 5 per hour the next point arrives 12 minutes after the
	/// reference point, less the time already elapsed.
	/// </summary>
	public TimeSpan nextAvailableGenBattleEnergyTime()
	{
		int tempEnergyMax = BattleEnergyMax;
		if( battleEnergy < tempEnergyMax )
		{
			DateTime nowTime = DateTime.Now;
			double needHours = 1/BATTLE_ENERGY_PER_HOUR - (nowTime-lastGenBattleEnergyTime).TotalHours;
			if( needHours > 0 )
			{
				return TimeSpan.FromHours(needHours);
			}
		}
		return new TimeSpan(0);
	}
	
	public TimeSpan nextAvailableGenVersusEnergyTime()
	{
		int tempEnergyMax = VersusEnergyMax;
		if( versusEnergy < tempEnergyMax )
		{
			DateTime nowTime = DateTime.Now;
			double needHours = 1/VERSUS_ENERGY_PER_HOUR - (nowTime-lastGenVersusEnergyTime).TotalHours;
			if( needHours > 0 )
			{
				return TimeSpan.FromHours(needHours);
			}
		}
		return new TimeSpan(0);
	}
	
	/// <summary>
	/// Converts elapsed time into energy, resets daily counters whose day has passed, and saves
	/// through mainInstance when anything changed. Returns whether it did.
	/// </summary>
	public bool generateEnergy()
	{
		bool timeChanged = false;

		DateTime nowTime = DateTime.Now;
		// 体力恢复
		int battleEnergyAdd = Mathf.FloorToInt( Mathf.Clamp( (float)((nowTime-lastGenBattleEnergyTime).TotalHours*BATTLE_ENERGY_PER_HOUR), 0, 10000) );
		int energyMax = BattleEnergyMax;
		if( battleEnergyAdd >= 1 )
		{
			// Reaching the cap sets energy to the maximum without lowering a value already above
			// it, and restarts the clock at now, so time beyond the cap is not banked.
			if( battleEnergy+battleEnergyAdd >= energyMax )
			{
				if( battleEnergy < energyMax )
				{
					battleEnergy = energyMax;
				}
				lastGenBattleEnergyTime = nowTime;
			}
			else
			{
				battleEnergy += battleEnergyAdd;
				// Below the cap the reference moves forward only by the time the added points
				// cost. After 2 points at 5 per hour it moves 0.4 hours, leaving 0.1 hours toward
				// the next point.
				lastGenBattleEnergyTime = lastGenBattleEnergyTime.AddHours(battleEnergyAdd/(double)BATTLE_ENERGY_PER_HOUR);
			}
			timeChanged = true;
		}
		
		int versusEnergyAdd = Mathf.FloorToInt( Mathf.Clamp( (float)((nowTime-lastGenVersusEnergyTime).TotalHours*VERSUS_ENERGY_PER_HOUR), 0, 10000) );
		energyMax = VersusEnergyMax;
		if( versusEnergyAdd >= 1 )
		{
			if( versusEnergy+versusEnergyAdd >= energyMax )
			{
				if( versusEnergy < energyMax )
				{
					versusEnergy = energyMax;
				}
				lastGenVersusEnergyTime = nowTime;
			}
			else
			{
				versusEnergy += versusEnergyAdd;
				lastGenVersusEnergyTime = lastGenVersusEnergyTime.AddHours(versusEnergyAdd/(double)VERSUS_ENERGY_PER_HOUR);
			}
			timeChanged = true;
		}
		
		// takeSalary sets the time to the next midnight after the final claim, so the counter
		// clears once that time has passed.
		if( salaryTaken >= SALARY_TAKEN_MAX && DateTime.Now >= takeSalaryAvailableTime )
		{
			salaryTaken = 0;
			timeChanged = true;
		}
		
		// The best record is cleared together with the daily survival count once
		// lastPlaySurvivalTime falls before today.
		if( dayPlaySurvivalCount > 0 && DateTime.Today > lastPlaySurvivalTime ) {
			dayPlaySurvivalCount = dayPlaySurvivalBestRecord = 0;
			timeChanged = true;
		}
		if( dayDrawPrizeCount > 0 && DateTime.Today > lastDrawPrizeTime ) {
			dayDrawPrizeCount = 0;
			timeChanged = true;
		}

		if( timeChanged )
		{
			mainInstance.saveGame();
		}
		
		return timeChanged;
	}
	
	#endregion
	
	#region resource
	
	/// <summary>
	/// NONE and any unknown value read as 0.
	/// </summary>
	public int getQuantityResource( QuantityResourceEnum quantityResourceType )
	{
		switch( quantityResourceType )
		{
		case QuantityResourceEnum.FAME:
			return fame;
		case QuantityResourceEnum.CASH:
			return cash;
		case QuantityResourceEnum.GOLDCOIN:
			return goldcoin;
		case QuantityResourceEnum.BATTLE_ENERGY:
			return battleEnergy;
		case QuantityResourceEnum.VERSUS_ENERGY:
			return versusEnergy;
		case QuantityResourceEnum.EXP:
			return exp;
		default:
			return 0;
		}
	}
	
	/// <summary>
	/// Fame is capped at MaxFame and both energies at their maxima. Cash and goldcoin have no cap,
	/// and EXP goes through gainExp so levels are applied.
	/// </summary>
	public void addQuantityResource( QuantityResourceEnum quantityResourceType, int changeValue )
	{
		switch( quantityResourceType )
		{
		case QuantityResourceEnum.CASH:
			cash += changeValue;
			break;
		case QuantityResourceEnum.GOLDCOIN:
			goldcoin += changeValue;
			break;
		case QuantityResourceEnum.FAME:
			fame += changeValue;
			if( fame > MaxFame )
			{
				fame = MaxFame;
			}
			break;
		case QuantityResourceEnum.BATTLE_ENERGY:
			battleEnergy += changeValue;
			if( battleEnergy > BattleEnergyMax )
			{
				battleEnergy = BattleEnergyMax;
			}
			break;
		case QuantityResourceEnum.VERSUS_ENERGY:
			versusEnergy += changeValue;
			if( versusEnergy > VersusEnergyMax )
			{
				versusEnergy = VersusEnergyMax;
			}
			break;
		case QuantityResourceEnum.EXP:
			gainExp(changeValue);
			break;
		}
	}
	
	/// <summary>
	/// Clamps at zero rather than going negative. FAME and EXP requests are ignored.
	/// </summary>
	public void removeQuantityResource( QuantityResourceEnum quantityResourceType, int changeValue )
	{
		switch( quantityResourceType )
		{
		case QuantityResourceEnum.CASH:
			cash -= changeValue;
			if( cash < 0 )
			{
				cash = 0;
			}
			break;
		case QuantityResourceEnum.GOLDCOIN:
			goldcoin -= changeValue;
			if( goldcoin < 0 )
			{
				goldcoin = 0;
			}
			break;
		case QuantityResourceEnum.FAME:
			break;
		case QuantityResourceEnum.BATTLE_ENERGY:
			battleEnergy -= changeValue;
			if( battleEnergy < 0 )
			{
				battleEnergy = 0;
			}
			break;
		case QuantityResourceEnum.VERSUS_ENERGY:
			versusEnergy -= changeValue;
			if( versusEnergy < 0 )
			{
				versusEnergy = 0;
			}
			break;
		case QuantityResourceEnum.EXP:
			break;
		}
	}
	
	/// <summary>
	/// Rank 0 or below gives null, meaning no modifier. Otherwise attack grows by 15 and defence by
	/// 10 per rank above the first: rank 3 gives attack +40 and defence +20.
	/// </summary>
	public static UnitAttribModifierInfo[] kingAttribModifierAtRank( int kingRank )
	{
		if( kingRank <= 0 )
		{
			return null;
		}
		UnitAttribModifierInfo[] tempAttribModifierInfoArray = new UnitAttribModifierInfo[2];
		tempAttribModifierInfoArray[0] = new UnitAttribModifierInfo();
		tempAttribModifierInfoArray[0].modifierType = UnitAttribModifierEnum.PHY_ATK_ADD;
		tempAttribModifierInfoArray[0].modifierValue = 10 + (kingRank-1)*15;
		tempAttribModifierInfoArray[1] = new UnitAttribModifierInfo();
		tempAttribModifierInfoArray[1].modifierType = UnitAttribModifierEnum.PHY_DEF_ADD;
		tempAttribModifierInfoArray[1].modifierValue = (kingRank-1)*10;
		return tempAttribModifierInfoArray;
	}
	
	public void syncSalaryAvailableTime( long second )
	{
		takeSalaryAvailableTime = DateTime.Now.AddSeconds(second);
	}
	
	public TimeSpan nextSalaryAvailabelTime()
	{
		if( takeSalaryAvailableTime >= DateTime.Now )
		{
			return takeSalaryAvailableTime-DateTime.Now;
		}
		return new TimeSpan(0);
	}
	
	/// <summary>
	/// Returns 1 when the cooldown has passed. Otherwise it returns -1 if claims remain today and
	/// -2 if the daily limit is reached.
	/// </summary>
	public int canTakeSalary()
	{
		if( DateTime.Now < takeSalaryAvailableTime )
		{
			if( salaryTaken < SALARY_TAKEN_MAX )
			{
				return -1;
			}
			else
			{
				return -2;
			}
		}
		return 1;
	}
	
	/// <summary>
	/// Each claim adds SalaryCash for the current rank. The first claim waits 5 minutes before the
	/// next, the second waits 15 ((2 × 2 - 1) × 5), and the claim reaching SALARY_TAKEN_MAX locks
	/// salary until next midnight.
	/// </summary>
	public bool takeSalary()
	{
		if( DateTime.Now < takeSalaryAvailableTime )
		{
			return false;
		}
		
		if( salaryTaken+1 < SALARY_TAKEN_MAX )
		{
			salaryTaken++;
			takeSalaryAvailableTime = DateTime.Now.AddMinutes( (2*salaryTaken-1)*5 );
		}
		else
		{
			salaryTaken++;
			takeSalaryAvailableTime = DateTime.Today.AddDays(1);
		}
		
		cash += SalaryCash;
		return true;
	}
	
	#endregion
	
	#region item management
	
	/// <summary>
	/// Gives the item a unique id from the static counter if it has none, records equipment-level
	/// achievement progress, sets the new flag and appends the item. Always returns true.
	/// </summary>
	private bool addInvItemNewSlot( InvItemData newInvItemData, bool newFlag = true )
	{
		if( string.IsNullOrEmpty(newInvItemData.itemUniqueId) )
		{
			newInvItemData.itemUniqueId = InvItemData.nextUniqueId++ + "";
		}
		
		if( OfflineManager.Instance != null && newInvItemData.itemInfo.itemClass==InvItemClass.EQUIP ) 
			OfflineManager.Instance.updateAchievementQuest( "LEVEL_EQUIP_GE", newInvItemData.modLevel+1, 0 );
		
		newInvItemData.newFlag = newFlag;
		invItemDataArray.Add(newInvItemData);
		return true;
	}
	
	/// <summary>
	/// Non-stack items get their own slot. Stack items are merged into the first stack with the
	/// same InvItemInfo object, and the method returns on that first match. A new slot is made only
	/// when no stack exists.
	/// </summary>
	public bool addInvItem( InvItemData newInvItemData, bool allowFewer )
	{
		if( !newInvItemData.isQtyItem && ( allowFewer || !isInvBagSizeFull() ) )
		{
			return addInvItemNewSlot( newInvItemData );
		}
		else
		{
			int tempQty = newInvItemData.qty;
			// Only the matched stack's qty changes, never the list, so the lazy iterator stays
			// valid.
			foreach( InvItemData existingInvItemData in findItemData(newInvItemData.itemInfo) )
			{
				existingInvItemData.qty += tempQty;
				tempQty = 0;
				return true;
			}
			if( tempQty > 0 )
			{
				if( allowFewer || !isInvBagSizeFull() )
				{
					tempQty = 0;
					return addInvItemNewSlot( newInvItemData );
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Non-stack items get one new slot per unit, each with quantity 1, and the number added is
	/// returned. Stack items put the whole quantity on the first matching stack, or open a new
	/// stack when none exists, and report itemQty.
	/// </summary>
	public int addInvItemQty( InvItemInfo itemInfo, int itemQty, int itemQuality, bool allowFewer )
	{
		if( itemQty <= 0 ) return 0;
		if( !InvItemInfo.isQtyItem(itemInfo.itemClass) )
		{
			if( !allowFewer && isInvBagSizeFull() )
			{
				return 0;
			}
			int resultQty = 0;
			for( int i=0; i<itemQty && ( allowFewer || !isInvBagSizeFull() ); i++ )
			{
				InvItemData newInvItemData =InvItemData.createItemData(itemInfo, 1, itemQuality);
				addInvItemNewSlot( newInvItemData );
				resultQty++;
			}
			return resultQty;
		}
		else
		{
			int tempQty = itemQty;
			// After the first stack takes the whole amount, tempQty is 0, so later matching stacks
			// receive nothing.
			foreach( InvItemData existingInvItemData in findItemData(itemInfo) )
			{
				existingInvItemData.qty += tempQty;
				tempQty = 0;
			}
			if( tempQty > 0 )
			{
				if( allowFewer || !isInvBagSizeFull() )
				{
					InvItemData invItemData =InvItemData.createItemData(itemInfo, itemQty, itemQuality);
					addInvItemNewSlot( invItemData );
				}
			}
			return itemQty;
		}
	}
	
	public bool isItemExist( int itemId )
	{
		foreach( InvItemData invItemData in invItemDataArray )
		{
			if( invItemData.itemInfo.itemId == itemId )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Totals quantity across every stack with the item id, so split stacks of 3 and 4 report 7.
	/// </summary>
	public int getItemQtyX(int itemId)
	{
		int qty = 0;
		foreach( InvItemData invItemData in invItemDataArray )
		{
			if( invItemData.itemInfo.itemId == itemId )
			{
				qty += invItemData.qty;
			}
		}
		return qty;
	}
	
	/// <summary>
	/// Lazy iterator over the live list. Callers must not add or remove inventory items while
	/// enumerating it.
	/// </summary>
	public IEnumerable<InvItemData> findItemData( int itemId )
	{
		foreach( InvItemData itemData in invItemDataArray )
		{
			if( itemData.itemInfo.itemId == itemId )
			{
				yield return itemData;
			}
		}
	}
	
	/// <summary>
	/// Matches by reference to the same InvItemInfo object, not by item id.
	/// </summary>
	public IEnumerable<InvItemData> findItemData( InvItemInfo itemInfo )
	{
		foreach( InvItemData itemData in invItemDataArray )
		{
			if( itemData.itemInfo == itemInfo )
			{
				yield return itemData;
			}
		}
	}
	
	/// <summary>
	/// Linear search by unique id. Null or empty ids return null without searching.
	/// </summary>
	public InvItemData getItemData( string itemUniqueId )
	{
		if( String.IsNullOrEmpty(itemUniqueId) )
		{
			return null;
		}
		foreach( InvItemData invItemData in invItemDataArray )
		{
			if( invItemData.itemUniqueId == itemUniqueId )
			{
				return invItemData;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Removes the item from the list and destroys the Unity object. Returns false, without
	/// destroying anything, when the item was not in the list.
	/// </summary>
	public bool removeInvItemSlot( InvItemData invItemData )
	{
		if( !invItemDataArray.Remove(invItemData) )
		{
			return false;
		}
		GameObject.Destroy(invItemData);
		return true;
	}

	/// <summary>
	/// Only stack items are handled. Without allowFewer an amount larger than the stack removes
	/// nothing. An emptied stack is removed and destroyed, and the return value is the amount
	/// actually taken.
	/// </summary>
	public int removeInvItemQtyAtSlot( InvItemData itemData, int itemQty, bool allowFewer )
	{
		if( itemQty<=0 ) return 0;
		if( !itemData.isQtyItem )
		{
			return 0;
		}
		if( !allowFewer && itemData.qty < itemQty )
		{
			return 0;
		}
		
		int resultQty = Mathf.Min(itemQty, itemData.qty);
		itemData.qty -= resultQty;
		
		if( itemData.qty <= 0 )
		{
			invItemDataArray.Remove(itemData);
			GameObject.Destroy(itemData);
		}
		
		return resultQty;
	}
	
	/// <summary>
	/// All-or-nothing unless allowFewer is set. When it is not, a dry-run pass first checks the
	/// total across all stacks and returns 0 if it is short.
	/// </summary>
	public int removeInvItemQty( InvItemInfo itemInfo, int itemQty, bool allowFewer )
	{
		if( itemQty<=0 ) return 0;
		if( !InvItemInfo.isQtyItem(itemInfo.itemClass) )
		{
			return 0;
		}

		int tempQty;
		if( !allowFewer )
		{
			tempQty = itemQty;
			for( int i=invItemDataArray.Count-1; i>=0; i-- )
			{
				InvItemData tempItemData = invItemDataArray[i];
				if( tempItemData.itemInfo != itemInfo )
				{
					continue;
				}
				int tempRemoveQty = Mathf.Min(tempQty,tempItemData.qty);
				tempQty -= tempRemoveQty;
			}
			if( tempQty>0 )
			{
				return 0;
			}
		}
		
		tempQty = itemQty;
		// Walks backwards so RemoveAt leaves unvisited indices valid, which also takes from the
		// newest stacks first. Stacks of 3 then 4 with a request for 5 remove the 4-stack and
		// leave 2 in the other; the method returns 5.
		for( int i=invItemDataArray.Count-1; i>=0; i-- )
		{
			InvItemData tempItemData = invItemDataArray[i];
			if( tempItemData.itemInfo != itemInfo )
			{
				continue;
			}
			int tempRemoveQty = Mathf.Min(tempQty,tempItemData.qty);
			tempItemData.qty -= tempRemoveQty;
			tempQty -= tempRemoveQty;
			if( tempItemData.qty<=0 )
			{
				invItemDataArray.RemoveAt(i);
				GameObject.Destroy(tempItemData);
			}
			if( tempQty <= 0 )
			{
				break;
			}
		}
		
		return itemQty-tempQty;
	}
	
	#endregion
	
	#region user management
	public void clearBattleInput()
	{
		battleStageInfo = null;
		battleEndLevelName = String.Empty;
	}
	
	private int getCharLevelGE( int level )
	{
		int result = 0;
		foreach( CharAttrib charAttrib in charAttribArray )
		{
			if( charAttrib.level >= level )
			{
				result++;
			}
		}
		return result;
	}
	
	private int getCharQulityGE( int quality )
	{
		int result = 0;
		foreach( CharAttrib charAttrib in charAttribArray )
		{
			if( charAttrib.quality >= quality )
			{
				result++;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Negative quality or level means the CharInfo defaults. The achievement calls receive the
	/// values as passed, before that replacement.
	/// </summary>
	public CharAttrib addCharAttrib( CharInfo charInfo, int quality, int level, bool allowFewer )
	{
		if( !allowFewer && isInvBagSizeFull() )
		{
			return null;
		}
		
		if( OfflineManager.Instance != null ) {
			OfflineManager.Instance.updateAchievementQuest( "QUALITY_CHAR_GE", quality, 1 );
			OfflineManager.Instance.updateAchievementQuest( "LEVEL_CHAR_GE", level, 0 );
			OfflineManager.Instance.updateAchievementOwnCharSupporter( "CHAR", charInfo.charInfoId, 1 );
		}
		
		CharAttrib resultCharAttrib = new CharAttrib();
		resultCharAttrib.charInfo = charInfo;
		resultCharAttrib.charUniqueId = CharAttrib.nextUniqueId++ + "";
		resultCharAttrib.kingdomNameId = charInfo.kingdomNameId;
		resultCharAttrib.quality = (quality<0) ? charInfo.defaultQuality : quality;
		resultCharAttrib.level = (level<0) ? charInfo.initLevel : level;
		resultCharAttrib.exp = 0;
		resultCharAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
		resultCharAttrib.addUnitAttrib = new UnitAttrib();
		resultCharAttrib.equipment = new InvItemData[CharAttrib.EQUIP_SLOT_COUNT];
		charAttribArray.Add(resultCharAttrib);
		return resultCharAttrib;
	}
	
	/// <summary>
	/// A negative quality means the SupporterInfo default quality. Returns null only when the bag
	/// check blocks.
	/// </summary>
	public SupporterAttrib addSupporterAttrib( SupporterInfo supporterInfo, int quality, bool allowFewer )
	{
		if( !allowFewer && isInvBagSizeFull() )
		{
			return null;
		}
		
		if( OfflineManager.Instance != null ) {
			OfflineManager.Instance.updateAchievementOwnCharSupporter( "SUPPORTER", supporterInfo.charInfoId, 1 );
		}
		
		SupporterAttrib resultSupporterAttrib = new SupporterAttrib();
		resultSupporterAttrib.supporterInfo = supporterInfo;
		resultSupporterAttrib.charUniqueId = SupporterAttrib.nextUniqueId++ + "";
		resultSupporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
		resultSupporterAttrib.quality = (quality<0) ? supporterInfo.defaultQuality : quality;
		resultSupporterAttrib.equipment = new InvItemData[SupporterAttrib.EQUIP_SLOT_COUNT];
		supporterAttribArray.Add(resultSupporterAttrib);
		return resultSupporterAttrib;
	}
	
	
	/// <summary>
	/// Scans from the end of the sorted progress list for a played stage of the requested
	/// difficulty. Survival-chapter stages are skipped unless includeSurvival is set. If none
	/// matches, it falls back to the first progress entry whatever its mode, and returns null only
	/// when there is no progress at all.
	/// </summary>
	public StageInfo getProgressStage( int hardMode, bool includeSurvival = false )
	{
		for( int i=stageProgressArray.Count-1; i>=0; i-- )
		{
			StageProgress itemStageProgress = stageProgressArray[i];
			if( itemStageProgress.playCount <= 0 )
			{
				continue;
			}
			StageInfo stageInfo = stageInfoRes.getStage(itemStageProgress.stageId);
			if( stageInfo == null )
			{
				continue;
			}
			if( !includeSurvival && stageInfo.chapterNameId == StageInfo.SURVIVAL_CHAPTER_ID )
			{
				continue;
			}
			if( stageInfo.hardMode != hardMode )
			{
				continue;
			}
			return stageInfo;
		}
		
		if( stageProgressArray.Count > 0 )
		{
			return stageInfoRes.getStage(stageProgressArray[0].stageId);
		}
		return null;
	}
	
	/// <summary>
	/// Returns the stage of the same difficulty whose prerequisite is the given stage, but only if
	/// the player currently meets its requirements. The search stops at the first such stage found
	/// from the end of the table.
	/// </summary>
	public StageInfo getNextStageEnabled( StageInfo stageInfo )
	{
		if( stageInfo == null )
		{
			return null;
		}
		for( int i=stageInfoRes.stageInfoArray.Length-1; i>=0; i-- )
		{
			StageInfo testStageInfo = stageInfoRes.stageInfoArray[i];
			if( testStageInfo == null )
			{
				continue;
			}
			if( testStageInfo.hardMode == stageInfo.hardMode
				&& testStageInfo.reqStageId == stageInfo.stageId)
			{
				if( isStageRequirementPass(testStageInfo) > 0 )
				{
					return testStageInfo;
				}
				return null;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Result codes: -1 not enough battle energy, -2 king level too low, -3 another fame, rank or
	/// cost requirement unmet, -4 prerequisite stage not won, -5 one-time stage already won, 1
	/// allowed.
	/// </summary>
	public int isStageRequirementPass( StageInfo stageInfo )
	{
		if( battleEnergy < stageInfo.payBattleEnergy )	// 體力不足
		{
			return -1;
		}
		if( kingLevel < stageInfo.reqKingLevel )
		{
			return -2;
		}
		if( fame < stageInfo.reqFame || rank < stageInfo.reqRank
			|| cash < stageInfo.payCash || goldcoin < stageInfo.payGoldCoin
			|| versusEnergy < stageInfo.payVersusEnergy )
		{
			return -3;
		}
		
		if( stageInfo.reqStageId != 0 )
		{
			StageProgress stageProcess = getStageProcess(stageInfo.reqStageId);
			if( stageProcess == null || stageProcess.winCount <= 0 )
			{
				return -4;
			}
		}
		if( stageInfo.oneTimeStage )
		{
			StageProgress stageProcess = getStageProcess(stageInfo.stageId);
			if( stageProcess != null && stageProcess.winCount > 0 )
			{
				return -5;
			}
		}
		return 1;
	}
	
	/// <summary>
	/// Same first three codes as isStageRequirementPass. -6 rejects one-time stages, -4 requires
	/// the prerequisite stage's quick-play count to reach that stage's reqQuickPlayLimit, and -5
	/// means this stage's quick-play limit is used up.
	/// </summary>
	public int isStageRequirementPassQuickPlay( StageInfo stageInfo )
	{
		if( battleEnergy < stageInfo.payBattleEnergy )	// 體力不足
		{
			return -1;
		}
		if( kingLevel < stageInfo.reqKingLevel )
		{
			return -2;
		}
		if( fame < stageInfo.reqFame || rank < stageInfo.reqRank || kingLevel < stageInfo.reqKingLevel
			|| cash < stageInfo.payCash || goldcoin < stageInfo.payGoldCoin
			|| battleEnergy < stageInfo.payBattleEnergy || versusEnergy < stageInfo.payVersusEnergy )
		{
			return -3;
		}
		if( stageInfo.oneTimeStage )
		{
			return -6;
		}
		if( stageInfo.reqStageId != 0 )
		{
			StageProgress stageProcess = getStageProcess(stageInfo.reqStageId);
			StageInfo prevStageInfo = stageInfoRes.getStage(stageInfo.reqStageId);
			if( stageProcess == null || prevStageInfo == null || stageProcess.quickPlayCount < prevStageInfo.reqQuickPlayLimit )
			{
				return -4;
			}
		}
		StageProgress currentStageProcess = getStageProcess(stageInfo.stageId);
		if( currentStageProcess != null && currentStageProcess.quickPlayCount >= stageInfo.reqQuickPlayLimit )
		{
			return -5;
		}
		return 1;
	}
	
	/// <summary>
	/// A stage is shown once it has been played or forced visible, or once its prerequisite has
	/// been won.
	/// </summary>
	public bool isShowStage( StageInfo stageInfo )
	{
		StageProgress stageProcess = getStageProcess(stageInfo.stageId);
		if( stageProcess != null )
		{
			if( stageProcess.forceShow || stageProcess.playCount > 0 )
			{
				return true;
			}
		}
		if( stageInfo.reqStageId != 0 )
		{
			StageProgress reqStageProcess = getStageProcess(stageInfo.reqStageId);
			if( reqStageProcess != null && reqStageProcess.winCount > 0 )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Subtracts costs without clamping, so call it only after the requirement check has returned
	/// 1.
	/// </summary>
	public void payStageRequirement( StageInfo stageInfo )
	{
		cash -= stageInfo.payCash;
		goldcoin -= stageInfo.payGoldCoin;
		
		battleEnergy -= stageInfo.payBattleEnergy;
		versusEnergy -= stageInfo.payVersusEnergy;
	}
	
	/// <summary>
	/// First-clear rewards apply when the stage has no recorded win, replay rewards otherwise. If
	/// updateStageProgress has already counted this win, the player gets replay rewards.
	/// </summary>
	public RewardItemReceived gainStageReward( StageInfo stageInfo, RewardItemRec rewardRec, int rewardItemQty )
	{
		RewardItemReceived rewardItemReceived = null;
		
		if( stageInfo != null )
		{
			StageProgress stageProcess = getStageProcess(stageInfo.stageId);
			if( stageProcess == null || stageProcess.winCount <= 0 )
			{
				addQuantityResource(QuantityResourceEnum.FAME, stageInfo.rewardFame);
				// The stage can raise rank but never lower it.
				rank = Mathf.Max( rank, stageInfo.rewardPromoteRank );
				gainExp(stageInfo.rewardExp);
				cash += stageInfo.rewardCash;
				goldcoin += stageInfo.rewardGoldcoin;
				if( battleEnergy < BattleEnergyMax )
				{
					// Energy rewards only fill toward the cap: with max 68, energy 66 and a reward
					// of 5, energy becomes 68.
					battleEnergy = Mathf.Min(battleEnergy + stageInfo.rewardBattleEnergy, BattleEnergyMax);
				}
				if( versusEnergy < VersusEnergyMax )
				{
					versusEnergy = Mathf.Min(versusEnergy + stageInfo.rewardVersusEnergy, VersusEnergyMax);
				}
			}
			else
			{
				addQuantityResource(QuantityResourceEnum.FAME, stageInfo.replayRewardFame);
				gainExp(stageInfo.replayRewardExp);
				cash += stageInfo.replayRewardCash;
				goldcoin += stageInfo.replayRewardGoldcoin;
				if( battleEnergy < BattleEnergyMax )
				{
					battleEnergy = Mathf.Min(battleEnergy + stageInfo.replayRewardBattleEnergy, BattleEnergyMax);
				}
				if( versusEnergy < VersusEnergyMax )
				{
					versusEnergy = Mathf.Min(versusEnergy + stageInfo.replayRewardVersusEnergy, VersusEnergyMax);
				}
			}
		}
		
		if( rewardRec != null )
		{
			rewardItemReceived = new RewardItemReceived();
			rewardItemReceived.sourceRec = rewardRec;
			rewardItemReceived.rewardItemQty = rewardItemQty;
			
			if( rewardRec.resourceType != QuantityResourceEnum.NONE )
			{
				addQuantityResource(rewardRec.resourceType, rewardItemQty);
			}
			else if( rewardRec.itemInfo != null )
			{
				// For non-stack items and for characters, rewardItemQty is passed as the quality
				// argument, not as a count. Characters are added at level 1.
				if( InvItemInfo.isQtyItem(rewardRec.itemInfo.itemClass) )
				{
					addInvItemQty( rewardRec.itemInfo, rewardItemQty, 0, true );
				}
				else
				{
					InvItemData newInvItemData = InvItemData.createItemData(rewardRec.itemInfo, 1, rewardItemQty);
					if( !addInvItemNewSlot( newInvItemData ) )
					{
						GameObject.Destroy(newInvItemData);
					}
					else
					{
						rewardItemReceived.itemData = newInvItemData;
					}
				}
			}
			else if( rewardRec.charBaseInfo != null )
			{
				if( rewardRec.charBaseInfo is CharInfo )
				{
					rewardItemReceived.charData = addCharAttrib( (CharInfo)rewardRec.charBaseInfo, rewardItemQty, 1, false );
				}
				else if( rewardRec.charBaseInfo is SupporterInfo )
				{
					rewardItemReceived.supporterData = addSupporterAttrib( (SupporterInfo)rewardRec.charBaseInfo, rewardItemQty, false );
				}
			}
		}
		
		return rewardItemReceived;
	}
	
	/// <summary>
	/// Quick play always pays its own reward set, with no first-clear distinction and the same
	/// energy caps.
	/// </summary>
	public void gainStageRewardQuickPlay( StageInfo stageInfo )
	{
		addQuantityResource(QuantityResourceEnum.FAME, stageInfo.quickPlayRewardFame);
		gainExp(stageInfo.quickPlayRewardExp);
		cash += stageInfo.quickPlayRewardCash;
		goldcoin += stageInfo.quickPlayRewardGoldcoin;
		if( battleEnergy < BattleEnergyMax )
		{
			battleEnergy = Mathf.Min(battleEnergy + stageInfo.quickPlayRewardBattleEnergy, BattleEnergyMax);
		}
		if( versusEnergy < VersusEnergyMax )
		{
			versusEnergy = Mathf.Min(versusEnergy + stageInfo.quickPlayRewardVersusEnergy, VersusEnergyMax);
		}
	}
	
	/// <summary>
	/// Returns the remaining wait for the first stage in the chapter whose reset time is still in
	/// the future, or zero if none is.
	/// </summary>
	public TimeSpan nextResetStageAvailableTime(int chapterNameId)
	{
		foreach( StageInfo tempStageInfo in stageInfoRes.stageInfoArray )
		{
			if( tempStageInfo == null || tempStageInfo.chapterNameId != chapterNameId )
			{
				continue;
			}
			StageProgress tempStageProgress = getStageProcess(tempStageInfo.stageId);
			if( tempStageProgress != null && tempStageProgress.resetStageAvailableTime > DateTime.Now )
			{
				return tempStageProgress.resetStageAvailableTime - DateTime.Now;
			}
		}
		return new TimeSpan(0);
	}
	
	public void syncResetStageAvailableTime(int chapterNameId, long seconds)
	{
		foreach( StageInfo tempStageInfo in stageInfoRes.stageInfoArray )
		{
			if( tempStageInfo == null || tempStageInfo.chapterNameId != chapterNameId )
			{
				continue;
			}
			StageProgress tempStageProgress = getStageProcess(tempStageInfo.stageId);
			if( tempStageProgress != null )
			{
				tempStageProgress.syncResetStageAvailableTime(seconds);
			}
		}
	}
	
	/// <summary>
	/// Pass 0 scans the chapter's stages and builds the flags. Pass 1 runs only when testCanReset
	/// is false and canReset is true, and zeroes each stage's quick-play count with a 7-day reset
	/// lock. Codes: -4 nothing to reset, -3 a stage is still locked, -1 no reset possible, 1
	/// success.
	/// </summary>
	public int resetStageQuickPlayCount(int chapterNameId, bool testCanReset)
	{
		bool canReset = false;
		bool quickPlayCountNonZero = false;
		bool availableTime = true;
		
		for( int actionIndex = 0; actionIndex<(testCanReset ? 1 : 2); actionIndex++ )
		{
			foreach( StageInfo tempStageInfo in stageInfoRes.stageInfoArray )
			{
				if( tempStageInfo == null || tempStageInfo.chapterNameId != chapterNameId )
				{
					continue;
				}
				StageProgress tempStageProgress = getStageProcess(tempStageInfo.stageId);
				if( tempStageProgress != null )
				{
					if( actionIndex == 0 )
					{
						availableTime &= tempStageProgress.resetStageAvailableTime <= DateTime.Now;
						quickPlayCountNonZero |= tempStageProgress.quickPlayCount > 0;
						canReset |= availableTime && quickPlayCountNonZero;
					}
					else if( actionIndex == 1 && canReset )
					{
						tempStageProgress.resetStageAvailableTime = DateTime.Now.AddDays(7);
						tempStageProgress.quickPlayCount = 0;
					}
				}
			}
		}
		
		if( !quickPlayCountNonZero ) {
			return -4;
		} else if( !availableTime ) {
			return -3;
		} else if( !canReset ) {
			return -1;
		}
		return 1;
	}
	
	#endregion
	
	/// <summary>
	/// Adds experience and levels up while the carried exp covers expTable[kingLevel], subtracting
	/// each cost. With hypothetical costs of 100 for level 1 and 200 for level 2, adding 250 at
	/// level 1 gives level 2 with 150 left. At the table's last level exp is capped at 999999.
	/// </summary>
	public bool gainExp( int expAdd )
	{
		bool levelUp = false;
		exp += expAdd;
		if( kingLevel < 1 )
		{
			kingLevel = 1;
		}
		while( true )
		{
			if( kingLevel+1 >= CharAttrib.expTable.Length )
			{
				if( exp > 999999 )
				{
					exp = 999999;
				}
				break;
			}
			else if( exp >= CharAttrib.expTable[ kingLevel ] )
			{
				exp -= CharAttrib.expTable[ kingLevel ];
				kingLevel++;
				if( OfflineManager.Instance != null )
					OfflineManager.Instance.updateAchievementQuest( "KING_LEVEL_GE", kingLevel, 0 );
				levelUp = true;
			}
			else
			{
				break;
			}
		}
		return levelUp;
	}
	
	/// <summary>
	/// Finds the stage's record with a probe object, creating one in sorted position if absent. A
	/// finished play adds a play; a win also adds a win and keeps the best time. Quick play
	/// increments its counter even when the play is not finished.
	/// </summary>
	public void updateStageProgress( int stageId, bool isFinish, bool isWin, int clearTime, int killCount, int maxChainCount, bool isQuickPlay = false )
	{
		if( isFinish && isWin )
		{
			battleWinCount++;
		}
		
		StageProgress newStageProgress = new StageProgress();
		newStageProgress.stageId = stageId;
		int tempIndex = stageProgressArray.BinarySearch(newStageProgress);
		
		if( tempIndex >= 0 )
		{
			newStageProgress = stageProgressArray[tempIndex];
		}
		
		if( isFinish )
		{
			newStageProgress.playCount++;
			if( isWin )
			{
				// The first win takes clearTime outright, because the stored best time is not
				// meaningful before any win.
				newStageProgress.bestClearTime = ( newStageProgress.winCount>0 ) ? Mathf.Min(newStageProgress.bestClearTime, clearTime) : clearTime;
				newStageProgress.winCount++;
				
				if( OfflineManager.Instance != null )
				{
					OfflineManager.Instance.updateAchievementQuest( "FINISH_STAGE", stageId, 1 );
				}
			}
			newStageProgress.bestKoCount = Mathf.Max(newStageProgress.bestKoCount, killCount);
			newStageProgress.bestChainCount = Mathf.Max(newStageProgress.bestChainCount, maxChainCount);
		}
		if( isQuickPlay )
		{
			newStageProgress.quickPlayCount++;
		}
		
		if( tempIndex < 0 )
		{
			stageProgressArray.Insert(~tempIndex, newStageProgress);
		}
	}
	
	/// <summary>
	/// Replaces the record with the same sort key, or inserts it in sorted position.
	/// </summary>
	public StageProgress updateStageProgress( StageProgress stageProcess )
	{
		int index = stageProgressArray.BinarySearch(stageProcess);
		if( index >= 0 )
		{
			stageProgressArray[index] = stageProcess;
		}
		else if( index < 0 )
		{
			stageProgressArray.Insert(~index, stageProcess);
		}
		return stageProcess;
	}
	
	/// <summary>
	/// Returns the stored record or null. It never creates one.
	/// </summary>
	public StageProgress getStageProcess( int stageId )
	{
		StageProgress stageProcess = new StageProgress();
		stageProcess.stageId = stageId;
		int index = stageProgressArray.BinarySearch(stageProcess);
		if( index >= 0 )
		{
			return stageProgressArray[index];
		}
		return null;
	}

	public bool isStageCleared( int stageId )
	{
		StageProgress stageProcess = new StageProgress();
		stageProcess.stageId = stageId;
		int index = stageProgressArray.BinarySearch(stageProcess);
		if( index >= 0 )
		{
			return stageProgressArray[index].winCount>0;
		}
		return false;
	}
	
	#region stat calculation
	
	/// <summary>
	/// Resolves the battle supporter and team characters by unique id, computes each character's
	/// attributes into one reused UnitAttrib, and sums hp × 0.15 + atk × 1.25 + def × 1.25 per
	/// character. For example hp 1000, atk 200 and def 100 contribute 525.
	/// </summary>
	public void calcTeamTotalPower( out int power )
	{
		power = 0;

		float powerValueModifier = 1;
		
		SupporterAttrib supporterAttrib = null;
		if( !String.IsNullOrEmpty(battleSupporterUniqueId) )
		{
			foreach( SupporterAttrib tempSupporterAttrib in supporterAttribArray )
			{
				if( battleSupporterUniqueId == tempSupporterAttrib.charUniqueId )
				{
					supporterAttrib = tempSupporterAttrib;
					break;
				}
			}
		}
		System.Collections.Generic.List<CharAttrib> tempCharAttribArray = new System.Collections.Generic.List<CharAttrib>();
		foreach( string charUniqueId in battleCharUniqueIds )
		{
			if( !string.IsNullOrEmpty(charUniqueId) )
			{
				foreach( CharAttrib tempCharAttrib in charAttribArray )
				{
					if( charUniqueId == tempCharAttrib.charUniqueId )
					{
						tempCharAttribArray.Add(tempCharAttrib);
						break;
					}
				}
			}
		}
		
		UnitAttrib tempUnitAttrib = new UnitAttrib();
		UnitAttribModifierInfo[] tempRankModifier = Inventory.kingAttribModifierAtRank(rank);
		
		foreach( CharAttrib tempCharAttrib in tempCharAttribArray )
		{
			bool useRankModiffier = false;
			// The rank bonus from kingAttribModifierAtRank applies only to characters with a
			// nonzero kingdom that matches the player's.
			if( tempCharAttrib.kingdomNameId != 0 && tempCharAttrib.kingdomNameId == kingdomNameId )
			{
				useRankModiffier = true;
			}
			tempCharAttrib.calcCurAttrib( tempUnitAttrib, supporterAttrib, useRankModiffier ? tempRankModifier : null, tempCharAttribArray );
			power += (int)(powerValueModifier* (tempUnitAttrib.hpMax*0.15f + tempUnitAttrib.phyAtk*1.25f + tempUnitAttrib.phyDef*1.25f) );
		}
		
		// Offline mode stores the result in totalZhanLi.
		if( !GameConfig.OnlineMode )
		{
			totalZhanLi = power;
		}
	}
	
	/// <summary>
	/// Same team and supporter resolution as calcTeamTotalPower, summing only attack and defence.
	/// </summary>
	public void calcTeamTotalAtkDef( out int totalAtk, out int totalDef )
	{
		totalAtk = totalDef = 0;
		SupporterAttrib supporterAttrib = null;
		if( !String.IsNullOrEmpty(battleSupporterUniqueId) )
		{
			foreach( SupporterAttrib tempSupporterAttrib in supporterAttribArray )
			{
				if( battleSupporterUniqueId == tempSupporterAttrib.charUniqueId )
				{
					supporterAttrib = tempSupporterAttrib;
					break;
				}
			}
		}
		System.Collections.Generic.List<CharAttrib> tempCharAttribArray = new System.Collections.Generic.List<CharAttrib>();
		foreach( string charUniqueId in battleCharUniqueIds )
		{
			if( !string.IsNullOrEmpty(charUniqueId) )
			{
				foreach( CharAttrib tempCharAttrib in charAttribArray )
				{
					if( charUniqueId == tempCharAttrib.charUniqueId )
					{
						tempCharAttribArray.Add(tempCharAttrib);
						break;
					}
				}
			}
		}
		
		UnitAttrib tempUnitAttrib = new UnitAttrib();
		UnitAttribModifierInfo[] tempRankModifier = Inventory.kingAttribModifierAtRank(rank);
		
		foreach( CharAttrib tempCharAttrib in tempCharAttribArray )
		{
			bool useRankModiffier = false;
			if( tempCharAttrib.kingdomNameId != 0 && tempCharAttrib.kingdomNameId == kingdomNameId )
			{
				useRankModiffier = true;
			}
			tempCharAttrib.calcCurAttrib( tempUnitAttrib, supporterAttrib, useRankModiffier ? tempRankModifier : null, tempCharAttribArray );
			totalAtk += tempUnitAttrib.phyAtk;
			totalDef += tempUnitAttrib.phyDef;
		}
	}

	/// <summary>
	/// Only battle-team characters and the battle supporter are checked. Returns the wearer's
	/// charUniqueNameId, or -1 if none of them has the item equipped.
	/// </summary>
	public int getItemEquipedToUniqueNameId( InvItemData invItemData )
	{
		foreach( string charUniqueId in battleCharUniqueIds )
		{
			if( !string.IsNullOrEmpty(charUniqueId) )
			{
				foreach( CharAttrib tempCharAttrib in charAttribArray )
				{
					if( tempCharAttrib.charUniqueId == charUniqueId && tempCharAttrib.isItemEquiped(invItemData) )
					{
						return tempCharAttrib.charInfo.charUniqueNameId;
					}
				}
			}
		}
		if( !string.IsNullOrEmpty(battleSupporterUniqueId) )
		{
			foreach( SupporterAttrib tempSupporterAttrib in supporterAttribArray )
			{
				if( tempSupporterAttrib.charUniqueId == battleSupporterUniqueId && tempSupporterAttrib.isItemEquiped(invItemData) )
				{
					return tempSupporterAttrib.supporterInfo.charUniqueNameId;
				}
			}
		}
		return -1;
	}

	public bool isItemEquiped( InvItemData invItemData )
	{
		foreach( string charUniqueId in battleCharUniqueIds )
		{
			if( !string.IsNullOrEmpty(charUniqueId) )
			{
				foreach( CharAttrib tempCharAttrib in charAttribArray )
				{
					if( tempCharAttrib.charUniqueId == charUniqueId && tempCharAttrib.isItemEquiped(invItemData) )
					{
						return true;
					}
				}
			}
		}
		if( !string.IsNullOrEmpty(battleSupporterUniqueId) )
		{
			foreach( SupporterAttrib tempSupporterAttrib in supporterAttribArray )
			{
				if( tempSupporterAttrib.charUniqueId == battleSupporterUniqueId && tempSupporterAttrib.isItemEquiped(invItemData) )
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public bool isBattleCharUniqueId( string charUniqueId )
	{
		foreach( string battleCharUniqueId in battleCharUniqueIds )
		{
			if( battleCharUniqueId == charUniqueId )
			{
				return true;
			}
		}
		return false;
	}
	
	public bool isBattleSupporterUniqueId( string charUniqueId )
	{
		if( !string.IsNullOrEmpty(battleSupporterUniqueId) && charUniqueId == battleSupporterUniqueId )
		{
			return true;
		}
		return false;
	}
	
	public bool isBattleItemId( int itemId )
	{
		foreach( int battleItemId in battleItemIds )
		{
			if( battleItemId == itemId )
			{
				return true;
			}
		}
		return false;
	}
	
	#endregion
	
	public CharAttrib getCharAttrib( string charUniqueId )
	{
		foreach( CharAttrib charAttrib in charAttribArray )
		{
			if( charAttrib.charUniqueId == charUniqueId )
				return charAttrib;
		}
		return null;
	}
	
	/// <summary>
	/// Refuses to remove a character in the battle team. The object is only dropped from the list,
	/// not destroyed.
	/// </summary>
	public bool removeCharAttrib( CharAttrib charAttrib )
	{
		if( isBattleCharUniqueId(charAttrib.charUniqueId) )
		{
			return false;
		}
		
		if( !charAttribArray.Remove(charAttrib) )
		{
			return false;
		}
		
		return true;
	}
	
	public SupporterAttrib getSupporterAttrib( string charUniqueId )
	{
		foreach( SupporterAttrib supporterAttrib in supporterAttribArray )
		{
			if( supporterAttrib.charUniqueId == charUniqueId )
				return supporterAttrib;
		}
		return null;
	}
	
	public bool removeSupporterAttrib( SupporterAttrib supporterAttrib )
	{
		if( isBattleSupporterUniqueId(supporterAttrib.charUniqueId) )
		{
			return false;
		}
		
		if( !supporterAttribArray.Remove(supporterAttrib) )
		{
			return false;
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Returns -1 when fame is below the current rank's cost and -2 at the top rank.
	/// fameTable[rank] is read first, so rank must already be within the table.
	/// </summary>
	public int canLevelUpRank()
	{
		if( fame < fameTable[rank] )
		{
			return -1;
		}
		else if( rank+1 >= fameTable.Length )
		{
			return -2;
		}
		return 1;
	}
	
	/// <summary>
	/// Spends the rank's fame cost and advances one rank: rank 0 with 200 fame leaves 50 at rank 1.
	/// </summary>
	public bool levelUpRank()
	{
		if( canLevelUpRank() < 0 )
		{
			return false;
		}
		
		fame -= fameTable[rank];
		rank++;
		if( OfflineManager.Instance != null )
		{
			OfflineManager.Instance.updateAchievementQuest( "RANK_GE", rank, 0 );
		}
		return true;
	}

	#region resource management
	
	/// <summary>
	/// Caps fame at the current rank's cost, so fame cannot build up beyond what the next promotion
	/// needs. Ranks past the end use the last entry.
	/// </summary>
	public int MaxFame
	{
		get
		{
			if( rank < fameTable.Length )
			{
				return fameTable[rank];
			}
			return fameTable[fameTable.Length-1];
		}
	}

	/// <summary>
	/// Returns false, so every bag-full guard in this class lets additions through.
	/// </summary>
	public bool isInvBagSizeFull()
	{
		return false;
	}
	#endregion
	
	#region reward conversion
	
	/// <summary>
	/// Only resource type 0 looks further. The new item, character and supporter uids are tested in
	/// that order, and an empty uid or "0" counts as absent.
	/// </summary>
	public RewardItemRec convertToRewardItemRec( GameEndStageRewardData.Data rewardData )
	{
		RewardItemRec rewardRec = new RewardItemRec();
		rewardRec.resourceType = (Inventory.QuantityResourceEnum)rewardData._resourceType;
		if( rewardData._resourceType == 0 ) {
			if( !string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0") ) {
				rewardRec.itemInfo = invItemInfoRes.getItemInfo(rewardData._itemOrCharInfoId);
			} else if( !string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0") ) {
				rewardRec.charBaseInfo = charInfoRes.getCharInfo(rewardData._itemOrCharInfoId);
			} else if( !string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0") ) {
				rewardRec.charBaseInfo = supporterInfoRes.getSupporterInfo(rewardData._itemOrCharInfoId);
			}
		}
		return rewardRec;
	}
	
	/// <summary>
	/// Looks up the objects the server reported as created by their uids, so those objects must
	/// already be in this inventory. Any lookup that finds nothing leaves that field null.
	/// </summary>
	public RewardItemReceived convertToRewardItemReceived( GameEndStageRewardData.Data rewardData, RewardItemRec sourceRec =null )
	{
		RewardItemReceived rewardItemReceived = new RewardItemReceived();
		rewardItemReceived.sourceRec = sourceRec != null ? sourceRec : convertToRewardItemRec(rewardData);
		rewardItemReceived.rewardItemQty = rewardData._randQty;
		
		
		if( rewardData._resourceType == 0 ) {
			if( !string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0") ) {
				rewardItemReceived.itemData = getItemData(rewardData._newItemUID);
			} else if( !string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0") ) {
				rewardItemReceived.charData = getCharAttrib(rewardData._newCharUID);
			} else if( !string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0") ) {
				rewardItemReceived.supporterData = getSupporterAttrib(rewardData._newSupporterUID);
			}
		}
		
		return rewardItemReceived;
	}
	
	#endregion


	/// <summary>
	/// Get-or-create keyed by (type &lt;&lt; 16) + charInfoId: type 1 with charInfoId 5 gives
	/// 65541. Keys stay distinct only while charInfoId is below 65536. Missing entries are inserted
	/// in sorted position so later binary searches still work.
	/// </summary>
	public AchievementOwnCharSupporter getAchievementOwnCharSupporter( int type, int charInfoId )
	{
		AchievementOwnCharSupporter item = new AchievementOwnCharSupporter();
		item._id = (type << 16) + charInfoId;
		int index = achievementOwnCharSupporterArray.BinarySearch(item);
		if( index >= 0 )
		{
			return achievementOwnCharSupporterArray[index];
		}
		item._type = type;
		item._charInfoId = charInfoId;
		achievementOwnCharSupporterArray.Insert(~index, item);
		return item;
	}

	/// <summary>
	/// Get-or-create by id. The new entry is inserted where BinarySearch reported it belongs.
	/// </summary>
	public AchievementQuest getAchievementQuest( int id )
	{
		AchievementQuest item = new AchievementQuest();
		item._id = id;
		int index = achievementQuestArray.BinarySearch(item);
		if( index >= 0 )
		{
			return achievementQuestArray[index];;
		}
		achievementQuestArray.Insert(~index, item);
		return item;
	}
	
	/// <summary>
	/// Caches the result per item id on first request, including a null result. Later changes to
	/// itemCompoundInfoRes are not seen.
	/// </summary>
	public InvItemData getCompoundItem( int itemId )
	{
		if( compoundItemDataArray.ContainsKey(itemId) )
		{
			return compoundItemDataArray[itemId];
		}
		InvItemData invItemData = itemCompoundInfoRes.getCompoundItem(itemId);
		compoundItemDataArray.Add(itemId, invItemData);
		return invItemData;
	}
	
	public CharAttrib getCompoundChar( int itemId )
	{
		if( compoundCharAttribArray.ContainsKey(itemId) )
		{
			return compoundCharAttribArray[itemId];
		}
		CharAttrib charAttrib = itemCompoundInfoRes.getCompoundChar(itemId);
		compoundCharAttribArray.Add(itemId, charAttrib);
		return charAttrib;
	}
	
	public SupporterAttrib getCompoundSupporter( int itemId )
	{
		if( compoundSupporterAttribArray.ContainsKey(itemId) )
		{
			return compoundSupporterAttribArray[itemId];
		}
		SupporterAttrib supporterAttrib = itemCompoundInfoRes.getCompoundSupporter(itemId);
		compoundSupporterAttribArray.Add(itemId, supporterAttrib);
		return supporterAttrib;
	}
	
	/// <summary>
	/// Returns -1 when the list lacks the index. DEFAULT and TOTAL_ZHAN_LI keep the highest score,
	/// TOTAL_KILL_MOB accumulates, and SURVIVAL_SCORE overwrites. The stored value is returned.
	/// </summary>
	public int updateRankingScore( RankingScoreEnum rankingScoreEnum, int score )
	{
		int index = (int)rankingScoreEnum;
		if( index >= rankingScoreArray.Count )
		{
			return -1;
		}
		switch( rankingScoreEnum )
		{
		case RankingScoreEnum.DEFAULT:
		case RankingScoreEnum.TOTAL_ZHAN_LI:
			if( score > rankingScoreArray[index] )
			{
				rankingScoreArray[index] = score;
			}
			break;
		case RankingScoreEnum.TOTAL_KILL_MOB:
			rankingScoreArray[index] += score;
			break;
		case RankingScoreEnum.SURVIVAL_SCORE:
			rankingScoreArray[index] = score;
			break;
		default:
			Debug.Log("no handle score");
			break;
		}
		return rankingScoreArray[index];
	}
}
