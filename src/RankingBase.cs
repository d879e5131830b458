using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Competition ranking: the commands the game sends (upload a score, read the global ranking and
/// the prize list, apply for a prize) and the static events that carry the answers back.
/// A subclass that implements IPriroNorRankingPluginHandler (PriroNorRanking) gets the answers of
/// the ranking plug-in and passes them on through the notice*Result helpers. Without a plug-in
/// handler every request fails at once ("NoRankingService").
/// </summary>
public class RankingBase : MonoBehaviour
{
	public delegate void OnGetRankListDelegate(List<RankInfo> rankInfoList);
	public delegate void OnGetPrizeListDelegate(List<CompetitionPrizeInfo> prizeInfoList);
	public delegate void OnUploadScoreDelegate(bool result, string status);
	public delegate void OnApplyPrizeDelegate(int result);

	public const string NO_SERVICE = "NoRankingService";

	public static event OnGetRankListDelegate onGetMyRankListEvent;
	public static event OnGetRankListDelegate onGetGlobalRankListEvent;
	public static event OnGetPrizeListDelegate onGetPrizeListEvent;
	public static event OnUploadScoreDelegate onUploadScoreEvent;
	public static event OnApplyPrizeDelegate onApplyPrizeEvent;

	// Set by challenge() (the player joined the running competition); the next survival result
	// is then uploaded.
	private bool _challenging;

	#region notices (answers from the plug-in)

	protected static void noticeUploadScoreResult(bool result, string status)
	{
		if (onUploadScoreEvent != null)
		{
			onUploadScoreEvent(result, status);
		}
	}

	protected static void noticeGetMyRankListResult(List<RankInfo> list)
	{
		if (onGetMyRankListEvent != null)
		{
			onGetMyRankListEvent(list);
		}
	}

	protected static void noticeGetGlobalRankListResult(List<RankInfo> list)
	{
		if (onGetGlobalRankListEvent != null)
		{
			onGetGlobalRankListEvent(list);
		}
	}

	protected static void noticeGetPrizeListResult(List<CompetitionPrizeInfo> list)
	{
		if (onGetPrizeListEvent != null)
		{
			onGetPrizeListEvent(list);
		}
	}

	protected static void noticeApplyPrizeResult(int result)
	{
		if (onApplyPrizeEvent != null)
		{
			onApplyPrizeEvent(result);
		}
	}

	#endregion

	#region commands

	private IPriroNorRankingPluginHandler pluginHandler
	{
		get { return this as IPriroNorRankingPluginHandler; }
	}

	public void applyforPrize(int prizeId, string phone)
	{
		if (pluginHandler == null)
		{
			noticeApplyPrizeResult(-1);
			return;
		}
		PriroNorRankingPlugin.applyforPrize(pluginHandler, prizeId, phone);
	}

	/// <summary>
	/// Sends a score (with the anti-cheat string and, when given, the nickname to show).
	/// Ends the current challenge.
	/// </summary>
	public void uploadScore(int score, string antiCheat, string nickname)
	{
		_challenging = false;
		if (pluginHandler == null)
		{
			noticeUploadScoreResult(false, NO_SERVICE);
			return;
		}
		PriroNorRankingPlugin.uploadScore(pluginHandler, score, antiCheat, nickname);
	}

	/// <summary>
	/// The player takes part in the running competition with the next survival play.
	/// </summary>
	public void challenge()
	{
		_challenging = isCompetitionStarting();
	}

	public bool isCompetitionStarting()
	{
		return pluginHandler != null && PriroNorRankingPlugin.isCompetitionStarting();
	}

	public bool getChallengeStatus()
	{
		return _challenging;
	}

	/// <summary>
	/// Text about the running competition; empty when there is none.
	/// </summary>
	public string getCompetitionInfo()
	{
		if (pluginHandler == null)
		{
			return string.Empty;
		}
		return PriroNorRankingPlugin.getCompetitionInfo() ?? string.Empty;
	}

	public void getGobalRank()
	{
		if (pluginHandler == null)
		{
			noticeGetGlobalRankListResult(null);
			return;
		}
		PriroNorRankingPlugin.getCompetitionGlobalRank(pluginHandler);
	}

	public void getPrizeList()
	{
		if (pluginHandler == null)
		{
			noticeGetPrizeListResult(new List<CompetitionPrizeInfo>());
			return;
		}
		PriroNorRankingPlugin.getPrizeInfoList(pluginHandler);
	}

	/// <summary>
	/// Shows a message box (the game's popup) with a title and a message.
	/// </summary>
	public void popupBox(string title, string message)
	{
		string text = string.IsNullOrEmpty(title) ? message : title + "\n" + message;
		if (GUIPopupStateHandler.Instance != null)
		{
			PopupInfo popupInfo = PopupInfo.Create(null, "rankingInfo", text,
			                                       PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else
		{
			Debug.Log("RankingBase.popupBox: " + text);
		}
	}

	#endregion
}
