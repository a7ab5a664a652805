// A small replacement for NGUI 3's tweens (UITweener, TweenPosition, TweenScale, TweenAlpha), EventDelegate
// and RealTime, written for this project from its callers. Tweens advance with the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UITweener : MonoBehaviour {
	public enum Method { Linear, EaseInOut }
	public enum Style { Once }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor, mSign = 1f;

	// Forward (1) or back (-1), over the duration; a tween of no duration ends at the next frame.
	float amountPerDelta { get { return mSign * (duration > 0f ? 1f / duration : 1000f); } }

	protected virtual void Update() {
		mFactor += amountPerDelta * RealTime.deltaTime;
		if (duration == 0f || mFactor > 1f || mFactor < 0f) {
			mFactor = Mathf.Clamp01(mFactor);
			// Disabled first: the last sample or a finish callback may start this tween again.
			enabled = false;
			Sample(mFactor, true);
			EventDelegate.Execute(onFinished);
		} else {
			Sample(mFactor, false);
		}
	}

	public void Sample(float factor, bool isFinished) {
		float v = Mathf.Clamp01(factor);
		if (method == Method.EaseInOut) v = v * v * (3f - 2f * v);
		OnUpdate(v, isFinished);
	}

	protected virtual void OnUpdate(float factor, bool isFinished) { }

	// Plays the tween the other way from where it is now.
	public void Toggle() {
		mSign = -mSign;
		enabled = true;
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	public static T Begin<T>(GameObject go, float duration) where T : UITweener {
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mSign = 1f;
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}

	// A tween of no duration jumps to its end at once.
	protected static T EndIfInstant<T>(T comp) where T : UITweener {
		if (comp.duration <= 0f) {
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenPosition : UITweener {
	public Vector3 from, to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) {
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		return EndIfInstant(comp);
	}
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one, to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale) {
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return EndIfInstant(comp);
	}
}

public class TweenAlpha : UITweener {
	public float from = 1f, to = 1f;
	UIRect mRect;

	UIRect rect {
		get {
			if (mRect == null) {
				mRect = GetComponent<UIRect>();
				if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			}
			return mRect;
		}
	}

	public float value {
		get { return rect != null ? rect.alpha : 1f; }
		set { if (rect != null) rect.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		return EndIfInstant(comp);
	}
}

// A callback list entry: a delegate, or a target's method by name with arguments (the view's wiring).
[Serializable]
public class EventDelegate {
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	public object[] parameters;
	Callback mCall;

	public EventDelegate() { }

	public EventDelegate(Callback call) { mCall = call; }

	public EventDelegate(MonoBehaviour target, string methodName) {
		this.target = target;
		this.methodName = methodName;
	}

	public EventDelegate(MonoBehaviour target, string methodName, params object[] parameters) : this(target, methodName) {
		this.parameters = parameters;
	}

	public bool isValid { get { return mCall != null || (target != null && !string.IsNullOrEmpty(methodName)); } }

	public bool Execute() {
		if (mCall != null) {
			mCall();
			return true;
		}
		if (!isValid) return false;
		object[] args = parameters ?? new object[0];
		MethodInfo m = null;
		foreach (MethodInfo x in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			if (x.Name == methodName && x.GetParameters().Length == args.Length) m = x;
		if (m == null) {
			Debug.LogError("EventDelegate: no method " + target.GetType().Name + "." + methodName + " taking " + args.Length);
			return false;
		}
		ParameterInfo[] ps = m.GetParameters();
		object[] call = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++) {
			// A view's object given for a component parameter stands for its component of that type.
			GameObject go = args[i] as GameObject;
			Type t = ps[i].ParameterType;
			call[i] = go != null && typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : args[i];
		}
		m.Invoke(target, call);
		return true;
	}

	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		// A copy: a callback may change the list.
		foreach (EventDelegate d in list.ToArray()) if (d != null) d.Execute();
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback call) {
		foreach (EventDelegate d in list) if (d != null && d.mCall == call) return d;
		EventDelegate ed = new EventDelegate(call);
		list.Add(ed);
		return ed;
	}

	public static void Set(List<EventDelegate> list, Callback call) {
		list.Clear();
		if (call != null) list.Add(new EventDelegate(call));
	}

	public static bool Remove(List<EventDelegate> list, Callback call) {
		return list.RemoveAll(d => d != null && d.mCall == call) > 0;
	}
}

// Time that ignores time scale; here it is the engine's simulated clock.
public static class RealTime {
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
