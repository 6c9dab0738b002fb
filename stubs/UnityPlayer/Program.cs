// The start (Unity's player can't be had here): dotnet run --project stubs/UnityPlayer [-- [--data FOLDER]
// [--server ADDRESS] [SCENE]] runs the game from the scene named (loader when none) with the player's data in FOLDER
// (a new folder under data/ when none), on the server at ADDRESS (another program's; else on one it starts), reading
// the session's commands (Session.cs) from the standard input, one a line, to its end.
using System;
using System.IO;

namespace UnityPlayer
{
	static class Program
	{
		static void Main(string[] args)
		{
			string data = null, server = null, scene = "loader";
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					data = args[++i];
				else if (args[i] == "--server" && i + 1 < args.Length)
					server = args[++i];
				else
					scene = args[i];
			}
			data = Path.GetFullPath(data ?? Path.Combine("data", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")));
			using (var session = new Session(data, Console.Out, server))
			{
				session.Load(scene);
				string line;
				while ((line = Console.ReadLine()) != null && session.Run(line))
				{
				}
			}
		}
	}
}
