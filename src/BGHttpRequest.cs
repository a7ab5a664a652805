using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Plain HTTP requests. Each one runs on a pool thread; its callback runs on the main thread
/// (through MonoApplication) with the reply text, a Texture for IMAGE, or null on failure. A
/// cancelled request never calls back.
/// </summary>
public class BGHttpRequest {
	public enum RequestType {
		TEXT,
		IMAGE,
	}

	private const int TIME_OUT = 10000;

	private static int _lastId = 0;
	private static Dictionary<int, HttpWebRequest> _pending = new Dictionary<int, HttpWebRequest>();
	// Replies kept by url for the requests that ask for the cache.
	private static Dictionary<string, object> _cache = new Dictionary<string, object>();

	/// <summary>
	/// Sends a GET (post is not used); noCache neither reads nor fills the reply cache.
	/// </summary>
	public static int simpleRequest(HttpRequestCallBack callback, RequestType type, string url, bool post, bool noCache) {
		int id = ++_lastId;
		object cached;
		if (!noCache && _cache.TryGetValue(url, out cached)) {
			MonoApplication.RunOnMonoThread(delegate { if (callback != null) { callback(cached); } });
			return id;
		}

		HttpWebRequest request = null;
		string error = null;
		try {
			request = (HttpWebRequest) WebRequest.Create(url);
			request.Timeout = TIME_OUT;
			// The game's own servers are reached directly.
			request.Proxy = null;
		} catch (Exception e) {
			error = e.Message;
		}
		lock (_pending) {
			_pending[id] = request;
		}

		ThreadPool.QueueUserWorkItem(delegate {
			byte[] reply = null;
			try {
				if (error == null) {
					using (WebResponse response = request.GetResponse())
					using (Stream body = response.GetResponseStream())
					using (MemoryStream data = new MemoryStream()) {
						body.CopyTo(data);
						reply = data.ToArray();
					}
				}
			} catch (Exception e) {
				error = e.Message;
			}
			MonoApplication.RunOnMonoThread(delegate { Finish(id, callback, type, url, noCache, reply, error); });
		});
		return id;
	}

	public static void cancelRequest(int id) {
		HttpWebRequest request;
		lock (_pending) {
			if (!_pending.TryGetValue(id, out request)) {
				return;
			}
			_pending.Remove(id);
		}
		if (request != null) {
			request.Abort();
		}
	}

	private static void Finish(int id, HttpRequestCallBack callback, RequestType type, string url, bool noCache, byte[] reply, string error) {
		lock (_pending) {
			if (!_pending.Remove(id)) {
				return;
			}
		}
		object data = null;
		if (reply == null) {
			Log.Error("Http request failed: " + url + " " + error);
		} else if (type == RequestType.IMAGE) {
			Texture2D texture = new Texture2D(2, 2);
			data = texture.LoadImage(reply) ? texture : null;
		} else {
			data = Encoding.UTF8.GetString(reply);
		}
		if (data != null && !noCache) {
			_cache[url] = data;
		}
		if (callback != null) {
			callback(data);
		}
	}
}
