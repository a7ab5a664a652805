using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The agents' frame as a person uses it (the lobby's AgentPanel, shown when Show_Agent is 1): the list and an
// agent's details, chips sent to an agent and a mail to an agent, against the agents in data/agents.json.
public class AgentTests : Lobby {
	/// <summary>
	/// Path prefix of the objects inside the agents frame; tests join it with a child's path for
	/// GameObject.Find.
	/// </summary>
	const string Frame = "Agent(Clone)/";

	/// <summary>
	/// Waiting for a row and for a name label that is no longer empty makes each test begin only
	/// after the list has loaded and the first agent's details are filled.
	/// </summary>
	void OpenAgents() {
		EnterLobby();
		Device.Do("tap AgentPanel");
		Until(() => Shown(Frame + "Grid/AgentItem(Clone)") && Text(Frame + "name") != "");
	}

	public override void Dispose() {
		// The frame's agent mode is static: leave it as a closed frame would.
		AgentInfoFrame.isAgent = false;
		base.Dispose();
	}

	/// <summary>
	/// Presence by path is the only test of visibility here: a path GameObject.Find resolves counts
	/// as shown.
	/// </summary>
	static bool Shown(string path) {
		return GameObject.Find(path) != null;
	}

	/// <summary>
	/// The wait for the send button is needed because the chip panel is made by the tap. An empty
	/// amount types nothing, which leaves the input blank.
	/// </summary>
	void SendChips(string amount) {
		Device.Do("tap " + Frame + "sendChipButt");
		Until(() => Shown("AgentChipsPanel(Clone)/sendButt"));
		Device.Do("type AgentChipsPanel(Clone)/inputAgentChip " + amount);
		Device.Do("tap AgentChipsPanel(Clone)/sendButt");
	}

	/// <summary>
	/// The send button's BoxCollider being enabled is what these tests take as the button being
	/// tappable; a disabled collider means it is blocked.
	/// </summary>
	static bool SendTappable() {
		return GameObject.Find("AgentChipsPanel(Clone)/sendButt").GetComponent<BoxCollider>().enabled;
	}

	[Fact]
	public void TheListShowsTheFirstAgentsDetailsAndATappedOnes() {
		OpenAgents();

		Assert.Equal(new[] { "Golden Wang", "Jade Liu" }, Object.FindObjectOfType<AgentInfoFrame>().Grid.GetComponentsInChildren<AgentItem>().Select(a => a.nickname.text).ToArray());
		Assert.Equal("Golden Wang", Text(Frame + "name"));
		Assert.Equal("2001", Text(Frame + "id"));
		Assert.Equal("Taipei", Text(Frame + "area"));
		// The agent's chips are shown with thousands separators after "$ ", so 1200000 reads "$
		// 1,200,000".
		Assert.Equal("$ 1,200,000", Text(Frame + "chip"));
		Assert.EndsWith("Fast and fair", Text(Frame + "sign"));

		// The last row made is Jade Liu's.
		Device.Do("tap " + Frame + "Grid/AgentItem(Clone)");

		Assert.Equal("Jade Liu", Text(Frame + "name"));
		Assert.Equal("2002", Text(Frame + "id"));
		Assert.Equal("$ 860,000", Text(Frame + "chip"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void ChipsSentToAnAgentLeaveThePlayerAndJoinTheAgent() {
		OpenAgents();

		// Worked numbers: the player starts with 52000 golds, so sending 2000 leaves 50000, and
		// the agent's 1,200,000 becomes 1,202,000.
		SendChips("2000");

		Until(() => Shown("ChangeNameError(Clone)/label"));
		Assert.Equal(Localization.Get("mail_send_suc"), Text("ChangeNameError(Clone)/label"));
		Assert.Equal(50000L, (long)Server.Player["golds"]);
		Assert.Equal("$ 1,202,000", Text(Frame + "chip"));
		// The player's own label has no space after the dollar sign, unlike the agent's chip
		// label.
		Until(() => Text("playerInfo/playerGolds") == "$50,000");
		JToken sent = Server.Player["outbox"].Single();
		Assert.Equal("2001", (string)sent["toid"]);
		Assert.Equal(2000L, (long)sent["golds"]);
		// The chip panel must be gone once Frames.Run(1f) returns.
		Frames.Run(1f);
		Assert.False(Shown("AgentChipsPanel(Clone)"));
		Assert.Empty(Frames.Exceptions);
	}

	[Fact]
	public void WithoutAnAmountNothingIsSent() {
		OpenAgents();

		SendChips("");

		Until(() => Shown("Toast(Clone)/content"));
		Assert.Equal(Localization.Get("agentPutChip"), Text("Toast(Clone)/content"));
		// While the toast is up the send button is blocked; after Frames.Run(3.5f) it must be
		// tappable again.
		Assert.False(SendTappable());
		Frames.Run(3.5f);
		Assert.True(SendTappable());
		// No request carrying ac=sendout may reach the server for an empty amount.
		Assert.DoesNotContain(Server.Requests, r => r.Contains("ac=sendout"));
	}

	[Fact]
	public void MoreChipsThanThePlayerHasAreRefused() {
		OpenAgents();

		// 60000 is more than the player's 52000 golds, so the send is refused, and neither side's
		// chips nor the outbox change.
		SendChips("60000");

		Until(() => Shown("ChangeNameError(Clone)/label"));
		Assert.Equal("You do not have that many chips.", Text("ChangeNameError(Clone)/label"));
		Assert.False(SendTappable());
		Assert.Equal(52000L, (long)Server.Player["golds"]);
		Assert.Equal("$ 1,200,000", Text(Frame + "chip"));
		Assert.Empty(Server.Player["outbox"]);
		// The button stays blocked until the error dialog's SureBtn is tapped.
		Device.Do("tap ChangeNameError(Clone)/SureBtn");
		Assert.True(SendTappable());
	}

	[Fact]
	public void ChipsThatFindNoServerCanBeSentAgain() {
		OpenAgents();
		// With the server stopped, the send can only fail, and the test passes once the button is
		// tappable again with the agent's chips unchanged.
		Server.Stop();

		SendChips("2000");

		Until(() => SendTappable());
		Assert.Equal("$ 1,200,000", Text(Frame + "chip"));
	}

	[Fact]
	public void AMailToAnAgentGoesToTheAgentShown() {
		OpenAgents();
		// Tapping the row selects Jade Liu. The mail page then shows her nickname instead of the
		// ID field, and the mail goes to her id, 2002.
		Device.Do("tap " + Frame + "Grid/AgentItem(Clone)");

		Device.Do("tap " + Frame + "sendEmailButt");

		Until(() => Shown("MailFrame/mailPanel/sendPage/FindPlayer/FindNickName"));
		Assert.Equal("Jade Liu", Text("MailFrame/mailPanel/sendPage/FindPlayer/FindNickName"));
		Assert.False(Shown("MailFrame/mailPanel/sendPage/FindPlayerID"));
		Device.Do("type sendPage/title Chips please");
		Device.Do("type sendPage/content I sent 2000.");
		Device.Do("tap sendPage/sendBtn");
		Until(() => Shown("AlertDialog(Clone)/Content"));
		Assert.Equal(Localization.Get("mail_send_suc"), Text("AlertDialog(Clone)/Content"));
		JToken sent = Server.Player["outbox"].Single();
		Assert.Equal("2002", (string)sent["toid"]);
		Assert.Equal("Chips please", (string)sent["title"]);
		Assert.Empty(Frames.Exceptions);
	}
}
