using System;

namespace Host
{
	// dotnet run --project host -- [--data DIR] [--online URL] [--scene NAME] < script.txt
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = null, online = null, scene = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--data": data = args[i + 1]; break;
				case "--online": online = args[i + 1]; break;
				case "--scene": scene = args[i + 1]; break;
				default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
				}
			}
			if (args.Length % 2 != 0)
			{
				Console.Error.WriteLine("usage: Host [--data DIR] [--online URL] [--scene NAME] < script");
				return 2;
			}
			if (data == null)
			{
				data = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
			}
			Runner runner = new Runner(Console.Out);
			runner.Start(data, online, scene);
			// The Unity player seeds Random differently at each start (tests keep their fixed seeds).
			UnityEngine.Random.seed = Environment.TickCount;
			runner.RunScript(Console.In);
			return 0;
		}
	}
}
