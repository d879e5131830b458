using System.Collections.Generic;

/// <summary>
/// One game-server request. Callers set the public fields, then queue it with
/// GameConnectionEvent.Instance.excuteCmd(cmd) (or run it at once with excute()); the answer comes
/// back through GameConnection's / GameConnectionEvent's events.
/// </summary>
public abstract class GameConnectionCmd
{
	/// <summary>Sends the request now through GameConnection (answers STATE_BUSY while another is in flight).</summary>
	public void excute()
	{
		GameConnection.instance().send(this);
	}

	/// <summary>Name of the command on the wire (form field "cmd").</summary>
	public abstract string cmdName { get; }

	/// <summary>Whether the request needs the account session token (all but the init/status check).</summary>
	public virtual bool requireLogin
	{
		get { return true; }
	}

	/// <summary>Adds this command's fields to the request form, named without the leading underscore.</summary>
	public virtual void addFields(Dictionary<string, string> form)
	{
	}
}
