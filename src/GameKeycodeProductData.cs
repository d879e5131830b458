using System.Collections.Generic;

/// <summary>
/// What a keycode (gift code) grants: one reward row per resource. _resourceType is one of
/// "cash", "goldcoin", "item", "char", "supporter".
/// </summary>
public class GameKeycodeProductData : GameConnectionData
{
	public class Data
	{
		public string _resourceType;
		public int _itemOrCharInfoId;
		public int _qty;
	}

	public List<GameKeycodeProductData.Data> _dataList = new List<GameKeycodeProductData.Data>();
}
