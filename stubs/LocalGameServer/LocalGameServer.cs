// Stand-in for the game's offline server, which runs inside the client and answers the table game over an
// in-process pipe ("Game_Pipe_Server", NamedPipes.FakePipe). Commands come as OfflineGameProxy sends them:
// the 4-digit CmdType, the content and a '\0'. Each answer is one pipe message: the 9-digit event id and the
// event's arguments as a JSON array. The table is the socket stand-in's (stubs/Server/Table.cs, with
// Resources/table.json), seating the player as PlayerManager knows them; the enter-room, room-info and
// player-list events take their offline ids. Entering again replaces the table, whose events then stop.
using System.Text;
using System.Threading;
using NamedPipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LocalGameServer {
	public static bool IsRunning { get; private set; }

	private static FakePipe _pipe;
	private static JObject _config;
	private static Server.Table _table;
	private static readonly object _lock = new object();

	public static void SetupLocalServer() {
		_config = JObject.Parse(((TextAsset)Resources.Load("table", typeof(TextAsset))).text);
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
		lock (_lock) {
			if (_table != null) {
				_table.Close();
			}
		}
	}

	static void Serve(object pipe) {
		FakePipe server = (FakePipe)pipe;
		byte[] data;
		while ((data = server.Read()) != null) {
			foreach (string cmd in Encoding.Default.GetString(data).Split('\0')) {
				if (cmd.Length >= 4) {
					lock (_lock) {
						Handle(server, (CmdType)int.Parse(cmd.Substring(0, 4)), cmd.Substring(4));
					}
				}
			}
		}
	}

	static void Handle(FakePipe server, CmdType cmd, string content) {
		if (cmd == CmdType.CMD_ENTER_ROOM) {
			if (_table != null) {
				_table.Close();
			}
			Server.Table table = null;
			table = new Server.Table(_config, JObject.FromObject(PlayerManager.PlayerInfo), _lock, (id, args) => {
				if (table == _table) {
					server.Write(Encoding.Default.GetBytes(id.ToString("D9") + JsonConvert.SerializeObject(args)));
				}
			});
			_table = table;
			table.EnterRoomEvent = 13057;
			table.RoomInfoEvent = 13058;
			table.PlayersEvent = 13059;
			table.Enter(content, true);
		} else if (_table != null) {
			_table.Handle((int)cmd, content);
		}
	}
}
