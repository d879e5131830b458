/// <summary>
/// "playerInfo" section of the game login answer; every field is copied onto the Inventory field of
/// the same name (_id becomes playerUniqueId, _nickname playerName). UIDs are 0 for an empty slot.
/// </summary>
public class GameLoginPlayerInfoData : GameConnectionData
{
	public long _id;
	public string _nickname;
	public int _kingdomNameId;
	public int _fame;
	public int _rank;
	public int _kingLevel;
	public int _exp;
	public int _cash;
	public int _goldCoin;
	public int _battleEnergy;
	public int _versusEnergy;
	public int _charGetCount;
	public int _maxCharLevel;
	public int _battleWinCount;
	public int _totalKoCount;
	public int _maxChainCount;
	public int _maxDamage;
	public long _battleCharUID1;
	public long _battleCharUID2;
	public long _battleCharUID3;
	public long _battleSupportCharUID1;
	public int _battleItemID1;
	public int _battleItemID2;
	public int _battleItemID3;
	public long _versusCharUID1;
	public long _versusCharUID2;
	public long _versusCharUID3;
	public long _versusSupportCharUID1;
}
