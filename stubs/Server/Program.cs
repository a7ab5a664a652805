// Stands in for the game's servers on this machine: started beside the client, it answers the
// requests the client really sends from the files in data/: the web server, and the socket server
// of the chat and the table game.
//
// Usage: mono Server.exe
// The listening addresses are http_server and game_port from the settings.txt beside it (the same
// file the client reads its server address from).
using System;
using System.IO;
using System.Threading;

namespace Server
{
	public static class Program
	{
		public static void Main()
		{
			string home = AppDomain.CurrentDomain.BaseDirectory;
			Settings settings = Settings.Load(Path.Combine(home, "settings.txt"));
			WebServer web = new WebServer(settings, Path.Combine(home, "data"));
			web.Start();
			Console.WriteLine("Web server listening on " + web.BaseUrl);
			new SocketServer(web, settings).Start();
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
