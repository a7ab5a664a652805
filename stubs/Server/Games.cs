// Stands in for the lobby's two games on the web server.
// The lucky wheel: daily.php?ac=turnplate is the day's free spin (Player's turn_plate turns 1, and a
// second ask is refused with ret 1); request.php?ac=turnPlate&stones=N is a spin paid with N of the
// player's stars (stones). Either stops on a random prize of data/roulette.json: num (the id of the
// client's bonusMap, 1..15; its 0 only keeps a place) -> golds.
// The one-armed bandit: param.php gives the jackpot (Player's handsel), the once flag (Player's
// slots_once: 1 until the first spin, whose cost the client has the player confirm) and the last
// winners (data/slots.json). index.php spins: below min_golds (gameinfo's SloteGolds) it answers
// state 2; otherwise it takes the cost (gameinfo's OnceSloteGolds) into the jackpot, draws three
// fruits (1-based ids of the reels' sprites) and pays three alike from pays.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Games
	{
		static readonly Random Draw = new Random();

		public static void Serve(WebServer web)
		{
			web.Handle("/main/daily.php?ac=turnplate", q => {
				if ((int)web.Player["turn_plate"] != 0) {
					return new { ret = 1 };
				}
				web.Player["turn_plate"] = 1;
				return Turn(web);
			});
			web.Handle("/main/request.php?ac=turnPlate", q => {
				int stones = int.Parse(q["stones"]);
				if ((long)web.Player["stones"] < stones) {
					return new { ret = 2 };
				}
				web.Add("stones", -stones);
				return Turn(web);
			});
			web.Handle("/activity/one-arm-bandit/param.php", q => new {
				state = 0,
				handsel = web.Player["handsel"].ToString(),
				once = web.Player["slots_once"],
				win_users = web.Data("slots.json")["win_users"]
			});
			web.Handle("/activity/one-arm-bandit/index.php", q => {
				JToken slots = web.Data("slots.json");
				if ((long)web.Player["golds"] < (long)slots["min_golds"]) {
					return new { state = 2 };
				}
				JObject pays = (JObject)slots["pays"];
				int[] items = { int.Parse(Pick(pays).Name), int.Parse(Pick(pays).Name), int.Parse(Pick(pays).Name) };
				long win = items[0] == items[1] && items[1] == items[2] ? (long)pays[items[0].ToString()] : 0;
				web.Add("golds", win - (long)slots["cost"]);
				web.Player["slots_once"] = 0;
				return new {
					state = 0,
					win_golds = win,
					total_handsel = web.Add("handsel", (long)slots["cost"]).ToString(),
					change_handsel = slots["cost"].ToString(),
					get_item = items
				};
			});
		}

		// Adds a random prize of the wheel to the player's golds.
		static object Turn(WebServer web)
		{
			JProperty prize = Pick((JObject)web.Data("roulette.json"));
			web.Add("golds", (long)prize.Value);
			return new { ret = 0, num = int.Parse(prize.Name), golds = (long)prize.Value };
		}

		static JProperty Pick(JObject table)
		{
			return table.Properties().ElementAt(Draw.Next(table.Count));
		}
	}
}
