/*
 * Drives the login screen by taps and frame runs, checking what a guest login loads and how the
 * screen behaves on a malformed or empty game-info file, a blocked reply, a silent or absent
 * server, a cancel and a missing network. Tests that need a server build one, either from the
 * shared data folder or from a temporary copy with one file edited by DataWith. The fixture holds
 * at most one WebServer and one silent TcpListener, and Dispose stops whichever were made. The
 * constructor resets frames and client state and points GameConfigs at a free port before any
 * scene loads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The login screen as a person uses it, against the web server stand-in on a free port.
public class LoginTests : IDisposable {
	/// <summary>
	/// Base directory of the test run, where settings.txt and the data folder are read from.
	/// </summary>
	static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;
	readonly Settings _settings = Settings.Load(Path.Combine(Home, "settings.txt"));
	/// <summary>
	/// Stays null until a test calls StartServer; Dispose checks for null because some tests never
	/// start one.
	/// </summary>
	WebServer _server;
	/// <summary>
	/// Set only by CancelStopsTheLogin.
	/// </summary>
	TcpListener _silent;

	public LoginTests() {
		Frames.Reset();
		// Frames keep pace with the real HTTP replies.
		Frames.RealSleepMs = 10;
		GameApplication.Clean();
		// The new port ends up in HttpServer, which tests read back to find where the client
		// connects.
		_settings.SetPort(Lobby.FreePort());
		// The client takes its server address from this static, so it must be set before the login
		// screen opens.
		GameConfigs.sgHttpServerUrl = _settings.HttpServer;
	}

	public void Dispose() {
		if (_server != null) {
			_server.Stop();
		}
		if (_silent != null) {
			_silent.Stop();
		}
		// Restores the real-time pacing the constructor turned on.
		Frames.RealSleepMs = 0;
	}

	void StartServer(string dataDir) {
		_server = new WebServer(_settings, dataDir);
		_server.Start();
	}

	// A copy of the stand-in's data with one file changed.
	static string DataWith(string file, Func<string, string> change) {
		// A Guid in the folder name keeps every call's copy apart from the others.
		string dataDir = Path.Combine(Path.GetTempPath(), "login-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		// GetFiles is not recursive, so only top-level files of the data folder are copied.
		foreach (string data in Directory.GetFiles(Path.Combine(Home, "data"))) {
			File.Copy(data, Path.Combine(dataDir, Path.GetFileName(data)));
		}
		string path = Path.Combine(dataDir, file);
		// change gets the whole file text and its result replaces it; returning "" leaves an empty
		// file.
		File.WriteAllText(path, change(File.ReadAllText(path)));
		return dataDir;
	}

	/// <summary>
	/// Frames.Run(0.1f) lets the loaded scene's objects start before LoginManager is looked up.
	/// </summary>
	static LoginManager OpenLoginScreen() {
		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);
		return UnityEngine.Object.FindObjectOfType<LoginManager>();
	}

	[Fact]
	public void GuestLoginLoadsThePlayerAndTheRoomsThenOpensTheHall() {
		StartServer(Path.Combine(Home, "data"));
		OpenLoginScreen();

		Device.Do("tap GuestLogin");

		Assert.True(Frames.RunUntil(() => Application.loadedLevelName == "HallScene", 30f));
		Assert.Equal("guest_1001", PlayerManager.PlayerInfo.Username);
		Assert.Equal(52000L, PlayerManager.PlayerInfo.Golds);
		Assert.Equal("1001", PlayerManager.PlayerInfo.Uid);
		Assert.Equal("sk1001a7c3", PlayerManager.cachedSession);
		Assert.Equal(_settings.HttpServer, GameConfigs.sgHttpServerUrl);
		// Room ids come back in this order.
		Assert.Equal(new[] { "1", "2", "3" }, GameApplication.sRoomData.roomInfos.Keys);
		Assert.Equal(20000L, GameApplication.sRoomData.roomInfos["2"].lowGolds);
		RoomData.RoomHostAddr room = Assert.Single(GameApplication.sRoomData.roomAddrs);
		Assert.Equal(new Uri(_settings.HttpServer).Host, room.addr);
		// This fixture does not replace game_port, so the port is whatever settings.txt holds.
		Assert.Equal(int.Parse(_settings["game_port"]), room.port);
		Assert.Equal("pk1001e94f0b", GameApplication.sGameConnKey);
		Assert.Equal(_settings.HttpServer + "/rate.html", GameConfigs.sRateUrl);
		// The push alias call starts with the uid and a separator.
		Assert.Contains(PhoneNative.Calls, call => call.StartsWith("SetJPushAliasAndTags(1001|"));
	}

	[Fact]
	public void GameInfoAppliesItsItemsInOrderUntilOneFailsToParse() {
		// Only debugLevel's value is made non-numeric, so parsing fails at that one item.
		string dataDir = DataWith("gameinfo.xml", xml => xml.Replace("<item key=\"debugLevel\">2</item>", "<item key=\"debugLevel\">high</item>"));
		StartServer(dataDir);
		// These three are preset so that, if the items after debugLevel ran, they would have been
		// overwritten; isAgent = 5 serves as a marker.
		GameConfigs.sRateUrl = null;
		PlayerManager.sMobileNotice = null;
		PlayerManager.PlayerInfo.isAgent = 5;
		OpenLoginScreen();

		Device.Do("tap GuestLogin");

		Assert.True(Frames.RunUntil(() => Application.loadedLevelName == "HallScene", 30f));
		Player player = PlayerManager.PlayerInfo;
		// Items before debugLevel were applied.
		Assert.Equal(5, player.Level);
		Assert.Equal(7, player.WinRounds);
		Assert.Equal(3L, player.Speakers);
		Assert.Equal(3, GameApplication.sRoomData.roomInfos.Count);
		Assert.Equal("spk1001e9", GameApplication.sChatConnKey);
		Assert.Equal(string.Empty, GameApplication.SysBoardNotice);
		Assert.Equal(1, player.Show_Agent);
		Assert.Equal(5, player.MinGameGround);
		Assert.Equal(0.05f, player.pumpingrate);
		Assert.Contains("\"golds\":\"1000\"", PlayerManager.sBonusData[PlayerManager.BonusType.DAILY_BONUS]);
		// debugLevel does not parse: it and the items after it are not applied.
		Assert.Null(GameConfigs.sRateUrl);
		Assert.Null(PlayerManager.sMobileNotice);
		Assert.Equal(5, player.isAgent);
		// Removes the temporary copy; this runs only if every assert above passed.
		Directory.Delete(dataDir, true);
	}

	[Fact]
	public void GameInfoWithoutRoomsStillOpensTheHall() {
		// "." does not match a newline, so the pattern removes the Channels item only if it sits
		// on one line.
		StartServer(DataWith("gameinfo.xml", xml => System.Text.RegularExpressions.Regex.Replace(xml, "<item key=\"Channels\">.*</item>", "")));
		// No room loaded yet, as at the program's start.
		typeof(GameApplication).GetField("_roomData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new RoomData());
		OpenLoginScreen();

		Device.Do("tap GuestLogin");

		Assert.True(Frames.RunUntil(() => GameApplication.sHallManager != null && GameApplication.sHallManager.UIIsReady, 30f));
		Assert.Null(GameApplication.sRoomData.roomInfos);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AFailedGameInfoClosesTheProgressDialog() {
		// An empty game-info reply.
		StartServer(DataWith("gameinfo.xml", xml => ""));
		ProgressDialog progress = OpenLoginScreen().loginProgress;

		Device.Do("tap GuestLogin");

		Assert.True(Frames.RunUntil(() => !progress.IsShowing(), 10f));
		Assert.Equal("LoginScene", Application.loadedLevelName);
	}

	[Fact]
	public void CancelWhileTheGameInfoLoadsKeepsTheLoginScreen() {
		StartServer(DataWith("login.json", json => json.Replace("/main/userinfo.php", "/main/slowinfo.php")));
		System.Threading.ManualResetEvent cancelled = new System.Threading.ManualResetEvent(false);
		// The handler holds its server thread until cancelled is set, so no reply comes before
		// Cancel is tapped.
		_server.Handle("/main/slowinfo.php", query => { cancelled.WaitOne(); return "<config/>"; });
		LoginManager login = OpenLoginScreen();
		Device.Do("tap GuestLogin");
		// Waits until the client has really asked for the game info, so Cancel comes during that
		// request.
		Assert.True(Frames.RunUntil(() => _server.Requests.Exists(request => request.StartsWith("/main/slowinfo.php")), 10f));

		Device.Do("tap Cancel");
		// The reply is released only after the cancel, so it arrives late and must not move the
		// screen on.
		cancelled.Set();

		// Three seconds of frames give the late reply time to reach the client.
		Frames.Run(3f);
		Assert.Equal("LoginScene", Application.loadedLevelName);
		Assert.False(login.loginProgress.IsShowing());
	}

	[Fact]
	public void AFailedLoginClosesTheProgressDialog() {
		// Nothing listens at the server address.
		ProgressDialog progress = OpenLoginScreen().loginProgress;

		Device.Do("tap GuestLogin");

		Assert.True(Frames.RunUntil(() => !progress.IsShowing(), 10f));
		Assert.Equal("LoginScene", Application.loadedLevelName);
		// No session was cached from the failed attempt.
		Assert.Null(PlayerManager.cachedSession);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void CancelStopsTheLogin() {
		// A server that takes the request and never answers.
		_silent = new TcpListener(IPAddress.Loopback, new Uri(_settings.HttpServer).Port);
		// Start without any AcceptTcpClient: the connection is queued by the system, the request
		// is sent, and nothing ever answers.
		_silent.Start();
		ProgressDialog progress = OpenLoginScreen().loginProgress;
		Device.Do("tap GuestLogin");
		// The progress dialog is already up right after the tap.
		Assert.True(progress.IsShowing());

		Device.Do("tap Cancel");

		// Cancel hides the dialog at once; the eight seconds that follow check that nothing shows
		// it again.
		Assert.False(progress.IsShowing());
		Frames.Run(8f);
		Assert.False(progress.IsShowing());
		Assert.Equal("LoginScene", Application.loadedLevelName);
		Assert.True(UnityEngine.Object.FindObjectOfType<LoginManager>().IsLoginCanceled());
	}

	[Fact]
	public void WithoutNetworkTheLoginOnlyTellsSo() {
		StartServer(Path.Combine(Home, "data"));
		ProgressDialog progress = OpenLoginScreen().loginProgress;
		// Set after the screen is open and before the tap.
		Device.Reachability = NetworkReachability.NotReachable;

		Device.Do("tap GuestLogin");

		Assert.Equal(Localization.Get("network_unreachable"), GameObject.Find("AlertDialog(Clone)/Content").GetComponent<UILabel>().text);
		Assert.False(progress.IsShowing());
		Frames.Run(1f);
		// A second of frames, and still no request under /facebook/.
		Assert.DoesNotContain(_server.Requests, request => request.StartsWith("/facebook/"));
	}
}
