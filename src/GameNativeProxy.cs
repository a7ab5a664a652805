/*
 * Base for the game's network link. A factory picks an offline proxy, starting the local server if
 * needed, or a socket proxy, and subclasses supply connect, disconnect and send. Incoming data
 * goes through ReceiveData to a SocketDataHandler, which dispatches by numeric event id to
 * registered runnables. RegisterServerEvent wraps each listener and its tag in a runnable and
 * stores it per event id and listener, so unregistering can remove that same runnable. The named
 * Register/UnRegister pairs only map an event kind to its id, and some ids depend on the mode.
 */
using System.Collections.Generic;

public abstract class GameNativeProxy {

	/// <summary>
	/// Listeners get back the tag passed at registration plus the event's arguments, so one method
	/// can serve several registrations.
	/// </summary>
	public delegate void ServerEventDelegate(int tag, object[] args);
	
	protected SocketDataHandler sockDataHandler = new SocketDataHandler();
	
	/// <summary>
	/// 事件代理类，用于记录事件和其对应的服务器注册代理
	/// </summary>
	private Dictionary<int, Dictionary<ServerEventDelegate, WorkRunnable>> _cachedRegistrantList = new Dictionary<int, Dictionary<ServerEventDelegate, WorkRunnable>>();
	
	public enum Mode
	{
		ON_LINE,
		OFF_LINE
	}
	
	public enum ConnState
	{
		IDEL,
		CONNECTED,
		DISCONNECTING,
		DISCONNECTED,
		CONNECTING
	}
	
	/// <summary>
	/// The base constructor never sets it, so it reads ON_LINE, the enum's zero value, unless
	/// assigned elsewhere; the wrappers below pick ids from it.
	/// </summary>
	protected Mode mode;
	/// <summary>
	/// Defaults to IDEL, the enum's zero value.
	/// </summary>
	protected ConnState state;
	
	protected GameNativeProxy()
	{
		
	}
	
	public Mode ServerMode
	{
		get {
			return mode;
		}
	}
	
	public virtual ConnState State
	{
		get {
			return state;
		}
	}
	
	// Create a networking help object.
	public static GameNativeProxy CreateGameProxy(Mode mode)
	{
		// Any value other than the two members falls through and returns null.
		switch(mode) {
			case Mode.OFF_LINE:				//开发调试模式
				// 检查本地服务器实例是否需要启动
				if (!LocalGameServer.IsRunning) {
					// Starts the local server only when IsRunning reports it stopped.
					LocalGameServer.SetupLocalServer();
				}
				
				// 本地Proxy会根据不同的游戏类型进行子类化。以方便后续扩展。
				return new OfflineGameProxy();
			case Mode.ON_LINE:				//正式对外版本使用
				return new SocketGameProxy();
		}
		return null;
	}
	
	public abstract void ConnectToServer();
	public abstract void Disconnect();
	public abstract void SendCmdToServer(CmdType cmd, string content);
	
	/// <summary>
	/// Virtual hook; the base passes the header and raw content unchanged to the shared
	/// SocketDataHandler.
	/// </summary>
	protected virtual void ReceiveData(int msgHeader, string content)
	{
		//粘包处理
		sockDataHandler.HandleData(msgHeader, content);
	}
	
	public void RegisterServerEvent(int e, int tag, ServerEventDelegate listener)
	{
		Assertor.Assert(this, listener != null);
		
		// The wrapper binds tag, so the handler holds this runnable rather than the listener
		// itself.
		WorkRunnable runnable = new WorkRunnable((object[] args) => {
			listener(tag, args);
		});
		
		// 取出本地Map
		Dictionary<ServerEventDelegate, WorkRunnable> registrant = null;
		// The outer entry is created lazily: added as null, then replaced by a fresh inner map.
		if(_cachedRegistrantList.ContainsKey(e)) {
			registrant = _cachedRegistrantList[e];
		} else {
			_cachedRegistrantList.Add(e, null);
		}
		
		if(registrant == null) {
			registrant = new Dictionary<ServerEventDelegate, WorkRunnable>();
			_cachedRegistrantList[e] = registrant;
		}
		
		// Dictionary.Add throws for a listener already registered under this id, before the
		// handler receives a second runnable. Keys compare by delegate equality, so unregistering
		// needs an equal delegate.
		registrant.Add(listener, runnable);
		sockDataHandler.RegisterServerEvent(e, runnable);
	}

	/// <summary>
	/// An id with no entry returns silently; an unknown listener under a known id only logs an
	/// error. The outer entry stays after removal.
	/// </summary>
	private void UnRegisterServerEvent(int e, ServerEventDelegate l)
	{
		Assertor.Assert(this, l != null);
		
		// 取出本地Map
		if(! _cachedRegistrantList.ContainsKey(e)) return;	//没有注册过
		Dictionary<ServerEventDelegate, WorkRunnable> registrant = _cachedRegistrantList[e];
		
		if(registrant == null) return;
		
		if(! registrant.ContainsKey(l)) {
			Log.Error("You can not unregister the event you never registered.");
			return;
		}
		
		// The handler is given the stored runnable, the same object it received at registration.
		sockDataHandler.UnRegisterServerEvent(e, registrant[l]);
		registrant.Remove(l);
	}
	
	// Register server event.
	public void RegisterEnterRoomEvent(int tag, ServerEventDelegate l)
    {
		// Offline and online modes use different ids here, and the unregister makes the same
		// choice, so registering and unregistering under different modes would look up different
		// ids.
		if(mode == Mode.OFF_LINE) {
			RegisterServerEvent(13057, tag, l);
		} else {
			RegisterServerEvent(12801, tag, l);
		}
    }
	
	// Unregister server event.
	public void UnRegisterEnterRoomEvent(ServerEventDelegate l)
    {
		if(mode == Mode.OFF_LINE) {
			UnRegisterServerEvent(13057, l);
		} else {
			UnRegisterServerEvent(12801, l);
		}
	}

    public void RegisterGetPlayerInfosEvent(int tag, ServerEventDelegate l)
    {
        if (mode == Mode.OFF_LINE)
        {
            RegisterServerEvent(13059, tag, l);
        }
        else
        {
            RegisterServerEvent(12313, tag, l);
        }
    }

    public void UnRegisterGetPlayerInfosEvent(ServerEventDelegate l)
    {
        if (mode == Mode.OFF_LINE)
        {
            UnRegisterServerEvent(13059, l);
        }
        else
        {
            UnRegisterServerEvent(12313, l);
        }
    }

	public void RegisterGetRoomInfoEvent(int tag, ServerEventDelegate l)
	{
		if(mode == Mode.OFF_LINE) {
			RegisterServerEvent(13058, tag, l);
		} else {
			RegisterServerEvent(12370, tag, l);
		}
	}
	
	public void UnRegisterGetRoomInfoEvent(ServerEventDelegate l)
    {
		if(mode == Mode.OFF_LINE) {
			UnRegisterServerEvent(13058, l);
		} else {
			UnRegisterServerEvent(12370, l);
		}
	}
	
	public void RegisterOpenDoorEvent(int tag, ServerEventDelegate l)
	{
      // Registers only in offline mode; online it does nothing, and the matching unregister finds
      // no entry and returns.
      if(mode == Mode.OFF_LINE) {
			RegisterServerEvent(13572, tag, l);
		}
	}
	
	public void UnRegisterOpenDoorEvent(ServerEventDelegate l)
    {
			UnRegisterServerEvent(13572, l);
	}
	
	public void RegisterPlayerStateEvent(int tag, ServerEventDelegate l)
	{
		// From here on each pair uses one id in both modes.
		RegisterServerEvent(12315, tag, l);
	}
	
	public void UnRegisterPlayerStateEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12315, l);
	}
	
	public void RegisterGameStateEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12314, tag, l);
	}
	
	public void UnRegisterGameStateEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12314, l);
	}
	
	public void RegisterBaseAnteEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12403, tag, l);
	}
	
	public void UnRegisterBaseAnteEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12403, l);
	}
	
	public void RegisterPlayerTurnEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12312, tag, l);
	}
	
	public void UnRegisterPlayerTurnEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12312, l);
	}
	
    //玩家动作事件，操作涵义见各游戏客户端通信协议中11.4节
	public void RegisterPlayerActionEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12374, tag, l);
	}
	
    //玩家动作事件，操作涵义见各游戏客户端通信协议中11.4节
	public void UnRegisterPlayerActionEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12374, l);
	}
	
	public void RegisterGameResultEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12377, tag, l);
	}
	
	public void UnRegisterGameResultEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12377, l);
	}
	
	public void RegisterExpressionEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12379, tag, l);
	}
	
	public void UnRegisterExpressionEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12379, l);
	}
	
	public void RegisterUserPropEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12381, tag, l);
	}
	
	public void UnRegisterUserPropEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12381, l);
	}
	
	public void RegisterLoginTaskServerEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10240, tag, l);
	}
	
	public void UnRegisterLoginTaskServerEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10240, l);
	}
	
	public void RegisterChatEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10242, tag, l);
	}
	
	public void UnRegisterChatEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10242, l);
	}
	
	public void RegisterTableChatEvent(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12380, tag, l);
	}
	
	public void UnRegisterTableChatEvent(ServerEventDelegate l)
    {
		UnRegisterServerEvent(12380, l);
	}
	
	public void RegisterGetTaskList(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10241, tag, l);
	}
	
	public void UnRegisterGetTaskList(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10241, l);
	}
	
	public void RegisterSendSpeakerMsg(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(12392, tag, l);
		
	}
	
	public void UnRegisterSendSpeakerMsg(ServerEventDelegate l)
	{
		UnRegisterServerEvent(12392, l);
	}
	
	public void RegisterReceiveSpeakerMsg(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10247, tag, l);
	}
	
	public void UnRegisterReceiveSpeakerMsg(ServerEventDelegate l)
	{
		UnRegisterServerEvent(10247, l);
	}
	
	public void RegisterGetTaskBonus(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10244, tag, l);
	}
	
	public void UnRegisterGetTaskBonus(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10244, l);
	}
	
	public void RegisterGetOnLineList(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10245, tag, l);
	}
	
	public void UnRegisterGetOnLineList(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10245, l);
	}
	
	public void RegisterForChatServerMsg(int tag, ServerEventDelegate l)
	{
		RegisterServerEvent(10246, tag, l);
	}
	
	public void UnRegisterForChatServerMsg(ServerEventDelegate l)
    {
		UnRegisterServerEvent(10246, l);
	}
}
