using System.Collections.Generic;

/// <summary>
/// Levels up an item (_type 1) or a character / supporter (_type 2) given by _uniqueId, paying
/// _reqMoney cash and _reqGoldcoin goldcoin; answer: GameConnectionEvent.qiangFaUpLevelEvent.
/// </summary>
public class GameQiangFaUpLevelCmd : GameConnectionCmd
{
	public int _type;
	public string _uniqueId;
	public int _mode;
	public int _jisiListLength;
	public int _reqMoney;
	public int _reqGoldcoin;
	public int _expAdd;

	public void reset()
	{
		_type = 0;
		_uniqueId = null;
		_mode = 0;
		_jisiListLength = 0;
		_reqMoney = 0;
		_reqGoldcoin = 0;
		_expAdd = 0;
	}

	public override string cmdName
	{
		get { return "qiangFaUpLevel"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["type"] = _type.ToString();
		form["uniqueId"] = _uniqueId ?? "0";
		form["mode"] = _mode.ToString();
		form["jisiListLength"] = _jisiListLength.ToString();
		form["reqMoney"] = _reqMoney.ToString();
		form["reqGoldcoin"] = _reqGoldcoin.ToString();
		form["expAdd"] = _expAdd.ToString();
	}
}
