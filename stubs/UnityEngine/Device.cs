// Stand-in for the phone's screen and touch: reads typed lines (tap, type, back, wait, screen, quit), delivers
// them as NGUI's UICamera and Unity's Input would, runs the frame loop, and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine.StandIn {
	public static class Device {
		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static readonly List<string> OpenedUrls = new List<string>();
		static TextWriter output = Console.Out;

		internal static void Print(string line) { output.WriteLine(line); }

		// Runs commands until quit, the end of the input, or Application.Quit.
		public static void Run(TextReader input, TextWriter output) {
			Device.output = output;
			string l;
			while (!Frames.QuitRequested && (l = input.ReadLine()) != null) {
				try { Exec(l); } catch (Exception e) { Frames.Report(e); }
				output.Flush();
			}
			Application.Quit();
			output.Flush();
		}

		// Runs one command and returns what it printed.
		public static string Do(string line) {
			var old = output;
			var w = new StringWriter();
			output = w;
			try { Exec(line); } finally { output = old; }
			return w.ToString();
		}

		static void Exec(string line) {
			line = line.Trim();
			if (line == "" || line[0] == '#') return;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			float t;
			switch (cmd) {
			case "tap": Tap(arg); break;
			case "type": TypeText(arg); break;
			case "back": Input.down.Add(KeyCode.Escape); Frames.Step(); break;
			case "swipe": Swipe(arg); break;
			case "doubletap": DoubleTap(arg); break;
			case "wait":
				if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out t)) Frames.Run(t); else Print("error: wait <seconds>");
				return;
			case "screen": ShowScreen(); return;
			case "quit": Application.Quit(); return;
			default: Print("error: unknown command " + cmd + " (tap, doubletap, type, swipe, back, wait, screen, quit)"); return;
			}
			Frames.Run(0.1f);
		}

		// The active object with that path from a root, else with that path suffix or name: a tappable one and
		// the most recently made first.
		static GameObject Pick(string what) {
			GameObject best = null;
			int rank = 0;
			foreach (var g in Frames.Active()) {
				int m = Frames.PathMatch(g, what);
				int r = m == 0 ? 0 : m * 2 + (Tappable(g) ? 1 : 0);
				if (r > 0 && (r > rank || r == rank && g.id > best.id)) { best = g; rank = r; }
			}
			if (best == null) Print("error: no active object " + what);
			return best;
		}

		// A tap reaches the object unless its collider is off, as NGUI's raycast would then miss it.
		static void Tap(string what) {
			var g = Pick(what);
			if (g == null) return;
			var k = ColliderOf(g);
			if (k != null && !k.enabled) { Print("error: " + Frames.PathOf(g) + " takes no taps now (its collider is off)"); return; }
			Input.mousePosition = Camera.main.WorldToScreenPoint(g.transform.position);
			Input.touch = TouchPhase.Began;
			g.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			Frames.Step();
			Input.touch = TouchPhase.Ended;
			g.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			g.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			Frames.Step();
		}

		// Two taps, the second also a double click, as NGUI's UICamera tells it.
		static void DoubleTap(string what) {
			Tap(what);
			var g = Pick(what);
			if (g == null) return;
			Tap(what);
			g.SendMessage("OnDoubleClick", SendMessageOptions.DontRequireReceiver);
			Frames.Step();
		}

		// swipe up|down|left|right: a finger drawn 400 pixels across the middle of the screen.
		static void Swipe(string direction) {
			var d = direction == "up" ? Vector3.up : direction == "down" ? Vector3.down : direction == "left" ? Vector3.left : direction == "right" ? Vector3.right : Vector3.zero;
			if (d == Vector3.zero) { Print("error: swipe up|down|left|right"); return; }
			Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			Input.touch = TouchPhase.Began;
			Frames.Step();
			Input.mousePosition += d * 400f;
			Input.touch = TouchPhase.Ended;
			Frames.Step();
		}

		// type <object> <text>, the object quoted when its path has spaces.
		static void TypeText(string arg) {
			int end = arg.StartsWith("\"") ? arg.IndexOf('"', 1) : arg.IndexOf(' ');
			if (end < 0) { Print("error: type <object> <text>"); return; }
			var g = Pick(arg.Substring(arg[0] == '"' ? 1 : 0, end - (arg[0] == '"' ? 1 : 0)));
			if (g == null) return;
			string text = arg.Substring(end + 1).Trim();
			foreach (var c in g.comps) {
				var p = c.GetType().GetProperty("value", BindingFlags.Public | BindingFlags.Instance);
				var f = c.GetType().GetField("value", BindingFlags.Public | BindingFlags.Instance);
				if (p != null && p.PropertyType == typeof(string) && p.CanWrite) p.SetValue(c, text, null);
				else if (f != null && f.FieldType == typeof(string)) f.SetValue(c, text);
				else continue;
				g.SendMessage("OnSubmit", SendMessageOptions.DontRequireReceiver);
				return;
			}
			Print("error: nothing to type into on " + Frames.PathOf(g));
		}

		// Prints each active object that shows a label, a sprite, a texture or a part-filled sprite, or can be tapped,
		// under its parents.
		static void ShowScreen() {
			var sb = new StringBuilder();
			foreach (var r in Frames.Roots()) if (r.activeInHierarchy) Show(r, 0, sb);
			output.Write(sb.ToString());
			Print("scene " + Application.loadedLevelName);
		}
		static void Show(GameObject g, int depth, StringBuilder sb) {
			var s = new StringBuilder();
			foreach (var c in g.comps) {
				var b = c as Behaviour;
				if (b != null && !b.enabled) continue;
				string text = Get(c, "text") as string, sprite = Get(c, "spriteName") as string;
				if (!string.IsNullOrEmpty(text)) s.Append(" [label \"" + text.Replace("\n", "\\n") + "\"]");
				if (!string.IsNullOrEmpty(sprite)) s.Append(" [sprite " + sprite + "]");
				else if (Get(c, "mainTexture") as Texture != null) s.Append(" [texture]");
				object fill = Get(c, "fillAmount");
				if (fill is float && (float)fill < 1f) s.Append(" [fill " + ((float)fill).ToString("0.##", CultureInfo.InvariantCulture) + "]");
			}
			if (Tappable(g)) s.Append(" [tap]");
			var sub = new StringBuilder();
			foreach (var k in g.transform.kids) if (k.gameObject.activeSelf) Show(k.gameObject, depth + 1, sub);
			if (s.Length == 0 && sub.Length == 0) return;
			sb.Append(' ', depth * 2).Append(Frames.PathOf(g)).Append(s).AppendLine().Append(sub);
		}
		static object Get(Component c, string name) {
			try {
				var p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				return p == null || p.GetIndexParameters().Length > 0 ? null : p.GetValue(c, null);
			} catch (Exception) {
				return null;
			}
		}
		static Collider ColliderOf(GameObject g) { return g.Get(typeof(Collider)) as Collider; }
		static bool Tappable(GameObject g) {
			var k = ColliderOf(g);
			return k != null ? k.enabled : g.comps.Exists(c => c is MonoBehaviour && Frames.Msg(c.GetType(), "OnClick") != null);
		}
	}
}
