using System.Collections.Generic;

/// <summary>
/// The system-message lines to show; lines may carry [color#hex]..[/color] and [url#..]..[/url] markup.
/// </summary>
public class SystemMessage
{
	public List<string> _msg = new List<string>();

	public static SystemMessage CreateNew(GameSystemMessageData data)
	{
		SystemMessage message = new SystemMessage();
		if (data != null && data._msgList != null)
		{
			foreach (string line in data._msgList)
			{
				if (line != null)
				{
					message._msg.Add(line);
				}
			}
		}
		return message;
	}
}
