// Stands in for the web server's mailbox (main/mail.php and request.php?ac=mailList) and its agent list
// (main/saler.php). The player's mails start from data/mails.json and are kept in Player["mails"]; mails
// the player sends to others go to Player["outbox"], a mail to the player's own uid arrives in the
// mailbox. Reading, collecting attached chips and deleting change the kept mails, so the next poll
// shows them. Chips sent with a mail (to an agent: sendtype 1; a merchant's to a player: sendtype 2)
// leave Player["golds"], and an agent's total (data/agents.json, kept in memory) grows by them. Players
// looked up by id are data/users.json.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Mails
	{
		public static void Serve(WebServer web)
		{
			JObject player = web.Player;
			player["mails"] = web.Data("mails.json");
			player["outbox"] = new JArray();
			JArray agents = (JArray)web.Data("agents.json");
			JArray users = (JArray)web.Data("users.json");
			int lastPid = 900;
			Func<string, JToken> mail = pid => player["mails"].FirstOrDefault(m => (string)m["pid"] == pid);

			web.Handle("/main/request.php?ac=mailList", q => new { maillist = player["mails"] });
			web.Handle("/main/mail.php?ac=read", q => {
				JToken read = mail(q["pid"]);
				if (read == null) {
					return new { status = 1 };
				}
				read["state"] = 1;
				read["readtime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				return new { read = read };
			});
			// Status 1: the chips are already taken; 2: no such mail.
			web.Handle("/main/mail.php?ac=getgolds", q => {
				JToken m = mail(q["pid"]);
				if (m == null || (long)m["golds"] <= 0) {
					return new { status = m == null ? 2 : 1 };
				}
				long golds = web.Add("golds", (long)m["golds"]);
				m["golds"] = 0;
				return new { status = 0, usergolds = golds };
			});
			web.Handle("/main/mail.php?ac=delete", q => {
				JArray pids = JArray.Parse(q["pids"]);
				foreach (JToken gone in player["mails"].Where(m => pids.Any(pid => (string)pid == (string)m["pid"])).ToList()) {
					gone.Remove();
				}
				return new { status = 0 };
			});
			web.Handle("/main/mail.php?ac=sendout", q => {
				long golds = 0;
				if (!string.IsNullOrEmpty(q["golds"]) && (!long.TryParse(q["golds"], out golds) || golds < 0 || golds > (long)player["golds"])) {
					return new { status = 1, error = "You do not have that many chips." };
				}
				web.Add("golds", -golds);
				JToken agent = agents.FirstOrDefault(a => (string)a["uid"] == q["toid"]);
				if (agent != null) {
					agent["total_golds"] = (long.Parse((string)agent["total_golds"]) + golds).ToString();
				}
				JObject sent = new JObject {
					{ "pid", (++lastPid).ToString() }, { "title", q["title"] }, { "ps", q["ps"] }, { "toid", q["toid"] },
					{ "fromid", player["uid"] }, { "username", player["username"] }, { "nickname", player["nickname"] },
					{ "sendtime", DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, { "readtime", 0 }, { "golds", golds }, { "state", 0 },
				};
				((JArray)player[q["toid"] == (string)player["uid"] ? "mails" : "outbox"]).Add(sent);
				return new { status = 0 };
			});
			web.Handle("/main/mail.php?ac=getuid", q => {
				JToken user = users.FirstOrDefault(u => (string)u["uid"] == q["suid"]);
				if (user == null) {
					return new { rel = 0 };
				}
				return new { rel = 1, suser = new { uid = user["uid"], username = user["username"], nickname = user["nickname"], gender = user["gender"] } };
			});
			web.Handle("/main/saler.php", q => new { ret = 0, list = agents });
		}
	}
}
