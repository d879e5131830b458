/*
 * Builds a VersusMessage from GameVersusMessageData by copying only its non-null lines, so null
 * data or a null list gives an empty message.
 */
using System.Collections.Generic;

/// <summary>
/// The versus-message lines to show.
/// </summary>
public class VersusMessage
{
	public List<string> _msg = new List<string>();

	public static VersusMessage CreateNew(GameVersusMessageData data)
	{
		VersusMessage message = new VersusMessage();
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
