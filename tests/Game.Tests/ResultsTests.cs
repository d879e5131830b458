using System;
using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ResultsTests
{
	readonly ITestOutputHelper log;
	public ResultsTests(ITestOutputHelper log) { this.log = log; }

	[Fact]
	public void Scratch()
	{
		string dir = Path.Combine(Path.GetTempPath(), "results-" + Guid.NewGuid().ToString("N"));
		StringWriter output = new StringWriter();
		Runner runner = new Runner(output);
		runner.Start(dir, null, "Battle_stage");
		runner.Execute("wait 4");
		runner.Execute("down 885 565");
		for (int i = 0; i < 19; i++)
		{
			runner.Execute("wait 1");
			GUIStateHandler cur = GUITutorStateHandler.Instance.CurStateHandler;
			if (cur != null)
			{
				FieldInfo f = typeof(GUITutorBaseHandler).GetField("_tutorSubStep", BindingFlags.NonPublic | BindingFlags.Instance);
				log.WriteLine(i + " " + cur.GetType().Name + " sub " + f.GetValue(cur) + " rt " + Time.realtimeSinceStartup + " freeze " + GUIMain.Instance._freezeGUI);
			}
		}
		runner.Execute("up");
		foreach (GUIDraw d in EngineHost.LastRepaint) log.WriteLine(d.ToString() + " " + d.owner);
	}
}
