// Stand-in for the scene and prefab files of a Unity project: the view index Resources/views.txt (its
// format is described at the top of that file) builds scenes for Application.LoadLevel and prefabs for
// Resources.Load; other Resources paths give text assets or blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn {
	public static class ViewIndex {
		static Dictionary<string, List<KeyValuePair<string, string>>> views;
		static List<KeyValuePair<string, string>> assets;
		static string dir;

		// Reads a view index; by default Resources/views.txt beside the running program is read on first use.
		public static void Load(string path) {
			views = new Dictionary<string, List<KeyValuePair<string, string>>>();
			assets = new List<KeyValuePair<string, string>>();
			dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!File.Exists(path)) { Debug.LogError("No view index at " + path); return; }
			List<KeyValuePair<string, string>> cur = null;
			foreach (string raw in File.ReadAllLines(path)) {
				string l = raw.Trim();
				int c = l.IndexOf(':');
				if (l.Length == 0 || l[0] == '#') continue;
				if (l[0] == '[' && l.EndsWith("]")) views[l.Substring(1, l.Length - 2).Trim()] = cur = new List<KeyValuePair<string, string>>();
				else if (l.StartsWith("asset ")) {
					string[] p = l.Substring(6).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					assets.Add(new KeyValuePair<string, string>(p[0], p[p.Length - 1]));
				} else if (cur != null && c > 0) cur.Add(new KeyValuePair<string, string>(l.Substring(0, c).Trim(), l.Substring(c + 1).Trim()));
				else Debug.LogError("views.txt: bad line: " + raw);
			}
		}
		static void Ready() { if (views == null) Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/views.txt")); }
		internal static bool Has(string name) { Ready(); return views.ContainsKey(name); }

		internal static Object LoadAsset(string path, Type type) {
			Ready();
			string name = path.Substring(path.LastIndexOf('/') + 1);
			bool go = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (views.ContainsKey(path) && go) return Build(path, false)[0];
			if (type == typeof(Object) || type == typeof(TextAsset))
				foreach (string ext in new[] { "", ".txt", ".bytes", ".xml", ".json", ".csv" }) {
					string f = Path.Combine(dir, path + ext);
					if (File.Exists(f)) return new TextAsset(f);
				}
			Type t = type;
			if (t == typeof(Object)) foreach (var a in assets) if (path.StartsWith(a.Key)) { t = FindType(a.Value) ?? t; break; }
			if (t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) return Frames.Blank(null, name);
			var o = (Object)Frames.New(t);
			o.name = name;
			return o;
		}

		// Builds a view outside the scene: as a scene (paths begin with a root's name) or as a prefab (one root).
		internal static List<GameObject> Build(string name, bool scene) {
			Ready();
			var roots = new List<GameObject>();
			if (!scene) roots.Add(Frames.Blank(null, name.Substring(name.LastIndexOf('/') + 1)));
			Func<string, GameObject> root = n => {
				GameObject r = roots.Find(x => x.name == n);
				if (r == null) roots.Add(r = Frames.Blank(null, n));
				return r;
			};
			Func<string, GameObject> at = path => At(path, scene ? null : roots[0], root);
			var lines = views[name];
			var added = new List<Component>();
			foreach (var kv in lines) {
				if (kv.Value.StartsWith("click ") || kv.Value.StartsWith("doubleclick ")) continue;
				var g = at(kv.Key);
				foreach (string item in kv.Value.Contains("=") ? new[] { kv.Value.Split('.')[0] } : kv.Value.Split(',')) {
					string s = item.Trim();
					if (s == "inactive") g.self = false;
					else if (s.StartsWith("tag ")) g.tag = s.Substring(4).Trim();
					else if (s != "") {
						Type t = FindType(s);
						if (t != null && typeof(Component).IsAssignableFrom(t)) { if (g.Get(t) == null) added.Add(Frames.Add(g, t, false)); }
						else Debug.LogError("views.txt [" + name + "]: unknown component " + s);
					}
				}
			}
			foreach (var kv in lines) {
				try {
					if (kv.Value.StartsWith("click ")) Click(at(kv.Key), kv.Value.Substring(6).Trim(), scene ? null : roots[0], false);
					else if (kv.Value.StartsWith("doubleclick ")) Click(at(kv.Key), kv.Value.Substring(12).Trim(), scene ? null : roots[0], true);
					else if (kv.Value.Contains("=")) Set(at(kv.Key), kv.Value, at);
				} catch (Exception e) {
					Debug.LogError("views.txt [" + name + "] " + kv.Key + ": " + kv.Value + ": " + e.Message);
				}
			}
			foreach (var c in added) Frames.Fill(c, c.gameObject);
			Frames.keptEmpty.Clear();
			return roots;
		}

		// The object at a view path: below a prefab's root, or in a scene below the root its first part names.
		internal static GameObject At(string path, GameObject prefab, Func<string, GameObject> root) {
			string[] s = path.Split('/');
			GameObject g = prefab ?? root(s[0]);
			foreach (string n in s.Skip(prefab != null ? 0 : 1)) if (n != ".") g = g.transform.Find(n).gameObject;
			return g;
		}
		// A field of that name (any access, on the type or a base type), else the public property; and its value.
		internal static MemberInfo Member(Type t, string name) {
			for (Type k = t; k != null; k = k.BaseType) { FieldInfo f = k.GetField(name, Frames.All); if (f != null) return f; }
			return t.GetProperty(name);
		}
		internal static object Get(object o, MemberInfo m) { var f = m as FieldInfo; return f != null ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o, null); }

		static void Set(GameObject g, string spec, Func<string, GameObject> at) {
			int eq = spec.IndexOf('=');
			string[] p = spec.Substring(0, eq).Trim().Split('.');
			Type t = FindType(p[0]);
			object o = t == null ? null : g.Get(t);
			if (o == null) throw new Exception("no component " + p[0]);
			for (int i = 1; i < p.Length; i++) {
				MemberInfo m = Member(o.GetType(), p[i]);
				FieldInfo f = m as FieldInfo;
				PropertyInfo pr = m as PropertyInfo;
				if (m == null) throw new Exception("no member " + p[i]);
				Type ft = f != null ? f.FieldType : pr.PropertyType;
				if (i < p.Length - 1) {
					object v = Get(o, m);
					if (v == null) f.SetValue(o, v = Frames.New(ft));
					o = v;
					continue;
				}
				if (spec.Substring(eq + 1).Trim() == "none") { Frames.keptEmpty.Add(new KeyValuePair<object, string>(o, p[i])); continue; }
				object val = Values(spec.Substring(eq + 1), ft, at);
				if (f != null) f.SetValue(o, val); else pr.SetValue(o, val, null);
			}
		}
		static object Values(string s, Type t, Func<string, GameObject> at) {
			var items = Split(s);
			Type e = Frames.ElementType(t);
			if (e == null) return Value(items[0], t, at);
			bool size = items.Count == 1 && items[0].StartsWith("*");
			int n = size ? int.Parse(items[0].Substring(1)) : items.Count;
			IList l = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
			for (int i = 0; i < n; i++) {
				object v = size ? null : Value(items[i], e, at);
				if (t.IsArray) l[i] = v; else l.Add(v);
			}
			return l;
		}
		static object Value(string s, Type t, Func<string, GameObject> at) {
			if (s.StartsWith("{")) {
				// {field = v, ...}: an element of a [Serializable] class.
				object x = Frames.New(t);
				foreach (string kv in Split(s.Substring(1, s.Length - 2))) {
					FieldInfo f = t.GetField(kv.Substring(0, kv.IndexOf('=')).Trim());
					f.SetValue(x, Value(kv.Substring(kv.IndexOf('=') + 1).Trim(), f.FieldType, at));
				}
				return x;
			}
			if (s.StartsWith("@")) return Resources.Load(Path.ChangeExtension(s.Substring(1), null), typeof(TextAsset));
			if (!s.StartsWith("&")) return Convert(s, t);
			if (s.EndsWith(")")) {
				// &path Comp.Method(a, b): an NGUI EventDelegate list entry calling Method of Comp at path; the
				// constants are converted here to the parameter types, &path objects are passed as they are.
				int sp = s.LastIndexOf(' ', s.IndexOf('('));
				string comp, method;
				string[] a = ParseCall(s.Substring(sp + 1), out comp, out method);
				var target = at(s.Substring(1, sp - 1)).GetComponent(FindType(comp));
				MethodInfo m = Method(target.GetType(), method, a.Length);
				if (m == null) throw new Exception("no " + comp + "." + method + " taking " + a.Length);
				var ps = m.GetParameters();
				return Activator.CreateInstance(t, target, method, a.Select((x, i) => x.StartsWith("&") ? (object)at(x.Substring(1)) : Convert(x, ps[i].ParameterType)).ToArray());
			}
			var g = at(s.Substring(1));
			return t == typeof(GameObject) ? g : typeof(Component).IsAssignableFrom(t) ? (object)g.GetComponent(t) : null;
		}
		internal static object Convert(string s, Type t) {
			if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
			if (t.IsEnum) return Enum.Parse(t, s.Substring(s.LastIndexOf('.') + 1));
			return t == typeof(string) || t == typeof(object) ? s : System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}
		// Splits at commas outside quotes, parentheses and braces, and trims.
		static List<string> Split(string s) {
			var l = new List<string>();
			bool q = false;
			int from = 0, depth = 0;
			for (int i = 0; i <= s.Length; i++) {
				if (i < s.Length && s[i] == '"') q = !q;
				if (i < s.Length && !q) depth += s[i] == '(' || s[i] == '{' ? 1 : s[i] == ')' || s[i] == '}' ? -1 : 0;
				if (i == s.Length || s[i] == ',' && !q && depth == 0) { l.Add(s.Substring(from, i - from).Trim()); from = i + 1; }
			}
			return l;
		}

		// "Comp.Method(a, b)", the parentheses left out when there are no arguments: Comp, Method and the arguments.
		static string[] ParseCall(string call, out string comp, out string method) {
			int dot = call.IndexOf('.'), par = call.IndexOf('(');
			comp = call.Substring(0, dot).Trim();
			method = (par < 0 ? call.Substring(dot + 1) : call.Substring(dot + 1, par - dot - 1)).Trim();
			string args = par < 0 ? "" : call.Substring(par + 1, call.LastIndexOf(')') - par - 1).Trim();
			return args == "" ? new string[0] : Split(args).ToArray();
		}
		// The method of that name taking n arguments (any access, static too), from the most derived class up.
		internal static MethodInfo Method(Type t, string name, int n) {
			MethodInfo m = null;
			for (Type k = t; m == null && k != null; k = k.BaseType)
				m = k.GetMethods(Frames.All | BindingFlags.Static).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == n);
			return m;
		}

		static void Click(GameObject g, string call, GameObject root, bool twice) {
			var k = (ViewClick)Frames.Add(g, typeof(ViewClick), false);
			k.root = root;
			k.twice = twice;
			k.args = ParseCall(call, out k.comp, out k.method);
		}

		// Component types by name (or full name), the game assembly's first.
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool loaded;
		internal static Type FindType(string name) {
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			if (!loaded) {
				loaded = true;
				try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
			}
			var engine = typeof(Object).Assembly;
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a == engine ? 2 : 1)) {
				if (a != engine && !a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
				Type[] ts;
				try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
				t = ts.FirstOrDefault(x => x.Name == name || x.FullName == name || x.FullName.Replace('+', '.') == name);
				if (t != null) break;
			}
			return types[name] = t;
		}
	}

	// The button wiring of a view: OnClick (OnDoubleClick when twice) calls a method of the view's first component
	// of a type, with constants.
	sealed class ViewClick : MonoBehaviour {
		internal GameObject root;
		internal bool twice;
		internal string comp, method;
		internal string[] args;

		static object Fit(object o, Type t) { var g = o as GameObject; return g != null && typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : o; }

		// "path" is the view's object there; "path Comp.member" that member's value at the time of the tap.
		object Lookup(string a) {
			int sp = a.LastIndexOf(' ');
			string path = sp < 0 || a.IndexOf('.', sp) < 0 ? a : a.Substring(0, sp);
			GameObject g = ViewIndex.At(path, root, n => Frames.Roots().Find(r => r.name == n));
			if (path == a) return g;
			string[] cm = a.Substring(sp + 1).Split('.');
			object o = g.GetComponent(ViewIndex.FindType(cm[0]));
			return ViewIndex.Get(o, ViewIndex.Member(o.GetType(), cm[1]));
		}

		void OnClick() { if (!twice) Call(); }
		void OnDoubleClick() { if (twice) Call(); }

		void Call() {
			Type t = ViewIndex.FindType(comp);
			Component c = null;
			if (t != null) foreach (var g in root != null ? Frames.Tree(root, true) : Frames.Roots().SelectMany(r => Frames.Tree(r, true))) if ((c = g.Get(t)) != null) break;
			if (c == null) { Debug.LogError("views.txt: no " + comp + " for " + method); return; }
			MethodInfo m = ViewIndex.Method(c.GetType(), method, args.Length);
			if (m == null) { Debug.LogError("views.txt: no " + comp + "." + method + " taking " + args.Length); return; }
			try {
				var ps = m.GetParameters();
				m.Invoke(c, args.Select((a, i) => a.StartsWith("&") ? Fit(Lookup(a.Substring(1)), ps[i].ParameterType) : ViewIndex.Convert(a, ps[i].ParameterType)).ToArray());
			} catch (Exception e) {
				Frames.Report(e);
			}
		}
	}
}
