using System.Collections.Generic;

/// <summary>
/// End-of-stage rewards granted by the server. A row with _resourceType 0 is an object reward whose
/// new item/char/supporter UID says which kind it is ("0" or empty = not that kind); any other
/// _resourceType is an Inventory.QuantityResourceEnum amount (_randQty).
/// </summary>
public class GameEndStageRewardData : GameConnectionData
{
	public class Data
	{
		public int _resourceType;
		public int _itemOrCharInfoId;
		public string _newItemUID;
		public string _newCharUID;
		public string _newSupporterUID;
		public int _randQty;
	}

	public List<GameEndStageRewardData.Data> _dataList = new List<GameEndStageRewardData.Data>();
}
