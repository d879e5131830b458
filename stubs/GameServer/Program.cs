// Stand-in game and account server, run by itself (see README):
//   dotnet run --project stubs/GameServer -- --port N [--data FILE]
// Lines typed on its input: "stop" closes the listener (the state stays), "start" opens it again, "quit" ends it,
// "cash USERNAME N" sets the cash of that account's player (as if spent elsewhere; the game learns it from the refusal of what it can no longer pay).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string dataFile = ServerData.DefaultFile;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--data": dataFile = args[i + 1]; break;
				default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
				}
			}
			if (port <= 0 || args.Length % 2 != 0)
			{
				Console.Error.WriteLine("usage: GameServer --port N [--data FILE]");
				return 2;
			}
			Server server = new Server(dataFile);
			server.Log = line => Console.WriteLine(line);
			server.Start(port);
			string command;
			while ((command = Console.ReadLine()) != null)
			{
				switch (command.Trim())
				{
				case "stop": server.Stop(); break;
				case "start": server.Start(port); break;
				case "quit": server.Stop(); return 0;
				default:
					string[] words = command.Trim().Split(' ');
					int cash;
					if (words.Length == 3 && words[0] == "cash" && int.TryParse(words[2], out cash))
					{
						Console.WriteLine(server.SetCash(words[1], cash) ? "cash of " + words[1] + " is " + cash : "no player " + words[1]);
					}
					break;
				}
			}
			// no input (started in the background): serve until the process is ended
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
