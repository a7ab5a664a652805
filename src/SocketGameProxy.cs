/*
 * Online proxy that owns two socket channels, one to the game server and one to the chat server,
 * with connect, disconnect, abort, send and heartbeat calls for each. Messages from both channels
 * land in the same ReceiveData, which serialises them under a lock before the base class handles
 * them. Channel connect and disconnect callbacks are re-posted through
 * MonoApplication.RunOnMonoThread to the delegates registered here. The public State reports only
 * the game channel.
 */
using UnityEngine;

public class SocketGameProxy : GameNativeProxy{

	private SocketChannel _socketChannel;
	public SocketChannel _chatSocketChannel;

	public VoidDelegate onGameDisconnected;
	public VoidDelegate onGameConnected;
	public VoidDelegate onChatServerConnected;
	public VoidDelegate onChatServerDisconnected;


	public SocketGameProxy (){
		_socketChannel = SocketChannel.CreateInstance (SocketChannel.Type.GAME_CHANNEL);
		// Both channels route incoming messages to the same handler; the chat channel's state is
		// read through ChatSocState instead of State.
		_socketChannel.onReceiveMessage = ReceiveData;
		_socketChannel.onDisconnectedCb = OnGameDisconnect;
		_socketChannel.onConnectedCb = OnGameConnect;

		_chatSocketChannel = SocketChannel.CreateInstance (SocketChannel.Type.CHAT_CHANNEL);
		_chatSocketChannel.onReceiveMessage = ReceiveData;
		_chatSocketChannel.onConnectedCb = OnChatServerConnect;
		_chatSocketChannel.onDisconnectedCb = OnChatServerDisconnect;

		mode = Mode.ON_LINE;
	}

	public override GameNativeProxy.ConnState State {
		get {
			// Maps the game channel's socket state one to one; any state not listed here reports
			// IDEL.
			if(_socketChannel.SocketState == SocketChannel.State.CONNECTED){
				return ConnState.CONNECTED;
			}else if(_socketChannel.SocketState == SocketChannel.State.CONNECTING){
				return ConnState.CONNECTING;
			}else if(_socketChannel.SocketState == SocketChannel.State.DISCONNECTED){
				return ConnState.DISCONNECTED;
			}else if(_socketChannel.SocketState == SocketChannel.State.DISCONNECTING){
				return ConnState.DISCONNECTING;
			}else{
				return ConnState.IDEL;
			}
		}
	}

	public ConnState ChatSocState {
		get {
			if(_chatSocketChannel.SocketState == SocketChannel.State.CONNECTED){
				return ConnState.CONNECTED;
			}else if(_chatSocketChannel.SocketState == SocketChannel.State.CONNECTING){
				return ConnState.CONNECTING;
			}else if(_chatSocketChannel.SocketState == SocketChannel.State.DISCONNECTED){
				return ConnState.DISCONNECTED;
			}else if(_chatSocketChannel.SocketState == SocketChannel.State.DISCONNECTING){
				return ConnState.DISCONNECTING;
			}else{
				return ConnState.IDEL;
			}
		}
	}

	protected override void ReceiveData (int msgHeader, string content){
		// Locking on this keeps the two channels' callbacks from running base.ReceiveData at the
		// same time.
		lock(this){
			base.ReceiveData(msgHeader, content);
		}
	}

	

	#region socket
	#region socket communication
	private void OnGameDisconnect(){
		if (onGameDisconnected != null) {
			// The registered delegate is checked here but invoked from the action handed to
			// MonoApplication.RunOnMonoThread rather than directly.
			MonoApplication.RunOnMonoThread( (object[] obj)=>{
				onGameDisconnected();
			}, null);
		}
	}
	private void OnGameConnect(){
		if (onGameConnected != null) {
			MonoApplication.RunOnMonoThread( (object[] obj)=>{
				onGameConnected();
			}, null);
		}
	}
	private void OnChatServerDisconnect(){
		if (onChatServerDisconnected != null) {
			MonoApplication.RunOnMonoThread( (object[] obj)=>{
				onChatServerDisconnected();
			}, null);
		}
	}
	private void OnChatServerConnect(){
		if (onChatServerConnected != null) {
			MonoApplication.RunOnMonoThread( (object[] obj)=>{
				onChatServerConnected();
			}, null);
		}
	}
	#endregion


	#region game server
	public override void ConnectToServer(){
		_socketChannel.ConnectToSever ();
	}
	
	public override void Disconnect (){
        Log.Error("Disconnect Game Socket");
		// Disconnects only a connected or connecting channel; in any other state the call does
		// nothing.
		if(_socketChannel.SocketState == SocketChannel.State.CONNECTED || 
		   _socketChannel.SocketState == SocketChannel.State.CONNECTING){
			_socketChannel.DisconnectChannel(true);
		}
	}

	public void AbortConnection(){
		// Unlike Disconnect, this tears the channel down whatever its state and then calls Clean
		// on it.
		_socketChannel.DisconnectChannel (true);
		_socketChannel.Clean ();
	}

	public override void SendCmdToServer (CmdType cmd, string content){
		if (_socketChannel == null) {
			return;
		}
		// The wire string is the command's own prefix followed directly by the content, with no
		// separator, and it is also written to the Unity log.
		string cmdStr = cmd.GetCommand () + content;
		Debug.Log ("cmdStr==>" + cmdStr);
		_socketChannel.SendCmdToServer (cmdStr);
	}

	public void StartHeartBeat(){
		if (_socketChannel == null) {
			return;
		}
		_socketChannel.StartHeartBeat ();
	}
	#endregion

	#region chat server
	public void ConnectToChatServer(){
		Log.Debug ("Connect Chat Socket");
		_chatSocketChannel.ConnectToSever ();
	}

	public void DisconnectChatServer(){
        Log.Error("Disconnect Chat Socket");
		if(_chatSocketChannel.SocketState == SocketChannel.State.CONNECTED || 
		   _chatSocketChannel.SocketState == SocketChannel.State.CONNECTING){
			_chatSocketChannel.DisconnectChannel(true);
		}
	}
	public void AbortChatConnection(){
		_chatSocketChannel.DisconnectChannel (true);
		_chatSocketChannel.Clean ();
	}
	public void SendCmdToChatServer (CmdType cmd, string content){
		if (_socketChannel == null) {
			return;
		}
		
		string cmdStr = cmd.GetCommand () + content;
		_chatSocketChannel.SendCmdToServer (cmdStr);
	}
	
	public void StartChatServerHeartBeat(){
		if (_chatSocketChannel == null) {
			return;
		}
		_chatSocketChannel.StartHeartBeat ();
	}
	#endregion

	public void RegisterOnGameConnected (VoidDelegate onConnected){
		// Each Register call replaces the stored delegate rather than adding to it; passing null
		// removes the callback.
		onGameConnected = onConnected;
	}
	
	public void RegisterOnGameDisconnected (VoidDelegate onDisconnected){
		onGameDisconnected = onDisconnected;
	}
	public void RegisterOnChatServerConnected (VoidDelegate onConnected){
		onChatServerConnected = onConnected;
	}
	
	public void RegisterOnChatServerDisconnected (VoidDelegate onDisconnected){
		onChatServerDisconnected = onDisconnected;
	}
	#endregion
}
