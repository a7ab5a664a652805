// Stand-in for the game's offline server, which runs inside the client and answers the table game over an
// in-process pipe ("Game_Pipe_Server", NamedPipes.FakePipe). Commands come as OfflineGameProxy sends them:
// the 4-digit CmdType, the content and a '\0'. Each answer is one pipe message: the 9-digit event id and the
// event's arguments as a JSON array. It only seats the player alone at the pending room: entering the room
// is answered with the offline enter-room, room-info, player-list and open-door events; other commands get
// no answer.
using System.Collections;
using System.Text;
using System.Threading;
using NamedPipes;

public class LocalGameServer {
	public static bool IsRunning { get; private set; }

	private static FakePipe _pipe;

	public static void SetupLocalServer() {
		_pipe = new FakePipe("Game_Pipe_Server");
		IsRunning = true;
		Thread server = new Thread(Serve);
		server.IsBackground = true;
		server.Start(_pipe);
	}

	public static void ShutDownServer() {
		IsRunning = false;
		if (_pipe != null) {
			_pipe.Close();
			_pipe = null;
		}
	}

	static void Serve(object pipe) {
		FakePipe server = (FakePipe)pipe;
		byte[] data;
		while ((data = server.Read()) != null) {
			foreach (string cmd in Encoding.Default.GetString(data).Split('\0')) {
				if (cmd.StartsWith(CmdType.CMD_ENTER_ROOM.GetCommand())) {
					EnterRoom(server, cmd.Substring(4));
				}
			}
		}
	}

	static void EnterRoom(FakePipe server, string roomId) {
		RoomInfo room = GameApplication.sRoomData.roomInfos[roomId];
		Player me = PlayerManager.PlayerInfo;
		Send(server, 13057, (int)ConnectResult.ENTER_OK);
		Send(server, 13058, DataUtil.Hash("roomId", room.roomid, "baseAnte", room.baseAnte),
			DataUtil.Hash("gameState", (int)GameState.GS_WAITFORSTART, "boss", 0));
		Send(server, 13059, new ArrayList { DataUtil.Hash("uid", me.Uid, "nCoins", me.Golds, "level", me.Level,
			"pos", 0, "un", me.Username, "nn", me.nickname, "state", (int)PlayerState.PA_NEWJOIN) });
		Send(server, 13572, 0);
	}

	static void Send(FakePipe server, int eventId, params object[] args) {
		server.Write(Encoding.Default.GetBytes(eventId.ToString("D9") + MiniJSON.jsonEncode(new ArrayList(args))));
	}
}
