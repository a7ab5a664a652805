/*
 * Tracks the client-side state of one card table of up to five players and keeps it in step with
 * server events. The constructor registers HandleEvent with the native game proxy for eight event
 * tags. HandleEvent switches on the tag to update room info, game state, banker seat, turn and the
 * player array. After each player-list change, InternalReSeating reorders that array so the local
 * user sits at index 0 and everyone else follows relative to the user's server seat. Turn, action
 * and timer data that arrives while no in-game screen exists is stored in cachedGameInfo. Clean
 * resets everything and unregisters the handlers, while ChangeTableClean resets the state but
 * keeps the handlers registered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InGameNotifier
{
	/// <summary>
	/// Player is used as a keyed collection, so each property below stores its value under a short
	/// string key through GET/SET, with a default for missing keys.
	/// </summary>
	public class InGamePlayerInfo : Player
	{
		public InGamePlayerInfo() {

		}

		/// <summary>
		/// Every key from the source is written here, and existing keys are overwritten, so a
		/// second call layers its values on top of the first. The avatar is copied only when the
		/// source has one, so a null avatar never clears a cached one.
		/// </summary>
		public void FillByPlayer(Player player)
		{
			foreach (string key in player.Keys)
			{
				if (ContainsKey(key))
				{
					this[key] = player[key];
				}
				else
				{
					Add(key, player[key]);
				}
			}

			if(player.cachedAvatar != null)
				cachedAvatar = player.cachedAvatar;
		}

		public int seat
		{
			get { return this.GET<int>("seat", 0); }
			set {
				this.SET("seat", value);
			}
		}

		public long BetAnte {
			get { return this.GET("bet", 0l); }
			set{
				this.SET("bet", value);
				Log.Error("Set Bet Ant:" + value);
			}
		}

		public long goldInGame {
			get{return this.Golds;}
			set{this.SET("goldInGame", value);}
		}

		public int serverState
		{
			get { return this.GET<int>("action", 0); }
			set { this.SET("action", value); }
		}

		/// <summary>
		/// An explicit "bVip" flag takes precedence, and only the value 1 counts as true. Without
		/// the flag, the getter falls back to VipLevel &gt; 0. Once the setter has run, the flag
		/// always exists, so the fallback no longer applies.
		/// </summary>
		public bool isVip
		{
			get 
			{ 
				if (ContainsKey("bVip"))
				{
					return this.GET<int>("bVip", 0) == 1;
				}
				
				return VipLevel > 0; 
			}
			set { this.SET("bVip", value ? 1 : 0); }
		}

		public string CardsSet
		{
			get{ return this.GET("cs", string.Empty);}
			set{ this.SET("cs", value);}
		}

		public override string ToString()
		{
			return string.Format("[Player: nickname={0}, golds={1}, level={2}, vip={3}, seat={4}, avatar={5}]", nickname, goldInGame, Level, VipLevel, seat, AvatarUrl);
		}
	}
	
	/// <summary>
	/// This is the table size and also the modulus used when converting server seats to local
	/// indices.
	/// </summary>
	public const int PLAYER_MAX_NUM = 5;

	/// <summary>
	/// These tags are passed at registration and handed back as the first argument of HandleEvent,
	/// which uses them to pick the event branch.
	/// </summary>
	private const int E_TAG_GET_ROOM_INFO = 2000;
	private const int E_TAG_GET_PLAYER_INFOS = 2001;
	private const int E_TAG_DEAL = 2002;
	private const int E_TAG_PLAYER_MESSAGE = 2003;
	private const int E_TAG_GAME_STATE = 2004;
	private const int E_TAG_PLAYER_TURN = 2005;
	private const int E_TAG_PLAYER_ACTION = 2006;
	private const int E_TAG_GAME_OVER = 2007;


	/// <summary>
	/// The screen is looked up on every access and is null while no in-game screen exists.
	/// </summary>
	private InGameScreen _gameScreen { get { return GameApplication.sInGameScreen; } }

	/// <summary>
	/// The room is resolved once, at construction, from the pending room id, and the room-info
	/// event later writes into that same RoomInfo object.
	/// </summary>
	private RoomInfo _roomInfo = GameApplication.sRoomData.roomInfos[GameApplication.sRoomData.pengdingRoomId];


	public GameState _serverGameState;

	/// <summary>
	/// The array is indexed by local seat: 0 is the user and each other player sits at (serverSeat
	/// - mySeat + 5) % 5 after reseating. Empty seats are null.
	/// </summary>
	private InGamePlayerInfo[] _players = new InGamePlayerInfo[PLAYER_MAX_NUM];

	/// <summary>
	/// A value of -1 means no banker is known yet, and CleanCacheData restores it.
	/// </summary>
	private int _bankerSeat = -1;

	public int _curTurnSeat = -1;

	private long _totalAnte;

	private int _callRound;

	public bool isReToGame = false;

	/// <summary>
	/// This holds game info merged from the room-info event, the "leftTime" string, and the raw
	/// argument arrays of the latest turn and action events received while off screen.
	/// </summary>
	public Hashtable cachedGameInfo = new Hashtable();

	#region pokerCache

	private Dictionary<Player, string[]> _pokerCache = new Dictionary<Player, string[]>();

	#endregion


	#region properties

	public RoomInfo Room {get {return _roomInfo;}}

	public InGamePlayerInfo[] GamePlayers{ get{return _players;} }

	/// <summary>
	/// This is null until a player list containing the user has been loaded.
	/// </summary>
	public InGamePlayerInfo UserMe{ get{return _players[0];} }

	public int UserMeLocalSeat {get{return 0;}}

	public int UserMeSeat{
		get {
			
			int seat = -1;
			if(UserMe != null)
			{
				seat = UserMe.seat;
			}
			return seat;

		}
	}
	public int BankerSeat{
		get {
			return _bankerSeat;
		}
	}
	
	/// <summary>
	/// The method returns 0, the user's index, both when the user is the banker and when no player
	/// matches (including a banker seat of -1).
	/// </summary>
	public int LocalBankerSeat{
		get {

			for(int i=0; i<PLAYER_MAX_NUM; i++)
			{
				InGamePlayerInfo pInfo = _players[i];
				if(pInfo==null) continue;

				if( pInfo.seat == _bankerSeat)
				{
					return i;
				}
			}
			return 0;
		}
	}

	public GameState ServerGameState{ get { return _serverGameState; } }

	public int CurTurnSeat
	{
		get {
			return _curTurnSeat;
		}

		// CallRound is incremented only when the turn moves onto the user's seat from another
		// seat. Setting the same value again does not count, so with the user at seat 2, a turn
		// sequence of 4→2→2→0→2 gives two increments.
		set {

			// 进入我的回合...
			if(_curTurnSeat!=UserMeSeat && value == UserMeSeat)
			{
				CallRound++;
			}
			_curTurnSeat = value;
		}
	}

	public int CurTurnLocalSeat
	{
		get
		{
			return GetPlayerLocalSeat(_curTurnSeat);
		}
	}

	public long TotalAnte
	{
		get { return _totalAnte; }
		set { _totalAnte = value; }
	}

	public Dictionary<Player, string[]> PokerCache {
		get { return _pokerCache; }
	}

	/// <summary>
	/// The hint is shown only at exactly 3 and 6, and it needs a live in-game screen at that
	/// moment. Resetting to 0 shows nothing.
	/// </summary>
	public int CallRound {
		get { return _callRound; }
		set { 
			_callRound = value;
			if(_callRound == 3)
			    GameApplication.sInGameScreen.dealer.ShowActionHint(Localization.Get("action_hint_comp"));
			else if(_callRound == 6)
				GameApplication.sInGameScreen.dealer.ShowActionHint(Localization.Get("action_hint_allin"));
		}
	}

	private bool IsOutGameScreen
	{
		get { return GameApplication.sInGameScreen == null; }
	}
	#endregion

	/// <summary>
	/// Un-registers the game event.
	/// </summary>
	private void UnRegisterGameEvent() {
		
		// This removes the eight handlers added in the constructor and is reached only through
		// Clean.
		GameApplication.sGameProxy.UnRegisterGetRoomInfoEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterGetPlayerInfosEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterOpenDoorEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterPlayerStateEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterGameStateEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterPlayerTurnEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterPlayerActionEvent(HandleEvent);
		GameApplication.sGameProxy.UnRegisterGameResultEvent(HandleEvent);
		
	}

	public InGameNotifier()
	{
		GameNativeProxy proxy = GameApplication.sGameProxy;

		proxy.RegisterOpenDoorEvent(E_TAG_DEAL, HandleEvent);	
		proxy.RegisterGetRoomInfoEvent(E_TAG_GET_ROOM_INFO, HandleEvent);
		proxy.RegisterPlayerStateEvent(E_TAG_PLAYER_MESSAGE, HandleEvent);
		proxy.RegisterGetPlayerInfosEvent(E_TAG_GET_PLAYER_INFOS,HandleEvent);
		proxy.RegisterGameStateEvent(E_TAG_GAME_STATE, HandleEvent);
		proxy.RegisterPlayerTurnEvent(E_TAG_PLAYER_TURN, HandleEvent);
		proxy.RegisterPlayerActionEvent(E_TAG_PLAYER_ACTION, HandleEvent);
		proxy.RegisterGameResultEvent(E_TAG_GAME_OVER, HandleEvent);
	}

	/// <summary>
	/// The layout of args depends on the tag; each branch below reads its own positions.
	/// </summary>
	public void HandleEvent(int tag, params object[] args)
	{

		if(tag == E_TAG_GET_ROOM_INFO)
		{
			Assertor.Assert(args!=null);
			Hashtable jsRoomInfo = args[0] as Hashtable;

			Debug.Log("servRoomInfo==>"+jsRoomInfo.toJson() + "/" + _roomInfo.roomid + "/"+_roomInfo.baseAnte);


			int roomId = GameUtils.GetJsonIntSafely(jsRoomInfo, "roomId", 0);
			_roomInfo.RoomId = roomId;

			// A missing "baseAnte" yields an empty string, which long.Parse rejects with a
			// FormatException.
			long baseAnte = long.Parse(GameUtils.GetJsonStringSafely(jsRoomInfo, "baseAnte", string.Empty));
			_roomInfo.BaseAnte = baseAnte;

			Hashtable jsGameInfo = args[1] as Hashtable;

			_serverGameState = (GameState)GameUtils.GetJsonIntSafely(jsGameInfo, "gameState", 0);

			// The banker seat is read only when a round is in progress, that is in states after
			// GS_WAITFORSTART up to GS_END.
			if(_serverGameState> GameState.GS_WAITFORSTART && _serverGameState <= GameState.GS_END)
			{
				_bankerSeat = GameUtils.GetJsonIntSafely(jsGameInfo, "boss", 0);
			}

            // This match has already begun.
			if(IsOutGameScreen)
			{
				cachedGameInfo.AppendRange(jsGameInfo);
				// isReToGame is set only by a RECONNECT message. In that case the user is
				// re-entered into the room through a LoadingScene, if one is present.
				if(isReToGame && GameApplication.sInGameScreen == null)
				{
					LoadingScene loadScene = GameObject.FindObjectOfType(typeof(LoadingScene)) as LoadingScene;
					if(loadScene != null)
					    loadScene.OnEnterRoom (roomId.ToString(), ConnectResult.ENTER_OK);
				}
			}

		}
		else if(tag == E_TAG_GAME_STATE)
		{
			Assertor.Assert(args!=null);
			// The value is parsed through ToString, so the argument may be either a boxed number
			// or a string.
			_serverGameState = (GameState)int.Parse(args[0].ToString());

			// For GS_DEAL, args holds the banker seat, total ante, time left and a uid-to-state
			// dictionary at positions 1 through 4. For GS_WAITFORSTART, only the time left is at
			// position 1.
			if(_serverGameState == GameState.GS_DEAL)
			{
				_bankerSeat = int.Parse(args[1].ToString());
				_totalAnte = long.Parse(args[2].ToString());
				CacheOperationLeftTime(args[3].ToString());
			}
			else if(_serverGameState == GameState.GS_WAITFORSTART)
			{
				CacheOperationLeftTime(args[1].ToString());
			}

			if(_serverGameState == GameState.GS_DEAL)
			{
				Dictionary<string,int> uid2State = args[4] as Dictionary<string, int>;
				
				foreach(string uid in uid2State.Keys)
				{
					// Uids of players not seated here give -1 and are skipped.
					int localIndex = GetPlayerLocalSeat(uid);
					if(localIndex >= 0 && localIndex < PLAYER_MAX_NUM)
					{
						InGamePlayerInfo p = _players[localIndex];
						int state = uid2State[uid];
						Debug.LogError("state:" + state);
						p.serverState = state;
					}
				}
			}
		}
		else if(tag == E_TAG_GET_PLAYER_INFOS)
		{
			// An empty argument list is treated as an empty room and returns before any reseating.
			if(args == null || args.Length <= 0 )
			{
				Log.Error("Maybe no player in this room.");
				return;
			}
			Log.Debug("Load Player Infos");
			ArrayList arrInfos = args[0] as ArrayList;
			Assertor.Assert(this, arrInfos!=null);
			
			InGamePlayerInfo pInfo = null;
			
			// Other players are packed from slot 1 onward, because slot 0 is reserved for the
			// user.
			int anotherIndex = 1;

			foreach(object entry in arrInfos)
			{
				Hashtable tmpInfo = entry as Hashtable;
				if(tmpInfo == null) 
				{
					Log.Error("Can not parse this playerInfo, something should be wrong.");
					continue;
				}
				
				string uid = GameUtils.GetJsonStringSafely(tmpInfo, "uid", string.Empty);
				
				if(PlayerManager.PlayerInfo.Uid.Equals(uid))
				{
					// The user entry starts from the global profile and is then overlaid with the
					// server's table values, so fields such as seat, coins and state from this
					// message win.
					pInfo = new InGamePlayerInfo();
					pInfo.FillByPlayer(PlayerManager.PlayerInfo);
					
					pInfo.FillByPlayer(InternalParePlayer(tmpInfo));
					_players[0] = pInfo;
				}
				else
				{
					pInfo = InternalParePlayer(tmpInfo);

					// Not add same player again...
					if(_players[anotherIndex] == null || _players[anotherIndex].Uid != pInfo.Uid)
					{
						_players[anotherIndex++] = pInfo;

					    if(pInfo.Uid != PlayerManager.PlayerInfo.Uid)
					        this.QueryPlayerDetail(pInfo);
					}
					else // Same player, just update it....
					{
						_players[anotherIndex++].FillByPlayer(pInfo);
					}

				}

			}

			// Slots past the last filled one are cleared, so players missing from this list drop
			// off the table.
			if(anotherIndex < PLAYER_MAX_NUM)
			{
				for(; anotherIndex < PLAYER_MAX_NUM; anotherIndex++)
				{
					_players[anotherIndex] = null;
				}
			}

			// Reseating runs before the screen refresh so the widgets see local order. It reads
			// _players[0].seat, so the user's slot must be filled by now.
			InternalReSeating();

			InGameScreen gameScreen = GameApplication.sInGameScreen;
			if(gameScreen != null)
			{
				gameScreen.PostUpdatePlayerInfo();
			}
		
		}
		else if(tag == E_TAG_DEAL)
		{
			// args[0] is cast directly, so it must be a boxed int.
			_bankerSeat = (int)args[0];
		}
		else if(tag == E_TAG_PLAYER_MESSAGE)
		{
			GameMessageType type = (GameMessageType)(int.Parse(args[0].ToString()));

			Hashtable jsPlayerInfo = args[1] as Hashtable;
			Assertor.Assert(jsPlayerInfo != null);

			switch(type)
			{
				// The new player takes the first free slot and its profile is queried. If all five
				// slots are taken, the player is dropped, but the array is still reseated.
				case GameMessageType.NEW_PLAYER:
				{
					InGamePlayerInfo newPlayer = InternalParePlayer(jsPlayerInfo);
					for(int i=0; i<PLAYER_MAX_NUM; i++)
					{
						if(_players[i] == null)
						{
							_players[i] = newPlayer;
							QueryPlayerDetail(_players[i]);
							break;
						}
					}

					InternalReSeating();
				}
					break;
				// Every slot holding the leaving uid is cleared. The remaining players keep their
				// local indices, so no reseating is needed.
				case GameMessageType.LEAVE_ROOM:
				{

					string leaveUid = GameUtils.GetJsonStringSafely(jsPlayerInfo, "uid", string.Empty);

					for(int index = 0; index < PLAYER_MAX_NUM; index++)
					{
						if(_players[index] != null && _players[index].Uid.Equals(leaveUid))
						{
							_players[index] = null;
						}
					}
				}
					break;
				case GameMessageType.RECONNECT:
				{
					Log.Error("Reconnect");
					// The state read here, together with isReToGame, drives the re-entry step in
					// the room-info branch.
					_serverGameState = (GameState)GameUtils.GetJsonIntSafely(jsPlayerInfo, "gstate", 0);
					isReToGame = true;
				}
					break;
			}
		}
		else if(tag == E_TAG_PLAYER_TURN)
		{
			Hashtable turnInfo = args[0] as Hashtable;
			// A missing "turn" key defaults to seat 0, and the setter may update CallRound.
			CurTurnSeat = GameUtils.GetJsonIntSafely(turnInfo, "turn", 0);

			if(IsOutGameScreen)
			{
				// While off screen, each turn event's args replace the previous ones under a fixed
				// integer key, so only the latest is kept.
				if(cachedGameInfo.ContainsKey(12312))
				{						
					cachedGameInfo[12312] = args;
				}
				else
				{
					cachedGameInfo.Add(12312, args);
				}
			}
		}
		else if(tag == E_TAG_PLAYER_ACTION)
		{

			// Action events are cached the same way under their own key, and are otherwise ignored
			// here.
			if(IsOutGameScreen)
			{
				if(cachedGameInfo.ContainsKey(12374))
				{						
					cachedGameInfo[12374] = args;
				}
				else
				{
					cachedGameInfo.Add(12374, args);
				}
			}
		}
		else if(tag == E_TAG_GAME_OVER)
		{
			// Only the state changes. Players, banker and ante stay until a clean method runs.
			_serverGameState = GameState.GS_END;
		}
	}

	/// <summary>
	/// The value is stored as a string and overwrites any earlier one. The table is recreated
	/// because the public field may have been set to null.
	/// </summary>
	private void CacheOperationLeftTime(string leftTime)
	{
		if(cachedGameInfo == null)
			cachedGameInfo = new Hashtable();

		if(cachedGameInfo.ContainsKey("leftTime"))
		{						
			cachedGameInfo["leftTime"] = leftTime;
		}
		else
		{
			cachedGameInfo.Add("leftTime", leftTime);
		}
	}

	#region internal

	/// <summary>
	/// This builds a fresh player from server JSON, reading short keys ("un", "nn") and overriding
	/// them with "username" or "nickname" when present. A missing "nCoins" makes long.Parse throw.
	/// </summary>
	private InGamePlayerInfo InternalParePlayer(Hashtable pInfo)
	{
		
		InGamePlayerInfo player = new InGamePlayerInfo();
		
		player.Uid = GameUtils.GetJsonStringSafely(pInfo, "uid", string.Empty);
		player.Sex = GameUtils.GetJsonStringSafely(pInfo, "csex", string.Empty);
		player.Golds = long.Parse( GameUtils.GetJsonStringSafely(pInfo, "nCoins", string.Empty));
		player.Level = GameUtils.GetJsonIntSafely(pInfo, "level", 0);
		player.seat = GameUtils.GetJsonIntSafely(pInfo, "pos", 0);

		player.Username = GameUtils.GetJsonStringSafely(pInfo, "un", string.Empty);

		if(pInfo.ContainsKey("username"))
		{
			player.Username = GameUtils.GetJsonStringSafely(pInfo, "username", string.Empty);
		}

		player.nickname = GameUtils.GetJsonStringSafely(pInfo, "nn", string.Empty);
		if(pInfo.ContainsKey("nickname"))
		{
			player.nickname = GameUtils.GetJsonStringSafely(pInfo, "nickname", string.Empty);
		}

		player.isVip = GameUtils.GetJsonIntSafely(pInfo, "vip", 0) == 1;
		player.serverState = GameUtils.GetJsonIntSafely(pInfo, "state", 0);
		Debug.Log("playerInfo.serverState==>" + player.serverState);

		// Bet and cards are read only in states after GS_DEAL other than GS_END, so a player
		// parsed during GS_DEAL itself gets the defaults.
		if(_serverGameState != GameState.GS_END &&  _serverGameState > GameState.GS_DEAL )
		{
			player.BetAnte = GameUtils.GetJsonLongSafely(pInfo, "bet", 0);
			player.CardsSet = GameUtils.GetJsonStringSafely(pInfo, "cs", string.Empty);
		}
		Debug.Log("InGameScreen ._isChangeTable==>" + InGameScreen._isChangeTable);
		// Each parse also resets the static change-table flags on InGameScreen, marking the scene
		// as not ready.
		if(InGameScreen._isChangeTable)
		{
			InGameScreen._isSceneReady = false;
			InGameScreen._isChangeTable = false;
		}

		return player;
	}

	/// <summary>
	/// The request runs asynchronously. Its callback overlays the returned JSON onto this same
	/// player object, so the seated entry is enriched later, and null data leaves it unchanged. The
	/// logged URL omits the session parameter.
	/// </summary>
	private void QueryPlayerDetail(InGamePlayerInfo player)
	{
		if(player == null)
			return;

		string url = GameConfigs.sgServerRequestUrl + "?ac=user_info&uid=" + player.Uid + "&sk=" + PlayerManager.cachedSession;
		Debug.Log("url=====>" + GameConfigs.sgServerRequestUrl + "?ac=user_info&uid=" + player.Uid);
		GameUtils.ExecQuery(url, 
		                    delegate(object data){
								if(data != null)
									player.FromJson(data.ToString());
							},
		                    BGHttpRequest.RequestType.TEXT, false);

	}

	/// <summary>
	/// Each other player moves to (seat - mySeat) wrapped into 0..4. For example, with mySeat 3,
	/// seat 1 maps to 3 and seat 4 maps to 1. Two players with the same seat collide, and the later
	/// one wins.
	/// </summary>
	private void InternalReSeating()
	{
		int mySeat = _players[0].seat;

		InGamePlayerInfo[] sortedPlayerInfos = new InGamePlayerInfo[PLAYER_MAX_NUM];
		
		sortedPlayerInfos[0] = _players[0];
		
		for(int i=1; i<PLAYER_MAX_NUM; i++)
		{
			if(_players[i] == null)
			{
				continue;
			}
			
			int localSeat = _players[i].seat - mySeat;

			if(localSeat < 0)
				localSeat += PLAYER_MAX_NUM;

			sortedPlayerInfos[localSeat] = _players[i];
		}
		
		for(int i=0; i<PLAYER_MAX_NUM; i++)
		{
			_players[i] = sortedPlayerInfos[i];

		}
	}

	#endregion

    #region GameRecord

    /// <summary>
    /// Records the of all player's cards set.
    /// </summary>
    public void StartGameRecord()
    {
        // Only widgets currently playing are recorded, keyed by their Player object, after
        // clearing the previous round's record.
        InGameScreen gameScreen = GameApplication.sInGameScreen;
        if (gameScreen == null) return;

        this.PokerCache.Clear();

        foreach (InGamePlayerWidget playerWidget in gameScreen.playerWidgets)
        {
            if (playerWidget.IsPlaying)
            {
                this.PokerCache.Add(playerWidget.Player, playerWidget.cardsSet.CardsIds);
            }
        }
    }

    /// <summary>
    /// Records current all player cards set.
    /// </summary>
    public void EndGameRecord()
    {
        InGameScreen gameScreen = GameApplication.sInGameScreen;
        if (gameScreen == null) return;

        Player wonPlayer = null;

        foreach (InGamePlayerWidget playerWidget in gameScreen.playerWidgets)
        {
            // Only players recorded at the start are updated. The cards are cloned so later widget
            // changes cannot alter the record, and a null card array keeps the start snapshot.
            if (playerWidget.Player == null || !this.PokerCache.ContainsKey(playerWidget.Player))
            {
                continue;
            }

            string[] cardsIDs = playerWidget.cardsSet.CardsIds;
            if (cardsIDs != null)
            {
                this.PokerCache[playerWidget.Player] = (string[])cardsIDs.Clone();
            }

            // State is a flag set. If several widgets carry WIN, the last one wins, and if none
            // do, the winner passed on is null.
            if ((playerWidget.State & InGamePlayerWidget.PState.WIN) > 0)
            {
                wonPlayer = playerWidget.Player;
            }
        }

        _gameScreen.dealer.RecordLastRoundPokers(wonPlayer);
    }

    #endregion

    public void CleanCacheData()
    {
        // The server game state, current turn and cachedGameInfo are left untouched. CallRound
        // goes through its setter, and 0 triggers no hint.
        _bankerSeat = -1;
        _totalAnte = 0;
        CallRound = 0;
    }

    public void CleanPlayerInfos()
    {
        for(int i = 0; i<PLAYER_MAX_NUM;++i)
        {
            _players[i] = null;
        }
    }

	/// <summary>
	/// This is used when leaving the game: it runs the same reset as ChangeTableClean and also
	/// drops the event handlers.
	/// </summary>
	public void Clean()
	{
		_pokerCache.Clear();
		CleanCacheData();
		CleanPlayerInfos();
		UnRegisterGameEvent();
	}

	/// <summary>
	/// The handlers stay registered so the next table's events still arrive.
	/// </summary>
	public void ChangeTableClean()
	{
		_pokerCache.Clear();
		CleanCacheData();
		CleanPlayerInfos();
	}

	public InGamePlayerInfo GetInGamePlayer(int seat)
	{
		int localSeat = GetPlayerLocalSeat(seat);
		// A result of 0 also returns null, so the user is never returned here, and neither is a
		// seat that was not found (-1).
		if(localSeat <= 0 || localSeat >= PLAYER_MAX_NUM)
			return null;
		return _players[localSeat];
	}

	public InGamePlayerInfo GetInGamePlayer(string uid)
	{
		int localSeat= GetPlayerLocalSeat(uid);
		if(localSeat <= 0 || localSeat >= PLAYER_MAX_NUM)
			return null;
		return _players[localSeat];
	}

	/// <summary>
	/// This is a linear search that returns the first index whose player has the server seat, or
	/// -1.
	/// </summary>
	public int GetPlayerLocalSeat(int seat)
	{
		for(int i=0; i<PLAYER_MAX_NUM; i++)
		{
			InGamePlayerInfo pInfo = _players[i];
			if(pInfo==null) continue;
			
			if( pInfo.seat == seat)
			{
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// This works like the seat lookup but matches by uid, and empty slots are skipped.
	/// </summary>
	public int GetPlayerLocalSeat(string uid)
	{
		for(int i=0; i<PLAYER_MAX_NUM; i++)
		{
			InGamePlayerInfo pInfo = _players[i];
			if(pInfo==null) continue;
			
			if( pInfo.Uid.Equals(uid))
			{
				return i;
			}
		}
		
		return -1;
	}

}
