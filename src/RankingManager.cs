using UnityEngine;

/// <summary>
/// Holds the active competition ranking (a persistent object made on first use): PriroNorRanking
/// (started on the ranking plug-in) when GameConfig.EnablePriroNorRanking, otherwise a RankingBase
/// without a service.
/// </summary>
public class RankingManager : MonoBehaviour
{
	private static RankingManager _instance;

	private RankingBase _ranking;

	public static RankingManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (RankingManager)FindObjectOfType(typeof(RankingManager));
				if (_instance == null)
				{
					GameObject go = new GameObject("RankingManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<RankingManager>();
				}
			}
			return _instance;
		}
	}

	public RankingBase Ranking
	{
		get
		{
			if (_ranking == null)
			{
				_ranking = GetComponent<RankingBase>();
				if (_ranking == null)
				{
					if (GameConfig.EnablePriroNorRanking)
					{
						PriroNorRanking priroNorRanking = gameObject.AddComponent<PriroNorRanking>();
						_ranking = priroNorRanking;
						PriroNorRankingPlugin.init(priroNorRanking);
					}
					else
					{
						_ranking = gameObject.AddComponent<RankingBase>();
					}
				}
			}
			return _ranking;
		}
	}

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
