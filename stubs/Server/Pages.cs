// Stands in for the web pages the lobby's side frames reach: the help center (HelpFrame; its address
// is help_center in settings.txt, here this server's /mobile/) with the bug report form and the help
// page, the rate code (RateFrame), the leaderboards (RankingFrame, from data/ranking.json) and the
// players' avatars on the CDN (one blank image, data/avatar.png, for every name).
using System.IO;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static class Pages
	{
		public static void Serve(WebServer web)
		{
			// The reports posted are kept in the player's state, under "reports".
			web.Handle("/mobile/feedback_post", q => {
				if (web.Player["reports"] == null) {
					web.Player["reports"] = new JArray();
				}
				((JArray)web.Player["reports"]).Add(q["txtText"]);
				return new { status = 1 };
			});
			web.Handle("/mobile/help", q => "<html><body><h1>Help center</h1><p>Questions and answers about the game.</p></body></html>");
			// The code the player quotes in the store review, made from the session.
			web.Handle("/mobile/rateapp.php", q => new { sign = "R-" + q["sk"].ToUpper() });
			web.Handle("/main/activity_rank.php", q => web.Data("ranking.json"));
			byte[] avatar = File.ReadAllBytes(web.DataFile("avatar.png"));
			web.Handle("/cdn/avatar/", q => avatar);
		}
	}
}
