using UnityEngine;

/// <summary>
/// One prize of a ranking competition and the player's standing for it.
/// </summary>
public class CompetitionPrizeInfo
{
	/// <summary>
	/// 0 (no value) means the status is not known yet.
	/// </summary>
	public enum PrizeStatus
	{
		NO_PRIZE = 1,
		CAN_GET_PRIZE = 2,
		APPLYING_PRIZE = 3,
		GOT_RPIZE = 4,
	}

	public int _id;
	public string _name;
	public PrizeStatus _prizeStatus;
	public string _myPlace;
	public string _myScore;
}
