using System;
using System.IO;
using Host;

// What the tests of many jobs do first: a fresh data folder, a program start that plays typed
// lines, the new player's and the returning player's way from the start page to the camp.
static class GameScripts
{
	public static readonly string[] newPlayer = { "wait 4", "tapat 480 320", "tap loginSetNickName nickname", "type Hero",
		"tap loginSetNickName btnRegisterNickname", "wait 3" };

	public static readonly string[] returningPlayer = { "wait 4", "tapat 480 320", "wait 3" };

	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static Runner Play(string dataDir, StringWriter output, params string[] lines)
	{
		Runner runner = new Runner(output);
		runner.Start(dataDir, null, null);
		foreach (string line in lines)
		{
			runner.Execute(line);
		}
		return runner;
	}
}
