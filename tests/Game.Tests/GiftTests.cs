/*
 * Enters the lobby, waits for each window to fill, taps it through Device, and checks both the
 * gold shown and the values stored on Server.Player. Unless a test sets golds, the player starts
 * with 52,000 chips, so each expected amount is that start plus the reward.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The lobby's gifts as a person takes them: the gift panel that opens on the first login of the day
// (login streak, level gift, gift codes), the daily bonus window, and with few chips the new-player
// grant or the first-purchase offer.
public class GiftTests : Lobby {
	// The gift panel, once daily_new.php has filled its streak row.
	void OpenedGiftPanel() {
		Until(() => GameObject.Find("GiftPackPanel(Clone)/Streak/Receive_Butt/Label") != null && Text("Receive_Butt/Label") != "");
	}

	/// <summary>
	/// A disabled collider is what Device reports as taking no taps.
	/// </summary>
	static bool Tappable(string path) {
		return GameObject.Find(path).GetComponent<BoxCollider>().enabled;
	}

	[Fact]
	public void TheFirstLoginOfTheDayLightsTheGiftButtonAndTheStreakClaimAddsTheDaysChips() {
		EnterLobby();
		OpenedGiftPanel();
		Assert.Equal("btn_lvl_bonus_light", GameObject.Find("listeners/giftBag").GetComponent<UISprite>().spriteName);
		Assert.Equal("8000", Text("Streak/Day5/Chips"));

		Device.Do("tap Receive_Butt");

		Until(() => Text("Receive_Butt/Label") == Localization.Get("regist_already"));
		Assert.False(Tappable("Receive_Butt"));
		// 52,000 plus the 3,000 claimed makes 55,000, both shown and stored.
		Until(() => Text("playerInfo/playerGolds") == "$55,000");
		Assert.Equal(55000L, (long)Server.Player["golds"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AClaimedStreakCannotBeClaimedAgainThatDay() {
		EnterLobby();
		OpenedGiftPanel();
		Device.Do("tap Receive_Butt");
		// Waits for the server's flag before closing, so the reopened panel reads the claimed
		// state.
		Until(() => (int)Server.Player["streak_claimed"] == 1);
		Device.Do("tap GiftPackPanel(Clone)/Close");
		Frames.Run(1f);

		Device.Do("tap listeners/giftBag");

		OpenedGiftPanel();
		Assert.Equal(Localization.Get("regist_already"), Text("Receive_Butt/Label"));
		Assert.False(Tappable("Receive_Butt"));
		Assert.Equal(55000L, (long)Server.Player["golds"]);
	}

	[Fact]
	public void AtTheGiftsLevelTheGiftBagOpensAndNamesTheNextLevel() {
		EnterLobby();
		OpenedGiftPanel();

		Device.Do("tap unpackGiftBtn");

		// Once this gift is taken, the panel names the level the next gift needs, and the 5,000
		// added takes 52,000 to 57,000.
		Until(() => Text("GiftPackPanel(Clone)/levelRestrict") == "10");
		Assert.Equal(Localization.Get("get_bonus_hint"), Text("AlertDialog(Clone)/Content"));
		Assert.False(Tappable("unpackGiftBtn"));
		Until(() => Text("playerInfo/playerGolds") == "$57,000");
	}

	[Fact]
	public void EachOpenedGiftBagListsOnlyTheNextGifts() {
		Server.Player["level"] = 20;
		// Every level_bonus reply names the same two gifts.
		Server.Handle("/main/request.php?ac=level_bonus", q => new { ret = 0, levelBonus = new { level = "5", list = new[] { "Chips", "A speaker" } } });
		EnterLobby();
		OpenedGiftPanel();

		for (int i = 0; i < 2; i++) {
			Device.Do("tap unpackGiftBtn");
			Until(() => GameObject.Find("AlertDialog(Clone)/Content") != null);
			Device.Do("tap AlertDialog(Clone)/PositiveButton");
			Frames.Run(1f);
		}

		Transform gifts = GameObject.Find("GiftPackPanel(Clone)/giftList").transform;
		// After two openings the list holds the reply's two gifts, not four, so each opening
		// replaces the list.
		Assert.Equal(2, gifts.childCount);
		Assert.Equal("A speaker", gifts.GetChild(1).GetComponent<UILabel>().text);
	}

	[Fact]
	public void BelowTheGiftsLevelTheGiftBagStaysShut() {
		Server.Player["level"] = 3;
		EnterLobby();
		OpenedGiftPanel();

		// At level 3 the panel names level 5, and the bag's collider is off.
		Assert.Equal("5", Text("GiftPackPanel(Clone)/levelRestrict"));
		Assert.False(Tappable("unpackGiftBtn"));
		Assert.Contains("takes no taps", Device.Do("tap unpackGiftBtn"));
		Assert.Equal(5, (int)Server.Player["gift_level"]);
	}

	[Fact]
	public void AGiftCodeAddsItsChipsOnce() {
		EnterLobby();
		OpenedGiftPanel();

		Device.Do("type CDkey/Input WELCOME2024");
		Device.Do("tap CDkey/Exchange");
		Until(() => GameObject.Find("AlertDialog(Clone)/Content") != null);
		Assert.Equal(Localization.Get("cdkey_exchange_result_0"), Text("AlertDialog(Clone)/Content"));
		Device.Do("tap PositiveButton");
		// The code adds 10,000, taking 52,000 to 62,000, and the input is cleared.
		Until(() => Text("playerInfo/playerGolds") == "$62,000");
		Assert.Equal("", GameObject.Find("CDkey/Input").GetComponent<UIInput>().value);

		Device.Do("type CDkey/Input WELCOME2024");
		Device.Do("tap CDkey/Exchange");
		Until(() => GameObject.Find("AlertDialog(Clone)/Content") != null);
		// The same code again gets result 1, and the stored gold stays at 62,000.
		Assert.Equal(Localization.Get("cdkey_exchange_result_1"), Text("AlertDialog(Clone)/Content"));
		Assert.Equal(62000L, (long)Server.Player["golds"]);
	}

	[Fact]
	public void AnEmptyGiftCodeOnlyAsksForOne() {
		EnterLobby();
		OpenedGiftPanel();

		Device.Do("tap CDkey/Exchange");

		Assert.Equal(Localization.Get("cdkey_empty_hint"), Text("AlertDialog(Clone)/Content"));
		Assert.DoesNotContain(Server.Requests, request => request.StartsWith("/activity/exchange/"));
	}

	[Fact]
	public void AnUnknownGiftCodeFails() {
		EnterLobby();
		OpenedGiftPanel();

		Device.Do("type CDkey/Input NOSUCHCODE");
		Device.Do("tap CDkey/Exchange");

		Until(() => GameObject.Find("AlertDialog(Clone)/Content") != null);
		Assert.Equal(Localization.Get("cdkey_exchange_result_1"), Text("AlertDialog(Clone)/Content"));
		// The failed code leaves the stored gold at the starting 52,000.
		Assert.Equal(52000L, (long)Server.Player["golds"]);
	}

	[Fact]
	public void TheDailyBonusWindowShowsItsBonusesAndAcceptingAddsTheChips() {
		EnterLobby();
		Until(() => GameObject.Find("Hall/dailyBonus") != null);
		Assert.Equal("Everyone: 1,000 chips a day", Text("dailyBonus/generalBonusDesc"));
		Assert.Equal("VIP members: 2,000 chips a day", Text("dailyBonus/vipBonusDesc"));

		Device.Do("tap dailyBonus/Accept");

		Until(() => GameObject.Find("obtainGoldAnim") != null);
		// The 1,000 everyone gets takes 52,000 to 53,000, and the window is removed.
		Assert.Equal(string.Format(Localization.Get("obtain_golds"), 1000), Text("obtainGoldAnim/goldDesc"));
		Assert.Null(GameObject.Find("Hall/dailyBonus"));
		Until(() => Text("playerInfo/playerGolds") == "$53,000");
		Assert.Equal(1, (int)Server.Player["daily_claimed"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void WithFewChipsANewPlayerClaimsTheGrantOnce() {
		Server.Player["golds"] = 500;
		EnterLobby();
		Until(() => GameObject.Find("GrantsFrame(Clone)/receiveButt") != null);
		// With 500 chips the 5,000 grant is offered, and taking it makes 5,500.
		Assert.Equal(string.Format(Localization.Get("grant_Tips"), 5000), Text("GrantsFrame(Clone)/valueLab"));

		Device.Do("tap receiveButt");

		Until(() => Text("playerInfo/playerGolds") == "$5,500");
		Assert.Equal(string.Format(Localization.Get("grant_receiveChip"), 5000), Text("AlertDialog(Clone)/Content"));
		Assert.Equal(1, (int)Server.Player["get_free_golds"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void WithFewChipsAfterTheGrantTheFirstPurchaseOfferStartsAPurchase() {
		Server.Player["golds"] = 500;
		Server.Player["get_free_golds"] = 1;
		EnterLobby();
		// The label exists before its price text is filled, so the wait checks for text too.
		Until(() => GameObject.Find("How_BuyChips(Clone)/chipValue") != null && Text("How_BuyChips(Clone)/chipValue") != "");
		Assert.Equal("$0.99 = 60,000", Text("How_BuyChips(Clone)/chipValue"));
		Assert.Equal(Localization.Get("grant_buyChipTip"), Text("How_BuyChips(Clone)/storeLabTip"));

		Device.Do("tap How_BuyChips(Clone)/Buy");

		Until(() => GameObject.Find("AlertDialog(Clone)/Content") != null);
		Assert.Equal(Localization.Get("pay_failed"), Text("AlertDialog(Clone)/Content"));
		// Buy makes a native pay call with the chips_1 item, and the pay_failed dialog follows.
		Assert.Contains(PhoneNative.Calls, call => call.StartsWith(Constants.CMDID_UCA_PAY + "(") && call.Contains("chips_1"));
		Assert.Empty(Frames.Exceptions);
	}
}
