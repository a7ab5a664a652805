/*
 * Keeps the chat-server socket connected and logged in, and tracks which users are online in each
 * room. The constructor routes the five registered tags to HandleEvent, and Clean removes those
 * handlers. LoginToChatServer connects, then sends a login string once the socket reports it is
 * connected. A successful login starts the heartbeat and asks for the online list. Connection
 * attempts are spaced at least SOCKET_RECONN_INTERVAL apart. Each attempt is checked again after
 * SOCKET_CONN_TIMEOUT and retried if it has not connected.
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ChatServerNotifier
{

    private const int LOGIN_TO_CHAT_SERVER = 3001;

    private const int CHAT_EVENT = 3002;

    private const int GET_TASK_LIST = 3003;

    private const int GET_TASK_BONUS = 3005;

	private const int SERVER_MESSAGE = 3006;

	private const int GET_ONLINE_LIST = 3007;

    public const float SOCKET_CONN_TIMEOUT = 5.0f;

    public const float SOCKET_RECONN_INTERVAL = 5.0f;

	/// <summary>
	/// Maps a room type ("rtype") to the uids online in it. A full list replaces it, and single
	/// join and leave messages patch it.
	/// </summary>
	private Dictionary<string, List<string>> mRoomOnLineData = new Dictionary<string, List<string>>();

	public Dictionary<string, List<string>> RoomOnLineData
	{
		get
		{
			return mRoomOnLineData;
		}
	}


    private float mLastConnTime;

    private FrameDelayCall.CallTimeObj socketProtection;

    private FrameDelayCall.CallTimeObj delaySockConn;

    public ChatServerNotifier()
    {
        socketProxy.RegisterChatEvent(CHAT_EVENT, HandleEvent);

        socketProxy.RegisterGetTaskList(GET_TASK_LIST, HandleEvent);

        socketProxy.RegisterLoginTaskServerEvent(LOGIN_TO_CHAT_SERVER,
                                                 HandleEvent);

		socketProxy.RegisterForChatServerMsg (SERVER_MESSAGE, HandleEvent);

		socketProxy.RegisterGetOnLineList (GET_ONLINE_LIST, HandleEvent);
    }

    public void Clean()
    {
        socketProxy.UnRegisterChatEvent(HandleEvent);

        socketProxy.UnRegisterGetTaskList(HandleEvent);

        socketProxy.UnRegisterLoginTaskServerEvent(HandleEvent);

		socketProxy.UnRegisterGetOnLineList (HandleEvent);

		socketProxy.UnRegisterForChatServerMsg (HandleEvent);
    }

    private SocketGameProxy
        socketProxy
    {
        get
        {
            return (SocketGameProxy)GameApplication.sGameProxy;
        }
    }

    private void HandleEvent(int tag, object[] args)
    {
        switch (tag)
        {
            case LOGIN_TO_CHAT_SERVER:

                Log.Error("Logined To Chat Server.");

                // Login result code 0 means success. Only then is the login flag set, the
                // heartbeat started and the online list requested.
                int result = int.Parse(args[0].ToString());

                if (0 == result)
                {
                    GameApplication.sHasLoginToChatServer = true;

                    socketProxy.StartChatServerHeartBeat();

                    LoadOnLineData();
                }

                break;

            case CHAT_EVENT:

                break;

            case GET_TASK_LIST:

                Hashtable taskList = args[0] as Hashtable;

                Log.RichDebug("Get Task List:" + taskList.toJson());

                TaskFrame.LoadTaskDataAsync(taskList);

                break;

			case GET_ONLINE_LIST:

				if (null == args [0]) 
				{
					return;
				}

				ArrayList roomData = args [0] as ArrayList;

				if (null == roomData) 
				{
					return;
				}

				// A full list replaces all earlier data. Within the list, uids are added without a
				// duplicate check.
				mRoomOnLineData.Clear();

				int roomCount = roomData.Count;
				
				for (int i = 0; i < roomCount; ++i) 
				{
					Hashtable userRoom = roomData[i] as Hashtable;

					if (null == userRoom) 
					{
						continue;
					}

					string room_id = GameUtils.GetJsonStringSafely(userRoom, "rtype", string.Empty);

					string uid = GameUtils.GetJsonStringSafely(userRoom, "uid", string.Empty);

					if (mRoomOnLineData.ContainsKey(room_id)) 
					{
						mRoomOnLineData[room_id].Add(uid);
					} 
					else 
					{
						List<string> users = new List<string>();
						users.Add(uid);
						mRoomOnLineData.Add(room_id, users);
					}
				}

				// The hall is refreshed only when it is the current scene and its UI is ready.
				// Otherwise the data just waits in the map.
				if (GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady) {
					GameApplication.sHallManager.RefreshOnLineUserData();
				} 

				break;

			case SERVER_MESSAGE:

				if(null == args[0])
				{
					return ;
				}
				Hashtable serverMessageData = args[0] as Hashtable;
				int type = GameUtils.GetJsonIntSafely(serverMessageData , "type",0);
				// Type 2 is a join and type 3 a leave. Other types change nothing and trigger no
				// refresh.
				if(type == 2 || type == 3)
				{
					string room_id = GameUtils.GetJsonStringSafely(serverMessageData, "rtype", string.Empty);

					string uid = GameUtils.GetJsonStringSafely(serverMessageData, "uid", string.Empty);

					if (mRoomOnLineData.ContainsKey(room_id))
					{
						List<string> users = mRoomOnLineData[room_id];
						
						if(type == 2)
						{
							// A join for a uid already present is logged and not added twice.
							if(!users.Contains(uid))
							{
								users.Add(uid);
							}
							else
							{
								Log.Error("User("+uid+" )is already in room("+room_id+").");
							}
						}
						else if(type == 3)
						{
							if(users.Contains(uid))
							{
								users.Remove(uid);
							}
						}
					}
					else 
					{
						if(type == 2)
						{
							List<string> users = new List<string>();
							users.Add(uid);
							mRoomOnLineData.Add(room_id, users);
						}
						else
						{
							//退出房间的用户并未被记录，不用处理。
						}
					}

					if (GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady) {
						GameApplication.sHallManager.RefreshOnLineUserData();
					} 

				}

				break;
        }
    }

    public void LoadTaskList()
    {
        socketProxy.SendCmdToChatServer(CmdType.CMD_TASK_LIST, string.Empty);
    }

	public void LoadOnLineData()
	{
		socketProxy.SendCmdToChatServer(CmdType.CMD_GET_ONLINE_LIST, string.Empty);
	}


    public void OnDisconnected()
    {
        Log.Error("Chat Server Disconnected.");

        GameApplication.sHasLoginToChatServer = false;
        // 在游戏退出到登录界面的过程中可能会触发断开，这时不需要重登录。
        if (MonoApplication.IsApplicationRunning
         && !"LoginScene".Equals(GameApplication.CurScene)) {

            LoginToChatServer();
        }
    }

    public void LoginToChatServer()
    {
        // Cancels any pending timeout check before deciding whether to connect again.
        CancelSocConnProtection();

        if (!GameApplication.sHasLoginToChatServer)
        {
            // A socket that is neither disconnected nor idle is aborted first, so each attempt
            // starts from a closed socket.
            if (GameNativeProxy.ConnState.DISCONNECTED == socketProxy.ChatSocState
                || GameNativeProxy.ConnState.IDEL == socketProxy.ChatSocState) {
                this.ConnectToServerWithProtection();
            }
            else
            {
                this.socketProxy.AbortChatConnection();

                this.ConnectToServerWithProtection();
            }

            socketProxy.RegisterOnChatServerConnected(delegate
            {
                this.CancelSocConnProtection();

                // The login string is the connection key, a literal 1, the device name, the
                // language and the game id, joined by "|".
                StringBuilder loginInfo = new StringBuilder();
                loginInfo.Append(GameApplication.sGameConnKey);
                loginInfo.Append("|1");
                loginInfo.Append("|").Append(BGTools.GetDeviceName());
                loginInfo.Append("|").Append(GameConfigs.sLanguage);
                loginInfo.Append("|").Append(GameConfigs.game_id);

                LoginToChatServer(loginInfo.ToString());
            });

            socketProxy.RegisterOnChatServerDisconnected(OnDisconnected);
        }
    }

    public void LoginToChatServer(string loginKey)
    {
        Log.Debug("Login To Chat Server.");

        socketProxy.SendCmdToChatServer(CmdType.CMD_TONN, loginKey);
    }


    /// <summary>
    /// Replaces any earlier timeout check, so at most one check is pending.
    /// </summary>
    private void StartSocConnProtection()
    {
      this.CancelSocConnProtection();

      socketProtection = FrameDelayCall.AddTime(SocketConnProtection,
                                                SOCKET_CONN_TIMEOUT);
    }

    private void CancelSocConnProtection()
    {
        if (null != this.socketProtection)
        {
            FrameDelayCall.removeTime(this.socketProtection);

            socketProtection = null;
        }
    }


    private void SocketConnProtection()
    {
        // Runs SOCKET_CONN_TIMEOUT seconds after an attempt. If the socket is still not connected,
        // it aborts and tries again through the throttled path.
        if (GameNativeProxy.ConnState.CONNECTED != socketProxy.ChatSocState)
        {
            this.socketProxy.AbortChatConnection();

            Log.Debug("[Soc Protection] : Reconnect to Chat Server.");

            this.ConnectToServerWithProtection();
        }
    }

    private void ConnectToServerWithProtection()
    {
        // Drops a pending delayed attempt so that only one is ever scheduled.
        if (null != delaySockConn)
        {
            FrameDelayCall.removeTime(delaySockConn);

            delaySockConn = null;
        }

        // Too soon after the last attempt, the call reschedules itself for the time remaining, but
        // never less than 1 second. Last attempt at 10 and now 12 gives a delay of max(5 + 10 -
        // 12, 1) = 3. Now 14.5 gives max(0.5, 1) = 1.
        if (Time.realtimeSinceStartup - mLastConnTime < SOCKET_RECONN_INTERVAL)
        {
            delaySockConn = FrameDelayCall.AddTime(ConnectToServerWithProtection,
                    Mathf.Max(SOCKET_RECONN_INTERVAL + mLastConnTime
                        - Time.realtimeSinceStartup, 1));

            return;
        }

        // The time is recorded before connecting, so the spacing counts from when an attempt
        // starts.
        mLastConnTime = Time.realtimeSinceStartup;

        socketProxy.ConnectToChatServer();

        StartSocConnProtection();
    }

}
