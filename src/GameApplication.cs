using UnityEngine;
using System.Collections;

/// <summary>
/// The game's state across scenes: the current scene, the login and its connection keys, the
/// rooms, the server connections (one online proxy for the table and the chat server) and the
/// shared audio. The first scene controller's SetCurScene also starts MonoApplication (back key,
/// main-thread queue, touches).
/// </summary>
public static class GameApplication {
	private static string _curScene;
	private static RoomData _roomData = new RoomData();
	private static AudioManager _audioManager;
	private static GameNativeProxy _gameProxy;

	public static LoginManager.LoginType loginType { get; set; }
	public static HallManager sHallManager { get; set; }
	public static InGameScreen sInGameScreen { get; set; }
	public static InGameNotifier sInGameNotifier { get; set; }
	public static ChatServerNotifier sChatServerNotifier { get; private set; }
	public static bool sHasLoginToChatServer { get; set; }

	public static bool sHasCheckVersion = false;
	public static string sGameConnKey;
	public static string sChatConnKey;
	public static string SysBoardNotice;

	public static RoomData sRoomData { get { return _roomData; } }

	public static string CurScene { get { return _curScene; } }
	public static bool IsInHall { get { return "HallScene".Equals(_curScene); } }
	public static bool IsInGame { get { return "GameScene".Equals(_curScene); } }

	// OFF_LINE is the debug mode (开发调试模式): the table is played on the local server over the pipe. game_mode in
	// Resources/settings.txt chooses it.
	public static GameNativeProxy.Mode sGameMode = (GameNativeProxy.Mode)System.Enum.Parse(typeof(GameNativeProxy.Mode), GameConfigs.LoadSettings()["game_mode"]);

	public static GameNativeProxy sGameProxy {
		get {
			if (_gameProxy == null || _gameProxy.ServerMode != sGameMode) {
				_gameProxy = GameNativeProxy.CreateGameProxy(sGameMode);
			}
			return _gameProxy;
		}
	}

	public static AudioManager AudioController {
		get {
			if (_audioManager == null) {
				_audioManager = MonoApplication.CreateMono().gameObject.AddComponent<AudioManager>();
			}
			return _audioManager;
		}
	}

	public static void SetCurScene(string sceneName) {
		MonoApplication.CreateMono();
		_curScene = sceneName;
	}

	public static void GoToScene(string sceneName) {
		Application.LoadLevel(sceneName);
	}

	/// <summary>
	/// Goes to the scene through the LoadingScene, which first enters the pending room.
	/// </summary>
	public static void GoToSceneExt(string sceneName) {
		LoadingScene.nextScene = sceneName;
		GoToScene(Res.scenes.LOADING_SCENE);
	}

	public static void SendCmdToServer(CmdType cmd, string content) {
		sGameProxy.SendCmdToServer(cmd, content);
	}

	/// <summary>
	/// One chat session for the whole login; the lobby asks for it each time it opens.
	/// </summary>
	public static void SetupChatServerNotifier() {
		if (sChatServerNotifier == null) {
			sChatServerNotifier = new ChatServerNotifier();
		}
	}

	/// <summary>
	/// How many local seconds one of the server's seconds lasts: the server counts at the
	/// client's pace, so there is nothing to correct.
	/// </summary>
	public static float GetServerTimeScale(float time) {
		return 1f;
	}

	public static void CollectResMem() {
		Resources.UnloadUnusedAssets();
	}

	public static void LogOut() {
		Clean();
		GoToScene("LoginScene");
	}

	public static void Clean() {
		PlayerManager.Clean();
		_roomData.Clean();
		sGameConnKey = null;
		sChatConnKey = null;
		// The chat session belongs to this login: it is closed without logging in again.
		if (sChatServerNotifier != null) {
			sChatServerNotifier.Clean();
			sChatServerNotifier = null;
		}
		SocketGameProxy proxy = _gameProxy as SocketGameProxy;
		if (proxy != null) {
			proxy.RegisterOnChatServerConnected(null);
			proxy.RegisterOnChatServerDisconnected(null);
			proxy.AbortChatConnection();
		}
		sHasLoginToChatServer = false;
	}

	/// <summary>
	/// Stores the server list (JSON [{host, port}]) as the room servers, or as the chat servers.
	/// </summary>
	public static void LoadRoomServerInfo(string data, bool isChatServer) {
		if (isChatServer) {
			_roomData.LoadChatServerAddrs(data);
		} else {
			_roomData.LoadRoomAddrs(data);
		}
	}

	/// <summary>
	/// Asks the web server for the latest version ({version, info, url, force}) and offers the
	/// update when it differs from this one.
	/// </summary>
	public static void CheckGameVersion() {
		string url = GameConfigs.sgHttpServerUrl + "/main/version.php?ver=" + GameConfigs.version
			+ "&gss=" + GameConfigs.game_id + "&f=" + GameConfigs.channel;
		GameUtils.ExecQuery(url, (data) => {
			Hashtable info = data == null ? null : MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			if (info == null) {
				Log.Error("Version check failed.");
				return;
			}
			sHasCheckVersion = true;
			string latest = GameUtils.GetJsonStringSafely(info, "version", GameConfigs.version);
			if (!latest.Equals(GameConfigs.version)) {
				VersionUpdator.ShowGameUpdate(latest, GameUtils.GetJsonStringSafely(info, "info"),
					GameUtils.GetJsonStringSafely(info, "url"), GameUtils.GetJsonIntSafely(info, "force") == 1);
			}
		});
	}
}
