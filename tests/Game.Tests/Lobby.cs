using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Server;
using UnityEngine;
using UnityEngine.StandIn;

// The base of the lobby's tests: the web and socket server stand-ins on free ports (the player state
// may be changed before EnterLobby), then a guest login that waits until the lobby is ready.
public abstract class Lobby : IDisposable {
	static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
	protected readonly Settings Settings = Settings.Load(Path.Combine(Home, "settings.txt"));
	protected readonly WebServer Server;
	protected readonly SocketServer Sockets;

	protected Lobby() {
		Frames.Reset();
		// Frames keep pace with the real HTTP replies.
		Frames.RealSleepMs = 10;
		GameApplication.Clean();
		// The client's HTTP requests block pool threads while the stand-in answers on the same pool.
		System.Threading.ThreadPool.SetMinThreads(16, 16);
		Settings.SetPort(FreePort());
		Settings["game_port"] = FreePort().ToString();
		GameConfigs.sgHttpServerUrl = Settings.HttpServer;
		Server = new WebServer(Settings, Path.Combine(Home, "data"));
		Server.Start();
		Sockets = new SocketServer(Server, Settings);
		Sockets.Start();
	}

	internal static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public virtual void Dispose() {
		// The client lets its chat go first, so that no late news of it reaches the next test.
		GameApplication.Clean();
		Sockets.Stop();
		Server.Stop();
		// A table's connection, closed with the server, reports here.
		System.Threading.Thread.Sleep(200);
		Frames.Run(0.1f);
		Frames.RealSleepMs = 0;
	}

	protected void EnterLobby() {
		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);
		Device.Do("tap GuestLogin");
		if (!Frames.RunUntil(() => GameApplication.sHallManager != null && GameApplication.sHallManager.UIIsReady, 60f)) {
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
