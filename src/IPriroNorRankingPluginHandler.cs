/*
 * Each plug-in request (init, score upload, own rank, global rank, prize list, prize application,
 * competition rules) has a Fail and a Result callback, so an implementer handles both outcomes of
 * all seven requests.
 */
using UnityEngine;

/// <summary>
/// Callbacks of the PriroNor competition-ranking plug-in (each gets the plug-in's answer string).
/// </summary>
public interface IPriroNorRankingPluginHandler
{
	void OnInitFail(string param);
	void OnInitResult(string param);
	void OnUploadScoreFail(string param);
	void OnUploadScoreResult(string param);
	void OnGetCompetitionMyRankFail(string param);
	void OnGetCompetitionMyRankResult(string param);
	void OnGetCompetitionGlobalRankFail(string param);
	void OnGetCompetitionGlobalRankResult(string param);
	void OnGetPrizeInfoListFail(string param);
	void OnGetPrizeInfoListResult(string param);
	void OnApplyforPrizeFail(string param);
	void OnApplyforPrizeResult(string param);
	void OnGetRuleByCompetitionIdFail(string param);
	void OnGetRuleByCompetitionIdResult(string param);
}
