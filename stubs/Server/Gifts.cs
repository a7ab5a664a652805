// Stands in for the web server's gift endpoints: the five-day login streak (daily_new.php), the
// daily bonus (daily.php), the level gift (request.php?ac=level_bonus), gift codes
// (activity/exchange) and the new-player grant (activity/new-user-free). The amounts and codes are
// in data/gifts.json; what the player has claimed is kept in the player's state (streak_claimed,
// daily_claimed, gift_level, cdkeys, get_free_golds), so nothing is claimed twice.
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Gifts
	{
		public static void Serve(WebServer web)
		{
			JObject player = web.Player;
			web.Handle("/main/daily_new.php", q => new {
				DailyLoginReward = web.Data("gifts.json")["streak"],
				DailyLogin = new { islogin = player["streak_claimed"], day = player["streak_day"] },
			});
			web.Handle("/main/daily_new.php?ac=getbonus", q => {
				if ((int)player["streak_claimed"] == 1) {
					return new { ret = 1 };
				}
				long golds = (long)web.Data("gifts.json")["streak"][(int)player["streak_day"] - 1];
				web.Add("golds", golds);
				player["streak_claimed"] = 1;
				return new { ret = 0, golds = golds, day = player["streak_day"] };
			});

			// turn_plate is the roulette's: 1 once today's free spin is taken.
			web.Handle("/main/daily.php?ac=config", q => new {
				DailyLogin = new { islogin = player["daily_claimed"], turn_plate = player["turn_plate"] },
			});
			web.Handle("/main/daily.php?ac=getbonus", q => {
				if ((int)player["daily_claimed"] == 1) {
					return new { ret = 1 };
				}
				// The player here is no VIP (gameinfo's user), so the general bonus.
				long golds = (long)web.Data("gifts.json")["daily"];
				web.Add("golds", golds);
				player["daily_claimed"] = 1;
				return new { ret = 0, golds = golds };
			});

			// The gift of the level the player was told (gift_level), once the player has reached it;
			// the reply names the next one.
			web.Handle("/main/request.php?ac=level_bonus", q => {
				JToken gifts = web.Data("gifts.json");
				int level = (int)player["gift_level"];
				if (q["level"] != level.ToString() || (int)player["level"] < level) {
					return new { ret = 1 };
				}
				long golds = level * (long)gifts["levelGiftGolds"];
				web.Add("golds", golds);
				player["gift_level"] = level + (int)gifts["levelGiftStep"];
				JToken bonus = gifts["levelBonus"];
				bonus["level"] = player["gift_level"].ToString();
				return new { ret = 0, golds = golds, levelBonus = bonus };
			});

			web.Handle("/activity/exchange/index.php?ac=exchange", q => {
				JToken golds = web.Data("gifts.json")["cdkeys"][q["code"]];
				if (golds == null || player["cdkeys"][q["code"]] != null) {
					return new { ret = 1 };
				}
				web.Add("golds", (long)golds);
				player["cdkeys"][q["code"]] = 1;
				return new { ret = 0, golds = golds };
			});

			web.Handle("/activity/new-user-free/free.php", q => {
				JToken grant = web.Data("gifts.json")["grant"];
				return new { get_free_golds = player["get_free_golds"], rounds = grant["rounds"], free_golds = grant["free_golds"], daily = grant["daily"], first_pay = player["first_pay"] };
			});
			web.Handle("/activity/new-user-free/free.php?ac=get_free", q => {
				if ((int)player["get_free_golds"] != 0) {
					return new { get_free_golds = player["get_free_golds"] };
				}
				long golds = (long)web.Data("gifts.json")["grant"]["free_golds"];
				web.Add("golds", golds);
				player["get_free_golds"] = 1;
				return new { get_free_golds = 0, free_golds = golds };
			});
		}
	}
}
