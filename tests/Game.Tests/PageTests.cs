/*
 * Checks the lobby's side frames in the same tap-and-wait way, using Lobby for the servers and the
 * guest login: bug reports and the help page, the rate panel, the VIP panel with its close button
 * and back key, the avatars, a store whose product list never arrives from the phone bridge, and
 * the ranking tabs. The constructor points two static URLs at this test's server before any frame
 * opens. AlphaLoginTests, also here, loads the login screen in its constructor and checks the
 * alpha testers' form and what it saves in PlayerPrefs.
 */
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The lobby's help, rate, VIP, store and ranking frames and the avatars, as a person uses them.
public class PageTests : Lobby {
	public PageTests() {
		// Server.BaseUrl changes with every test, since Lobby picks a free port each time.
		GameConfigs.sHelpCenterUrl = Server.BaseUrl + "/mobile/";
		// Fixed when the frame is first used, possibly against an earlier test's server.
		RankingFrame.RANK_URL = Server.BaseUrl + "/main/activity_rank.php";
	}

	static bool Shows(string text) {
		// The screen dump lists each label as [label "text"], so this checks for a label with
		// exactly that text.
		return Device.Do("screen").Contains("[label \"" + text + "\"]");
	}

	void OpenHelp() {
		EnterLobby();
		Device.Do("tap helpPanel");
		// A second of frames for the help panel to open.
		Frames.Run(1f);
	}

	[Fact]
	public void ABugReportIsSentAndTheInputClearedOnOk() {
		OpenHelp();
		Device.Do("type HelpPanel(Clone)/bugContent The cards froze after a fold");

		Device.Do("tap HelpPanel(Clone)/Send");

		Until(() => Shows(Localization.Get("bug_report_succ")));
		Assert.Equal(new[] { "The cards froze after a fold" }, Server.Player["reports"].Values<string>());
		Assert.Null(GameObject.Find("HelpPanel(Clone)/Loading"));
		Device.Do("tap AlertDialog(Clone)/PositiveButton");
		// The input is cleared only once the alert's OK is tapped.
		Assert.Equal("", GameObject.Find("HelpPanel(Clone)/bugContent").GetComponent<UIInput>().value);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AnEmptyBugReportIsNotSent() {
		OpenHelp();

		Device.Do("tap HelpPanel(Clone)/Send");
		Frames.Run(1f);

		Assert.True(Shows(Localization.Get("empty_bug_hint")));
		// No feedback request is made for empty text.
		Assert.DoesNotContain(Server.Requests, request => request.StartsWith("/mobile/feedback_post"));
	}

	[Fact]
	public void ABugReportTheServerDoesNotTakeSaysSoAndKeepsTheText() {
		OpenHelp();
		Device.Do("type HelpPanel(Clone)/bugContent No sound");
		// The server is stopped before sending so the report fails.
		Server.Stop();

		Device.Do("tap HelpPanel(Clone)/Send");

		Until(() => Shows(Localization.Get("bug_report_failed")));
		Assert.Null(GameObject.Find("HelpPanel(Clone)/Loading"));
		// The text survives the failure.
		Assert.Equal("No sound", GameObject.Find("HelpPanel(Clone)/bugContent").GetComponent<UIInput>().value);
	}

	[Fact]
	public void TheFeedbackCenterOpensTheHelpPage() {
		OpenHelp();

		Device.Do("tap HelpPanel(Clone)/FeedbackCenter");

		string call = PhoneNative.Calls.Last(c => c.StartsWith("StartFeedbackPage("));
		string url = call.Substring("StartFeedbackPage(".Length).TrimEnd(')');
		Assert.StartsWith(Server.BaseUrl + "/mobile/help?", url);
		using (WebClient client = new WebClient()) {
			Assert.Contains("Help center", client.DownloadString(url));
		}
	}

	[Fact]
	public void TheRatePanelShowsTheCodeAndRatingOpensTheRatePage() {
		EnterLobby();

		// Find is checked first because Text would throw a NullReferenceException while the panel
		// is missing.
		Until(() => GameObject.Find("RatePanel(Clone)/rateCode") != null && Text("RatePanel(Clone)/rateCode") == "R-SK1001A7C3");
		Device.Do("tap RatePanel(Clone)/Rate");

		// Rating opens exactly one URL, the rate page.
		Assert.Equal(new[] { Server.BaseUrl + "/rate.html" }, Device.OpenedUrls);
	}

	[Fact]
	public void TheVipButtonOpensItsPanelWhichCloseAndTheBackKeyClose() {
		EnterLobby();
		Frames.Run(1f);

		Device.Do("tap vip");
		Frames.Run(1f);
		Assert.NotNull(GameObject.Find("VIPPanel(Clone)"));
		Device.Do("tap VIPPanel(Clone)/Close");
		Frames.Run(1f);
		Assert.Null(GameObject.Find("VIPPanel(Clone)"));

		Device.Do("tap vip");
		Frames.Run(1f);
		// The back key closes the VIP panel, after which the gift pack panel is found.
		Device.Do("back");
		Frames.Run(1f);
		Assert.Null(GameObject.Find("VIPPanel(Clone)"));
		Assert.NotNull(GameObject.Find("GiftPackPanel(Clone)"));
	}

	[Fact]
	public void TheLobbyAndTheUserInfoShowTheAvatar() {
		EnterLobby();

		Until(() => GameObject.Find("Hall/playerInfo/playweAvatar").GetComponent<UITexture>().mainTexture != null);
		Assert.Equal(1, GameObject.Find("Hall/playerInfo/playweAvatar").GetComponent<UITexture>().mainTexture.width);
		Device.Do("tap userInfo");
		Assert.NotNull(GameObject.Find("UserInfoPanel(Clone)/avatar").GetComponent<UITexture>().mainTexture);
		// The avatar is fetched from this path.
		Assert.Contains("/cdn/avatar/guest_1001.png", Server.Requests);
	}

	[Fact]
	public void AStoreWithoutTheProductListTakesItsSpinnerAway() {
		// PhoneNative.Answers is static, so the removed answer is put back in finally for later
		// tests.
		string products = PhoneNative.Answers[Constants.CMDID_UCA_GET_PRODUCT.ToString()];
		PhoneNative.Answers.Remove(Constants.CMDID_UCA_GET_PRODUCT.ToString());
		try {
			EnterLobby();

			Device.Do("tap store");
			Frames.Run(1f);

			Assert.NotNull(GameObject.Find("StorePanel(Clone)"));
			Assert.Null(GameObject.Find("StorePanel(Clone)/loadingDialog"));
		} finally {
			PhoneNative.Answers[Constants.CMDID_UCA_GET_PRODUCT.ToString()] = products;
		}
	}

	void OpenRanking() {
		EnterLobby();
		Device.Do("tap rankingList");
		// Waits until the golds list has rows.
		Until(() => GameObject.Find("RankingPanel(Clone)/goldsRanking").transform.childCount > 0);
	}

	[Fact]
	public void TheRankingTabsSwitchTheLists() {
		OpenRanking();
		Transform golds = GameObject.Find("RankingPanel(Clone)/goldsRanking").transform;
		Transform wins = GameObject.Find("RankingPanel(Clone)/winsRanking").transform;
		Assert.Equal(4, golds.childCount);
		Assert.Null(GameObject.Find("RankingPanel(Clone)/noDataHint"));
		Assert.Equal("River Wu", golds.GetChild(0).Find("nickname").GetComponent<UILabel>().text);
		Assert.Equal(Localization.Get("ranking_golds") + ": $150000", golds.GetChild(0).Find("record").GetComponent<UILabel>().text);
		// First place gets an icon sprite; lower places such as the fourth show a number label.
		Assert.Equal("rank_icon_1", golds.GetChild(0).Find("sortSprite").GetComponent<UISprite>().spriteName);
		Assert.Equal("4", golds.GetChild(3).Find("sortLabel").GetComponent<UILabel>().text);
		Until(() => golds.GetChild(0).Find("avatar/target").GetComponent<UITexture>().mainTexture != null);

		Device.Do("tap RankingPanel(Clone)/tabSelector/Wins");

		// Index 1 is the Wins tab.
		Assert.Equal(1, GameObject.Find("RankingPanel(Clone)/tabSelector").GetComponent<SelectorWidget>().selectedItem.index);
		Assert.Equal(2, wins.childCount);
		Assert.Equal(Localization.Get("ranking_wins") + ": 42", wins.GetChild(0).Find("record").GetComponent<UILabel>().text);
		Assert.Null(GameObject.Find("RankingPanel(Clone)/noDataHint"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AReopenedRankingShowsTheKeptListsWithoutTheHint() {
		OpenRanking();
		Device.Do("tap RankingPanel(Clone)/Close");
		Frames.Run(1f);

		Device.Do("tap rankingList");
		Frames.Run(1f);

		// The reopened panel shows its golds rows after one second, with no hint.
		Assert.Equal(4, GameObject.Find("RankingPanel(Clone)/goldsRanking").transform.childCount);
		Assert.Null(GameObject.Find("RankingPanel(Clone)/noDataHint"));
	}

	[Fact]
	public void AnEmptyRankingListShowsTheNoDataHint() {
		OpenRanking();

		Device.Do("tap RankingPanel(Clone)/tabSelector/Charms");

		// The charms list is empty, so the hint shows; switching back to golds hides it.
		Assert.Equal(0, GameObject.Find("RankingPanel(Clone)/charmRanking").transform.childCount);
		Assert.NotNull(GameObject.Find("RankingPanel(Clone)/noDataHint"));
		Device.Do("tap RankingPanel(Clone)/tabSelector/Golds");
		Assert.Null(GameObject.Find("RankingPanel(Clone)/noDataHint"));
	}
}

// The alpha testers' login form on the login screen.
public class AlphaLoginTests : Lobby {
	public AlphaLoginTests() {
		// Clears the saved alpha logins so the form starts empty.
		PlayerPrefs.SetString("alpha_test_login_session", "");
		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);
	}

	[Fact]
	public void EmptyFieldsAreNamedAndTheFormStays() {
		Device.Do("tap AlphaLogin/loginBtn");
		// With both fields empty, the hint names the username.
		Assert.Equal("用户名不能为空", Text("AlphaLogin/LoginHint"));

		Device.Do("type AlphaLogin/username tester1");
		Device.Do("tap AlphaLogin/loginBtn");

		// Once a username is typed, the hint moves on to the password and the form stays open.
		Assert.Equal("您还尚未输入密码", Text("AlphaLogin/LoginHint"));
		Assert.NotNull(GameObject.Find("UI Root/AlphaLogin"));
	}

	[Fact]
	public void TheFormSavesTheLoginClosesToTheLoginScreenAndRecallsItLater() {
		Device.Do("type AlphaLogin/username tester1");
		Device.Do("type AlphaLogin/password secret");

		Device.Do("tap AlphaLogin/loginBtn");

		// A filled form closes and the name is saved in PlayerPrefs.
		Assert.Null(GameObject.Find("UI Root/AlphaLogin"));
		// The name is kept, the password is not.
		Assert.Equal("", (string)JObject.Parse(PlayerPrefs.GetString("alpha_test_login_session"))["tester1"]);
		Device.Do("tap GuestLogin");
		// A guest login carries on to the hall.
		Until(() => GameApplication.sHallManager != null && GameApplication.sHallManager.UIIsReady, 30f);

		Application.LoadLevel("LoginScene");
		Frames.Run(0.1f);
		// Tapping the username field brings back the saved name; the password stays empty.
		Device.Do("tap AlphaLogin/username");
		Assert.Equal("tester1", GameObject.Find("AlphaLogin/username").GetComponent<UIInput>().value);
		Assert.Equal("", GameObject.Find("AlphaLogin/password").GetComponent<UIInput>().value);
	}
}
