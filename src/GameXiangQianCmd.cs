using System.Collections.Generic;

/// <summary>
/// Gem sockets of an item: _mode 0 makes socket _slotIndex, 1 embeds _embedItemUID in it, 2 removes its gem; answer: GameConnectionEvent.qiangFaXiangQianEvent.
/// </summary>
public class GameXiangQianCmd : GameConnectionCmd
{
	public int _mode;
	public int _slotIndex;
	public int _reqMoney;
	public int _reqGoldcoin;
	public string _itemUID;
	public string _embedItemUID;

	public override string cmdName
	{
		get { return "xiangQian"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["mode"] = _mode.ToString();
		form["slotIndex"] = _slotIndex.ToString();
		form["reqMoney"] = _reqMoney.ToString();
		form["reqGoldcoin"] = _reqGoldcoin.ToString();
		form["itemUID"] = _itemUID ?? "0";
		form["embedItemUID"] = _embedItemUID ?? "0";
	}
}
