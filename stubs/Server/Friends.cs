// Stands in for the friends server (GameConfigs.sgServerFriendsUrl, /main/friend.php): the known players
// are data/users.json, the player's friends the uids in Player["friends"] (from data/player.json), so an
// added friend is in the next list and a deleted one is gone. A friend goes out with its nickname also as
// "name" (read by the list) and its gender as "sex" (read by Player).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Friends
	{
		public static void Serve(WebServer web)
		{
			JArray users = (JArray)web.Data("users.json");
			Func<string, JToken> user = uid => users.FirstOrDefault(u => (string)u["uid"] == uid);
			Func<string, JToken> friend = uid => web.Player["friends"].FirstOrDefault(f => (string)f == uid);
			Func<JToken, JObject> card = u => {
				JObject c = (JObject)u.DeepClone();
				c["name"] = u["nickname"];
				c["sex"] = u["gender"];
				return c;
			};
			web.Handle("/main/friend.php?ac=list", q => new { list = web.Player["friends"].Select(f => card(user((string)f))) });
			// The key is found in a player's uid, nickname or username.
			web.Handle("/main/friend.php?ac=search", q => new { list = users.Where(u =>
				new[] { "uid", "nickname", "username" }.Any(k => ((string)u[k]).IndexOf(q["item"], StringComparison.OrdinalIgnoreCase) >= 0)) });
			web.Handle("/main/friend.php?ac=addfriend", q => {
				if (user(q["uid"]) == null || friend(q["uid"]) != null) {
					return new { state = 1 };
				}
				((JArray)web.Player["friends"]).Add(q["uid"]);
				return new { state = 0, data = card(user(q["uid"])) };
			});
			web.Handle("/main/friend.php?ac=delinfriend", q => {
				if (friend(q["uid"]) == null) {
					return new { state = 1 };
				}
				friend(q["uid"]).Remove();
				return new { state = 0 };
			});
		}
	}
}
