// Stands in for the game's servers on this machine: started beside the client, it answers the
// requests the client really sends from the files in data/. Only the web server is here yet; the
// game and chat socket servers join it later.
//
// Usage: mono Server.exe
// The listening address is http_server from the settings.txt beside it (the same file the client
// reads its server address from).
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
			WebServer web = new WebServer(Settings.Load(Path.Combine(home, "settings.txt")), Path.Combine(home, "data"));
			web.Start();
			Console.WriteLine("Web server listening on " + web.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
