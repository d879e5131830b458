using System.Collections.Generic;

/// <summary>
/// The item-mall product list; passed on to GUIShangChengStateHandler.buyVip.
/// </summary>
public class GameItemmallData : GameConnectionData
{
	public class Data
	{
		public string _productIdentifier;
	}

	public List<GameItemmallData.Data> _dataList = new List<GameItemmallData.Data>();
}
