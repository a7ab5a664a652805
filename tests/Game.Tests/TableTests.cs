using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Server;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The table as a person uses it: a room entered from the lobby through the loading scene, hands played
// against the socket stand-in's table (stubs/Server/Table.cs), change table and leaving.
public class TableTests : Lobby {
	const string Screen = "UI Root/Table/";
	const string Me = Screen + "playerWidgets0/";

	public TableTests() {
		Server.Player["streak_claimed"] = 1;
		Server.Player["daily_claimed"] = 1;
	}

	public override void Dispose() {
		global::Server.Table.TurnTime = 0;
		GameApplication.sGameMode = GameNativeProxy.Mode.ON_LINE;
		// Left before the servers stop, so the dropped connection reaches no later test.
		if (GameApplication.sInGameScreen != null) {
			GameApplication.sInGameScreen.LeaveGame(true);
			Frames.Run(0.1f);
		}
		base.Dispose();
	}

	void EnterRoom(string tap = "Room1") {
		EnterLobby();
		CloseRatePanel();
		Device.Do("tap " + tap);
		Until(() => GameApplication.sInGameScreen != null && GameObject.Find(Me + "playerInfoWidget/playerName") != null, 15f);
	}

	// The lobby opens the rate panel 0.5 s after it is ready.
	void CloseRatePanel() {
		Until(() => Active("RatePanel(Clone)/Close"));
		Device.Do("tap RatePanel(Clone)/Close");
	}

	static bool Active(string path) {
		return GameObject.Find(path) != null;
	}

	static bool CanDo(OptButton.Action action) {
		return OptButton.sOptButtons.ContainsKey(action) && OptButton.sOptButtons[action].IsActive;
	}

	static InGameNotifier Notifier { get { return GameApplication.sInGameNotifier; } }

	// Waits for the player's turn (the fold button is on for every turn).
	static void MyTurn() {
		Until(() => CanDo(OptButton.Action.ACT_FOLD), 60f);
	}

	static long Golds(string seat = Me) {
		return long.Parse(Text(seat + "playerInfoWidget/playerGolds").Replace(",", ""));
	}

	static bool HandOver() {
		return Notifier != null && Notifier.ServerGameState == GameState.GS_END;
	}

	// The table's connection, to send it what the server may send.
	SocketServer.Client TableClient() {
		return Sockets.Clients.Last(c => !c.InChat);
	}

	static JObject Turn(int seat, int sign = 0) {
		return new JObject { { "turn", seat }, { "time", 15 }, { "costtime", 0 }, { "sign", sign }, { "actions", 2 | 64 },
			{ "maxbet", 1600 }, { "maxallin", 100 }, { "base", 50 } };
	}

	[Fact]
	public void ARoomTileEntersTheTableAndAWholeHandIsPlayedLookCallCompareToTheResult() {
		EnterRoom();
		// The countdown before the first hand, the room's name, the player at the bottom seat.
		Assert.True(Active(Screen + "dealer/gameCountDown"));
		Assert.Equal("52,000", Text(Me + "playerInfoWidget/playerGolds"));
		Assert.Contains(Server.Player["uid"].ToString(), Sockets.Online.Where(s => (string)s["rtype"] == "1").Select(s => (string)s["uid"]));

		MyTurn();
		// Dealt, the ante in the pot, the ticker on the player's seat.
		Assert.Equal("card_back", GameObject.Find(Me + "cardsSet/card0").GetComponent<UISprite>().spriteName);
		Assert.True(Active(Me + "ticker"));
		Assert.Equal(52000 - 50, Golds());
		Device.Do("tap Look");
		Until(() => GameObject.Find(Me + "cardsSet/card0").GetComponent<UISprite>().spriteName != "card_back");

		MyTurn();
		long pot = Notifier.TotalAnte;
		Device.Do("tap Call");
		// Looked cards pay twice the stake.
		Until(() => Notifier.TotalAnte == pot + 100);
		Assert.Equal(52000 - 150, Golds());
		Assert.Equal(52000 - 150, (long)Server.Player["golds"]);

		while (!HandOver()) {
			Until(() => HandOver() || CanDo(OptButton.Action.ACT_COMPARE), 60f);
			if (HandOver()) {
				break;
			}
			Device.Do("tap Compare");
			// More than two left: the opponent is chosen on their seat.
			CompIndicator chooser = GameApplication.sInGameScreen.playerWidgets.Select(w => w.compIndicator).FirstOrDefault(c => c.chooser.activeSelf);
			if (chooser != null) {
				Device.Do("tap " + Path(chooser.transform));
			}
			Until(() => HandOver() || !CanDo(OptButton.Action.ACT_COMPARE) && !CanDo(OptButton.Action.ACT_FOLD), 10f);
			Frames.Run(1f);
		}
		// The result: every seat's cards shown, the winner's pot, the golds as the server keeps them.
		Until(() => Active(Screen + "dealer/winAnim"), 10f);
		Frames.Run(0.5f);
		foreach (InGamePlayerWidget seat in GameApplication.sInGameScreen.playerWidgets.Where(w => w.IsShowing)) {
			Assert.NotEqual("card_back", seat.cardsSet.normalCards.cardsArray[0].spriteName);
		}
		Assert.Equal((long)Server.Player["golds"], PlayerManager.PlayerInfo.Golds);
		Assert.Equal((long)Server.Player["golds"], Golds());
		// The last round's record: every seat's cards.
		Device.Do("tap lastRound");
		Frames.Run(0.5f);
		Assert.True(Active(Screen + "dealer/pokerRecorder"));
		Assert.NotEqual("card_back", GameObject.Find(Screen + "dealer/pokerRecorder/cards0/card0").GetComponent<UISprite>().spriteName);
		// The table is reset and the next hand counts down.
		Until(() => Active(Screen + "dealer/gameCountDown"), 20f);
		Assert.False(Active(Me + "cardsSet/card0"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void StartGameEntersTheRoomLastPlayedAndLeavingBetweenHandsNeedsNoConfirm() {
		EnterRoom("Room2");
		Assert.Equal(2, Notifier.Room.RoomId);
		Device.Do("tap leave");
		Until(() => GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady);
		Assert.DoesNotContain(Sockets.Online, s => (string)s["uid"] == "1001");

		Device.Do("tap startGame");
		Until(() => GameApplication.sInGameScreen != null && Notifier != null && Notifier.Room.RoomId == 2, 15f);
		Assert.Contains(Sockets.Online, s => (string)s["uid"] == "1001" && (string)s["rtype"] == "2");
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TooFewGoldsForTheRoomOfferTheStore() {
		Server.Player["golds"] = 500;
		EnterLobby();
		CloseRatePanel();
		Device.Do("tap Room1");
		Assert.Equal(Localization.Localize("enter_room_limit"), Text("AlertDialog(Clone)/Content"));
		Device.Do("tap AlertDialog(Clone)/PositiveButton");
		Until(() => Active("StorePanel(Clone)"));
		Assert.True(GameApplication.IsInHall);
	}

	[Fact]
	public void ARefusedEntryComesBackToTheLobbyWithThePrompt() {
		EnterLobby();
		CloseRatePanel();
		// The connection key no longer matches: the room server refuses the player.
		Server.Player["pkey"] = "another";
		Device.Do("tap Room1");
		Until(() => GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady, 15f);
		Assert.True(Active("PromptDialogBox(Clone)") || Active("PromptDialogBox"));
		Assert.Equal(0, LoadingScene.result);
		Assert.Null(Notifier);
	}

	[Fact]
	public void TheBackKeyDuringAHandAsksBeforeLeaving() {
		EnterRoom();
		MyTurn();
		Device.Do("back");
		Until(() => Active("AlertDialog(Clone)/Content"));
		Assert.Equal(Localization.Get("leave_game_hint"), Text("AlertDialog(Clone)/Content"));
		Device.Do("tap AlertDialog(Clone)/PositiveButton");
		Until(() => GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady, 15f);
		// The ante stays on the table; the seat is given up.
		Assert.Equal(52000 - 50, (long)Server.Player["golds"]);
		Until(() => !Sockets.Online.Any(s => (string)s["uid"] == "1001"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ALostConnectionTakesThePlayerBackToTheLobby() {
		EnterRoom();
		Sockets.Stop();
		Until(() => GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady, 15f);
		Assert.Null(GameApplication.sInGameScreen);
	}

	[Fact]
	public void GoldsBelowTheRoomsMinimumAfterAHandLeaveTheTable() {
		Server.Player["golds"] = 1020;
		EnterRoom();
		MyTurn();
		Device.Do("tap Fold");
		Until(() => GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady, 60f);
		Assert.Equal(970, (long)Server.Player["golds"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ChangeTableSeatsOtherOpponentsAndCountsDownAgain() {
		EnterRoom();
		Until(() => Active(Screen + "switchRoomBtn"));
		Device.Do("tap switchRoomBtn");
		Frames.Run(1f);
		// The players shown are the ones the server seated at the new table.
		string[] seated = Sockets.Online.Where(s => (string)s["rtype"] == "1").Select(s => (string)s["uid"]).Except(new[] { "1002", "1003" }).OrderBy(u => u).ToArray();
		Assert.Equal(seated, Notifier.GamePlayers.Where(p => p != null).Select(p => p.Uid).OrderBy(u => u).ToArray());
		Assert.Equal(seated.Length, GameApplication.sInGameScreen.playerWidgets.Count(w => w.IsShowing));
		Assert.True(Active(Screen + "dealer/gameCountDown"));
		MyTurn();
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TheLocalTurnTimesOutAndTheServerFoldsThePlayer() {
		global::Server.Table.TurnTime = 2;
		EnterRoom();
		MyTurn();
		// The client's own ticker ends the turn, before the server folds the player a second later.
		Frames.Run(2.2f);
		Assert.False(CanDo(OptButton.Action.ACT_FOLD));
		Assert.False(Active(Me + "ticker"));
		Until(() => !GameApplication.sInGameScreen.playerWidgets[0].IsAlive, 10f);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TheNotifierSeatsThePlayerAtTheBottomAndTheOthersClockwiseAndFollowsTheHand() {
		EnterRoom();
		Assert.Equal(GameState.GS_WAITFORSTART, Notifier.ServerGameState);
		InGameNotifier.InGamePlayerInfo[] players = Notifier.GamePlayers;
		Assert.Equal(PlayerManager.PlayerInfo.Uid, players[0].Uid);
		for (int i = 1; i < 5; i++) {
			if (players[i] != null) {
				Assert.Equal((players[0].seat + i) % 5, players[i].seat);
				Assert.Same(players[i], GameApplication.sInGameScreen.playerWidgets[i].Player);
			}
		}
		MyTurn();
		// Dealt: every seated player is playing, the banker is mapped to its local seat.
		Assert.Equal(GameState.GS_DEAL, Notifier.ServerGameState);
		Assert.All(players.Where(p => p != null), p => Assert.Equal((int)PlayerState.PA_PLAY, p.serverState));
		Assert.Equal(Notifier.BankerSeat, players[Notifier.LocalBankerSeat].seat);
		Assert.Equal(Notifier.UserMeSeat, Notifier.CurTurnSeat);
		Device.Do("tap Fold");
		Until(() => Notifier.ServerGameState == GameState.GS_END, 60f);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void LookingDoublesTheStakeAndRaiseAndLessMoveItBetweenTheLookedStakeAndTheCap() {
		EnterRoom();
		MyTurn();
		Assert.Equal("50", Text(Screen + "selfGold"));
		Assert.False(CanDo(OptButton.Action.ACT_LESS));
		Device.Do("tap Look");
		MyTurn();
		Assert.Equal("100", Text(Screen + "selfGold"));
		Device.Do("tap Raise");
		Assert.Equal("200", Text(Screen + "selfGold"));
		Assert.True(CanDo(OptButton.Action.ACT_LESS));
		Device.Do("tap Less");
		Assert.Equal("100", Text(Screen + "selfGold"));
		Assert.False(CanDo(OptButton.Action.ACT_LESS));
		// The cap is the room's maxbet (32 x 50) doubled once for looked cards: 3200, not more.
		for (int i = 0; i < 6; i++) {
			Device.Do("tap Raise");
		}
		Assert.Equal("3200", Text(Screen + "selfGold"));
		Assert.False(CanDo(OptButton.Action.ACT_DOUBLE));
		Device.Do("tap Less");
		Assert.Equal("1600", Text(Screen + "selfGold"));
		long pot = Notifier.TotalAnte;
		Device.Do("tap Call");
		Until(() => Notifier.TotalAnte == pot + 1600);
		Assert.Equal(52000 - 50 - 1600, (long)Server.Player["golds"]);
		Assert.Empty(Frames.Exceptions);
	}

	// A later turn of the player (as after a won compare) reads the stake again: the looked stake, not
	// the last one doubled once more.
	[Fact]
	public void OnlyTheTurnRightAfterLookingKeepsTheStake() {
		EnterRoom();
		MyTurn();
		Device.Do("tap Look");
		MyTurn();
		Assert.Equal("100", Text(Screen + "selfGold"));

		TableClient().Send(12312, Turn(Notifier.UserMeSeat));

		Frames.Run(0.5f);
		Assert.Equal("100", Text(Screen + "selfGold"));
		Assert.Empty(Frames.Exceptions);
	}

	// A turn held back by "sign" and overtaken by a newer one runs at once, and not again later.
	[Fact]
	public void ATurnHeldBackBySignDoesNotComeBackAfterANewerTurn() {
		EnterRoom();
		MyTurn();
		int other = Notifier.GamePlayers.Skip(1).First(p => p != null).seat;

		TableClient().Send(12312, Turn(Notifier.UserMeSeat, 2));
		TableClient().Send(12312, Turn(other));

		Frames.Run(3f);
		Assert.False(CanDo(OptButton.Action.ACT_FOLD));
		Assert.Empty(Frames.Exceptions);
	}

	// The next countdown and deal come before the result's 3.5 s cleanup: it runs at the deal, and not
	// later in the middle of the new hand.
	[Fact]
	public void ADealSoonAfterTheResultIsNotResetByTheResultsCleanup() {
		EnterRoom();
		MyTurn();
		Device.Do("tap Fold");
		Until(() => Active(Screen + "dealer/winAnim"), 60f);
		JObject states = new JObject();
		foreach (InGameNotifier.InGamePlayerInfo player in Notifier.GamePlayers.Where(p => p != null)) {
			states[player.Uid] = 4;
		}

		TableClient().Send(12314, 1, 1);
		TableClient().Send(12314, 2, Notifier.UserMeSeat, 0, 3, states);

		Frames.Run(4f);
		Assert.False(Active(Screen + "switchRoomBtn"));
		Assert.True(Active(Me + "cardsSet/card0"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AutoCallCallsOnThePlayersTurn() {
		EnterRoom();
		Device.Do("tap autoCallBtn");
		MyTurn();
		Until(() => (long)Server.Player["golds"] == 52000 - 100, 10f);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ASwipeUpCallsWhenTheCallGestureIsOnAlsoAfterARaise() {
		GameConfigs.GameSetting.GestureCall = true;
		EnterRoom();
		MyTurn();
		Device.Do("tap Raise");

		Device.Do("swipe up");

		Until(() => (long)Server.Player["golds"] == 52000 - 50 - 100, 10f);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ADoubleTapOnTheOwnCardsLooksWhenTheLookGestureIsOn() {
		GameConfigs.GameSetting.GestureCheck = true;
		EnterRoom();
		MyTurn();

		Device.Do("doubletap " + Me + "cardsSet");

		Until(() => GameObject.Find(Me + "cardsSet/card0").GetComponent<UISprite>().spriteName != "card_back", 10f);
		Assert.True(GameApplication.sInGameScreen.playerWidgets[0].HasCheckedCard);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TableChatExpressionsSeatInfoIntroStoreAndSettingsOpenFromTheTable() {
		EnterRoom();
		Device.Do("tap " + Screen + "chat");
		Device.Do("tap chat_msg_1");
		Until(() => Active(Me + "chatBox"));
		Assert.Equal(Localization.Get("chat_msg_1"), Text(Me + "chatBox"));

		Device.Do("tap " + Screen + "emoji");
		Device.Do("tap emoji_3");
		Until(() => Active(Me + "expression"));
		Assert.Equal("emoji_3", GameObject.Find(Me + "expression").GetComponent<UISprite>().spriteName);

		// An opponent's seat: their data from the web's user_info.
		InGamePlayerWidget other = GameApplication.sInGameScreen.playerWidgets.Skip(1).First(w => w.IsShowing);
		Until(() => Server.Requests.ToArray().Any(r => r.Contains("ac=user_info&uid=" + other.Player.Uid)));
		Device.Do("tap " + Screen + other.name + "/playerInfoWidget");
		Until(() => Active("EnemyInfoPanel(Clone)/nickname"));
		Assert.Contains(other.Player.nickname, Text("EnemyInfoPanel(Clone)/nickname"));
		Device.Do("tap EnemyInfoPanel(Clone)/Close");

		Device.Do("tap pokerIntroBtn");
		Assert.True(Active(Screen + "pokerIntro"));
		Device.Do("tap " + Screen + "store");
		Until(() => Active("StorePanel(Clone)"));
		Frames.Run(0.6f);
		Device.Do("tap " + Screen + "setting");
		Until(() => Active("SettingsPanel(Clone)"));
		Assert.Empty(Frames.Exceptions);
	}

	static string Path(Transform t) {
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}

	[Fact]
	public void TheDebugModePlaysTheTableOnTheLocalServerAndReadsOnPastAMalformedMessage() {
		EnterLobby();
		CloseRatePanel();
		Until(() => GameApplication.sHasLoginToChatServer);
		GameApplication.sGameMode = GameNativeProxy.Mode.OFF_LINE;
		Device.Do("tap Room1");
		Until(() => GameApplication.sInGameScreen != null && GameObject.Find(Me + "playerInfoWidget/playerName") != null, 15f);
		Assert.IsType<OfflineGameProxy>(GameApplication.sGameProxy);
		Assert.True(LocalGameServer.IsRunning);

		// A malformed message: the connection is made again, and its reader takes over from the first.
		FieldInfo readerField = typeof(OfflineGameProxy).GetField("clientThread", BindingFlags.NonPublic | BindingFlags.Instance);
		Thread reader = (Thread)readerField.GetValue(GameApplication.sGameProxy);
		((NamedPipes.FakePipe)typeof(LocalGameServer).GetField("_pipe", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
			.Write(Encoding.Default.GetBytes("bad"));
		Until(() => readerField.GetValue(GameApplication.sGameProxy) != reader);
		Assert.True(reader.Join(2000));

		MyTurn();
		Device.Do("tap Look");
		Until(() => GameObject.Find(Me + "cardsSet/card0").GetComponent<UISprite>().spriteName != "card_back");
		MyTurn();
		Device.Do("tap Fold");
		Until(HandOver, 60f);
		Until(() => Active(Screen + "dealer/winAnim"), 10f);
		Assert.Equal(52000 - 50, PlayerManager.PlayerInfo.Golds);
		Assert.Empty(Frames.Exceptions);
	}

	// The second turn on: all-in, answered by every other seat, then shown down.
	[Fact]
	public void AllInIsAnsweredByTheOthersAndShownDown() {
		EnterRoom();
		MyTurn();
		Device.Do("tap Call");
		Until(() => CanDo(OptButton.Action.ACT_ALL_IN), 60f);
		long before = (long)Server.Player["golds"];
		Device.Do("tap Allin");
		Until(() => (long)Server.Player["golds"] < before);
		Until(HandOver, 60f);
		Until(() => Active(Screen + "dealer/winAnim"), 10f);
		Assert.Equal((long)Server.Player["golds"], PlayerManager.PlayerInfo.Golds);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void OpenComparesWithEverySeatStillIn() {
		EnterRoom();
		MyTurn();
		Device.Do("tap Call");
		Until(() => CanDo(OptButton.Action.ACT_SHOW), 60f);
		Device.Do("tap Open");
		// Won, every other seat lost; lost, the player is out.
		Until(() => HandOver() || !GameApplication.sInGameScreen.playerWidgets[0].IsAlive
			|| GameApplication.sInGameScreen.playerWidgets.Skip(1).All(w => !w.IsAlive), 15f);
		Until(HandOver, 60f);
		Assert.Equal((long)Server.Player["golds"], PlayerManager.PlayerInfo.Golds);
		Assert.Empty(Frames.Exceptions);
	}
}
