using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The lobby's lucky wheel and slot machine as a person plays them, against the web server stand-in.
public class RouletteAndSlotsTests : Lobby {
	/// <summary>
	/// GameObject.Find returns only active objects, so a hidden panel counts as not shown.
	/// </summary>
	static bool Shown(string path) {
		return GameObject.Find(path) != null;
	}

	static bool Tappable(string path) {
		// A button stays shown but turns untappable while its collider is disabled, as during a
		// spin. The object must carry a BoxCollider, or this check throws.
		return Shown(path) && GameObject.Find(path).GetComponent<BoxCollider>().enabled;
	}

	// Opens the wheel and waits until the daily config has set its layout.
	void OpenRoulette(bool paid) {
		EnterLobby();
		Device.Do("tap roulette");
		// The free wheel has no star list and the paid one shows it, so the star list's visibility
		// has to match the paid flag.
		Until(() => Shown("Roulette(Clone)/startBtn") && Shown("Roulette(Clone)/starList") == paid);
	}

	// Waits for the prize's animation and gives the prize the server added.
	long WaitForPrize(long goldsBefore) {
		Until(() => Shown("Hall/obtainGoldAnim"), 15f);
		// The prize is the server's golds minus the starting golds: 52000 before and 53000 after
		// gives 1000. This assumes nothing else changed the golds in between.
		long prize = (long)Server.Player["golds"] - goldsBefore;
		Assert.Equal(string.Format(Localization.Get("obtain_golds"), prize), Text("obtainGoldAnim/goldDesc"));
		// The format "#,###" turns 53000 into "53,000", so the label must read "$53,000".
		Until(() => Text("Hall/playerInfo/playerGolds") == "$" + (goldsBefore + prize).ToString("#,###"));
		return prize;
	}

	[Fact]
	public void TheDaysFreeSpinAddsThePrizeAndTurnsTheWheelToPaid() {
		OpenRoulette(false);

		Device.Do("tap Roulette(Clone)/startBtn");

		long prize = WaitForPrize(52000);
		// The prize has to be one of the values listed in roulette.json.
		Assert.Contains(prize, ((JObject)Server.Data("roulette.json")).Properties().Select(p => (long)p.Value));
		// A turn_plate of 1 marks today's free spin as used. The free spin costs no stars, so
		// stones stays at 12.
		Assert.Equal(1, (int)Server.Player["turn_plate"]);
		Assert.True(Shown("Roulette(Clone)/starList"));
		Assert.True(Tappable("Roulette(Clone)/startBtn"));
		Assert.Equal(12L, (long)Server.Player["stones"]);
		// Opened again, the wheel stays paid.
		Device.Do("tap Roulette(Clone)/Close");
		Until(() => !Shown("Roulette(Clone)"));
		Device.Do("tap roulette");
		// This is checked right after the tap with no wait, so the paid layout has to appear at
		// once on reopening.
		Assert.True(Shown("Roulette(Clone)/starList"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void APaidSpinTakesTheChosenStarsAndAddsThePrize() {
		Server.Player["turn_plate"] = 1;
		OpenRoulette(true);

		Device.Do("tap Roulette(Clone)/starList/Stars5");
		Device.Do("tap Roulette(Clone)/startBtn");

		// Choosing Stars5 takes 5 of the 12 stars, leaving 7, both on screen and on the server.
		Until(() => Text("Roulette(Clone)/myStars") == "7");
		Assert.Equal(7L, (long)Server.Player["stones"]);
		WaitForPrize(52000);
		Assert.True(Tappable("Roulette(Clone)/startBtn"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TooFewStarsLeadToTheStore() {
		Server.Player["turn_plate"] = 1;
		// Two stars are too few for the spin, so no turnPlate request may reach the server.
		Server.Player["stones"] = 2;
		OpenRoulette(true);

		Device.Do("tap Roulette(Clone)/startBtn");
		Assert.Equal(Localization.Get("lack_for_star"), Text("AlertDialog(Clone)/Content"));
		Device.Do("tap AlertDialog(Clone)/PositiveButton");

		Until(() => Shown("StorePanel(Clone)"));
		Assert.False(Shown("Roulette(Clone)"));
		Assert.Equal(2L, (long)Server.Player["stones"]);
		Assert.DoesNotContain(Server.Requests, r => r.Contains("turnPlate"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ASecondFreeSpinOfTheDayIsRefused() {
		OpenRoulette(false);
		// Today's free spin is taken meanwhile, on another phone.
		Server.Player["turn_plate"] = 1;

		Device.Do("tap Roulette(Clone)/startBtn");

		Until(() => Shown("AlertDialog(Clone)"), 15f);
		// The server's refusal shows only a generic error, and the golds stay at 52000.
		Assert.Equal("Network Error!", Text("AlertDialog(Clone)/Content"));
		Assert.Equal(52000L, (long)Server.Player["golds"]);
		Assert.Equal("$52,000", Text("Hall/playerInfo/playerGolds"));
		Assert.True(Tappable("Roulette(Clone)/startBtn"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ASlotsSpinStopsTheReelsOnTheServersFruitsAndSettlesTheGolds() {
		EnterLobby();
		Device.Do("tap slots");
		// The jackpot 1268400, lowest digit first; the winners.
		Until(() => Shown("SlotsPanel(Clone)/NumText2") && Text("SlotsPanel(Clone)/NumText2") == "4");
		// NumText6 holds the seventh digit from the bottom of 1268400, which is 1.
		Assert.Equal("1", Text("SlotsPanel(Clone)/NumText6"));
		Assert.Equal("Lucky88", Text("SlotsPanel(Clone)/rewardGrid/RewardName(Clone)/nameLabel"));

		// The first spin asks to confirm its cost.
		Device.Do("tap SlotsPanel(Clone)/Spin");
		// The confirmation names the 200-jetton stake.
		Assert.Equal(Localization.Get("slots_tips4") + 200 + Localization.Get("store_tab_jetton") + Localization.Get("slots_tips5"), Text("ChangeNameError(Clone)/label"));
		Device.Do("tap ChangeNameError(Clone)/SureBtn");
		// The spin button stays off until the reels stop.
		Assert.False(Tappable("SlotsPanel(Clone)/Spin"));
		Until(() => Tappable("SlotsPanel(Clone)/Spin"), 15f);

		// Each column's sprite_1 is named "fruit_N", and N is parsed out: "fruit_3" gives 3.
		int[] fruits = new[] { "Column1", "Column2", "Column3" }.Select(c => int.Parse(GameObject.Find("SlotsPanel(Clone)/" + c + "/sprite_1").GetComponent<UISprite>().spriteName.Substring("fruit_".Length))).ToArray();
		// Only three equal fruits win, paying slots.json's pays entry for that fruit, for example
		// pays["3"] for 3, 3, 3. Any mix pays 0.
		long win = fruits.Distinct().Count() == 1 ? (long)Server.Data("slots.json")["pays"][fruits[0].ToString()] : 0;
		// The stake of 200 is always taken, and the win is added on top.
		long golds = 52000 - 200 + win;
		Assert.Equal(golds, (long)Server.Player["golds"]);
		Assert.Equal("$" + golds.ToString("#,###"), Text("SlotsPanel(Clone)/playerGolds"));
		// A win adds the player's row under the winners.
		Transform rows = GameObject.Find("SlotsPanel(Clone)/rewardGrid").transform;
		// The three listed winners stay, and a win appends the player's own row last.
		Assert.Equal(win > 0 ? 4 : 3, rows.childCount);
		Assert.Equal(win > 0 ? "Guest1001" : "Tom", rows.GetChild(rows.childCount - 1).Find("nameLabel").GetComponent<UILabel>().text);
		// The jackpot grew by the stake: 1268600.
		Until(() => Text("SlotsPanel(Clone)/NumText2") == "6");
		// 1268400 plus the 200 stake.
		Assert.Equal(1268600L, (long)Server.Player["handsel"]);

		// The next spin goes straight to the server.
		Device.Do("tap SlotsPanel(Clone)/Spin");
		Assert.False(Shown("ChangeNameError(Clone)"));
		Assert.False(Tappable("SlotsPanel(Clone)/Spin"));
		Until(() => Tappable("SlotsPanel(Clone)/Spin"), 15f);
		// The second stake raises the jackpot by another 200.
		Assert.Equal(1268800L, (long)Server.Player["handsel"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TooFewGoldsForTheSlotsTellTheMinimum() {
		// 1500 is below the 2000 minimum that the message names, so no stake is taken.
		Server.Player["golds"] = 1500;
		Server.Player["slots_once"] = 0;
		EnterLobby();
		Device.Do("tap slots");
		Until(() => Shown("SlotsPanel(Clone)/NumText2") && Text("SlotsPanel(Clone)/NumText2") == "4");

		Device.Do("tap SlotsPanel(Clone)/Spin");

		Until(() => Shown("ChangeNameError(Clone)"));
		Assert.Equal(Localization.Get("slots_tips6") + 2000 + Localization.Get("slots_tips7"), Text("ChangeNameError(Clone)/label"));
		Assert.False(Tappable("SlotsPanel(Clone)/Spin"));
		Device.Do("tap ChangeNameError(Clone)/SureBtn");
		Assert.True(Tappable("SlotsPanel(Clone)/Spin"));
		Assert.Equal(1500L, (long)Server.Player["golds"]);
		Assert.Equal("$1,500", Text("SlotsPanel(Clone)/playerGolds"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ASlotsSpinRefusedForTheSessionLeavesTheSpinButtonForAnother() {
		Server.Player["slots_once"] = 0;
		// The handler swaps the spin reply for state 1. The client must then re-enable Spin and
		// leave the golds untouched.
		Server.Handle("/activity/one-arm-bandit/index.php", q => new { state = 1 });
		EnterLobby();
		Device.Do("tap slots");
		Until(() => Shown("SlotsPanel(Clone)/NumText2") && Text("SlotsPanel(Clone)/NumText2") == "4");

		Device.Do("tap SlotsPanel(Clone)/Spin");

		Until(() => Server.Requests.Any(r => r.StartsWith("/activity/one-arm-bandit/index.php")));
		// One second lets the client finish handling the reply before the checks.
		Frames.Run(1f);
		Assert.True(Tappable("SlotsPanel(Clone)/Spin"));
		Assert.Equal(52000L, (long)Server.Player["golds"]);
	}

	[Fact]
	public void TheSlotsHelpOpensAndClosesOnATap() {
		EnterLobby();
		Device.Do("tap slots");
		Until(() => Shown("SlotsPanel(Clone)/Help"));

		Device.Do("tap SlotsPanel(Clone)/Help");

		Until(() => Shown("SlotsInstructionUI(Clone)"));
		// The help text also names the 200-jetton stake.
		Assert.Equal(Localization.Get("slots_tips1") + 200 + Localization.Get("store_tab_jetton") + Localization.Get("slots_tips2"), Text("SlotsInstructionUI(Clone)/TipsLabel"));
		Device.Do("tap SlotsInstructionUI(Clone)");
		// Half a second lets the help panel close after the tap.
		Frames.Run(0.5f);
		Assert.False(Shown("SlotsInstructionUI(Clone)"));
		Assert.Empty(Frames.Exceptions);
	}
}
