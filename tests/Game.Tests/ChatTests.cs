/*
 * Drives the lobby against the test HTTP and socket servers. Each ChatTests case waits for the
 * chat login flag, changes handlers or pushes events while holding the lock on Server.Player, and
 * polls the shown state with Until. SocketMessageTests feeds raw bytes to a chat channel and JSON
 * text to a SocketDataHandler, and collects the arguments each event is dispatched with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The chat channel to the socket server stand-in: its login, the rooms' online counts, tasks, the
// reconnect, the ranking of the room servers, and how messages are framed and parsed.
public class ChatTests : Lobby {
	/// <summary>
	/// Both claim flags start at 1, the value GiftTests reach only after claiming, so no claim is
	/// pending in these tests.
	/// </summary>
	public ChatTests() {
		Server.Player["streak_claimed"] = 1;
		Server.Player["daily_claimed"] = 1;
		// Fixed when the class is first used, maybe with an earlier test's address.
		TaskFrame.TASK_QUERY_URL = Settings.HttpServer + "/main/task.php";
		// The task list is kept for the session: each test's frame asks for it anew.
		TaskFrame.ShouldAsyncTask = true;
	}

	/// <summary>
	/// Checks that the object exists before reading its text, so Until can poll this while the task
	/// rows are still being built.
	/// </summary>
	static bool Shows(string path, string text) {
		return GameObject.Find(path) != null && Text(path) == text;
	}

	static float Fill(string room) {
		return GameObject.Find(room).GetComponent<RoomWidget>().onlinePercent.fillAmount;
	}

	[Fact]
	public void TheChatLoginShowsWhoSitsInEachRoomAndFollowsJoinsAndLeaves() {
		EnterLobby();

		Until(() => GameApplication.sHasLoginToChatServer);
		// Two online in room 1: 2/100 + (5 - 1) * 0.1.
		Until(() => Math.Abs(Fill("Room1") - 0.42f) < 0.001f);
		Assert.Equal(0.31f, Fill("Room2"), 3);
		// Server.Player is the same lock the socket server's replies wait for.
		lock (Server.Player) {
			Chat.Join(Sockets, "1", "1004");
		}
		// Three online: 3/100 + (5 - 1) * 0.1 = 0.43.
		Until(() => Math.Abs(Fill("Room1") - 0.43f) < 0.001f);
		lock (Server.Player) {
			Chat.Leave(Sockets, "1", "1002");
			Chat.Leave(Sockets, "1", "1003");
		}
		// One left: 1/100 + 0.4 = 0.41.
		Until(() => Math.Abs(Fill("Room1") - 0.41f) < 0.001f);
	}

	[Fact]
	public void ADroppedChatConnectsAgainButNotOnTheLoginScreen() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);

		Sockets.Stop();
		Until(() => !GameApplication.sHasLoginToChatServer);
		// Nothing in the test reconnects: the client must find the new server and log in again
		// within 15 s.
		SocketServer again = new SocketServer(Server, Settings);
		again.Start();
		try {
			Until(() => GameApplication.sHasLoginToChatServer, 15f);

			// From the login scene, the same drop leaves the flag false after 12 s, and the new
			// server has no client at all.
			GameApplication.LogOut();
			Until(() => Application.loadedLevelName == "LoginScene");
			again.Stop();
			Until(() => !GameApplication.sHasLoginToChatServer);
			again = new SocketServer(Server, Settings);
			again.Start();
			Frames.Run(12f);
			Assert.False(GameApplication.sHasLoginToChatServer);
			Assert.Empty(again.Clients);
		} finally {
			again.Stop();
		}
	}

	[Fact]
	public void ADoneTasksRewardIsTakenOnce() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);
		Device.Do("tap RatePanel(Clone)/Close");

		Device.Do("tap task");
		// The system task is done but not yet accepted, and the daily one stands at 0/3, so
		// HasUnAcceptTask is true.
		Until(() => Shows("sysTask/TaskItem(Clone)(Clone)/progressLabel", "1/1"));
		Assert.Equal("0/3", Text("dailyTask/TaskItem(Clone)(Clone)/progressLabel"));
		Assert.Equal(Localization.Get("accept_task"), Text("sysTask/TaskItem(Clone)(Clone)/goAheadTask/actionDesc"));
		Assert.True(TaskFrame.HasUnAcceptTask);

		Device.Do("tap sysTask/TaskItem(Clone)(Clone)/goAheadTask");

		Until(() => Text("sysTask/TaskItem(Clone)(Clone)/goAheadTask/actionDesc") == Localization.Get("task_accepted"));
		Assert.Equal(string.Format(Localization.Get("obtain_golds"), 2000), Text("obtainGoldAnim/goldDesc"));
		Assert.False(TaskFrame.HasUnAcceptTask);
		// 52,000 plus the 2,000 reward.
		Until(() => Text("playerInfo/playerGolds") == "$54,000");
		// The button no longer takes taps, so the reward cannot be taken twice.
		Assert.Contains("takes no taps", Device.Do("tap sysTask/TaskItem(Clone)(Clone)/goAheadTask"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ATaskNotDoneLeadsToTheRecommendedRoom() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);
		Device.Do("tap task");
		Until(() => GameObject.Find("dailyTask/TaskItem(Clone)(Clone)/goAheadTask") != null);

		// A daily task not done yet (to win or to play a hand).
		Device.Do("tap dailyTask/TaskItem(Clone)(Clone)/goAheadTask");

		Assert.Equal("2", GameApplication.sRoomData.pengdingRoomId);
		Until(() => Application.loadedLevelName != "HallScene");
	}

	[Fact]
	public void TasksWithoutAnAnswerInTenSecondsTellTheNetworkIsUnreachable() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);
		lock (Server.Player) {
			// Nothing answers the task list.
			Sockets.On(0x14, (client, content) => { });
		}

		Device.Do("tap task");
		// Half a second past the ten-second wait for a reply.
		Frames.Run(10.5f);

		Assert.Equal(Localization.Get("network_unreachable"), Text("AlertDialog(Clone)/Content"));
	}

	[Fact]
	public void ATaskListPushedAgainReplacesTheRowsShown() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);
		Device.Do("tap task");
		Until(() => Shows("sysTask/TaskItem(Clone)(Clone)/progressLabel", "1/1"));

		lock (Server.Player) {
			// Event 10241 is pushed with three tasks, and the client answers it by querying
			// task.php again, its second such request.
			Sockets.Broadcast(10241, new { count = 3, task = Server.Data("tasks.json") });
		}

		Until(() => Server.Requests.Count(r => r.StartsWith("/main/task.php")) == 2);
		Frames.Run(1f);
		// Two daily rows and one system row make the pushed count of three, so the first rows were
		// replaced, not added to.
		Assert.Equal(2, GameObject.Find("TaskPanel(Clone)/dailyTask").transform.childCount);
		Assert.Equal(1, GameObject.Find("TaskPanel(Clone)/sysTask").transform.childCount);
	}

	[Fact]
	public void WithNoTasksTheFrameShowsTheNoTaskHint() {
		EnterLobby();
		Until(() => GameApplication.sHasLoginToChatServer);
		lock (Server.Player) {
			// An answer with a count of 0 and no tasks gives the hint, and unlike silence it gives
			// no network alert.
			Sockets.On(0x14, (client, content) => client.Send(10241, new { count = 0, task = new object[0] }));
		}

		Device.Do("tap task");
		Frames.Run(10.5f);

		Assert.NotNull(GameObject.Find("TaskPanel(Clone)/noTaskHint"));
		Assert.Null(GameObject.Find("AlertDialog(Clone)"));
	}

	[Fact]
	public void ThePingMonitorRanksTheRoomServersRoundAfterRound() {
		RoomData.RoomHostAddr closed = new RoomData.RoomHostAddr("127.0.0.1", 1);
		RoomData.RoomHostAddr open = new RoomData.RoomHostAddr("localhost", int.Parse(Settings["game_port"]));
		// Dumped after three failures, though it answers now: it reports a failed ping.
		RoomData.RoomHostAddr dumped = new RoomData.RoomHostAddr("localhost", int.Parse(Settings["game_port"]));
		dumped.disconnectTimes = RoomData.RoomHostAddr.CONNECT_RETRY_TIMES;
		List<RoomData.RoomHostAddr> addrs = new List<RoomData.RoomHostAddr> { closed, open, dumped };
		// At login, where the monitor starts, the main thread's queue runs.
		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);

		PingMonitor.StartMonitor(addrs);

		// Waits up to 40 s for a first round that puts the answering address first and gives the
		// closed one an infinite ping.
		Until(() => addrs[0] == open && float.IsPositiveInfinity(closed.ping), 40f);
		Assert.Equal(1, closed.disconnectTimes);
		// The dropped address counts one more failure even though its port answers.
		Assert.Equal(RoomData.RoomHostAddr.CONNECT_RETRY_TIMES + 1, dumped.disconnectTimes);
		Frames.Run(12f);
		// The next round has tested the closed one once more, and only once.
		Assert.Equal(2, closed.disconnectTimes);
		Assert.Same(open, addrs[0]);
	}

	[Fact]
	public void TheRoomListBuiltAgainHoldsEachRoomOnce() {
		EnterLobby();
		RoomController rooms = UnityEngine.Object.FindObjectOfType<RoomController>();

		rooms.SetupRoomList(new List<RoomInfo>(GameApplication.sRoomData.roomInfos.Values));
		Frames.Run(0.1f);

		// Three rows, one per room, so the second build did not add to the first.
		Assert.Equal(3, rooms.tradRoomList.childCount);
	}
}

// How the channel frames the messages and the handler parses each event's arguments.
public class SocketMessageTests {
	readonly List<object[]> _dispatched = new List<object[]>();

	public SocketMessageTests() {
		Frames.Reset();
		MonoApplication.CreateMono();
	}

	/// <summary>
	/// Uses a fresh handler per call and steps one frame for the dispatch. It returns the last
	/// array collected, or null if none, so an event that dispatches nothing returns the previous
	/// entry.
	/// </summary>
	object[] Parse(int eventId, string content) {
		SocketDataHandler handler = new SocketDataHandler();
		handler.RegisterServerEvent(eventId, args => _dispatched.Add(args));
		handler.HandleData(eventId, content);
		Frames.Step();
		return _dispatched.LastOrDefault();
	}

	[Fact]
	public void MessagesSplitAcrossReadsOrSharingOneAreFramedWhole() {
		SocketChannel channel = SocketChannel.CreateInstance(SocketChannel.Type.CHAT_CHANNEL);
		List<string> received = new List<string>();
		channel.onReceiveMessage = (header, content) => received.Add(header + " " + content);
		// Each message is a nine-digit header, then JSON, then a zero byte. The first message
		// takes bytes 0 to 12, so reads of 5, 19 and the remaining bytes split its header and cut
		// the second message after its "[{". "bad" has no header and is dropped, and the 10245
		// message waits for its zero byte.
		byte[] data = Encoding.UTF8.GetBytes("000010240[0]\0000010247[{\"info\":\"你好\"}]\0bad\0000010245[");

		channel.receiveData(data.Take(5).ToArray());
		channel.receiveData(data.Skip(5).Take(19).ToArray());
		channel.receiveData(data.Skip(24).ToArray());

		Assert.Equal(new[] { "10240 [0]", "10247 [{\"info\":\"你好\"}]" }, received);
		// The held "[" joins "[]]" to make "[[]]".
		channel.receiveData(Encoding.UTF8.GetBytes("[]]\0"));
		Assert.Equal("10245 [[]]", received.Last());
	}

	[Fact]
	public void TheDealsStatesAndTheAntesBecomeTypedDictionaries() {
		// The string "2" in the deal's map reads as 2, and the antes below become longs in the
		// same way.
		object[] deal = Parse(12314, "[3,1,300,10,{\"1001\":1,\"1002\":\"2\"}]");
		Assert.Equal(new Dictionary<string, int> { { "1001", 1 }, { "1002", 2 } }, deal[4]);

		object[] antes = Parse(12403, "[{\"1001\":50,\"1002\":\"50\"}]");
		Assert.Equal(new Dictionary<string, long> { { "1001", 50L }, { "1002", 50L } }, antes[0]);

		Assert.IsType<int>(Parse(13572, "[\"2\"]")[0]);
	}

	[Fact]
	public void OtherEventsKeepTheirJsonShapesAndABadMessageIsDropped() {
		object[] list = Parse(10245, "[[{\"rtype\":\"1\",\"uid\":\"1002\"}]]");
		Assert.Equal("1002", ((Hashtable)((ArrayList)list[0])[0])["uid"]);

		// Without clearing, Parse would return the list from above and the Null check would fail.
		_dispatched.Clear();
		Assert.Null(Parse(10240, "not json"));
	}
}
