using System.Collections.Generic;

/// <summary>
/// "playerItem" section of the game login answer: one row per inventory item.
/// </summary>
public class GameLoginPlayerItemData : GameConnectionData
{
	public class Data
	{
		public long _id;
		public int _itemInfoId;
		public int _itemQty;
		public int _quality;
		public int _minLevel;
		public int _rare;
	}

	public List<GameLoginPlayerItemData.Data> _dataList = new List<GameLoginPlayerItemData.Data>();
}
