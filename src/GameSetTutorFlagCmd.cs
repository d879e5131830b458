using System.Collections.Generic;

/// <summary>
/// Records a finished tutorial lesson on the server (already set locally); no one waits for the answer.
/// </summary>
public class GameSetTutorFlagCmd : GameConnectionCmd
{
	public Inventory.TutorLesson _tutorLesson;

	public override string cmdName
	{
		get { return "setTutorFlag"; }
	}

	public override void addFields(Dictionary<string, string> form)
	{
		form["tutorLesson"] = ((int)_tutorLesson).ToString();
	}
}
