// Stands in for the socket server's chat service. The chat login (CMD_TONN, "pkey|1|device|language|
// game_id") is answered with 0 for the player's pkey, else 1; the online list (CMD_GET_ONLINE_LIST)
// gives who sits in which room (data/online.json and whom the table seats), and Join/Leave tell the
// chat clients of each change. Tasks: the list (CMD_TASK_LIST) is data/tasks.json with the player's
// progress (Player's tasks: tid -> num, and state 2 once the reward is taken); the web's task.php
// gives each task's progress, its "state" being the task's category as the client reads it; a done
// task's reward (CMD_TASK_BONUS) adds chips (btype 0) or stars once. The loudspeaker (CMD_LABA)
// takes one of the player's speakers and sends the message to everyone.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Chat
	{
		const int TONN = 0x01, PING_SERVER = 0x03, LABA = 0x0C, TASK_LIST = 0x14, TASK_BONUS = 0x15, GET_ONLINE_LIST = 0x16;

		public static void Serve(SocketServer server)
		{
			WebServer web = server.Web;
			server.On(TONN, (client, content) => {
				client.InChat = content.Split('|')[0] == (string)web.Player["pkey"];
				client.Send(10240, client.InChat ? 0 : 1);
			});
			server.On(PING_SERVER, (client, content) => { });
			server.On(GET_ONLINE_LIST, (client, content) => client.Send(10245, server.Online));
			server.On(TASK_LIST, (client, content) => {
				JArray tasks = Tasks(web);
				client.Send(10241, new { count = tasks.Count, task = tasks });
			});
			web.Handle("/main/task.php", q => new {
				ret = 0,
				list = Tasks(web).Select(task => new { tid = task["tid"], num = task["num"], state = task["category"] })
			});
			server.On(TASK_BONUS, (client, content) => {
				JToken task = Tasks(web).FirstOrDefault(t => t["tid"].ToString() == content);
				if (task == null || (int)task["state"] != 1) {
					client.Send(10244, new { rel = 1, tid = content, state = task == null ? 0 : task["state"] });
					return;
				}
				web.Add((int)task["btype"] == 0 ? "golds" : "stones", (long)task["bvalue"]);
				web.Player["tasks"][content]["state"] = 2;
				client.Send(10244, new { rel = 0, tid = task["tid"], state = 2 });
			});
			server.On(LABA, (client, content) => {
				if ((long)web.Player["speakers"] <= 0) {
					client.Send(12392, 1, 0);
					return;
				}
				client.Send(12392, 0, web.Add("speakers", -1));
				server.Broadcast(10247, new { type = 1, info = content, nn = Uri.EscapeDataString((string)web.Player["nickname"]) });
			});
		}

		// The tasks of data/tasks.json with the player's progress: state 1 once num reaches total.
		static JArray Tasks(WebServer web)
		{
			JArray tasks = (JArray)web.Data("tasks.json");
			foreach (JToken task in tasks) {
				JToken progress = web.Player["tasks"][task["tid"].ToString()];
				task["num"] = progress == null ? 0 : progress["num"];
				task["state"] = progress != null && progress["state"] != null ? progress["state"] : ((int)task["num"] >= (int)task["total"] ? 1 : 0);
			}
			return tasks;
		}

		// Someone sat down in a room, or left it.
		public static void Join(SocketServer server, string rtype, string uid)
		{
			server.Online.Add(new JObject { { "rtype", rtype }, { "uid", uid } });
			server.Broadcast(10246, new { type = 2, rtype = rtype, uid = uid });
		}

		public static void Leave(SocketServer server, string rtype, string uid)
		{
			server.Online.Where(seat => (string)seat["rtype"] == rtype && (string)seat["uid"] == uid).ToList().ForEach(seat => seat.Remove());
			server.Broadcast(10246, new { type = 3, rtype = rtype, uid = uid });
		}
	}
}
