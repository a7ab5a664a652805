using System;
using System.Text;
using System.Threading;
using NamedPipes;
/// <summary>
/// The game proxy that works for local server connecting
/// </summary>

public class OfflineGameProxy  : GameNativeProxy{
	/// <summary>
	/// Offline proxy that talks to a local server over a pipe on a background thread.
	/// </summary>
	FakePipe.ClientPipe _client;
	private bool isClosed = false;
	private Thread clientThread;

	public OfflineGameProxy(){
		_client = new FakePipe.ClientPipe("Game_Pipe_Server");
		mode = Mode.OFF_LINE;
	}

	/// <summary>
	/// Runs on clientThread and blocks in the read loop until isClosed is set after a message is
	/// handled.
	/// </summary>
	private void SetupConnection(){
		state = ConnState.CONNECTING;
		if(_client.Connect()){
			state = ConnState.CONNECTED;
			OnConnected();
			while (true) {
				byte[] data = _client.Read();
				string msg = Encoding.Default.GetString(data);
				if (!String.IsNullOrEmpty(msg)) {
					try {
						// Each message starts with a 9-character numeric header; a shorter or
						// non-numeric message throws and is handled in the catch below.
						int msgHeader = int.Parse(msg.Substring(0, 9));
						ReceiveData(msgHeader, msg.Substring(9, msg.Length - 9));
						if (isClosed) {
							break;
						}
					} catch (Exception ex) {
						Log.Error("Exception when handle Server message:" + msg + "\n" + ex.ToString());
						if(MonoApplication.IsApplicationRunning){
							// On a failed message a new connection thread is started while the app
							// is still running, and it reads on in place of this loop.
							ConnectToServer();
							break;
						}
					}
				}
			}
		}
	}

	void OnConnected ()	{
		Log.Debug("Client connect to Local Server Successfully.");
	}

	protected override void ReceiveData (int msgHeader, string content){
		base.ReceiveData(msgHeader, content);
	}

	public override void ConnectToServer (){
		clientThread = new Thread(SetupConnection);
		// Background thread so the read loop does not keep the process alive on exit.
		clientThread.IsBackground = true;
		clientThread.Start();
	}

	public override void Disconnect ()	{
		Log.Error("Disconnect to LocalServer.");
		state = ConnState.IDEL;
		_client.Close();
		clientThread.Abort();
	}

	public override void SendCmdToServer (CmdType cmd, string content){
		if (_client == null) {
			return;
		}
		// Outgoing commands end with a '\0' terminator.
		string cmdStr = cmd.GetCommand () + content + '\0';
		_client.Write(System.Text.Encoding.Default.GetBytes(cmdStr));
	}

}
