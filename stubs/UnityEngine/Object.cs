// Stand-in for Unity 4's UnityEngine.Object: the base of engine objects, with Unity's equality (a destroyed
// object == null), Instantiate (a copy of a whole hierarchy), Destroy and the scene-wide finds.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	public class Object {
		static int lastId;
		internal int id = ++lastId;
		internal bool dead;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return (o == null || o is Object) && this == (Object)o; }
		public override int GetHashCode() { return id; }

		static bool Alive(Object o) { return (object)o != null && !o.dead; }
		public static bool operator ==(Object a, Object b) { bool x = Alive(a), y = Alive(b); return x && y ? (object)a == (object)b : x == y; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		internal Object Copy() { var c = (Object)MemberwiseClone(); c.id = ++lastId; return c; }

		public static Object Instantiate(Object original) { return Frames.Clone(original); }
		public static void Destroy(Object obj, float t = 0f) { if (Alive(obj)) Frames.DestroyLater(obj, t); }
		public static void DestroyImmediate(Object obj) { Frames.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj) {
			var c = obj as Component;
			var g = c != null ? c.gameObject : obj as GameObject;
			if (g != null) g.transform.root.gameObject.keep = true;
		}
		public static Object FindObjectOfType(Type type) { var l = Frames.FindAll(type); return l.Count > 0 ? l[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}
}
