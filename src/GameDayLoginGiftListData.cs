using System.Collections.Generic;

/// <summary>
/// A login-gift list (day, pay-day or VIP): one reward row per day. _resourceType is one of
/// "cash", "fame", "goldcoin", "exp", "item", "char", "supporter".
/// </summary>
public class GameDayLoginGiftListData : GameConnectionData
{
	public class Data
	{
		public int _day;
		public string _resourceType;
		public int _itemOrCharInfoId;
		public int _quality;
		public int _qty;
	}

	public List<GameDayLoginGiftListData.Data> _dataList = new List<GameDayLoginGiftListData.Data>();
}
