// The "key = value" settings file the client ships (src/Resources/settings.txt), read by the
// server stand-in for its addresses.
using System;
using System.Collections.Generic;
using System.IO;

namespace Server
{
	public class Settings : Dictionary<string, string>
	{
		public static Settings Load(string path)
		{
			Settings settings = new Settings();
			foreach (string line in File.ReadAllLines(path)) {
				int eq = line.IndexOf('=');
				if (line.StartsWith("//") || eq < 0) {
					continue;
				}
				settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			return settings;
		}

		public string HttpServer { get { return this["http_server"].TrimEnd('/'); } }

		public void SetPort(int port)
		{
			UriBuilder uri = new UriBuilder(HttpServer);
			uri.Port = port;
			this["http_server"] = uri.Uri.GetLeftPart(UriPartial.Authority);
		}
	}
}
