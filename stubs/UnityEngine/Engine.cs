// Stand-in for Unity 4's engine services: Time (simulated by StandIn.Frames), Application, Screen,
// Debug (to the console), PlayerPrefs (a text file in persistentDataPath), Input (fed by StandIn.Device),
// and the enums and attributes the scripts use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.StandIn;

namespace UnityEngine {
	public static class Time {
		public static float timeScale = 1f;
		public static float deltaTime { get { return Frames.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return Frames.FrameTime; } }
		public static float time { get { return (float)Frames.now; } }
		public static float realtimeSinceStartup { get { return (float)Frames.unscaled; } }
		public static int frameCount { get { return Frames.frame; } }
	}

	public static class Application {
		internal static string level = "";
		public static int targetFrameRate = -1;
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get { return level; } }
		public static NetworkReachability internetReachability { get { return Device.Reachability; } }
		public static string persistentDataPath {
			get {
				string d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				// Unity picks a fixed folder for each platform, but this stub uses GAME_DATA_DIR,
				// else a data folder beside the program, and creates that folder on every read.
				if (string.IsNullOrEmpty(d)) d = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
				Directory.CreateDirectory(d);
				return d;
			}
		}
		public static void LoadLevel(string name) { Frames.RequestLoad(name); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Frames.RequestLoad(levelName); }
		public static void Quit() { Frames.Quit(); }
		public static void OpenURL(string url) { Device.OpenedUrls.Add(url); Device.Print("open url " + url); }
	}

	public static class Screen {
		/// <summary>
		/// The size is fixed at 1136 by 640 here, where Unity reports the device's real screen
		/// size.
		/// </summary>
		public static int width { get { return 1136; } }
		public static int height { get { return 640; } }
	}

	public static class Debug {
		public static void Log(object message, Object context = null) { Console.WriteLine(message); }
		public static void LogError(object message, Object context = null) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception, Object context = null) { Console.WriteLine("Exception: " + exception); }
	}

	// Kept as lines "type<TAB>key<TAB>value" (s, i or f; key and value regex-escaped) in PlayerPrefs.txt.
	public static class PlayerPrefs {
		internal static Dictionary<string, object> cache;
		static string FileName { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, object> D {
			get {
				if (cache != null) return cache;
				cache = new Dictionary<string, object>();
				if (File.Exists(FileName)) foreach (string l in File.ReadAllLines(FileName)) {
					string[] p = l.Split('\t');
					if (p.Length != 3) continue;
					string v = Regex.Unescape(p[2]);
					cache[Regex.Unescape(p[1])] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
				}
				return cache;
			}
		}
		static T Get<T>(string key, T d) { object v; return D.TryGetValue(key, out v) && v is T ? (T)v : d; }
		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void Set(string key, object v) { D[key] = v; Save(); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void Save() {
			var l = new List<string>();
			foreach (var kv in D) {
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				l.Add(t + "\t" + Regex.Escape(kv.Key) + "\t" + Regex.Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			}
			File.WriteAllLines(FileName, l);
		}
	}

	public struct Touch {
		public Vector2 position;
		public TouchPhase phase;
	}

	// One finger (also seen as mouse button 0) and keys, set by StandIn.Device; EndFrame ages them a frame.
	public static class Input {
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static TouchPhase? touch;
		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && touch == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && touch == TouchPhase.Ended; }
		public static int touchCount { get { return touch == null ? 0 : 1; } }
		/// <summary>
		/// The index is ignored, and with no finger down the phase is Canceled, while Unity throws
		/// for an index past touchCount.
		/// </summary>
		public static Touch GetTouch(int index) { return new Touch { position = mousePosition, phase = touch ?? TouchPhase.Canceled }; }
		internal static void EndFrame() {
			down.Clear();
			touch = touch == TouchPhase.Began ? TouchPhase.Stationary : touch == TouchPhase.Ended ? null : touch;
		}
		internal static void Clear() { down.Clear(); touch = null; mousePosition = Vector3.zero; }
	}

	public enum KeyCode { None = 0, Escape = 27 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
	public enum TextureFormat { ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		internal Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}
}
