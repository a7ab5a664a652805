// Stand-in for Unity 4's UnityEngine.Behaviour and MonoBehaviour (enabled, Invoke, coroutines) and the
// coroutine yield types: Coroutine, WaitForSeconds and AsyncOperation. The frame loop (StandIn.Frames) runs them.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine {
	public class Behaviour : Component {
		internal bool on = true;
		public bool enabled {
			get { return on; }
			set { if (on == value) return; on = value; var b = this as MonoBehaviour; if (b != null) Frames.EnabledChanged(b); }
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoke, started;

		public void Invoke(string methodName, float time) { Frames.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Frames.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Frames.invokes.RemoveAll(i => ReferenceEquals(i.b, this)); }
		public void CancelInvoke(string methodName) { Frames.invokes.RemoveAll(i => ReferenceEquals(i.b, this) && i.m == methodName); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Frames.StartRoutine(this, routine, null); }
		public void StopCoroutine(string methodName) { foreach (var c in Frames.routines) if (ReferenceEquals(c.owner, this) && c.name == methodName) c.done = true; }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator it;
		internal string name;
		internal bool done;
		internal object wait;
		internal double until;
		internal int last;

		internal void Step() {
			last = Time.frameCount;
			try {
				if (!it.MoveNext()) { done = true; return; }
			} catch (Exception e) {
				done = true;
				Frames.Report(e);
				return;
			}
			object y = it.Current;
			if (y is IEnumerator) y = owner.StartCoroutine((IEnumerator)y);
			var w = y as WaitForSeconds;
			if (w != null) until = Frames.now + w.seconds;
			wait = y;
		}

		internal bool Ready() {
			if (done || last == Time.frameCount) return false;
			if (wait is WaitForSeconds) return Frames.now + 1e-6 >= until;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is WWW) return ((WWW)wait).isDone;
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		internal bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// In this stub progress is only 0 until the operation is done and 1 after; Unity reports
		/// fractions between them while it loads.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
	}
}
