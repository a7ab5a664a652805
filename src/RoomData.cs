/*
 * Keeps the room list and room server addresses decoded from JSON replies. LoadRoomInfos and
 * LoadServerAddrs replace their collection only after the input decodes to a JSON array;
 * CanEnterRoom and GetRecommondRoom compare the player's gold with each room's lower limit;
 * GetAvailableRoomConnAddr walks the addresses from a remembered cursor, skipping dumped servers.
 * Clean empties everything and resets that cursor.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class RoomData {
	// 从roomlist.php返回的数据
	Dictionary<string, RoomInfo> _roomInfos;

	// 从roomaddr.php返回的数据
	List<RoomHostAddr> _roomAddrs;

	public Dictionary<string, RoomInfo> roomInfos {
		get { return _roomInfos; }
	}

	public List<RoomHostAddr> roomAddrs {
		get { return _roomAddrs; }
	}

	/// <summary>
	/// -100 marks that no starting address has been picked; otherwise the value only grows and is
	/// taken modulo the list size when used.
	/// </summary>
	int _pendingRoomAddrIndex = -100;

	// 进入房间时申请进入的房间
	public string pengdingRoomId = string.Empty;

	public void LoadRoomAddrs (string data) {
		LoadServerAddrs (data, true);
	}

	public void LoadChatServerAddrs (string data) {
	}
	
	/// <summary>
	/// Empty or non-array input is only logged, and the addresses loaded before are kept.
	/// </summary>
	public void LoadServerAddrs (string innerText, bool isRoomServer) {
		if (string.IsNullOrEmpty (innerText)) {
			Log.Error ("Room Addrs is null.");
		}

		Log.Info ("LoadRoomAddrs:" + innerText);

		if (isRoomServer && _roomAddrs == null) {
			_roomAddrs = new List<RoomHostAddr>();
		}

		// Decode it
		ArrayList list = MiniJSON.jsonDecode (innerText) as ArrayList;
		if (list == null) {
			return;
		}

		if (isRoomServer && _roomAddrs.Count > 0) {
			_roomAddrs.Clear();
		}
		
		// Each entry needs a "host" string and a "port" given as numeric text; entries with an
		// empty host are skipped, and with isRoomServer false nothing is stored.
		foreach (object addr in list) {
			Hashtable table = addr as Hashtable;
			string host = table["host"] as string;
			int port = int.Parse((string)table["port"]);

			if (string.IsNullOrEmpty(host)) {
				Log.Debug("Dumped host info.");
				continue;
			}

			if (isRoomServer) {
				_roomAddrs.Add (new RoomHostAddr (host, port));
            }
		}
	}

	public void LoadRoomInfos (string data) {
		if (string.IsNullOrEmpty (data)) {
			Log.Error ("Room info list is null.");
		}

		Log.Info ("Load Room List:" + data);

		// Create an hash table for saftey
		if (_roomInfos == null) {
			_roomInfos = new Dictionary<string, RoomInfo>();
		}

		// Decode it
		ArrayList list = MiniJSON.jsonDecode (data) as ArrayList;
		if (list == null) {
			return;
		}

		if (_roomInfos.Count > 0) {
			_roomInfos.Clear();
		}
		
		// Each entry is serialized back to JSON and read into a RoomInfo; entries sharing a roomid
		// leave only the last one.
		foreach (object info in list) {
			Hashtable table = info as Hashtable;
			RoomInfo room = new RoomInfo();
            room.FromJson(MiniJsonExtensions.toJson(table));

			string key = room.roomid.ToString();
			if (_roomInfos.ContainsKey(key)) {
				_roomInfos[key] = room;
			} else {
				_roomInfos.Add(key, room);
			}
		}
	}

	// Helper
	public bool CanEnterRoom(string roomId) {
		Assertor.Assert (!string.IsNullOrEmpty (roomId));

		if (!_roomInfos.ContainsKey(roomId)) {
			return false;
		}

		RoomInfo info = _roomInfos[roomId];
		if (info == null) {
			return false;
		}

		// 现金低于房间下限，不能进入房间
		if (info.lowGolds > PlayerManager.PlayerInfo.Golds) {
			return false;
		}

		return true;
	}

	/*
	* 在现金量是房间下限值的2倍左右最合适，超过2倍就不够刺激，太小则下注压力太大也不合适。
	*/
	public string GetRecommondRoom() {
		if (_roomInfos == null) {
			return string.Empty;
		}

		// 当前最适合玩家进入的房间
		string current = null;
		long min = 0;
		
		// Picks the smallest positive surplus of gold over twice a room's limit, in the
		// dictionary's enumeration order: with 1000 gold and limits 600, 100, 300, the first gives
		// -200, 800 replaces it, then 400 wins. If no surplus is positive the first key stays; an
		// empty table returns null.
		foreach (string key in _roomInfos.Keys) {
			if (string.IsNullOrEmpty(current)) {
				current = key;
				min = (PlayerManager.PlayerInfo.Golds - _roomInfos[key].lowGolds * 2);
				continue;
			}
			
			long next = (PlayerManager.PlayerInfo.Golds - _roomInfos[key].lowGolds * 2);
			if (next > 0) {
				if (min < 0 || next < min) {
					current = key;
					min = next;
				}
			}
		}
		
		return current;
	}

	public RoomHostAddr GetAvailableRoomConnAddr() {
		if (_roomAddrs == null || _roomAddrs.Count <= 0) {
			return null;
		}

		// The cursor survives between calls, so the next request starts from the address returned
		// last.
		int count = _roomAddrs.Count;

		// Start form a random index
		if (_pendingRoomAddrIndex == -100) {
			// Random.Range with ints excludes its upper bound.
			_pendingRoomAddrIndex = Random.Range(0, count);
		}

		RoomHostAddr addr = _roomAddrs[_pendingRoomAddrIndex % count];

		// Check wether it is used or not
		// The addr info will be dumped by Network Provider
		int loopCount = 1;

		// At most count addresses are checked: with 3 addresses and the cursor at 1, a dumped
		// address 1 moves it to 2. If all are dumped the last one checked is still returned.
		while (addr.isDumped && loopCount < count) {			
			_pendingRoomAddrIndex++;
			loopCount++;

			addr = _roomAddrs[_pendingRoomAddrIndex % count];	// Avoid out of index
		}

		Log.Debug ("Get Available Room Addr:" + _pendingRoomAddrIndex);

		return addr;
	}

	public void Clean () {
		Log.Error ("RoomData Clean()");
		if (_roomAddrs != null) {
			_roomAddrs.Clear ();
		}

		if (_roomInfos != null) {
			_roomInfos.Clear ();
		}

		// Resetting the sentinel makes the next lookup start again from a random address.
		_pendingRoomAddrIndex = -100;
		pengdingRoomId = string.Empty;
	}

	public class RoomHostAddr {
		public enum HostState {
			ACTIVE,
			NEVER_USED,
			DUMPED,
		};

		public const int CONNECT_RETRY_TIMES = 3;
		
		public RoomHostAddr () : this (null, -1) {
		}

		public RoomHostAddr (string host, int port) {
			addr = host;
			this.port = port;
			state = HostState.NEVER_USED;
		}

		public string addr;
		public int port;
		public HostState state;
		public float ping = float.PositiveInfinity;

        public int disconnectTimes {
            get { return _disconnectTimes; }
            set {
                _disconnectTimes = value;
                // Reaching CONNECT_RETRY_TIMES (3) disconnects marks the host DUMPED, which
                // GetAvailableRoomConnAddr then skips; lowering the count does not restore the
                // state.
                if (_disconnectTimes >= CONNECT_RETRY_TIMES) {
                    state = HostState.DUMPED;
                }
            }
        }
        public int _disconnectTimes;

		public bool isDumped {
			get { return state == HostState.DUMPED; }
		}

		public bool isActive {
			get { return state == HostState.ACTIVE; }
		}

		public override string ToString () {
			return "host:" + addr + ",port:" + port + ",ping:" + ping;
		}
	}
}
