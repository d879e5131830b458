/*
 * Turns string callbacks from the ranking service into ranking state and lists for the RankingBase
 * notice methods. Init callbacks only set the status flags below. Upload, apply and rank callbacks
 * parse either bracketed comma text or JSON. The rank and prize handlers clear one of three lists
 * created in Awake, refill it through readRankInfo or readPrizeInfo, and then pass that same list
 * on. A result callback that arrives before Awake would find no list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PriroNorRanking : RankingBase, IPriroNorRankingPluginHandler
{
	private string _channelNum;
	
	/// <summary>
	/// Set by OnInitResult as soon as any init result arrives, even one it cannot parse.
	/// </summary>
	private bool _inited;
	/// <summary>
	/// Set only when the failure text is exactly NoneInternetConnection; nothing in this class
	/// clears it.
	/// </summary>
	private bool _noNetwork;
	private bool _networkError;
	/// <summary>
	/// False for init result -1 and true for 1 or 2; any other value leaves it as it was.
	/// </summary>
	private bool _enabled;
	/// <summary>
	/// Only meaningful when _enabled is true: true for init result 1, false for 2.
	/// </summary>
	private bool _competitionStarting;
	
	//我的排名
	private List<RankInfo> _myRankInfoList;
	
	//全球排名
	private List<RankInfo> _golbalRankInfoList;
	
	//奖励信息
	private List<CompetitionPrizeInfo> _prizeInfoList;
	
	/// <summary>
	/// Plain data holder; ToString joins all eleven fields with commas in declaration order and
	/// escapes nothing.
	/// </summary>
	public class CompetitionInfo
	{
		public string _id;
		public string _name;
		public string _marketId;
		public string _createTime;
		public string _startTime;
		public string _endTime;
		public string _prizeIntro;
		public string _ruleIntro;
		public string _status;
		public string _title;
		public string _content;
		public string ToString ()
		{
			return string.Format ("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", _id, _name, _marketId, _createTime,
			                      _startTime, _endTime, _prizeIntro, _ruleIntro, _status, _title, _content);
		}
	}

	/// <summary>
	/// Adds level fields, which readRankInfo fills only when the JSON has them.
	/// </summary>
	public class PriroNorRankInfo : RankInfo
	{
		public string _level;
		public string _levelName;
		public string ToString()
		{
			return string.Format("{0},{1},{2},{3},{4},{5}",_place,_uid,_score,_nickname,_level,_levelName);
		}
	}

	public class PriroNorPrizeInfo : CompetitionPrizeInfo
	{
		public string _status;
		public string _joinNum;
		public string _level;
		public string _levelName;
		public string _startTime;
		public string _endTime;
		public string ToString()
		{
			return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",_id,_name,_status,_joinNum,_prizeStatus,_myPlace,_myScore,_level,_levelName,_startTime,_endTime);
		}
	}
	
	private void Awake ()
	{
		_myRankInfoList = new List<RankInfo> ();
		_golbalRankInfoList = new List<RankInfo> ();
		_prizeInfoList = new List<CompetitionPrizeInfo> ();
	}
	
	private void OnDestroy ()
	{
	}
	
	#region implements
	
	/// <summary>
	/// Any other failure text sets no flag.
	/// </summary>
	public void OnInitFail(string param)
	{
		if (param == "NoneInternetConnection") {
			_noNetwork = true;
		} else if (param == "NetworkError") {
			_networkError = true;
		}
	}
	
	public void OnInitResult(string param)
	{
		_inited = true;
		// For example "2" gives enabled but not starting; non-integer text throws here, after
		// _inited is already true.
		int result = Int32.Parse(param);
		switch(result)
		{
			case -1:
				_enabled = false;
				break;
			case 1:
				_enabled = true;
				_competitionStarting = true;
				break;
			case 2:
				_enabled = true;
				_competitionStarting = false;
				break;
		}
	}
	
	public void OnUploadScoreFail (string param)
	{
		noticeUploadScoreResult (false, param);
	}
	
	public void OnUploadScoreResult (string param)
	{
		/*
		 (int)result,
            (int)competitionId,
            (int)score,
            (int)myPlace,
            (int)levelId,
            (int)levelName
         */
		
		var resultInfo = param.Replace("[", string.Empty).Replace("]", string.Empty).Split(',');
		
		// Brackets are stripped and the text split on commas, so "[200,7,1500,3,Gold]" gives five
		// fields and a Success notice; with fewer than five fields nothing is notified.
		if (resultInfo.Length >= 5) {
			int result = int.Parse (resultInfo [0]);
			int competitionId = int.Parse (resultInfo [1]);
			int score = int.Parse (resultInfo [2]);
			int myPlace = int.Parse (resultInfo [3]);
			string levelName = resultInfo [4];
			
			// A result code other than 200, 201 or 202 produces no notice.
			switch (result) {
			case 200:
				noticeUploadScoreResult (true, "Success");
				break;
			case 201:
				noticeUploadScoreResult (false, "UnknowError");
				break;
			case 202:
				noticeUploadScoreResult (false, "CompetitionEnded");
				break;
			}
		}
	}
	
	public void OnGetCompetitionMyRankFail (string param)
	{
		
	}
	
	public void OnGetCompetitionMyRankResult (string param)
	{
		// The user's own entry is added first, then each "top" entry in order; a missing userInfo
		// adds nothing, since readRankInfo returns early on null.
		JSONObject jsonObject = new JSONObject (param);
		
		JSONObject userInfoObject = jsonObject.GetField ("userInfo");
		JSONObject arrayObject = jsonObject.GetField ("top");
		
		// Clearing keeps repeated results from piling up, but the same list object is passed each
		// time, so anyone holding an earlier reference sees it change.
		_myRankInfoList.Clear ();
		
		readRankInfo (_myRankInfoList, userInfoObject);
		if (arrayObject != null) {
			for (int i = 0; i < arrayObject.list.Count; i++) {
				readRankInfo (_myRankInfoList, arrayObject [i]);
			}
		}
		
		noticeGetMyRankListResult(_myRankInfoList);
	}
	
	public void OnGetCompetitionGlobalRankFail (string param)
	{
	}
	
	/// <summary>
	/// Same parsing as the my-rank result, kept in its own list.
	/// </summary>
	public void OnGetCompetitionGlobalRankResult (string param)
	{
		JSONObject jsonObject = new JSONObject (param);
		
		JSONObject userInfoObject = jsonObject.GetField ("userInfo");
		JSONObject arrayObject = jsonObject.GetField ("top");
		
		_golbalRankInfoList.Clear ();

		readRankInfo (_golbalRankInfoList, userInfoObject);
		if (arrayObject != null) {
			for (int i = 0; i < arrayObject.list.Count; i++) {
				readRankInfo (_golbalRankInfoList, arrayObject [i]);
			}
		}
		
		noticeGetGlobalRankListResult (_golbalRankInfoList);
	}
	
	public void OnGetPrizeInfoListFail (string param)
	{
	}
	
	public void OnGetPrizeInfoListResult (string param)
	{
		JSONObject jsonObject = new JSONObject (param);
		JSONObject arrayObject = jsonObject.GetField ("list");
		
		// A missing "list" array still notifies, with an empty list.
		_prizeInfoList.Clear ();
		if (arrayObject != null) {
			for (int i = 0; i < arrayObject.list.Count; i++) {
				readPrizeInfo (_prizeInfoList, arrayObject [i]);
			}
		}
		
		noticeGetPrizeListResult (_prizeInfoList);
	}
	
	public void OnApplyforPrizeFail (string param)
	{
		// Failure is reported as -1 through the same notice that receives server result codes.
		noticeApplyPrizeResult (-1);
	}
	
	public void OnApplyforPrizeResult (string param)
	{
		int result = Int32.Parse(param);
		noticeApplyPrizeResult(result);
	}
	
	public void OnGetRuleByCompetitionIdFail (string param)
	{
	}
	
	public void OnGetRuleByCompetitionIdResult (string param)
	{
		JSONObject jsonObject = new JSONObject (param);
		string ruleIntro = jsonObject.GetField ("ruleintro").str;
		string prizeIntro = jsonObject.GetField ("prizeintro").str;
	}
	
	#endregion
	
	#region public methods
	
	/// <summary>
	/// Builds one PriroNorRankInfo from a JSON object and appends it to list; a null list or object
	/// adds nothing and returns null.
	/// </summary>
	public static RankInfo readRankInfo (List<RankInfo> list, JSONObject rankInfoObject)
	{
		if (list == null || rankInfoObject == null) {
			return null;
		}
		
		PriroNorRankInfo rankInfo = null;
		
		// An object with no keys appends a null entry and returns null.
		if (rankInfoObject.keys.Count > 0) {
			rankInfo = new PriroNorRankInfo ();
			// These four keys are read with no null check, unlike level and levelname.
			rankInfo._uid = rankInfoObject.GetField ("uid").str;
			rankInfo._score = rankInfoObject.GetField ("score").str;
			rankInfo._nickname = rankInfoObject.GetField ("nickname").str;
			rankInfo._place = rankInfoObject.GetField ("place").str;
			
			if (rankInfoObject.GetField ("level") != null) {
				rankInfo._level = rankInfoObject.GetField ("level").str;
			}
			if (rankInfoObject.GetField ("levelname") != null) {
				rankInfo._levelName = rankInfoObject.GetField ("levelname").str;
			}
		}
		
		list.Add (rankInfo);
		
		return rankInfo;
	}
	
	/// <summary>
	/// Unlike readRankInfo, this always creates an entry; "id" and "myPrizeStatus" must be integer
	/// text or int.Parse throws.
	/// </summary>
	public static CompetitionPrizeInfo readPrizeInfo (List<CompetitionPrizeInfo> list, JSONObject prizeInfoObject)
	{
		if (list == null || prizeInfoObject == null) {
			return null;
		}
		
		PriroNorPrizeInfo prizeInfo = new PriroNorPrizeInfo ();
		prizeInfo._id = Int32.Parse(prizeInfoObject.GetField ("id").str);
		prizeInfo._name = prizeInfoObject.GetField ("name").str;
		prizeInfo._status = prizeInfoObject.GetField ("status").str;
		prizeInfo._joinNum = prizeInfoObject.GetField ("joinNum").str;
		
		string prizeStatus = prizeInfoObject.GetField ("myPrizeStatus").str;
		int prizeStatusValue = int.Parse(prizeStatus);
		// The number is cast straight to PrizeStatus with no range check, so "1" becomes whichever
		// member has value 1.
		prizeInfo._prizeStatus = (CompetitionPrizeInfo.PrizeStatus)prizeStatusValue;
		prizeInfo._myPlace = prizeInfoObject.GetField ("myPlace").str;
		prizeInfo._myScore = prizeInfoObject.GetField ("myScore").str;
		
		if (prizeInfoObject.GetField ("level") != null) {
			prizeInfo._level = prizeInfoObject.GetField ("level").str;
		}
		if (prizeInfoObject.GetField ("levelname") != null) {
			prizeInfo._levelName = prizeInfoObject.GetField ("levelname").str;
		}
		
		prizeInfo._startTime = prizeInfoObject.GetField ("startTime").str;
		prizeInfo._endTime = prizeInfoObject.GetField ("endTime").str;
		
		list.Add (prizeInfo);
		
		return prizeInfo;
	}
	#endregion
}
