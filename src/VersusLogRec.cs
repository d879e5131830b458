/*
 * Serializable record of one versus-mode action: who acted on whom, plus each side's damage and SP
 * outcome for replay.
 */
using UnityEngine;

/**
对抗魂行记录,用于服务器存储
*/
[System.Serializable]
public class VersusLogRec
{
	public VersusAction actionType;
	public int actionPara;
	
	//攻击者
	public string sourceUniqueId;		
	
	//受攻击者
	public string targetUniqueId;	
	
	//--------------------------------以下用于录像播放-------------
	//攻击者
	public DamageResult sourceDamageResult;
	
	public int sourceSpChange;
	public int sourceSpResult;
	
	//受攻击者
	public DamageResult targetDamageResult;
	
	public int targetSpChange;
	public int targetSpResult;
	
	/// <summary>
	/// Shares storage with actionPara, so setting either overwrites the other.
	/// </summary>
	public int winSide 
	{
		get { return actionPara;}
		set { actionPara = value;}
	}
}
