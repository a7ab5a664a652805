using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The friends panel as a person uses it: the list loaded at the lobby's start, a friend's details, search, add
// and delete, against the friends stand-in (the player's friends are the uids in Server.Player["friends"]).
public class FriendTests : Lobby {
	const string Panel = "FriendPanel(Clone)/";

	void OpenFriends(float after = 0f) {
		EnterLobby();
		Frames.Run(after);
		Device.Do("tap friendPanel");
		Until(() => GameObject.Find(Panel + "friendDetail/name") != null);
	}

	// The names on the friend rows, top to bottom.
	static string[] Friends() {
		return Object.FindObjectOfType<FriendFrame>().friendsContainer.GetComponentsInChildren<FriendItem>().Select(f => f.friendName.text).ToArray();
	}

	static FriendSearchItem[] Found() {
		return Object.FindObjectOfType<FriendFrame>().searchContainer.GetComponentsInChildren<FriendSearchItem>();
	}

	void Search(string key) {
		Device.Do("type " + Panel + "searchKey " + key);
		Device.Do("tap " + Panel + "Search");
		Frames.Run(0.5f);
	}

	string[] FriendUids() {
		return Server.Player["friends"].Select(f => (string)f).ToArray();
	}

	[Fact]
	public void TheListLoadedAtTheLobbysStartShowsTheFirstFriendSelectedAndATappedOnesDetails() {
		// The lobby loads the list 2 s after it opens; the panel then shows it without asking again.
		OpenFriends(2.5f);

		Assert.Single(Server.Requests.ToArray(), r => r.Contains("ac=list"));
		Assert.Equal(new[] { "Lucky Lin", "Ace Chen" }, Friends());
		Assert.Contains("Lucky Lin", Text(Panel + "friendDetail/name"));
		Assert.Contains("1002", Text(Panel + "friendDetail/id"));
		Assert.Contains("88000", Text(Panel + "friendDetail/golds"));
		Assert.Equal("LV.6", Text(Panel + "friendDetail/level"));
		Assert.Contains("55", Text(Panel + "friendDetail/winRate"));
		Assert.Contains("12", Text(Panel + "friendDetail/charm"));
		Assert.Equal("Play for fun", Text(Panel + "friendDetail/userSignature"));

		// The last row made is Ace Chen's.
		Device.Do("tap " + Panel + "friendsContainer/FriendItem(Clone)");

		Assert.Contains("Ace Chen", Text(Panel + "friendDetail/name"));
		Assert.Contains("1003", Text(Panel + "friendDetail/id"));
		Assert.Contains("0.0%", Text(Panel + "friendDetail/winRate"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TheListStillShowsWhenItArrivesAfterTheLobbysOwnLoadStarted() {
		EnterLobby();
		// The server holds its replies (they wait for this lock) until the lobby's preload at 2 s has run.
		lock (Server.Player) {
			Device.Do("tap friendPanel");
			Frames.Run(2.5f);
		}
		Until(() => GameObject.Find(Panel + "friendDetail/name") != null);

		Assert.Equal(new[] { "Lucky Lin", "Ace Chen" }, Friends());
		Assert.Single(Server.Requests.ToArray(), r => r.Contains("ac=list"));
	}

	[Fact]
	public void AFoundPlayerAddedIsInTheListAndKeptByTheServer() {
		OpenFriends();

		Search("guest");
		Assert.Equal(new[] { "Lucky Lin", "Ace Chen", "River Wu" }, Found().Select(s => s.nickName.text).ToArray());
		// Friends already cannot be added again.
		Assert.Equal(new[] { false, false, true }, Found().Select(s => s.addButton.GetComponent<BoxCollider>().enabled).ToArray());

		// The last row made is River Wu's.
		Device.Do("tap " + Panel + "searchContainer/FriendSearchItem(Clone)/addButton");
		Until(() => Friends().Length == 3);

		Assert.Equal("River Wu", Friends()[2]);
		Assert.False(Found()[2].addButton.GetComponent<BoxCollider>().enabled);
		Assert.Equal(new[] { "1002", "1003", "1004" }, FriendUids());
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void DeletingSelectsTheNextFriendAndTheLastShowsTheNoFriendHint() {
		OpenFriends();

		Device.Do("tap " + Panel + "optButtons/Delete");
		Until(() => Friends().Length == 1);
		Assert.Equal(new[] { "Ace Chen" }, Friends());
		Assert.Contains("Ace Chen", Text(Panel + "friendDetail/name"));
		Assert.Equal(new[] { "1003" }, FriendUids());

		Device.Do("tap " + Panel + "optButtons/Delete");
		Until(() => Friends().Length == 0);
		Assert.NotNull(GameObject.Find(Panel + "noFriendHint"));
		Assert.Null(GameObject.Find(Panel + "friendDetail"));
		Assert.Empty(FriendUids());
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TheFriendDeletedIsTheOneAskedForThoughAnotherIsTappedBeforeTheReply() {
		OpenFriends();

		// The server holds its reply (it waits for this lock) until the other friend is tapped.
		lock (Server.Player) {
			Device.Do("tap " + Panel + "optButtons/Delete");
			// The last row made is Ace Chen's.
			Device.Do("tap " + Panel + "friendsContainer/FriendItem(Clone)");
		}
		Until(() => Friends().Length == 1);

		Assert.Equal(new[] { "Ace Chen" }, Friends());
		Assert.Equal(new[] { "1003" }, FriendUids());
	}

	[Fact]
	public void TheLastFriendDeletedWhileThePanelOpensLeavesTheNoFriendHint() {
		Server.Player["friends"] = new JArray("1002");
		EnterLobby();
		// The lobby's own load (at 2 s) is in, so the panel builds the row at once.
		Frames.Run(2.5f);

		// Still opening: the row and Delete are tapped, and the reply is in, before the panel is fully shown.
		Device.Do("tap friendPanel");
		GameObject.Find(Panel + "friendsContainer/FriendItem(Clone)").SendMessage("OnClick");
		GameObject.Find(Panel + "optButtons/Delete").SendMessage("OnClick");
		System.Threading.Thread.Sleep(500);
		Frames.Run(1f);

		Assert.Empty(Friends());
		Assert.NotNull(GameObject.Find(Panel + "noFriendHint"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void AListReplyWithoutItsListIsAskedForAgainWhenThePanelOpensAgain() {
		Server.Handle("/main/friend.php?ac=list", q => new { state = 1 });
		EnterLobby();
		Device.Do("tap friendPanel");
		Frames.Run(3f);
		Device.Do("tap " + Panel + "Close");
		Frames.Run(1f);
		global::Server.Friends.Serve(Server);

		Device.Do("tap friendPanel");

		Until(() => GameObject.Find(Panel + "friendDetail/name") != null);
		Assert.Equal(new[] { "Lucky Lin", "Ace Chen" }, Friends());
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void TheSearchTabClearsTheResultsAndTheListTabKeepsTheFriends() {
		OpenFriends();
		Search("River");
		Assert.Single(Found());

		Device.Do("tap " + Panel + "SearchTab");
		Assert.Empty(Found());

		Device.Do("tap " + Panel + "FriendListTab");
		Assert.Equal(new[] { "Lucky Lin", "Ace Chen" }, Friends());
	}

	[Fact]
	public void AnEmptySearchKeyOnlyShowsAHint() {
		OpenFriends();

		Device.Do("tap " + Panel + "Search");

		Assert.Equal(Localization.Get("seatch_error_without_key"), Text("AlertDialog(Clone)/Content"));
		Assert.DoesNotContain(Server.Requests.ToArray(), r => r.Contains("ac=search"));
	}

	[Fact]
	public void ASearchWithoutResultShowsNoPlayerFound() {
		OpenFriends();

		Search("nobody");

		Assert.Equal(Localization.Get("friend_no_find"), Text("AlertDialog(Clone)/Content"));
		Assert.Empty(Found());
	}
}
