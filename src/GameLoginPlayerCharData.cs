using System.Collections.Generic;

/// <summary>
/// "playerChar" section of the game login answer: one row per character, with its five equipment
/// slots as item UIDs (0 or less = empty).
/// </summary>
public class GameLoginPlayerCharData : GameConnectionData
{
	public class Data
	{
		public long _id;
		public int _charInfoId;
		public int _kingdomNameId;
		public int _quality;
		public int _level;
		public int _exp;
		public CharPrimaryAttrib _charPrimaryAttrib;
		public UnitAttrib _unitAttrib;
		public int[] _equipItemUIDs = new int[5];
	}

	public List<GameLoginPlayerCharData.Data> _dataList = new List<GameLoginPlayerCharData.Data>();
}
