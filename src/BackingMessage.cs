using System.Collections.Generic;

/// <summary>
/// The ally-backing message lines to show.
/// </summary>
public class BackingMessage
{
	public List<string> _msg = new List<string>();
}
