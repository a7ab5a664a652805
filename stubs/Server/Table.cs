// Stands in for the game server's table: one table per player who enters a room, seating the player
// with a few stand-in opponents (data/table.json) and running hands in the game's order of events: the
// countdown (12314 GS_WAITFORSTART), the deal with the banker (12314 GS_DEAL), the base antes (12403),
// the turns with their action bits and caps (12312), each action (12374) and the result with every
// seat's cards (12377). The cards are random; a compare ranks them the plainest way (the kind, as
// CardsWidget names it, then the ranks high to low; a tie loses for the one who asks). The opponents
// act by a plain rule: call in their first round, look and call in the second, then compare with the
// next seat still in. Each seat's golds are kept (the player's are the web state's "golds"), so the
// result and the next hand agree. Transport-free: events go out through the send callback, timers
// run under the given lock; the socket server (TableService.cs) and the offline LocalGameServer use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Server
{
	// Internal: the client assembly compiles this file too (LocalGameServer); the tests see the server's.
	internal partial class Table
	{
		// Server events (the offline server names its own ids for the first three).
		public int EnterRoomEvent = 12801, RoomInfoEvent = 12370, PlayersEvent = 12313;
		const int GAME_STATE = 12314, BASE_ANTE = 12403, TURN = 12312, ACTION = 12374, RESULT = 12377,
			EXPRESSION = 12379, TABLE_CHAT = 12380;
		// GameState, PlayerState and ConnectResult values.
		const int GS_WAITFORSTART = 1, GS_DEAL = 2, GS_CALL = 3, GS_END = 5;
		const int PA_NEWJOIN = 0, PA_FOLD = 1, PA_THAN = 2, PA_PLAY = 4, PA_ALLIN = 5;
		const int ENTER_OK = 0, ENTER_WRONG_CHANNEL = 3, ENTER_WRONG_GOLDS = 4, ENTER_WRONG_ACCOUNT = 5;
		// The client's commands that go to its table (CmdType values).
		const int CHANGETABLE = 0x05, CMD_CALL = 0x08, SMIL = 0x0A, TCHT = 0x0B;
		// Action bits: raise, call, look, compare, open, all-in, fold.
		const int RAISE = 1, CALL = 2, LOOK = 4, COMPARE = 8, OPEN = 16, ALL_IN = 32, FOLD = 64;
		// Seconds the client's animations take: the deal, a compare, the result before the next hand.
		const float DEAL_TIME = 4f, COMPARE_TIME = 4f, RESULT_TIME = 6f, OPPONENT_TIME = 1f;

		// A turn's seconds; tests may shorten it.
		public static int TurnTime = 0;

		class Seat
		{
			public JObject Who;			// the player's state, or an opponent's copy of its data
			public string Cards;
			public int State = PA_NEWJOIN;
			public bool Looked;
			public long Bet;
			public int Turns;
			public long Golds { get { return (long)Who["golds"]; } set { Who["golds"] = value; } }
			public string Uid { get { return (string)Who["uid"]; } }
			public bool Alive { get { return State == PA_PLAY || State == PA_ALLIN; } }
		}

		readonly JObject _config;
		readonly JObject _me;
		readonly Action<int, object[]> _send;
		readonly object _lock;
		readonly Random _random = new Random();
		// Told whenever a player sits down at this table or leaves it (uid).
		public Action<string> Sat, Left;

		public string Room;
		long _base, _low;
		readonly Seat[] _seats = new Seat[5];
		int _state = GS_WAITFORSTART, _banker = -1, _turn, _allinSeat = -1;
		long _pot, _stake, _allin;
		// Bumped to cancel the timers set before.
		int _gen;
		bool _closed;

		public Table(JObject config, JObject me, object lockObject, Action<int, object[]> send)
		{
			_config = config;
			_me = me;
			_lock = lockObject;
			_send = send;
		}

		int Countdown { get { return (int)_config["countdown"]; } }
		int TurnSeconds { get { return TurnTime > 0 ? TurnTime : (int)_config["turn_time"]; } }

		void Send(int eventId, params object[] args)
		{
			_send(eventId, args);
		}

		// Runs the action after the seconds, under the lock, unless the table moved on meanwhile.
		void Later(float seconds, Action action)
		{
			int gen = _gen;
			Task.Delay((int)(seconds * 1000)).ContinueWith(t => {
				lock (_lock) {
					if (gen == _gen && !_closed) {
						action();
					}
				}
			});
		}

		// CMD_ENTER_ROOM: the room id; keyOk tells whether the connection key was the player's.
		// Gives false when the entering is refused.
		public bool Enter(string roomId, bool keyOk)
		{
			JToken room = _config["rooms"][roomId];
			int result = !keyOk ? ENTER_WRONG_ACCOUNT : room == null ? ENTER_WRONG_CHANNEL
				: (long)_me["golds"] < (long)room["low"] ? ENTER_WRONG_GOLDS : ENTER_OK;
			Send(EnterRoomEvent, result);
			if (result != ENTER_OK) {
				return false;
			}
			Room = roomId;
			_base = (long)room["base"];
			_low = (long)room["low"];
			SitDown();
			return true;
		}

		// Seats the player and two to four opponents at random seats, then waits for the next hand.
		void SitDown()
		{
			_gen++;
			List<int> free = Enumerable.Range(0, 5).OrderBy(i => _random.Next()).ToList();
			_seats[free[0]] = new Seat { Who = _me };
			foreach (JObject who in _config["opponents"].OrderBy(o => _random.Next()).Take(_random.Next(2, 5))) {
				_seats[free[_seats.Count(s => s != null)]] = new Seat { Who = (JObject)who.DeepClone() };
			}
			foreach (Seat seat in _seats.Where(s => s != null)) {
				Call(Sat, seat.Uid);
			}
			_state = GS_WAITFORSTART;
			_banker = -1;
			Send(RoomInfoEvent, new JObject { { "roomId", int.Parse(Room) }, { "baseAnte", _base } },
				new JObject { { "gameState", _state }, { "boss", _banker }, { "leftTime", Countdown }, { "totalAnte", 0 } });
			Send(PlayersEvent, new JArray(_seats.Where(s => s != null).Select(s => PlayerInfo(s))));
			WaitForStart();
		}

		JObject PlayerInfo(Seat seat)
		{
			return new JObject { { "uid", seat.Uid }, { "csex", seat.Who["sex"] ?? "m" }, { "nCoins", seat.Golds },
				{ "level", seat.Who["level"] }, { "pos", Array.IndexOf(_seats, seat) }, { "un", seat.Who["username"] },
				{ "nn", seat.Who["nickname"] }, { "vip", seat.Who["vip"] ?? 0 }, { "state", seat.State } };
		}

		static void Call(Action<string> told, string uid)
		{
			if (told != null) {
				told(uid);
			}
		}

		void WaitForStart()
		{
			_state = GS_WAITFORSTART;
			Send(GAME_STATE, _state, Countdown);
			Later(Countdown, Deal);
		}

		void Deal()
		{
			// An opponent who ran short takes its golds of the data file again.
			foreach (Seat seat in _seats.Where(s => s != null && s.Who != _me && s.Golds < _low)) {
				seat.Golds = (long)_config["opponents"].First(o => (string)o["uid"] == seat.Uid)["golds"];
			}
			List<string> deck = Enumerable.Range(0, 4).SelectMany(suit => Enumerable.Range(2, 13).Select(rank => suit + rank.ToString("X"))).OrderBy(c => _random.Next()).ToList();
			JObject states = new JObject(), antes = new JObject();
			_pot = 0;
			foreach (Seat seat in _seats.Where(s => s != null)) {
				seat.Cards = string.Concat(deck.Take(3));
				deck.RemoveRange(0, 3);
				seat.State = PA_PLAY;
				seat.Looked = false;
				seat.Bet = 0;
				seat.Turns = 0;
				Pay(seat, _base);
				states[seat.Uid] = seat.State;
				antes[seat.Uid] = seat.Bet;
			}
			_stake = _base;
			_allin = 0;
			_allinSeat = -1;
			_banker = Next(_banker);
			_turn = _banker;
			_state = GS_DEAL;
			Send(GAME_STATE, _state, _banker, _pot, 3, states);
			Send(BASE_ANTE, antes);
			Later(DEAL_TIME, NextTurn);
		}

		void Pay(Seat seat, long amount)
		{
			amount = Math.Min(amount, seat.Golds);
			seat.Golds -= amount;
			seat.Bet += amount;
			_pot += amount;
		}

		// The next seat after the given one that is still in the hand (or any seated one before a deal).
		int Next(int from)
		{
			for (int i = 1; i <= 5; i++) {
				Seat seat = _seats[(from + i + 5) % 5];
				if (seat != null && (_state == GS_WAITFORSTART || seat.Alive)) {
					return (from + i + 5) % 5;
				}
			}
			return from;
		}

		List<Seat> Alive { get { return _seats.Where(s => s != null && s.Alive).ToList(); } }

		long Multiple(Seat seat)
		{
			return seat.Looked ? 2 : 1;
		}

		// The all-in amount of a seat that has not looked: half the fewest golds of the seats still in,
		// as a seat that looked pays twice.
		long MaxAllin { get { return Math.Max(Alive.Min(s => s.Golds) / 2, _stake); } }

		void NextTurn()
		{
			_turn = Next(_turn);
			// Everyone answered the all-in: the hand is shown down.
			if (_turn == _allinSeat) {
				Result();
				return;
			}
			_seats[_turn].Turns++;
			Turn();
		}

		void Turn()
		{
			_state = GS_CALL;
			Seat seat = _seats[_turn];
			int actions = CALL | FOLD;
			if (_allin == 0) {
				actions |= (seat.Looked ? 0 : LOOK) | (_stake < 32 * _base ? RAISE : 0) | (seat.Turns > 1 ? COMPARE | OPEN | ALL_IN : 0);
			}
			Send(TURN, new JObject { { "turn", _turn }, { "time", TurnSeconds }, { "costtime", 0 }, { "actions", actions },
				{ "maxbet", 32 * _base }, { "maxallin", _allin > 0 ? _allin : MaxAllin }, { "base", _allin > 0 ? _allin : _stake } });
			int turn = _turn;
			if (seat.Who == _me) {
				// The player's turn runs out: folded.
				Later(TurnSeconds + 1, () => Act(turn, FOLD, null));
			} else {
				Later(OPPONENT_TIME, () => OpponentActs(turn));
			}
		}

		void OpponentActs(int turn)
		{
			Seat seat = _seats[turn];
			if (_allin > 0 || seat.Turns == 1 || (seat.Turns == 2 && seat.Looked)) {
				Act(turn, CALL, null);
			} else if (seat.Turns == 2) {
				Act(turn, LOOK, null);
			} else {
				Act(turn, COMPARE, Next(turn).ToString());
			}
		}

		// A command of the player at this table: an action, change table, table chat or an expression.
		public void Handle(int command, string content)
		{
			switch (command) {
				case CMD_CALL: Command(content); break;
				case CHANGETABLE: ChangeTable(); break;
				case TCHT: TableChat(content); break;
				case SMIL: Expression(content); break;
			}
		}

		// CMD_CALL from the player: the 4-digit action code, then the amount or the target seat.
		void Command(string content)
		{
			if (_state == GS_CALL && MySeat == _turn && content.Length >= 4) {
				Act(_turn, int.Parse(content.Substring(0, 4)), content.Substring(4));
			}
		}

		void Act(int pos, int action, string arg)
		{
			Seat seat = _seats[pos];
			long amount;
			_gen++;
			switch (action) {
				case RAISE:
				case CALL:
					amount = string.IsNullOrEmpty(arg) ? (_allin > 0 ? _allin : _stake * Multiple(seat)) : long.Parse(arg);
					Pay(seat, amount);
					if (_allin == 0) {
						_stake = Math.Max(_stake, amount / Multiple(seat));
					}
					Send(ACTION, new JObject { { "type", action }, { "pos", pos }, { "bet", amount }, { "coins", _pot } });
					NextTurn();
					break;
				case LOOK:
					seat.Looked = true;
					JObject look = new JObject { { "type", LOOK }, { "pos", pos } };
					if (seat.Who == _me) {
						look["cs"] = seat.Cards;
					}
					Send(ACTION, look);
					Turn();
					break;
				case COMPARE:
				case OPEN:
					amount = _stake * Multiple(seat);
					Pay(seat, amount);
					List<Seat> others = action == COMPARE ? new List<Seat> { _seats[int.Parse(arg)] } : Alive.Where(s => s != seat).ToList();
					bool win = others.All(s => Rank(seat.Cards) > Rank(s.Cards));
					foreach (Seat loser in win ? others : new List<Seat> { seat }) {
						loser.State = PA_THAN;
					}
					JObject compare = new JObject { { "type", action }, { "pos", pos }, { "bet", action == COMPARE ? long.Parse(arg) : amount },
						{ "rel", win ? 1 : 0 }, { "coins", _pot } };
					if (action == COMPARE) {
						compare["rbet"] = amount;
					}
					Send(ACTION, compare);
					Later(COMPARE_TIME, Alive.Count > 1 ? (Action)NextTurn : Result);
					break;
				case ALL_IN:
					amount = MaxAllin * Multiple(seat);
					Pay(seat, amount);
					_allin = amount;
					_allinSeat = pos;
					seat.State = PA_ALLIN;
					Send(ACTION, new JObject { { "type", ALL_IN }, { "pos", pos }, { "bet", amount }, { "coins", _pot } });
					NextTurn();
					break;
				default:
					seat.State = PA_FOLD;
					Send(ACTION, new JObject { { "type", FOLD }, { "pos", pos } });
					if (Alive.Count > 1) {
						NextTurn();
					} else {
						Result();
					}
					break;
			}
		}

		// The plainest ranking: the kind (high card 1 ... three of a kind 6), then the ranks high to low,
		// a pair's rank first.
		static int Rank(string cards)
		{
			List<int> ranks = Enumerable.Range(0, 3).Select(i => Convert.ToInt32(cards.Substring(i * 2 + 1, 1), 16)).OrderByDescending(r => r).ToList();
			bool flush = cards[0] == cards[2] && cards[2] == cards[4];
			bool straight = ranks[0] - ranks[1] == 1 && ranks[1] - ranks[2] == 1;
			int kind = ranks[0] == ranks[2] ? 6 : straight && flush ? 5 : flush ? 4 : straight ? 3 : ranks[0] == ranks[1] || ranks[1] == ranks[2] ? 2 : 1;
			if (ranks[1] == ranks[2]) {
				ranks.Reverse();
			}
			return ((kind * 16 + ranks[0]) * 16 + ranks[1]) * 16 + ranks[2];
		}

		void Result()
		{
			Seat winner = Alive.OrderByDescending(s => Rank(s.Cards)).First();
			long pot = _pot;
			winner.Golds += pot - (long)Math.Floor(pot * (double)_config["pumpingrate"]);
			_state = GS_END;
			Send(RESULT, Array.IndexOf(_seats, winner), pot, new JArray(_seats.Where(s => s != null && s.Cards != null).Select(s =>
				new JObject { { "pos", Array.IndexOf(_seats, s) }, { "exp", s == winner ? 10 : 2 }, { "cs", s.Cards } })));
			foreach (Seat seat in _seats.Where(s => s != null)) {
				seat.State = PA_NEWJOIN;
				seat.Cards = null;
			}
			Later(RESULT_TIME, WaitForStart);
		}

		// CMD_CHANGETABLE: the opponents leave, others sit down, and the next hand is waited for.
		void ChangeTable()
		{
			Stand();
			SitDown();
		}

		// The player left (or the connection dropped): everyone stands up.
		public void Close()
		{
			Stand();
			_closed = true;
		}

		void Stand()
		{
			_gen++;
			for (int i = 0; i < 5; i++) {
				if (_seats[i] != null) {
					Call(Left, _seats[i].Uid);
					_seats[i] = null;
				}
			}
		}

		// CMD_TCHT: a predefined message's index, shown at the player's seat.
		void TableChat(string content)
		{
			Send(TABLE_CHAT, MySeat, int.Parse(content));
		}

		// CMD_SMIL: "category|id", an expression shown at the player's seat.
		void Expression(string content)
		{
			string[] parts = content.Split('|');
			Send(EXPRESSION, 0, MySeat, int.Parse(parts[0]), int.Parse(parts[1]));
		}

		int MySeat { get { return Array.FindIndex(_seats, s => s != null && s.Who == _me); } }

		// The seated opponent with this uid, for the web's user_info; null if none.
		public JObject Opponent(string uid)
		{
			Seat seat = _seats.FirstOrDefault(s => s != null && s.Who != _me && s.Uid == uid);
			return seat == null ? null : seat.Who;
		}
	}
}
