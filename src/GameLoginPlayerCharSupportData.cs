using System.Collections.Generic;

/// <summary>
/// "playerCharSupport" section of the game login answer: one row per supporter, with its two
/// equipment slots as item UIDs (0 or less = empty).
/// </summary>
public class GameLoginPlayerCharSupportData : GameConnectionData
{
	public class Data
	{
		public long _id;
		public int _charInfoId;
		public int _kingdomNameId;
		public int _quality;
		public int[] _equipItemUIDs = new int[2];
	}

	public List<GameLoginPlayerCharSupportData.Data> _dataList = new List<GameLoginPlayerCharSupportData.Data>();
}
