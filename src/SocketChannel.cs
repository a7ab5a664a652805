using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// One TCP connection to a room server, for the table game or for the chat and task service; both
/// take their host from the room server list (RoomData). The connect and the reading run off the
/// main thread, and so do the callbacks.
/// Wire format, both ways: UTF-8 text messages, each ended by '\0'. The client sends a command, its
/// 4-digit CmdType (GetCommand) followed directly by the content; the server sends an event, its
/// 9-digit id (e.g. "000012313") followed by the event's arguments as a JSON array.
/// </summary>
public class SocketChannel : BGISocket {
	public enum Type { GAME_CHANNEL, CHAT_CHANNEL }

	public enum State { IDEL, CONNECTING, CONNECTED, DISCONNECTING, DISCONNECTED }

	public delegate void OnReceiveMessage(int msgHeader, string content);

	private const int HEADER_LENGTH = 9;
	// 心跳间隔(毫秒)
	private const int HEART_BEAT_INTERVAL = 10000;

	public OnReceiveMessage onReceiveMessage;
	public VoidDelegate onConnectedCb;
	public VoidDelegate onDisconnectedCb;

	private Type _type;
	private State _state = State.IDEL;
	private BGSocket _socket;
	private RoomData.RoomHostAddr _addr;
	// 未收完的消息
	private MemoryStream _pending = new MemoryStream();
	private Timer _heartBeat;

	public State SocketState {
		get { return _state; }
	}

	public static SocketChannel CreateInstance(Type type) {
		SocketChannel channel = new SocketChannel();
		channel._type = type;
		channel._socket = new BGSocket(channel);
		return channel;
	}

	public void ConnectToSever() {
		if(_state == State.CONNECTING || _state == State.CONNECTED) { return; }

		_addr = GameApplication.sRoomData.GetAvailableRoomConnAddr();
		_state = State.CONNECTING;
		_pending.SetLength(0);
		if(_addr == null) {
			Log.Error(_type + ": no room server address.");
			socketConnectFail();
			return;
		}
		Log.Debug(_type + " connects to " + _addr);
		RoomData.RoomHostAddr addr = _addr;
		Thread connector = new Thread(() => _socket.connect(addr.addr, addr.port));
		connector.IsBackground = true;
		connector.Start();
	}

	/// <summary>
	/// Closes the connection; with notify, a connected or connecting channel reports it through
	/// onDisconnectedCb.
	/// </summary>
	public void DisconnectChannel(bool notify) {
		State last = _state;
		StopHeartBeat();
		_socket.disconnect();
		_state = State.DISCONNECTED;
		if(notify && (last == State.CONNECTED || last == State.CONNECTING) && onDisconnectedCb != null) {
			onDisconnectedCb();
		}
	}

	/// <summary>
	/// Back to the state of a new channel.
	/// </summary>
	public void Clean() {
		_pending.SetLength(0);
		_state = State.IDEL;
	}

	public void SendCmdToServer(string cmd) {
		if(_state != State.CONNECTED) {
			Log.Error(_type + " is not connected, command dropped: " + cmd);
			return;
		}
		_socket.send(Encoding.UTF8.GetBytes(cmd + '\0'));
	}

	public void StartHeartBeat() {
		StopHeartBeat();
		_heartBeat = new Timer((object o) => {
			SendCmdToServer(CmdType.CMD_PING_SERVER.GetCommand());
		}, null, HEART_BEAT_INTERVAL, HEART_BEAT_INTERVAL);
	}

	private void StopHeartBeat() {
		if(_heartBeat != null) {
			_heartBeat.Dispose();
			_heartBeat = null;
		}
	}

	#region BGISocket
	public void socketConnected() {
		_addr.state = RoomData.RoomHostAddr.HostState.ACTIVE;
		_state = State.CONNECTED;
		if(onConnectedCb != null) { onConnectedCb(); }
	}

	public void socketConnectFail() {
		if(_addr != null) { _addr.disconnectTimes += 1; }
		_state = State.DISCONNECTED;
		if(onDisconnectedCb != null) { onDisconnectedCb(); }
	}

	public void scoketDiconnected() {
		Log.Error(_type + " is disconnected by the server.");
		StopHeartBeat();
		_addr.disconnectTimes += 1;
		_state = State.DISCONNECTED;
		if(onDisconnectedCb != null) { onDisconnectedCb(); }
	}

	/// <summary>
	/// 粘包处理: the bytes are gathered until a '\0' ends a message, which then goes to
	/// onReceiveMessage as its header and content.
	/// </summary>
	public void receiveData(byte[] receiveData) {
		foreach(byte b in receiveData) {
			if(b != 0) {
				_pending.WriteByte(b);
				continue;
			}
			string msg = Encoding.UTF8.GetString(_pending.GetBuffer(), 0, (int)_pending.Length);
			_pending.SetLength(0);
			int msgHeader;
			if(msg.Length < HEADER_LENGTH || !int.TryParse(msg.Substring(0, HEADER_LENGTH), out msgHeader)) {
				Log.Error(_type + " received a bad message: " + msg);
				continue;
			}
			if(onReceiveMessage != null) {
				onReceiveMessage(msgHeader, msg.Substring(HEADER_LENGTH));
			}
		}
	}
	#endregion
}
