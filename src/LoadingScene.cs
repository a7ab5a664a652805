using UnityEngine;

/// <summary>
/// The scene between the lobby and the table: it connects to a room server, logs in with the
/// connection key and enters the pending room, then goes on to the next scene. A refusal or a lost
/// connection goes back to the lobby, which prompts the result.
/// The server answers the entering with the enter-room event, [0] the ConnectResult; a player
/// still seated at a table gets that table's state instead (InGameNotifier calls OnEnterRoom).
/// </summary>
public class LoadingScene : MonoBehaviour {
	private const int E_TAG_ENTER_ROOM = 4001;

	// 进入房间失败的结果(ConnectResult), 大厅提示后清零
	public static int result = 0;
	public static string nextScene;

	private bool _entered = false;

	private GameNativeProxy _proxy { get { return GameApplication.sGameProxy; } }
	// The online proxy; null in the debug mode on the local server, whose pipe connects at once and never drops.
	private SocketGameProxy _socket { get { return _proxy as SocketGameProxy; } }

	void Awake() {
		GameApplication.SetCurScene(Res.scenes.LOADING_SCENE);
	}

	void Start() {
		// The table's model gathers the room's data from the first message on.
		GameApplication.sInGameNotifier = new InGameNotifier();
		_proxy.RegisterEnterRoomEvent(E_TAG_ENTER_ROOM, HandleEvent);
		if (_socket == null) {
			_proxy.ConnectToServer();
			Invoke("OnConnected", 0.1f);
			return;
		}
		_socket.RegisterOnGameConnected(OnConnected);
		_socket.RegisterOnGameDisconnected(OnDisconnected);
		_proxy.ConnectToServer();
	}

	private void OnConnected() {
		GameApplication.SendCmdToServer(CmdType.CMD_CONN, GameApplication.sGameConnKey);
		GameApplication.SendCmdToServer(CmdType.CMD_ENTER_ROOM, GameApplication.sRoomData.pengdingRoomId);
	}

	private void OnDisconnected() {
		OnEnterRoom(GameApplication.sRoomData.pengdingRoomId, ConnectResult.ENTER_WRONG_RELOAD);
	}

	private void HandleEvent(int tag, object[] args) {
		OnEnterRoom(GameApplication.sRoomData.pengdingRoomId, (ConnectResult)int.Parse(args[0].ToString()));
	}

	public void OnEnterRoom(string roomId, ConnectResult res) {
		if (_entered) {
			return;
		}
		_entered = true;
		_proxy.UnRegisterEnterRoomEvent(HandleEvent);
		if (_socket != null) {
			_socket.RegisterOnGameConnected(null);
			_socket.RegisterOnGameDisconnected(null);
		}

		if (res == ConnectResult.ENTER_OK) {
			SessionRecorder.RecordString(SessionRecorder.ROOM_RECORD, roomId);
			if (_socket != null) {
				_socket.StartHeartBeat();
			}
			GameApplication.GoToScene(nextScene);
		} else {
			Log.Error("Enter room " + roomId + " failed: " + res);
			result = (int)res;
			GameApplication.sInGameNotifier.Clean();
			GameApplication.sInGameNotifier = null;
			_proxy.Disconnect();
			GameApplication.GoToScene(Res.scenes.HALL_SCENE);
		}
	}
}
