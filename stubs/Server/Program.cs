// Stands in for the game's servers on this machine: started beside the client, it answers the
// requests the client really sends from the files in data/. Only the web server is here yet; the
// game and chat socket servers join it later.
//
// Usage: mono Server.exe [--settings FILE] [--port N] [--data DIR]
// The listening address is http_server from settings.txt (the same file the client reads its
// server address from); --port overrides its port.
using System;
using System.IO;
using System.Threading;

namespace Server
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string home = AppDomain.CurrentDomain.BaseDirectory;
			Settings settings = Settings.Load(Arg(args, "--settings") ?? Path.Combine(home, "settings.txt"));
			string port = Arg(args, "--port");
			if (port != null) {
				settings.SetPort(int.Parse(port));
			}

			WebServer web = new WebServer(settings, Arg(args, "--data") ?? Path.Combine(home, "data"));
			web.Start();
			Console.WriteLine("Web server listening on " + web.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}

		static string Arg(string[] args, string name)
		{
			int i = Array.IndexOf(args, name);
			return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
		}
	}
}
