using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Server;
using UnityEngine;
using UnityEngine.StandIn;

// The base of the lobby's tests: the web server stand-in on a free port (its player state may be
// changed before EnterLobby), then a guest login that waits until the lobby is ready.
public abstract class Lobby : IDisposable {
	static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
	protected readonly Settings Settings = Settings.Load(Path.Combine(Home, "settings.txt"));
	protected readonly WebServer Server;

	protected Lobby() {
		Frames.Reset();
		// Frames keep pace with the real HTTP replies.
		Frames.RealSleepMs = 10;
		GameApplication.Clean();
		// The client's HTTP requests block pool threads while the stand-in answers on the same pool.
		System.Threading.ThreadPool.SetMinThreads(16, 16);
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Settings.SetPort(((IPEndPoint)listener.LocalEndpoint).Port);
		listener.Stop();
		GameConfigs.sgHttpServerUrl = Settings.HttpServer;
		Server = new WebServer(Settings, Path.Combine(Home, "data"));
		Server.Start();
	}

	public virtual void Dispose() {
		Server.Stop();
		Frames.RealSleepMs = 0;
	}

	protected void EnterLobby() {
		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);
		Device.Do("tap GuestLogin");
		if (!Frames.RunUntil(() => GameApplication.sHallManager != null && GameApplication.sHallManager.UIIsReady, 30f)) {
			throw new TimeoutException("The lobby did not open.");
		}
	}

	// Runs frames until the condition holds, failing after the given seconds.
	protected static void Until(Func<bool> done, float seconds = 10f) {
		if (!Frames.RunUntil(done, seconds)) {
			throw new TimeoutException("Not reached in " + seconds + " s.");
		}
	}

	protected static string Text(string path) {
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}
}
