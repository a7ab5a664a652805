/*
 * Holds the signed-in player and session as static state shared by the client and fills it from
 * server replies. LoadLoginInfo comes first: it creates the Player and sets the session key,
 * server URLs and query param that later loaders and HTTP queries read. LoadPlayerInfo and
 * LoadPlayerConfig only update an existing player, AsyncUserInfoIfNeed fetches an XML document and
 * routes its items to them, the bonus and friend loaders add their own data, and Clean clears the
 * player, session and loaded data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Collections;
using System.Xml;
using System;
	
public class PlayerManager {
	public enum BonusType {
		LEVEL_BONUS = 0,
		VIP_BONUS,
		DAILY_BONUS,
	}

	private static string _cachedSession;
	private static bool _isNewPlayer;
	private static Player _playerInfo = null;
	private static string _playerInfoQueryParam;
	private static Dictionary<BonusType, string> _bonusData;

	public static Player PlayerInfo {
		get {
			// Created on first read, so reading PlayerInfo before login yields an empty Player
			// whose getters return defaults, and lets LoadPlayerInfo proceed.
			if(_playerInfo == null) {
				_playerInfo = new Player();
			}
			return _playerInfo;
		}
	}

	public static string cachedSession { get { return _cachedSession; } }
	public static bool isNewPlayer { get { return _isNewPlayer; } }

	public static string playerInfoQueryParam {
		get {
			// Empty until LoadLoginInfo stores the "param" field; reading it earlier throws
			// LoadingInfoException instead of returning empty.
			if(string.IsNullOrEmpty(_playerInfoQueryParam)) {
				Log.Error("Player info query param is null.");
				throw new LoadingInfoException(LoadingInfoException.InfoType.PLAYER);
			}
			return _playerInfoQueryParam; 
		}
	}

	public static Dictionary<BonusType, string> sBonusData { get { return _bonusData; } }

	public static Hashtable sDailyBonusConfig;
	public static List<Player> friendList;
	


	public static void LoadPlayerInfo(string data) {
		Log.Info("Load Player Info." + data);
		if(_playerInfo == null) { Log.Error("player should not been null here."); return; }
		_playerInfo.FromJson(data);
	}

	public static void LoadPlayerConfig(string data) {
		if(string.IsNullOrEmpty(data)) { return; }
		if(_playerInfo == null) { return; }
		Hashtable resultInfo = MiniJSON.jsonDecode(data) as Hashtable;
		if(resultInfo == null) { return; }
		if(resultInfo.Contains("amount")) {
			ArrayList arr = GameUtils.GetJsonValueSafely(resultInfo, "amount") as ArrayList;
			if(arr != null) {
				foreach(var propsItem in arr) {
					Hashtable propsItemInfo = propsItem as Hashtable;
					// Only the entry with pid 16 is applied, its amount going to Speakers: for
					// [{pid:3,amount:5},{pid:16,amount:2}] Speakers becomes 2, and a later pid 16
					// entry overwrites it.
					int pid = GameUtils.GetJsonIntSafely(propsItemInfo, "pid", 0);
					int amount = GameUtils.GetJsonIntSafely(propsItemInfo, "amount", 0);
					if(pid == 16) { _playerInfo.Speakers = amount; }
				}
			}
		}
	}

	public static void LoadLoginInfo(string data) {
		if(string.IsNullOrEmpty(data)) {
			Log.Error("Login info is null.");
			throw new LoadingInfoException(LoadingInfoException.InfoType.LOGIN);
		}
		Log.Info("Load Login Info.");
		Hashtable info = MiniJSON.jsonDecode(data) as Hashtable;
		if(info == null || info.Count <= 0) {
			Log.Error("Invalid login json data.");
			throw new LoadingInfoException(LoadingInfoException.InfoType.LOGIN);
		}
		
		if(_playerInfo == null) {
			_playerInfo = new Player();
		}
		
		_playerInfo.Username = GameUtils.GetJsonStringSafely(info, "name", string.Empty);
		_playerInfo.Sex = GameUtils.GetJsonStringSafely(info, "sex", string.Empty);
		// Golds is converted from its string form, so a non-numeric value throws FormatException
		// here, after name and sex are written and before the session fields are set.
		_playerInfo.Golds = System.Convert.ToInt64(GameUtils.GetJsonStringSafely(info, "golds", string.Empty));
		GameConfigs.sgCdnServerUrl = GameUtils.GetJsonStringSafely(info, "cdnserver", string.Empty);
		GameConfigs.sgHttpServerUrl = GameUtils.GetJsonStringSafely(info, "appserver", string.Empty);
		_cachedSession = GameUtils.GetJsonStringSafely(info, "sessionKey", string.Empty);
		_isNewPlayer = GameUtils.GetJsonStringSafely(info, "newplayer", string.Empty).Equals("1");
		_playerInfoQueryParam = GameUtils.GetJsonStringSafely(info, "param", string.Empty);
	}

	public static void LoadBonusData(BonusType bonus, string data) {
		if(_bonusData == null) { _bonusData = new Dictionary<BonusType, string>(); }
		// Empty data keeps the previously stored text; otherwise the new text replaces it.
		if(!string.IsNullOrEmpty(data)) {
			if(_bonusData.ContainsKey(bonus)) {
				_bonusData[bonus] = data;
			} else {
				_bonusData.Add(bonus, data);
			}
		}

		// Only the level bonus is parsed: it sets the level threshold, default 5, and copies its
		// flags onto the player, which must already exist since _playerInfo is used directly.
		if(bonus == BonusType.LEVEL_BONUS) {
			Hashtable levelBonusInfo = MiniJSON.jsonDecode(data) as Hashtable;
			int requireLevel = GameUtils.GetJsonIntSafely(levelBonusInfo, "level", 5);
			
			_playerInfo.Show_CDKey = GameUtils.GetJsonIntSafely(levelBonusInfo, "Show_CDKey", 0);
			_playerInfo.SloteGolds =GameUtils.GetJsonLongSafely(levelBonusInfo, "SloteGolds", 0);
			_playerInfo.OnceSloteGolds =GameUtils.GetJsonLongSafely(levelBonusInfo, "OnceSloteGolds", 0);
			_playerInfo.pumpingrate =GameUtils.GetJsonFloatSafely(levelBonusInfo, "pumpingrate", 0);
			_playerInfo.Show_Agent = GameUtils.GetJsonIntSafely(levelBonusInfo, "Show_Agent", -1);
			_playerInfo.ReceiveGrant = GameUtils.GetJsonIntSafely(levelBonusInfo, "ReceiveGrant", 0);
			_playerInfo.MinGameGround = GameUtils.GetJsonIntSafely(levelBonusInfo, "MinGameGround", 0);
			LevelBonusFrame.LevelThresHold = requireLevel;
			// The hall's bonus animation is refreshed only when the hall UI is already up.
			if(GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady) {
				GameApplication.sHallManager.EnableLevelBonusAvailableAnim(LevelBonusFrame.CanAcceptBonus);
			}
		}
	}

	public static void LoadDailyBonusConfig(VoidDelegate onLoaded) {
		string url = GameConfigs.sgHttpServerUrl + 
			"/main/daily.php?ac=config&sk=" + cachedSession;
		Log.RichDebug("Load Daily Bonus:" + GameConfigs.sgHttpServerUrl + "/main/daily.php?ac=config");
		GameUtils.ExecQuery(url, 
			delegate(object data) {
			if(data != null) {
				Log.Error("Daily bonus Config:" + data.ToString());
				Hashtable jsonData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
				// onLoaded runs only when the reply decodes to a JSON object; sDailyBonusConfig
				// takes its DailyLogin table.
				if(jsonData != null) {
					sDailyBonusConfig = GameUtils.GetJsonValueSafely(jsonData, "DailyLogin") as Hashtable;
					if(onLoaded != null) { onLoaded(); }
				}
			}
		}, BGHttpRequest.RequestType.TEXT, false);
		
	}



	/// <summary>
	/// inLoading and _isNewPlayer are left as they are, so a friend request still in flight keeps
	/// later LoadFriendList calls returning early until its reply comes.
	/// </summary>
	public static void Clean() {
		_playerInfo = null;
		_bonusData = null;
		sDailyBonusConfig = null;
		_cachedSession = null;
		_playerInfoQueryParam = null;
		friendList = null;
		_onFriendLoaded = null;
	}

	public static void LoadFriendList(VoidDelegate onFinish) {
		// The lobby's preload passes none and must not drop the friend panel's while a load is on.
		if(onFinish != null) { _onFriendLoaded = onFinish; }
		if(inLoading) { return; }
		inLoading = true;
		string url = GameConfigs.sgServerFriendsUrl + 
			"?ac=list&sk=" + cachedSession;
		GameUtils.ExecQuery(url, 
			delegate(object data) {
			Log.Error("Friend data:" + data);
			if(data == null) { inLoading = false; return; }
			Hashtable resultData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			// A reply without its list loads nothing, so the next caller asks again.
			if(resultData == null || !(resultData["list"] is ArrayList)) { inLoading = false; return; }
			// Each load replaces the list, so loading again adds no friend twice.
			friendList = new List<Player>();
			ArrayList contactArr = GameUtils.GetJsonValueSafely(resultData, "list") as ArrayList;
			foreach(var o in contactArr) {
				Hashtable friendInfo = o as Hashtable;
				Player tmpPlayer = new Player();
				tmpPlayer.FromJson(friendInfo.toJson());
				// The nickname goes through its setter, so the name is URL-decoded with '+' turned
				// to spaces.
				tmpPlayer.nickname = GameUtils.GetJsonStringSafely(friendInfo, "name", string.Empty);
				friendList.Add(tmpPlayer);
			}
			// The stored callback stays set and runs again on later loads until replaced or
			// cleared; it runs before inLoading is reset, so a LoadFriendList call made from it
			// returns early.
			if(_onFriendLoaded != null) { _onFriendLoaded(); }
			inLoading = false;
		}, BGHttpRequest.RequestType.TEXT, false);
	}
	
	public static string sMobileNotice;

	public static void AsyncUserInfoIfNeed(VoidDelegate onFinished = null) {
		string url = GameUtils.GetQueryGameInfoUrl();
		GameUtils.ExecQuery(url, delegate (object data) {
			if(data != null) {
				Log.Error("User Info received.");
				try {
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(data.ToString());
					XmlNodeList confs = doc.SelectNodes("/config/options/item");
					// Items keyed user, pkey and initdata are routed and other keys ignored; an
					// item without a key attribute throws, which skips the rest of the items.
					foreach(XmlNode option in confs) {
						string optionKey = option.Attributes["key"].Value;
						if(optionKey.Equals("user")) {
							LoadPlayerInfo(option.InnerText);
						} else if(optionKey.Equals("pkey")) {
							GameApplication.sGameConnKey = option.InnerText;
							Log.Error("GameConn Key loaded.");
						} else if(optionKey.Equals("initdata")) {
							LoadPlayerConfig(option.InnerText);
						}
					}
				} catch(System.Exception e) {
					Log.Exception(e);
				}
				// Separate from the parsing try, so the hall refresh and onFinished still run
				// after a parse error; a null reply runs neither.
				try {
					if(GameApplication.sHallManager != null && GameApplication.sHallManager.UIIsReady) {
						GameApplication.sHallManager.RefreshUserInfo();
					}
					if(onFinished != null) { onFinished(); }
				} catch(System.Exception e) {
					Log.Exception(e);
				}
			}
		}, BGHttpRequest.RequestType.TEXT, false);
	}

	private static bool inLoading = false;
	private static VoidDelegate _onFriendLoaded;
}
