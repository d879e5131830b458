using System.Collections.Generic;

/// <summary>
/// "playerStageProgress" section of the game login answer: one row per stage played.
/// </summary>
public class GameLoginPlayerStageProgressData : GameConnectionData
{
	public class Data
	{
		public int _stageInfoId;
		public int _playCount;
		public int _winCount;
		public int _bestClearTime;
		public int _bestKoCount;
		public int _bestChainCount;
	}

	public List<GameLoginPlayerStageProgressData.Data> _dataList = new List<GameLoginPlayerStageProgressData.Data>();
}
