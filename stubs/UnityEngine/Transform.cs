// Stand-in for Unity 4's UnityEngine.Transform: the hierarchy and the local and world placement. On a live
// placeholder (an object of a view), a child asked for by name or index and missing is made blank.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();
		public Vector3 localPosition, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		internal Transform() { }

		// Setting the parent keeps the world placement, as in Unity.
		public Transform parent {
			get { return par; }
			set {
				if (value == par) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				bool was = go.activeInHierarchy;
				Link(value);
				position = p;
				rotation = r;
				localScale = value == null ? s : Div(s, value.lossyScale);
				Frames.ActiveChanged(go, was);
			}
		}
		internal void Link(Transform p) {
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }

		public Vector3 position {
			get { return par == null ? localPosition : par.TransformPoint(localPosition); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 lossyScale { get { return par == null ? localScale : Vector3.Scale(par.lossyScale, localScale); } }

		public Vector3 TransformPoint(Vector3 p) {
			p = localPosition + localRotation * Vector3.Scale(localScale, p);
			return par == null ? p : par.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (par != null) p = par.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}
		public Matrix4x4 worldToLocalMatrix {
			get {
				var m = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Div(Vector3.one, localScale)) * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
					* Matrix4x4.TRS(-localPosition, Quaternion.identity, Vector3.one);
				return par == null ? m : m * par.worldToLocalMatrix;
			}
		}

		public Transform root { get { return par == null ? this : par.root; } }
		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index) {
			while (index >= kids.Count && go.placeholder && !go.dead) Frames.Blank(go, "Child" + kids.Count);
			return kids[index];
		}
		public Transform Find(string name) {
			Transform t = this;
			foreach (var s in name.Split('/')) {
				Transform c = null;
				foreach (var k in t.kids) if (k.name == s) { c = k; break; }
				if (c == null && t.go.placeholder && !t.go.dead) c = Frames.Blank(t.go, s).transform;
				if (c == null) return null;
				t = c;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
		// As Unity's, it walks the children by index, so a child detached on the way shifts the rest.
		public IEnumerator GetEnumerator() { for (int i = 0; i < kids.Count; i++) yield return kids[i]; }
	}
}
