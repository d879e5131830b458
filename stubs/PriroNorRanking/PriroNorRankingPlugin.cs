// Stand-in for the PriroNor competition-ranking native plug-in (see README): no ranking service can be reached here, so initialisation and every request answer through the handler's On*Fail callbacks with "NoneInternetConnection"; no competition is ever running.
using UnityEngine;

public static class PriroNorRankingPlugin
{
	public const string NO_CONNECTION = "NoneInternetConnection";

	private static bool _inited;

	public static void init(IPriroNorRankingPluginHandler handler)
	{
		_inited = false;
		if (handler != null)
		{
			handler.OnInitFail(NO_CONNECTION);
		}
	}

	public static bool isCompetitionStarting()
	{
		return _inited;
	}

	public static string getCompetitionInfo()
	{
		return string.Empty;
	}

	public static void uploadScore(IPriroNorRankingPluginHandler handler, int score, string antiCheat, string nickname)
	{
		handler.OnUploadScoreFail(NO_CONNECTION);
	}

	public static void getCompetitionGlobalRank(IPriroNorRankingPluginHandler handler)
	{
		handler.OnGetCompetitionGlobalRankFail(NO_CONNECTION);
	}

	public static void getPrizeInfoList(IPriroNorRankingPluginHandler handler)
	{
		handler.OnGetPrizeInfoListFail(NO_CONNECTION);
	}

	public static void applyforPrize(IPriroNorRankingPluginHandler handler, int prizeId, string phone)
	{
		handler.OnApplyforPrizeFail(NO_CONNECTION);
	}
}
