// Stand-in for Unity 4's player loop: one simulated frame of FrameTime seconds per Step, running the
// lifecycle messages, invokes, coroutines, delayed destroys and level loads in Unity's order. Also holds the
// engine's bookkeeping: scene objects, message lookup by name, Instantiate's copy and serialized-field filling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace UnityEngine.StandIn {
	/// <summary>
	/// Every Step reads and mutates the shared static lists. Reset clears them between runs. Run
	/// rounds up to whole frames, so Run(0.05f) gives 3 Steps. RunUntil checks done before each
	/// Step and gives up once the unscaled clock has advanced by maxSeconds.
	/// </summary>
	public static class Frames {
		public const float FrameTime = 0.02f;
		public static int RealSleepMs;
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool QuitRequested { get; private set; }

		internal const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Invoking> invokes = new List<Invoking>();
		static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
		static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
		static string level;
		internal static double now, unscaled;
		internal static int frame;

		internal sealed class Invoking { internal MonoBehaviour b; internal string m; internal double at; internal float rate; }

		public static void Step() {
			frame++;
			now += Time.deltaTime;
			unscaled += FrameTime;
			objects.RemoveAll(g => g.dead);
			behaviours.RemoveAll(b => b.dead);
			var bs = behaviours.ToArray();
			foreach (var b in bs) if (Live(b) && !b.started) { b.started = true; Call(b, "Start"); }
			// FixedUpdate runs exactly once per Step, even when Time.timeScale is 0. Unity calls
			// it zero or more times per frame by its fixed timestep, and not at all while
			// timeScale is 0.
			foreach (var b in bs) if (Live(b) && b.started) Call(b, "FixedUpdate");
			foreach (var b in bs) if (Live(b) && b.started) Call(b, "Update");
			foreach (var i in invokes.ToArray()) {
				if (!invokes.Contains(i) || i.at > now + 1e-6) continue;
				if (i.rate < 0f) invokes.Remove(i); else i.at += Math.Max(i.rate, FrameTime);
				if (!Call(i.b, i.m)) Debug.LogError("Trying to Invoke method: " + i.b.GetType().Name + "." + i.m + " couldn't be called.");
			}
			foreach (var c in routines.ToArray()) if (c.Ready()) c.Step();
			routines.RemoveAll(c => c.done);
			foreach (var b in bs) if (Live(b) && b.started) Call(b, "LateUpdate");
			var due = doomed.FindAll(d => d.Value <= now + 1e-6);
			doomed.RemoveAll(d => d.Value <= now + 1e-6);
			foreach (var d in due) DestroyNow(d.Key);
			if (level != null) LoadNow();
			Input.EndFrame();
			if (RealSleepMs > 0) Thread.Sleep(RealSleepMs);
		}

		public static void Run(float seconds) {
			for (int n = (int)Math.Ceiling(seconds / FrameTime - 1e-4); n > 0; n--) Step();
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds) {
			for (double end = unscaled + maxSeconds - 1e-6; ; Step()) {
				if (done()) return true;
				if (unscaled >= end) return false;
			}
		}

		// Sends OnApplicationPause(paused) to every running script, as a phone does when the app goes to the background.
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

		public static void Reset() {
			foreach (var g in Roots()) DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			routines.Clear();
			invokes.Clear();
			doomed.Clear();
			loads.Clear();
			level = null;
			now = unscaled = frame = 0;
			Time.timeScale = 1f;
			Input.Clear();
			Exceptions.Clear();
			QuitRequested = false;
			Application.level = "";
			Resources.cache.Clear();
			PlayerPrefs.cache = null;
			Device.OpenedUrls.Clear();
			Device.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		internal static void Quit() {
			if (QuitRequested) return;
			QuitRequested = true;
			Broadcast("OnApplicationQuit", null);
			Device.Print("application quit");
		}
		static void Broadcast(string m, object arg) {
			foreach (var b in behaviours.ToArray()) if (b.awoke && !b.dead && b.go.activeInHierarchy) Call(b, m, arg);
		}

		internal static void Report(Exception e) {
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		static bool Live(MonoBehaviour b) { return !b.dead && b.on && b.awoke && b.go.activeInHierarchy; }

		// Messages: the first method of that name (0 or 1 parameter, any access) from the most derived class up,
		// with its parameter count and type.
		internal sealed class Handler {
			internal MethodInfo m;
			internal int n;
			internal Type p;
			internal object Invoke(object target, object arg) { return m.Invoke(target, n == 0 ? null : new[] { arg ?? (p.IsValueType ? Activator.CreateInstance(p) : null) }); }
		}
		static readonly Dictionary<Type, Dictionary<string, Handler>> handlers = new Dictionary<Type, Dictionary<string, Handler>>();
		internal static Handler Msg(Type t, string name) {
			Dictionary<string, Handler> named;
			if (!handlers.TryGetValue(t, out named)) handlers[t] = named = new Dictionary<string, Handler>();
			Handler h;
			if (named.TryGetValue(name, out h)) return h;
			MethodInfo m = null;
			for (Type k = t; m == null && k != typeof(MonoBehaviour); k = k.BaseType)
				m = k.GetMethods(All).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 1);
			var ps = m == null ? null : m.GetParameters();
			return named[name] = m == null ? null : new Handler { m = m, n = ps.Length, p = ps.Length == 0 ? null : ps[0].ParameterType };
		}
		internal static bool Call(MonoBehaviour b, string name, object arg = null) {
			var h = Msg(b.GetType(), name);
			if (h == null) return false;
			try {
				var r = h.Invoke(b, arg) as IEnumerator;
				if (r != null) StartRoutine(b, r, name);
			} catch (Exception e) {
				Report(e);
			}
			return true;
		}
		internal static void Send(GameObject g, string name, object arg, SendMessageOptions o) {
			bool got = false;
			if (g.activeInHierarchy) foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray()) got |= !b.dead && Call(b, name, arg);
			if (!got && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void AddInvoke(MonoBehaviour b, string m, float t, float rate) { invokes.Add(new Invoking { b = b, m = m, at = now + t, rate = rate }); }

		internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator r, string name) {
			if (r == null) return null;
			if (!b.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!"); return null; }
			var c = new Coroutine { owner = b, it = r, name = name };
			routines.Add(c);
			c.Step();
			return c;
		}

		// Scene objects.
		internal static List<GameObject> Roots() { return objects.FindAll(g => !g.dead && g.transform.parent == null); }
		internal static List<GameObject> Tree(GameObject g, bool inactive) {
			var l = new List<GameObject>();
			if (inactive || g.activeInHierarchy) Walk(g, inactive, l);
			return l;
		}
		static void Walk(GameObject g, bool inactive, List<GameObject> l) {
			l.Add(g);
			foreach (var k in g.transform.kids) if (inactive || k.go.self) Walk(k.go, inactive, l);
		}
		internal static List<GameObject> Active() { return Roots().SelectMany(r => Tree(r, false)).ToList(); }
		internal static List<Object> FindAll(Type t) {
			var l = new List<Object>();
			foreach (var g in Active()) l.AddRange(g.comps.Cast<Object>().Prepend(g).Where(t.IsInstanceOfType));
			return l;
		}
		static IEnumerable<MonoBehaviour> Scripts(IEnumerable<GameObject> gs) { return gs.SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToArray(); }
		internal static string PathOf(GameObject g) {
			var p = g.transform.parent;
			return p == null ? g.name : PathOf(p.gameObject) + "/" + g.name;
		}
		// 2: the path from a root; 1: a path suffix or the name; 0: no match.
		internal static int PathMatch(GameObject g, string path) {
			string p = PathOf(g);
			if (p == path.TrimStart('/')) return 2;
			return !path.StartsWith("/") && p.EndsWith("/" + path) ? 1 : 0;
		}

		// Lifecycle.
		internal static bool CanAdd(Type t) {
			return !t.IsAbstract && !t.IsInterface && t != typeof(Transform) && t != typeof(Component) && t != typeof(Behaviour)
				&& t != typeof(MonoBehaviour) && t != typeof(Collider);
		}
		internal static Component Add(GameObject g, Type t, bool fill = true) {
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (g.Get(r.type) == null && CanAdd(r.type)) Add(g, r.type, fill);
			Component c;
			try {
				c = (Component)Activator.CreateInstance(t, true);
			} catch (Exception e) {
				Report(e);
				return null;
			}
			g.Attach(c);
			if (fill && g.placeholder) Fill(c, g);
			var b = c as MonoBehaviour;
			if (b != null && g.scene) {
				behaviours.Add(b);
				if (g.activeInHierarchy) Wake(b);
			}
			return c;
		}
		static void Wake(MonoBehaviour b) {
			b.awoke = true;
			Call(b, "Awake");
			if (b.on && !b.dead && b.go.activeInHierarchy) Call(b, "OnEnable");
		}
		internal static void EnabledChanged(MonoBehaviour b) {
			if (b.awoke && !b.dead && b.go.activeInHierarchy) Call(b, b.on ? "OnEnable" : "OnDisable");
		}
		internal static void ActiveChanged(GameObject g, bool was) {
			if (g.scene && was != g.activeInHierarchy) Toggle(g, !was);
		}
		// Deactivating or destroying an object stops its scripts' coroutines; disabling a script does not.
		static void StopRoutines(MonoBehaviour b) { foreach (var c in routines) if (ReferenceEquals(c.owner, b)) c.done = true; }
		static void Toggle(GameObject g, bool on) {
			foreach (var b in Scripts(new[] { g })) {
				if (b.dead) continue;
				if (!on) { if (b.awoke && b.on) Call(b, "OnDisable"); StopRoutines(b); }
				else if (!b.awoke) Wake(b);
				else if (b.on) Call(b, "OnEnable");
			}
			foreach (var k in g.transform.kids.ToArray()) if (k.go.self) Toggle(k.go, on);
		}
		// Brings a hierarchy built outside the scene (a view, a copy) into it: Awake and OnEnable as a scene load does.
		internal static void Enter(GameObject root) {
			var all = Tree(root, true);
			foreach (var g in all) g.scene = true;
			objects.AddRange(all);
			var bs = Scripts(all);
			behaviours.AddRange(bs);
			foreach (var b in bs) if (!b.awoke && !b.dead && b.go.activeInHierarchy) Wake(b);
		}

		internal static void DestroyLater(Object o, float t) { doomed.Add(new KeyValuePair<Object, double>(o, now + t)); }
		internal static void DestroyNow(Object o) {
			if ((object)o == null || o.dead) return;
			if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			var c = o as Component;
			var g = o as GameObject ?? (c != null ? c.go : null);
			if (g != null && !g.scene) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			if (c != null) g = null;
			var all = g != null ? Tree(g, true) : new List<GameObject>();
			IEnumerable<MonoBehaviour> bs = c is MonoBehaviour ? new[] { (MonoBehaviour)c } : Scripts(all);
			foreach (var b in bs) if (b.awoke && b.on && b.go.activeInHierarchy) Call(b, "OnDisable");
			foreach (var b in bs) if (b.awoke) Call(b, "OnDestroy");
			foreach (var b in bs) StopRoutines(b);
			if (c != null) c.go.comps.Remove(c);
			if (g != null) g.transform.Link(null);
			o.dead = true;
			foreach (var k in all.SelectMany(x => x.comps.Cast<Object>().Prepend(x))) k.dead = true;
			invokes.RemoveAll(i => i.b.dead);
		}

		// Levels.
		internal static AsyncOperation RequestLoad(string name) {
			var op = new AsyncOperation();
			if (!ViewIndex.Has(name)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				op.done = true;
			} else {
				level = name;
				loads.Add(op);
			}
			return op;
		}
		static void LoadNow() {
			string name = level;
			var ops = loads.ToArray();
			level = null;
			loads.Clear();
			foreach (var r in Roots()) if (!r.keep) DestroyNow(r);
			Application.level = name;
			foreach (var r in ViewIndex.Build(name, true)) Enter(r);
			foreach (var op in ops) op.done = true;
		}

		// A blank placeholder child, in the scene when its parent is.
		internal static GameObject Blank(GameObject parent, string name) {
			var g = new GameObject(name, false) { placeholder = true };
			if (parent != null) {
				g.layer = parent.layer;
				g.transform.Link(parent.transform);
				if (parent.scene) { g.scene = true; objects.Add(g); }
			}
			return g;
		}

		// Instantiate: copies the hierarchy with its components; the fields Unity serializes are copied, and
		// references into the copied hierarchy point at the copies.
		internal static Object Clone(Object o) {
			if ((object)o == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var comp = o as Component;
			var g = comp != null ? comp.go : o as GameObject;
			if (g == null) return o.Copy();
			var map = new Dictionary<object, object>();
			var pairs = new List<Component>();
			var n = CloneTree(g, null, map, pairs);
			n.name = g.name + "(Clone)";
			n.transform.localPosition = g.transform.position;
			n.transform.localRotation = g.transform.rotation;
			foreach (var c in pairs) CopyFields(c, map[c], map, 0);
			Enter(n);
			return (Object)map[o];
		}
		static GameObject CloneTree(GameObject g, Transform parent, Dictionary<object, object> map, List<Component> pairs) {
			var n = new GameObject(g.name, false) { layer = g.layer, tag = g.tag, self = g.self, placeholder = g.placeholder };
			map[g] = n;
			map[g.transform] = n.transform;
			Transform s = g.transform, t = n.transform;
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			t.Link(parent);
			foreach (var c in g.comps.Skip(1)) {
				var k = (Component)Activator.CreateInstance(c.GetType(), true);
				n.Attach(k);
				map[c] = k;
				pairs.Add(c);
			}
			foreach (var k in s.kids) CloneTree(k.go, t, map, pairs);
			return n;
		}
		static void CopyFields(object s, object d, Dictionary<object, object> map, int depth) {
			for (Type t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(All)) if (engine || Serialized(f)) f.SetValue(d, CopyValue(f.GetValue(s), map, depth));
			}
			var b = s as Behaviour;
			if (b != null) ((Behaviour)d).on = b.on;
		}
		static object CopyValue(object v, Dictionary<object, object> map, int depth) {
			object m;
			if (v == null || v is string || v.GetType().IsValueType || depth > 8) return v;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			var a = v as Array;
			if (a != null) {
				var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (IsList(v.GetType())) {
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in (IList)v) n.Add(CopyValue(x, map, depth + 1));
				return n;
			}
			if (!PlainSer(v.GetType())) return v;
			var p = New(v.GetType());
			CopyFields(v, p, map, depth + 1);
			return p;
		}

		// What Unity serializes: public or [SerializeField] instance fields, not readonly or [NonSerialized], of a
		// serializable type.
		internal static bool Serialized(FieldInfo f) {
			return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Ser(f.FieldType);
		}
		static bool Ser(Type t) {
			Type e = ElementType(t);
			// An array or list of arrays or lists passes here when its innermost element type
			// serializes, unlike Unity, which serializes no nested arrays or lists.
			if (e != null) return (!t.IsArray || t.GetArrayRank() == 1) && Ser(e);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.Namespace == "UnityEngine" || PlainSer(t);
		}
		static bool PlainSer(Type t) {
			// Here any [Serializable] generic class outside System namespaces counts, whereas
			// Unity 4 serializes no generic type other than List<>.
			return t.IsSerializable && !t.IsAbstract && !t.IsPrimitive && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& !(t.Namespace ?? "").StartsWith("System");
		}
		internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		// The element type of an array or a List<>, else null.
		internal static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }
		internal static object New(Type t) {
			try {
				return Activator.CreateInstance(t, true);
			} catch (MissingMethodException) {
				return FormatterServices.GetUninitializedObject(t);
			}
		}

		// Serialized-field filling on placeholders: null Component or GameObject fields get a blank child named
		// after the field, [Serializable] classes are made and filled, arrays and lists get their null elements
		// filled (children field0, field1 ...). At most 5 levels deep, and a type at most once inside itself.
		static readonly List<Type> filling = new List<Type>();
		// Fields a view sets to none: Unity keeps them null, so filling passes them by.
		internal static readonly List<KeyValuePair<object, string>> keptEmpty = new List<KeyValuePair<object, string>>();
		static bool TooDeep(Type t) { return filling.Count >= 5 || filling.Count(x => x == t) > 1; }
		internal static void Fill(object o, GameObject host) {
			Type ot = o.GetType();
			if (TooDeep(ot)) return;
			filling.Add(ot);
			try {
				for (Type t = ot; t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(All)) {
						if (!Serialized(f) || f.IsDefined(typeof(HideInInspector), true)) continue;
						if (keptEmpty.Exists(k => ReferenceEquals(k.Key, o) && k.Value == f.Name)) continue;
						Type ft = f.FieldType;
						object v = f.GetValue(o);
						Type e = ElementType(ft);
						if (e != null) {
							var l = (IList)v ?? (ft.IsArray ? Array.CreateInstance(e, 0) : (IList)Activator.CreateInstance(ft));
							for (int i = 0; i < l.Count; i++) if (l[i] == null) l[i] = Make(e, host, f.Name + i);
							f.SetValue(o, l);
						} else if (v == null) {
							f.SetValue(o, Make(ft, host, f.Name));
						}
					}
			} finally {
				filling.RemoveAt(filling.Count - 1);
			}
		}
		static object Make(Type t, GameObject host, string name) {
			if (TooDeep(t)) return null;
			var g = host.transform.kids.Select(k => k.go).FirstOrDefault(k => k.name == name);
			if (t == typeof(GameObject)) return g ?? Blank(host, name);
			if (typeof(Component).IsAssignableFrom(t)) {
				if (!CanAdd(t) && t != typeof(Transform)) return null;
				g = g ?? Blank(host, name);
				return g.Get(t) ?? Add(g, t);
			}
			if (!PlainSer(t) || t.IsValueType) return null;
			var x = New(t);
			Fill(x, g ?? Blank(host, name));
			return x;
		}
	}
}
