using UnityEngine;

/// <summary>
/// One row of a competition ranking (strings as the ranking service sends them).
/// </summary>
public class RankInfo
{
	public string _place;
	public string _uid;
	public string _score;
	public string _nickname;
}
