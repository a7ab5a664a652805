using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs calls some frames or seconds later. The calls live on one kept object whose Update ticks
/// them, so they run on the main thread, in the frame loop.
/// </summary>
public class FrameDelayCall : MonoBehaviour {
	public delegate void DelayCall();

	public class CallTimeObj {
		public DelayCall call;
		public object owner;
		public int dueFrame = -1;
		public float dueTime;
	}

	private static FrameDelayCall _instance;
	private List<CallTimeObj> _calls = new List<CallTimeObj>();
	private int _frame;

	private static FrameDelayCall instance {
		get {
			if (_instance == null) {
				GameObject go = new GameObject("_FrameDelayCall");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FrameDelayCall>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Runs call once, after the given number of frames (loop and callNow are not used). A call
	/// whose Unity owner is destroyed is dropped.
	/// </summary>
	public static void Add(DelayCall call, int frames, object owner = null, bool loop = false, bool callNow = false) {
		CallTimeObj obj = new CallTimeObj();
		obj.call = call;
		obj.owner = owner;
		obj.dueFrame = instance._frame + frames;
		instance._calls.Add(obj);
	}

	/// <summary>
	/// Runs call once, the given seconds later; with bindOwner, only while its Unity owner lives.
	/// </summary>
	public static CallTimeObj AddTime(DelayCall call, float seconds, object owner = null, bool bindOwner = false) {
		CallTimeObj obj = new CallTimeObj();
		obj.call = call;
		obj.owner = bindOwner ? owner : null;
		obj.dueTime = Time.time + seconds;
		instance._calls.Add(obj);
		return obj;
	}

	public static void removeTime(CallTimeObj obj) {
		instance._calls.Remove(obj);
	}

	void Update() {
		_frame++;
		foreach (CallTimeObj obj in _calls.ToArray()) {
			bool due = obj.dueFrame >= 0 ? _frame >= obj.dueFrame : Time.time >= obj.dueTime;
			if (!due || !_calls.Remove(obj)) {
				continue;
			}
			if (obj.owner is UnityEngine.Object && (UnityEngine.Object)obj.owner == null) {
				continue;
			}
			try {
				obj.call();
			} catch (Exception e) {
				Log.Exception(e);
			}
		}
	}
}
