using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The mailbox as a person uses it (the lobby's emailPanel opens the MailFrame of the hall): the poll and its
// badge, reading, collecting attached chips, deleting, replying and sending, against the mail stand-in (the
// player's mails are kept in Server.Player["mails"], mails to others in Server.Player["outbox"]).
public class MailTests : Lobby {
	/// <summary>
	/// Path prefix under which the viewer, the send page, the edit button and the hints hang.
	/// </summary>
	const string Panel = "MailFrame/mailPanel/";

	void OpenMail() {
		EnterLobby();
		Device.Do("tap emailPanel");
		Until(() => Rows().Length == 4);
	}

	/// <summary>
	/// Rows come in child order under the container, which Titles keeps, so the asserts on titles
	/// also check the list's order.
	/// </summary>
	static MailItem[] Rows() {
		return Object.FindObjectOfType<MailController>().mailContainer.GetComponentsInChildren<MailItem>();
	}

	static string[] Titles() {
		return Rows().Select(r => r.mailTitle.text).ToArray();
	}

	// The rows all bear one name, so a row (or its delete button) is tapped as NGUI delivers a tap to it.
	static void Tap(GameObject g) {
		// SendMessage calls OnClick on the object's components; the frames that follow let the tap
		// take effect.
		g.SendMessage("OnClick");
		Frames.Run(0.1f);
	}

	static MailItem Row(string title) {
		// Single throws if the title is missing or repeated, which doubles as an assert.
		return Rows().Single(r => r.mailTitle.text == title);
	}

	void Read(string title) {
		Tap(Row(title).gameObject);
		// Also checks the title, since the viewer may still show an earlier mail.
		Until(() => Shown(Panel + "mailViewer") && Text(Panel + "mailViewer/mailTitle") == title);
	}

	JToken Mail(string pid) {
		// null when no mail has that pid; tests use this to see a deletion reach the server.
		return Server.Player["mails"].FirstOrDefault(m => (string)m["pid"] == pid);
	}

	static bool Shown(string path) {
		// GameObject.Find returns only active objects, so a hidden object counts as not shown.
		return GameObject.Find(path) != null;
	}

	static string Dialog() {
		// Waits for the alert to appear before its text is read.
		Until(() => Shown("AlertDialog(Clone)/Content"));
		return Text("AlertDialog(Clone)/Content");
	}

	[Fact]
	public void ThePollLightsTheBadgeAndTheListShowsUnreadMailFirstThenNewestFirst() {
		EnterLobby();
		// No badge right after entering the lobby.
		Assert.False(Shown("MailFrame/newMailHint"));

		// Frames enough for a poll to come.
		Frames.Run(31f);

		Until(() => Shown("MailFrame/newMailHint"));
		Device.Do("tap emailPanel");
		Until(() => Rows().Length == 4);
		Assert.Equal(new[] { "Rematch?", "Thanks", "Welcome to the tables", "Chips for you" }, Titles());
		// The two unread mails (toggle true) are listed first, then the read ones.
		Assert.Equal(new[] { true, true, false, false }, Rows().Select(r => r.stateToggle.value).ToArray());
		// Only the last mail has chips attached.
		Assert.Equal(new[] { false, false, false, true }, Rows().Select(r => r.attachmentIcon.gameObject.activeSelf).ToArray());
		Assert.Equal("Ace Chen", Rows()[0].senderName.text);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AReadMailShowsItsTextAndIsReadInTheNextPoll() {
		OpenMail();

		Read("Rematch?");

		Assert.Equal("Ace Chen", Text(Panel + "mailViewer/senderName"));
		Assert.Equal("Same table at nine?", Text(Panel + "mailViewer/mailContent"));
		Assert.False(Shown(Panel + "mailViewer/acceptBtn"));
		Assert.True(Shown(Panel + "mailViewer/replyBtn"));
		// Reading marks mail 103 as state 1 on the server.
		Assert.Equal(1, (int)Mail("103")["state"]);
		Device.Do("tap mailViewer/Back");
		Frames.Run(31f);
		// Once read, Rematch? drops below the still unread Thanks at the next poll.
		Until(() => Titles()[0] == "Thanks");
		Assert.Equal(new[] { "Thanks", "Rematch?", "Welcome to the tables", "Chips for you" }, Titles());
		Assert.False(Row("Rematch?").stateToggle.value);
		// The badge stays lit because Thanks is still unread.
		Assert.True(Shown("MailFrame/newMailHint"));

		// The system mail cannot be answered.
		Read("Welcome to the tables");
		Assert.False(Shown(Panel + "mailViewer/replyBtn"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AcceptingAMailsChipsAddsThemAndTheMailCanThenBeDeleted() {
		OpenMail();
		Read("Chips for you");
		// The attachment line is the localized format filled with 5000.
		Assert.Equal(string.Format(Localization.Get("email_attachment_golds"), "5000"), Text(Panel + "mailViewer/mailGolds"));

		Device.Do("tap mailViewer/acceptBtn");

		Assert.Equal(Localization.Get("email_accept_gold"), Dialog());
		// 52000 + 5000 = 57000.
		Assert.Equal(57000L, (long)Server.Player["golds"]);
		// The mail's chips are zeroed so they cannot be taken twice.
		Assert.Equal(0L, (long)Mail("102")["golds"]);
		Device.Do("tap PositiveButton");
		Assert.False(Shown(Panel + "mailViewer/acceptBtn"));
		Assert.False(Shown(Panel + "mailViewer/mailGolds"));
		// The lobby shows the new total with a dollar sign and thousands separator.
		Until(() => Text("playerInfo/playerGolds") == "$57,000");

		Device.Do("tap mailViewer/Back");
		Assert.False(Row("Chips for you").attachmentIcon.gameObject.activeSelf);
		// Edit mode shows each row's delete button; Tap is used because the rows share one name.
		Device.Do("tap " + Panel + "Edit");
		Tap(Row("Chips for you").deleteObj);
		Frames.Run(1f);
		// No alert, since the chips were already taken.
		Assert.False(Shown("AlertDialog(Clone)"));
		Assert.DoesNotContain("Chips for you", Titles());
		Assert.Null(Mail("102"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ChipsAlreadyTakenOrAMailGoneCannotBeAccepted() {
		OpenMail();
		Read("Chips for you");
		// Taken on another phone, then the mail deleted there.
		Mail("102")["golds"] = 0;

		Device.Do("tap mailViewer/acceptBtn");

		// First refusal: the chips are already gone.
		Assert.Equal(Localization.Get("email_accept_failed1"), Dialog());
		Device.Do("tap PositiveButton");
		Mail("102").Remove();
		Device.Do("tap mailViewer/acceptBtn");
		// Second refusal: the mail itself no longer exists.
		Assert.Equal(Localization.Get("email_accept_failed2"), Dialog());
		Assert.True(Shown(Panel + "mailViewer/acceptBtn"));
		// The balance is still the starting 52000.
		Assert.Equal(52000L, (long)Server.Player["golds"]);
	}

	[Fact]
	public void DeletingFromTheViewerRemovesTheMailAndCollectsItsChipsFirst() {
		OpenMail();
		Read("Thanks");

		// A mail without chips is removed at once.
		Device.Do("tap mailViewer/Delete");

		Frames.Run(1f);
		Assert.False(Shown(Panel + "mailViewer"));
		Assert.Equal(new[] { "Rematch?", "Welcome to the tables", "Chips for you" }, Titles());
		// The delete reaches the server a little later, so this waits.
		Until(() => Mail("104") == null);

		Read("Chips for you");
		// Deleting a mail that has chips first collects them and shows the alert; the row goes
		// after the alert is closed.
		Device.Do("tap mailViewer/Delete");
		Assert.Equal(Localization.Get("email_accept_gold"), Dialog());
		Assert.Equal(57000L, (long)Server.Player["golds"]);
		Device.Do("tap PositiveButton");
		Frames.Run(1f);
		Assert.Equal(new[] { "Rematch?", "Welcome to the tables" }, Titles());
		Until(() => Mail("102") == null);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void MailsGoneFromTheServerLeaveTheListInTheNextPoll() {
		OpenMail();
		// Deleted on another phone.
		lock (Server.Player) {
			Mail("103").Remove();
			Mail("104").Remove();
		}

		Frames.Run(31f);

		// After the poll only the two mails left on the server remain.
		Until(() => Rows().Length == 2);
		Assert.Equal(new[] { "Welcome to the tables", "Chips for you" }, Titles());
		lock (Server.Player) {
			((JArray)Server.Player["mails"]).Clear();
		}
		// An empty server list at the next poll leaves no rows and brings up noMailHint.
		Frames.Run(31f);
		Until(() => Rows().Length == 0);
		Assert.True(Shown(Panel + "noMailHint"));
	}

	[Fact]
	public void AMailThatCannotBeReadLeavesTheListAsItWas() {
		OpenMail();
		// Kept so the real address can be restored below.
		string server = GameConfigs.sgHttpServerUrl;
		// The server cannot be reached.
		GameConfigs.sgHttpServerUrl = "http://127.0.0.1:" + FreePort();

		Tap(Row("Rematch?").gameObject);

		// The loading spinner goes away, the list stays (Edit still shown) and no viewer opens.
		Until(() => !Shown(Panel + "loadingProgress"));
		Assert.True(Shown(Panel + "Edit"));
		Assert.False(Shown(Panel + "mailViewer"));
		// Reached again, but the mail was deleted on another phone.
		GameConfigs.sgHttpServerUrl = server;
		lock (Server.Player) {
			Mail("103").Remove();
		}
		// Second try: the server is reached but mail 103 is gone.
		Tap(Row("Rematch?").gameObject);
		Until(() => !Shown(Panel + "loadingProgress"));
		Assert.True(Shown(Panel + "Edit"));
		Assert.False(Shown(Panel + "mailViewer"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void InEditModeARowsDeleteButtonRemovesTheMail() {
		OpenMail();

		Device.Do("tap " + Panel + "Edit");
		// Every row shows its delete button in edit mode.
		Assert.All(Rows(), r => Assert.True(r.deleteObj.activeSelf));
		Tap(Row("Thanks").deleteObj);

		Frames.Run(1f);
		Assert.Equal(new[] { "Rematch?", "Welcome to the tables", "Chips for you" }, Titles());
		Until(() => Mail("104") == null);
		// pids is a URL-escaped JSON array: %22 is a double quote, so pid 104 is sent as ["104"].
		Assert.Contains("/main/mail.php?sk=sk1001a7c3&ac=delete&pids=[%22104%22]", Server.Requests);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AMailWithChipsIsNotDeletedFromTheList() {
		OpenMail();
		Device.Do("tap " + Panel + "Edit");

		// The last row made is the one with chips.
		Device.Do("tap MailItem(Clone)/deleteObj");

		// A mail that still holds chips raises this alert instead of being deleted.
		Assert.Equal(Localization.Get("email_IsDel"), Dialog());
		Frames.Run(1f);
		// All four rows stay and mail 102 is still on the server.
		Assert.Equal(4, Rows().Length);
		Assert.NotNull(Mail("102"));
	}

	[Fact]
	public void AReplyGoesToTheSenderOfTheMailShown() {
		OpenMail();
		Read("Rematch?");
		// The poll comes while the mail is read, and puts it below the unread one.
		Frames.Run(31f);

		Device.Do("tap mailViewer/replyBtn");

		// The receiver is filled in from the shown mail.
		Until(() => Text(Panel + "sendPage/receiverInfo/toName") == "Ace Chen");
		Device.Do("type sendPage/title Re: Rematch?");
		Device.Do("type sendPage/content Nine it is.");
		Device.Do("tap sendPage/sendBtn");
		Assert.Equal(Localization.Get("mail_send_suc"), Dialog());
		JToken sent = Server.Player["outbox"].Single();
		// The reply goes to uid 1003; the mail text is stored under ps.
		Assert.Equal("1003", (string)sent["toid"]);
		Assert.Equal("Re: Rematch?", (string)sent["title"]);
		Assert.Equal("Nine it is.", (string)sent["ps"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AMailIsSentToTheFriendChosenAndTheFormIsCleared() {
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		// Before any choice the receiver is the default friend.
		Until(() => Text(Panel + "sendPage/receiverInfo/toName") == "Lucky Lin");

		// Opens the chooser of receivers.
		Device.Do("tap sendPage/receiverInfo");
		// The last row made is Ace Chen's.
		Device.Do("tap MailSenderItem(Clone)");
		Assert.Equal("Ace Chen", Text(Panel + "sendPage/receiverInfo/toName"));
		// Choosing a receiver closes the chooser.
		Assert.False(Shown(Panel + "sendPage/receiverChooser"));
		Device.Do("type sendPage/title Tonight");
		Device.Do("type sendPage/content Table three?");
		Device.Do("tap sendPage/sendBtn");

		Assert.Equal(Localization.Get("mail_send_suc"), Dialog());
		Device.Do("tap PositiveButton");
		// Title and content are cleared only after a successful send.
		Assert.Equal("", GameObject.Find(Panel + "sendPage/title").GetComponent<UIInput>().value);
		Assert.Equal("", GameObject.Find(Panel + "sendPage/content").GetComponent<UIInput>().value);
		JToken sent = Server.Player["outbox"].Single();
		Assert.Equal("1003", (string)sent["toid"]);
		Assert.Equal("Tonight", (string)sent["title"]);
		// fromid is the player's own uid, 1001.
		Assert.Equal("1001", (string)sent["fromid"]);
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AMailTheServerRefusesKeepsItsText() {
		// isAgent 1 brings up the player search and the chips field, as
		// AMerchantFindsAPlayerByIdAndSendsHimChips shows.
		Server.Player["isAgent"] = 1;
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		Device.Do("type FindPlayerID/putId 1004");
		Device.Do("tap FindPlayerID/Find");
		Until(() => Shown(Panel + "sendPage/FindPlayer/FindNickName"));
		Device.Do("type sendPage/title For you");
		Device.Do("type sendPage/content Have fun");
		// 90000 is more than the 52000 the player holds.
		Device.Do("type AgentChips/InputGolds 90000");

		Device.Do("tap sendPage/sendBtn");

		// The server's refusal text is shown as it came.
		Assert.Equal("You do not have that many chips.", Dialog());
		Device.Do("tap PositiveButton");
		// The refused mail keeps its text and nothing reaches the outbox.
		Assert.Equal("For you", GameObject.Find(Panel + "sendPage/title").GetComponent<UIInput>().value);
		Assert.Equal("Have fun", GameObject.Find(Panel + "sendPage/content").GetComponent<UIInput>().value);
		Assert.Empty(Server.Player["outbox"]);
	}

	[Fact]
	public void AFailedPlayerSearchTakesItsSpinnerAway() {
		Server.Player["isAgent"] = 1;
		// The player search gets plain text instead of the reply it expects.
		Server.Handle("/main/mail.php?ac=getuid", q => "Busy, try later.");
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		Device.Do("type FindPlayerID/putId 1004");

		Device.Do("tap FindPlayerID/Find");

		// The request is checked first so the spinner test cannot pass before the search starts;
		// Requests is copied with ToArray before it is searched.
		Until(() => Server.Requests.ToArray().Any(r => r.Contains("ac=getuid")) && !Shown(Panel + "sendPage/loading"));
	}

	[Fact]
	public void AMailWithoutATitleIsNotSent() {
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		Device.Do("type sendPage/content Hello");

		Device.Do("tap sendPage/sendBtn");

		// A mail without a title raises a toast and no sendout request is made.
		Until(() => Shown("Toast(Clone)/content"));
		Assert.Equal(Localization.Get("mail_send_failed_without_title"), Text("Toast(Clone)/content"));
		Frames.Run(1f);
		Assert.DoesNotContain(Server.Requests, r => r.Contains("ac=sendout"));
	}

	[Fact]
	public void AMailWithoutTextIsSentOnceConfirmed() {
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		Device.Do("type sendPage/title Hi");

		Device.Do("tap sendPage/sendBtn");

		// Empty content asks for confirmation first; nothing is sent before it.
		Assert.Equal(Localization.Get("mail_send_hint_without_content"), Dialog());
		Assert.Empty(Server.Player["outbox"]);
		Device.Do("tap PositiveButton");
		Assert.Equal(Localization.Get("mail_send_suc"), Dialog());
		// With no receiver chosen, the mail goes to the default friend, 1002.
		Assert.Equal("1002", (string)Server.Player["outbox"].Single()["toid"]);
	}

	[Fact]
	public void AMerchantFindsAPlayerByIdAndSendsHimChips() {
		// A merchant's account (gameinfo's isAgent).
		Server.Player["isAgent"] = 1;
		OpenMail();
		Device.Do("tap " + Panel + "Tabs/Tab_Send");
		// Only a merchant's send page has the search by id.
		Assert.True(Shown(Panel + "sendPage/FindPlayerID"));

		// An unknown id raises the not-found toast.
		Device.Do("type FindPlayerID/putId 9999");
		Device.Do("tap FindPlayerID/Find");
		Until(() => Shown("Toast(Clone)/content"));
		Assert.Equal(Localization.Get("friend_no_find"), Text("Toast(Clone)/content"));
		Device.Do("type FindPlayerID/putId 1004");
		Device.Do("tap FindPlayerID/Find");

		Until(() => Shown(Panel + "sendPage/FindPlayer/FindNickName"));
		Assert.Equal("River Wu", Text(Panel + "sendPage/FindPlayer/FindNickName"));
		Device.Do("type sendPage/title For you");
		Device.Do("type sendPage/content Have fun");
		Device.Do("type AgentChips/InputGolds 3000");
		Device.Do("tap sendPage/sendBtn");
		Assert.Equal(Localization.Get("mail_send_suc"), Dialog());
		// 52000 - 3000 = 49000.
		Assert.Equal(49000L, (long)Server.Player["golds"]);
		Assert.Equal(3000L, (long)Server.Player["outbox"].Single()["golds"]);
		Assert.Equal("1004", (string)Server.Player["outbox"].Single()["toid"]);
		Until(() => Text("playerInfo/playerGolds") == "$49,000");
		Assert.Empty(Frames.Exceptions);
	}
}
