// Stands in for the game's web server (the PHP endpoints under sgHttpServerUrl): a plain
// HttpListener that answers each known path with a file from data/, read at Start, or with a
// handler that works on the player's state (data/player.json, kept in memory). "{name}" in a file
// is replaced by the setting of that name or the player's value of that name, "{server}" by this
// server's own address and "{host}" by its host. A handler for a folder ("/cdn/avatar/") answers every
// file in it; a POST's form fields reach a handler as the query does. An unknown path answers 404.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
		// Data files by request path, read at Start.
		readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
		// Request path, or path + "?ac=" + action, -> handler answering from the query: a string,
		// bytes, or an object sent as JSON.
		readonly Dictionary<string, Func<NameValueCollection, object>> _handlers = new Dictionary<string, Func<NameValueCollection, object>>();

		// The player's state; handlers run one at a time under its lock.
		public readonly JObject Player;

		public WebServer(Settings settings, string dataDir)
		{
			_settings = settings;
			_dataDir = dataDir;
			Player = JObject.Parse(File.ReadAllText(DataFile("player.json")));
			Gifts.Serve(this);
			Games.Serve(this);
			Pages.Serve(this);
			Friends.Serve(this);
			Mails.Serve(this);
		}

		public void Handle(string path, Func<NameValueCollection, object> handler)
		{
			_handlers[path] = handler;
		}

		// A data file's text as JSON.
		public JToken Data(string file)
		{
			return JToken.Parse(File.ReadAllText(DataFile(file)));
		}

		public string DataFile(string file)
		{
			return Path.Combine(_dataDir, file);
		}

		// Adds to one of the player's numbers and gives the new value.
		public long Add(string name, long amount)
		{
			Player[name] = (long)Player[name] + amount;
			return (long)Player[name];
		}

		public string BaseUrl { get { return _settings.HttpServer; } }

		// Paths and queries of the requests served, in order.
		public readonly List<string> Requests = new List<string>();

		public void Start()
		{
			foreach (KeyValuePair<string, string> route in Routes) {
				_replies[route.Key] = File.ReadAllText(DataFile(route.Value));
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
			Func<NameValueCollection, object> handler;
			object reply = new byte[0];
			NameValueCollection query = context.Request.HasEntityBody ? HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()) : context.Request.QueryString;
			lock (Player) {
				if (Routes.TryGetValue(path, out file)) {
					reply = Fill(_replies[path]);
				} else if (_handlers.TryGetValue(path + "?ac=" + context.Request.QueryString["ac"], out handler) || _handlers.TryGetValue(path, out handler) || _handlers.TryGetValue(path.Substring(0, path.LastIndexOf('/') + 1), out handler)) {
					reply = handler(query);
				} else {
					context.Response.StatusCode = 404;
				}
			}
			byte[] body = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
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
				if (_settings.TryGetValue(m.Groups[1].Value, out value)) {
					return value;
				}
				return Player[m.Groups[1].Value] != null ? Player[m.Groups[1].Value].ToString() : m.Value;
			});
		}
	}
}
