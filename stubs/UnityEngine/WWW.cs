// Stand-in for Unity 4's UnityEngine.WWW (real HTTP GET, or POST with a body, on a background thread) and
// UnityEngine.Ping (a real ICMP ping in the background; time -1 when it fails).
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

namespace UnityEngine {
	public sealed class WWW {
		volatile bool done;
		byte[] data;
		string err;

		public string url { get; private set; }
		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData) {
			this.url = url;
			new Thread(() => Fetch(postData)) { IsBackground = true }.Start();
		}
		void Fetch(byte[] post) {
			try {
				var r = (HttpWebRequest)WebRequest.Create(url);
				r.Proxy = null;
				if (post != null) {
					r.Method = "POST";
					r.ServicePoint.Expect100Continue = false;
					r.ContentType = "application/x-www-form-urlencoded";
					using (var s = r.GetRequestStream()) s.Write(post, 0, post.Length);
				}
				using (var res = r.GetResponse()) data = Read(res);
			} catch (WebException e) {
				var res = e.Response as HttpWebResponse;
				if (res != null) { data = Read(res); err = (int)res.StatusCode + " " + res.StatusDescription; } else err = e.Message;
			} catch (Exception e) {
				err = e.Message;
			}
			done = true;
		}
		static byte[] Read(WebResponse r) {
			var m = new MemoryStream();
			using (var s = r.GetResponseStream()) s.CopyTo(m);
			return m.ToArray();
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}

	public sealed class Ping {
		volatile bool done;
		volatile int ms = -1;
		public Ping(string address) {
			ip = address;
			new Thread(() => {
				try {
					var r = new System.Net.NetworkInformation.Ping().Send(address, 2000);
					if (r.Status == IPStatus.Success) ms = (int)r.RoundtripTime;
				} catch (Exception) { }
				done = true;
			}) { IsBackground = true }.Start();
		}
		public string ip { get; private set; }
		public bool isDone { get { return done; } }
		public int time { get { return ms; } }
		/// <summary>
		/// The body is empty in this stub, so the ping thread runs on to its two-second timeout;
		/// Unity's DestroyPing releases the ping.
		/// </summary>
		public void DestroyPing() { }
	}
}
