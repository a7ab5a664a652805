// Stands in for the game's web server (the PHP endpoints under sgHttpServerUrl): a plain
// HttpListener that answers each known path with a file from data/, read at Start. "{name}" in a
// file is replaced by the setting of that name, "{server}" by this server's own address and
// "{host}" by its host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Server
{
	public class WebServer
	{
		// Request path -> data file answering it.
		static readonly Dictionary<string, string> Routes = new Dictionary<string, string> {
			{ "/facebook/mobile.php", "login.json" },
			{ "/main/userinfo.php", "gameinfo.xml" },
			{ "/main/version.php", "version.json" },
		};

		readonly HttpListener _listener = new HttpListener();
		readonly Settings _settings;
		readonly string _dataDir;
		// Reply bodies by request path, filled in at Start.
		readonly Dictionary<string, byte[]> _replies = new Dictionary<string, byte[]>();

		public WebServer(Settings settings, string dataDir)
		{
			_settings = settings;
			_dataDir = dataDir;
		}

		public string BaseUrl { get { return _settings.HttpServer; } }

		// Paths and queries of the requests served, in order.
		public readonly List<string> Requests = new List<string>();

		public void Start()
		{
			foreach (KeyValuePair<string, string> route in Routes) {
				_replies[route.Key] = Encoding.UTF8.GetBytes(Fill(File.ReadAllText(Path.Combine(_dataDir, route.Value))));
			}
			_listener.Prefixes.Add(BaseUrl + "/");
			_listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		void Listen()
		{
			while (_listener.IsListening) {
				HttpListenerContext context;
				try {
					context = _listener.GetContext();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(Answer, context);
			}
		}

		void Answer(object state)
		{
			HttpListenerContext context = (HttpListenerContext)state;
			string path = context.Request.Url.AbsolutePath;
			lock (Requests) {
				Requests.Add(context.Request.Url.PathAndQuery);
			}
			string file;
			byte[] body = new byte[0];
			if (Routes.TryGetValue(path, out file)) {
				body = _replies[path];
			} else {
				context.Response.StatusCode = 404;
			}
			Console.WriteLine(context.Response.StatusCode + " " + context.Request.Url.PathAndQuery);
			context.Response.ContentType = file != null && file.EndsWith(".xml") ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		string Fill(string text)
		{
			return Regex.Replace(text, @"\{(\w+)\}", m => {
				string value;
				if (m.Groups[1].Value == "server") {
					return BaseUrl;
				}
				if (m.Groups[1].Value == "host") {
					return new Uri(BaseUrl).Host;
				}
				return _settings.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
			});
		}
	}
}
