using System.Collections.Generic;

/// <summary>
/// The server's system (announcement) messages, one text line each; read by SystemMessage.CreateNew.
/// </summary>
public class GameSystemMessageData : GameConnectionData
{
	public List<string> _msgList = new List<string>();
}
