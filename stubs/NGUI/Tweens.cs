// A small replacement for NGUI 3's tweens (UITweener, TweenPosition, TweenScale, TweenAlpha), EventDelegate
// and RealTime, written for this project from its callers. Tweens advance with the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using AnimationOrTween;
using UnityEngine;

public class UITweener : MonoBehaviour {
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime, mFactor, mDuration, mAmountPerDelta = 1000f;

	public float amountPerDelta {
		get {
			if (mDuration != duration) {
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * (mAmountPerDelta < 0f ? -1f : 1f);
			}
			return mAmountPerDelta;
		}
	}

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	public Direction direction { get { return amountPerDelta < 0f ? Direction.Reverse : Direction.Forward; } }

	protected virtual void Update() {
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? RealTime.time : Time.time;
		if (!mStarted) {
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;
		mFactor += amountPerDelta * delta;
		if (style == Style.Loop) {
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) {
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			} else if (mFactor < 0f) {
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}
		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f)) {
			mFactor = Mathf.Clamp01(mFactor);
			// Disabled first: the last sample or a finish callback may start this tween again.
			enabled = false;
			Sample(mFactor, true);
			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
		} else {
			Sample(mFactor, false);
		}
	}

	public void Sample(float factor, bool isFinished) {
		float v = Mathf.Clamp01(factor);
		switch (method) {
			case Method.EaseIn: v = v * v; break;
			case Method.EaseOut: v = 1f - (1f - v) * (1f - v); break;
			case Method.EaseInOut: v = v * v * (3f - 2f * v); break;
			case Method.BounceIn: v = 1f - Bounce(1f - v); break;
			case Method.BounceOut: v = Bounce(v); break;
		}
		OnUpdate(v, isFinished);
	}

	static float Bounce(float v) {
		if (v < 1f / 2.75f) return 7.5625f * v * v;
		if (v < 2f / 2.75f) { v -= 1.5f / 2.75f; return 7.5625f * v * v + 0.75f; }
		if (v < 2.5f / 2.75f) { v -= 2.25f / 2.75f; return 7.5625f * v * v + 0.9375f; }
		v -= 2.625f / 2.75f;
		return 7.5625f * v * v + 0.984375f;
	}

	protected virtual void OnUpdate(float factor, bool isFinished) { }

	// Plays the tween the other way from where it is now.
	public void Toggle() {
		mAmountPerDelta = -amountPerDelta;
		enabled = true;
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }

	public static T Begin<T>(GameObject go, float duration) where T : UITweener {
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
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
		MethodInfo best = null;
		foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
			if (m.Name != methodName) continue;
			if (best == null || m.GetParameters().Length == args.Length) best = m;
		}
		if (best == null) {
			Debug.LogError("EventDelegate: no method " + target.GetType().Name + "." + methodName);
			return false;
		}
		ParameterInfo[] ps = best.GetParameters();
		object[] call = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++) call[i] = Coerce(i < args.Length ? args[i] : null, ps[i].ParameterType);
		best.Invoke(target, call);
		return true;
	}

	static object Coerce(object a, Type t) {
		if (a == null || t.IsInstanceOfType(a)) return a == null && t.IsValueType ? Activator.CreateInstance(t) : a;
		if (t.IsEnum) return a is string ? Enum.Parse(t, (string)a, true) : Enum.ToObject(t, a);
		GameObject go = a as GameObject;
		Component c = a as Component;
		if (c != null) go = c.gameObject;
		if (go != null) return t == typeof(GameObject) ? (object)go : go.GetComponent(t);
		return Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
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
	public static float time { get { return Time.realtimeSinceStartup; } }

	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
