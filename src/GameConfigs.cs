/*
 * Holds the client's static build identity, server addresses and player preferences. Every request
 * URL is built by appending a fixed path to sgHttpServerUrl, so changing that one field redirects
 * all of them. Each initializer that calls LoadSettings parses the settings asset again.
 * GameSetting reads and writes PlayerPrefs keys, and each setting starts enabled (volume 1,
 * gesture 1).
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The client's build identity and server addresses. sgHttpServerUrl starts at the address in the
/// settings asset (Resources/settings.txt) and is replaced by the login reply's "appserver".
/// </summary>
public static class GameConfigs {
	public static string version = "1.0.0";
	public static string bunldid = "com.cardgame.client";
	public static int game_id = 1;
	// 渠道号, 股票链接里默认都是77
	public static string channel = "77";

	public static string sLanguage { get { return Localization.language; } }

	/// <summary>
	/// Read during static initialization; if the key is absent, the indexer throws and first use of
	/// GameConfigs fails with a TypeInitializationException.
	/// </summary>
	public static string sgHttpServerUrl = LoadSettings()["http_server"];
	public static string sgCdnServerUrl;

	public static string sgServerFriendsUrl { get { return sgHttpServerUrl + "/main/friend.php"; } }
	public static string sgServerRequestUrl { get { return sgHttpServerUrl + "/main/request.php"; } }
	public static string sgServerDailyUrl { get { return sgHttpServerUrl + "/main/daily.php"; } }

	public static int sDebugLevel;
	public static string sRateUrl;
	// The help center's address (HelpFrame), from the settings asset.
	public static string sHelpCenterUrl = LoadSettings()["help_center"];

	public static string GetAvatarByUserName(string username) {
		// The user name is URL-escaped so that it forms one valid path segment.
		return sgCdnServerUrl + "/avatar/" + WWW.EscapeURL(username) + ".png";
	}

	public static string GetClearCacheUrl(string cacheName) {
		return sgHttpServerUrl + "/main/clearcache.php?name=" + cacheName;
	}

	public static Dictionary<string, string> LoadSettings() {
		// Resources.Load("settings") resolves to the TextAsset at Resources/settings.txt.
		return new ByteReader(Resources.Load("settings") as TextAsset).ReadDictionary();
	}

	/// <summary>
	/// The player's settings, kept in PlayerPrefs.
	/// </summary>
	public static class GameSetting {
		/// <summary>
		/// Any stored volume above 0 counts as on, so 0 mutes the music.
		/// </summary>
		public static bool MusicOn { get { return MusicVolumn > 0; } }

		public static float MusicVolumn {
			get { return PlayerPrefs.GetFloat("setting_music", 1f); }
			set { PlayerPrefs.SetFloat("setting_music", value); }
		}

		public static float AudioEffectVolumn {
			get { return PlayerPrefs.GetFloat("setting_effect", 1f); }
			set { PlayerPrefs.SetFloat("setting_effect", value); }
		}

		public static bool EnableTouchEffect { get { return true; } }

		public static bool GestureCall { get { return Get("setting_gesture_call"); } set { Set("setting_gesture_call", value); } }
		public static bool GestureCheck { get { return Get("setting_gesture_check"); } set { Set("setting_gesture_check", value); } }
		public static bool GestureFold { get { return Get("setting_gesture_fold"); } set { Set("setting_gesture_fold", value); } }
		public static bool GestureComp { get { return Get("setting_gesture_comp"); } set { Set("setting_gesture_comp", value); } }

		/// <summary>
		/// A missing key reads as 1, so every gesture starts enabled; Set stores 1 or 0.
		/// </summary>
		static bool Get(string key) { return PlayerPrefs.GetInt(key, 1) == 1; }
		static void Set(string key, bool on) { PlayerPrefs.SetInt(key, on ? 1 : 0); }
	}
}
