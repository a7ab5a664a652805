// Stand-in for Unity 4's UnityEngine.GameObject: components, active state, messages and the finds. Objects
// of a view (scene or prefab from the view index) are placeholders: a component asked for and missing is
// added on demand while the object lives, as the missing scene and prefab files would have held it.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	/// <summary>
	/// Components live in a list whose first entry is the Transform attached by the constructor,
	/// and activeInHierarchy is recomputed up the parent chain on every read.
	/// </summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal bool self = true, scene, keep, placeholder;
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene) {
			this.name = name;
			Attach(new Transform());
			if (inScene) { scene = true; Frames.objects.Add(this); }
		}
		internal void Attach(Component c) { c.go = this; comps.Add(c); }

		public Transform transform { get { return (Transform)comps[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { var p = transform.parent; return self && (p == null || p.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value) {
			if (self == value) return;
			bool was = activeInHierarchy;
			self = value;
			Frames.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Frames.Add(this, type); }

		internal Component Get(Type t) {
			foreach (var c in comps) if (t.IsInstanceOfType(c) && !c.dead) return c;
			return null;
		}
		Component OnDemand(Type t) { return placeholder && !dead && Frames.CanAdd(t) ? AddComponent(t) : null; }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return Get(type) ?? OnDemand(type); }
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type) {
			foreach (var g in Frames.Tree(this, false)) { var c = g.Get(type); if (c != null) return c; }
			return OnDemand(type);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component {
			var l = new List<T>();
			foreach (var g in Frames.Tree(this, includeInactive)) foreach (var c in g.comps) if (c is T) l.Add((T)c);
			return l.ToArray();
		}
		/// <summary>
		/// Inactive parents are searched too, unlike Unity, which returns components only from
		/// active objects.
		/// </summary>
		public T GetComponentInParent<T>() where T : Component {
			for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.Get(typeof(T)); if (c != null) return (T)c; }
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Frames.Send(this, methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { Frames.Send(this, methodName, null, options); }

		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public static GameObject Find(string name) {
			foreach (var g in Frames.Active()) if (Frames.PathMatch(g, name) > 0) return g;
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) {
			foreach (var g in Frames.Active()) if (g.tag == tag) return g;
			return null;
		}
	}
}
