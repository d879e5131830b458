/*
 * Holds build-wide settings as static members of one class: server and language enums, parallel
 * link tables, feature switches, item ids, product identifiers and a text resource group enum.
 * Nothing here runs logic. Values are set when the type initializes and are read elsewhere. The
 * four link arrays have fourteen entries each and line up by position, so an entry in LoginLink
 * belongs with the entry at the same index in GameConnectionLink, DownloadLink and DiscussLink.
 * Several strings are built from fields declared above them, so field order matters.
 */
using UnityEngine;

public static class GameConfig  {
	/// <summary>
	/// Const members are compiled into every call site, so changing them means rebuilding the
	/// callers; the other settings are mutable statics that can be reassigned at run time.
	/// </summary>
	public const int VersionCode = 1;
	public const ItemMallManager.IOSPayMethod iosPayMethod = ItemMallManager.IOSPayMethod.APPLE_STORE;

	/// <summary>
	/// Values are explicit and skip 1, so the enum is not contiguous; casting a ServerID to int
	/// yields the number shown here, not its ordinal position.
	/// </summary>
	public enum ServerID{
		SERVER_OFFLINE = 0,
		SERVER_OFFLINE_IOS = 2,
		DEMO_SERVER = 3,
		DEMO_SERVER2 = 4,
		SING_MA = 5,
		SERVER_360 = 6,
		SERVER_CM = 7,
		SERVER_UNICOM = 8,
		SERVER_ZALROVIK = 9,
		SERVER_CHT_GOOGLE_PLAY = 10,

		SERVER_CHS_GOOGLE_PLAY = 11,
		APPLE_STORE_CHT = 12,
		APPLE_STORE = 13,
		SERVER_ZALROVIK_APPSTORE = 14,
	}
	 
	public enum LangVersion{
		ENG	= 0,
		CHS = 1,
		CHT = 2,
		CHN = 3,
	}

	/// <summary>
	/// These defaults must stay declared above LoginLink and GameConnectionLink, because static
	/// initializers run in text order; moving them below would leave those array entries null.
	/// </summary>
	public static string 	DefaultLoginLink = "http://game.example/account/";
	public static string	DefaultGameConnectionLink = "http://game.example/gamelogic/";

	/// <summary>
	/// Fourteen entries, index 0 to 13, aligned position by position with GameConnectionLink; index
	/// 12 holds no address in either array.
	/// </summary>
	public static string[] LoginLink = new string[] {
		DefaultLoginLink,
		DefaultLoginLink,
		DefaultLoginLink,
		DefaultLoginLink,
		DefaultLoginLink,
		"http://203.0.113.10:15756/account/", 
		"http://203.0.113.10:15756/account/",
		DefaultLoginLink,
		"http://partner.example/account/",
		"http://cht.game.example:15756/account/",
		DefaultLoginLink,
		"http://cht.game.example:15756/account/",
		null,
		"http://partner.example/account/",
	};

	public static string[] GameConnectionLink = new string[] {
		DefaultGameConnectionLink, 
		DefaultGameConnectionLink,
		DefaultGameConnectionLink,
		DefaultGameConnectionLink,
		DefaultGameConnectionLink,
		"http://203.0.113.10:15756/gamelogic/", 
		"http://203.0.113.10:15756/gamelogic/",
		DefaultGameConnectionLink,
		"http://partner.example/gamelogic/",
		"http://cht.game.example:15756/gamelogic/",
		DefaultGameConnectionLink,							
		"http://cht.game.example:15756/gamelogic/",
		null,
		"http://partner.example/gamelogic/",
	};

	/// <summary>
	/// Only positions 0, 4, 11 and 13 hold a link; every other entry is null.
	/// </summary>
	public static string[] DownloadLink = new string[] {
		"itms://itunes.apple.com/us/app/san-guo-ge-dou-shu-zhong-guo-ban/id592938334?mt=8&uo=4",
		null, 
		null,
		null,
		"itms://itunes.apple.com/us/app/san-guo-ge-dou-shu-xin-ma-ban/id617856588?mt=8&uo=4",
		null,
		null,
		null,
		null,
		null,
		null,
		"itms://itunes.apple.com/us/app/san-guo-ge-dou-shu-fan-ti/id673061334?mt=8&uo=4",
		null,
		"itms://itunes.apple.com/us/app/wu-shuang-tian-xia/id715478573?mt=8&uo=4",
	};

	public static string APPSTORE_DISCUSS_LINK_PREFIX = "itms-apps://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=";
	/// <summary>
	/// Each non-null entry is the prefix above plus the numeric app id that ends the DownloadLink
	/// entry at the same position, and the null positions match DownloadLink's.
	/// </summary>
	public static string[] DiscussLink = new string[] {
		APPSTORE_DISCUSS_LINK_PREFIX + "592938334",
		null,
		null,
		null,
		APPSTORE_DISCUSS_LINK_PREFIX + "617856588",
		null,  
		null, 
		null,
		null,
		null,
		null,
		APPSTORE_DISCUSS_LINK_PREFIX + "673061334",
		null,
		APPSTORE_DISCUSS_LINK_PREFIX + "715478573",
	}; 

	public static bool 		OnlineMode = false;
	public static bool 		DebugMode = false;
	public static bool 		ValidateInSandBox = false;
	public static bool 		DisplayBuildInfo = false;
	public static string	BuildInfo = "Build20131031-b1";
	public static ServerID 	GameServerID = ServerID.SERVER_OFFLINE;
	public static bool 		ForceDemoAccToDemoServer = true;
	public static bool		EnableChargeGoldcoin = true;
	public static bool		EnableContactButton = true;
	public static bool		EnableBackgroundMusic = true;
	public static bool		EnableSoundEffect = true;
	public static bool		DisplaySoundPage = false;
	public static bool		EnableLoadingScene = true;
	public static bool		EnableLoginBypass = false;
	public static bool		EnableSlotItemUpQuality = true;
	public static bool		EnableChapterOneLowAbility = false;
	public static bool		EnableAllyBacking = false; 
	public static bool		GuestCharControlable = false;
	public static int		ReviveItemInfoId = 4043;
	public static int		CompoundSkillItemInfoId = 4231;
	public static int		DrawEggTicketItemInfoId = 4232;
	public static bool		EnableSpecialBullet = true;

	public static string    DEBUG_LOCAL_LOGIN = "http://10.2.216.193:90/account/";
	public static string	DEBUG_LOCAL_GAMECONNECTION = "http://10.2.216.193:90/gameLogic/";


	public static LangVersion GameLangVersion = LangVersion.CHS;
	/// <summary>
	/// The product identifiers below are concatenated once, when the type initializes, so
	/// reassigning GameIdentifier later leaves them unchanged; for example, REVIVE_IDENTIFIER is
	/// GameIdentifier followed by ".revive".
	/// </summary>
	public static string	GameIdentifier = "com.albelix.fruityrobo.chs";

	public static string	REVIVE_IDENTIFIER = GameIdentifier + ".revive";
	public static string	VIP1_IDENTIFIER = GameIdentifier + ".vip1";
	public static string	VIP2_IDENTIFIER = GameIdentifier + ".vip2";
	public static string	VIP3_IDENTIFIER = GameIdentifier + ".vip3";
	/// <summary>
	/// The value is set by the suffix string, not the field name: this one ends in .goldcoin60, and
	/// the two below end in .goldcoin200 and .goldcoin500.
	/// </summary>
	public static string	GOLDCOIN20_IDENTIFIER = GameIdentifier + ".goldcoin60";
	public static string	GOLDCOIN150_IDENTIFIER = GameIdentifier + ".goldcoin200";
	public static string	GOLDCOIN300_IDENTIFIER = GameIdentifier + ".goldcoin500";


	public static bool		EnableFlurry = false;

	public static bool		EnablePriroNor = false;
	public static bool		EnablePriroNorRanking = false;
	public static int		StageDropMaterialId = 0;

	public static bool 		EnableLogoDisplay = true;
	public static bool		EnableAlvoRoOpeningPage = true;

	public enum TextResGroupEnum{
		Attribute					= 0,
		Rare						= 1,  
		Modifier					= 2,
		ItemClass					= 3,
		ItemType					= 4,
		WeaponType					= 5,
		Kingdom						= 6,
		Char						= 7, 
		Map							= 8,
		Stage						= 9,
		Chapter						= 10,
		Item						= 11,
		Skill						= 12,
		Rank						= 13,
		ModifierTitle				= 14,
		Extra						= 15,
		Popup						= 16,
		CutScene					= 17,
		GuiTutor					= 18,
		LogMessage					= 19,
		TeamModifier				= 20,
		Producer					= 21,
		ItemDesc					= 22,
	};

	public static int			UP_LEVEL_JISI_CARD_NUM	= 5;
	public static bool			ENABLE_360_LOGIN = false;
	public static bool			ENABLE_360_LOGO = false;
	public static bool			ENABLE_360_GAMECENTER = false;

	public static bool			ENABLE_QUICK_LOGIN = false;
	public static bool			ENABLE_KEYCODE_REGISTER = false;
	public static bool			DISABLE_WEB_LINK = false;
	public static bool			DISABLE_3KO_LINK = false;

	public static bool 		UsePriroNorXiaoMiAppKey = false;
}
