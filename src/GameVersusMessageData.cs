using System.Collections.Generic;

/// <summary>
/// The server's versus (PvP) messages, one text line each; read by VersusMessage.CreateNew.
/// </summary>
public class GameVersusMessageData : GameConnectionData
{
	public List<string> _msgList = new List<string>();
}
