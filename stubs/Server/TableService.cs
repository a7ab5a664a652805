// Stands in for the game socket server's table service (Table.cs holds the table's rules): the
// connection key (CMD_CONN) and the room (CMD_ENTER_ROOM) seat the player at a table of their own,
// answered with the enter-room event, refused for a wrong key, an unknown room or too few golds; then
// the actions (CMD_CALL), change table, table chat (CMD_TCHT) and expressions (CMD_SMIL) go to that
// table, and the table is closed when the connection ends. Whoever sits down or stands up is told to
// the lobbies' room tiles (Chat.Join/Leave). The web's request.php?ac=user_info gives a seated
// opponent's data, or a known player's of data/users.json.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace Server
{
	internal partial class Table
	{
		const int CONN = 0x02, ENTER_ROOM = 0x04;

		public static void Serve(SocketServer server)
		{
			WebServer web = server.Web;
			JObject config = (JObject)web.Data("table.json");
			Dictionary<SocketServer.Client, string> keys = new Dictionary<SocketServer.Client, string>();
			Dictionary<SocketServer.Client, Table> tables = new Dictionary<SocketServer.Client, Table>();
			server.On(CONN, (client, content) => keys[client] = content);
			server.On(ENTER_ROOM, (client, content) => {
				Table table = new Table(config, web.Player, web.Player, (id, args) => client.Send(id, args));
				table.Sat = uid => Chat.Join(server, table.Room, uid);
				table.Left = uid => Chat.Leave(server, table.Room, uid);
				string key;
				if (table.Enter(content, keys.TryGetValue(client, out key) && key == (string)web.Player["pkey"])) {
					tables[client] = table;
					client.Left = () => {
						table.Close();
						tables.Remove(client);
					};
				}
			});
			foreach (int command in new[] { CMD_CALL, CHANGETABLE, TCHT, SMIL }) {
				server.On(command, (client, content) => {
					Table table;
					if (tables.TryGetValue(client, out table)) {
						table.Handle(command, content);
					}
				});
			}
			JArray users = (JArray)web.Data("users.json");
			web.Handle("/main/request.php?ac=user_info", q => tables.Values.Select(t => t.Opponent(q["uid"])).FirstOrDefault(o => o != null)
				?? users.FirstOrDefault(u => (string)u["uid"] == q["uid"]) ?? (object)new { });
		}
	}
}
