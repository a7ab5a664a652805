// A small replacement for NGUI 3's input side (UIEventListener, UICamera, UIButtonColor, UIButton, UIToggle,
// UIInput, UISlider, UIPopupList), written for this project from its callers. They react to the messages a
// tap delivers (OnPress, OnClick, OnSubmit...) and run their EventDelegate lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick, onDoubleClick;
	public BoolDelegate onPress, onSelect, onHover;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnDoubleClick() { if (onDoubleClick != null) onDoubleClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }
	void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	public static UIEventListener Get(GameObject go) {
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}
}

public class UICamera : MonoBehaviour {
	static List<UICamera> list = new List<UICamera>();
	static Vector2 mLastTouch;
	static bool mTouched;

	// The last place pressed; before any press is seen, where the pointer is.
	public static Vector2 lastTouchPosition {
		get { return mTouched ? mLastTouch : (Vector2)Input.mousePosition; }
		set { mLastTouch = value; mTouched = true; }
	}

	public Camera cachedCamera {
		get {
			Camera c = GetComponent<Camera>();
			return c != null ? c : Camera.main;
		}
	}

	public static Camera mainCamera {
		get {
			UICamera ui = list.Find(c => c != null);
			return ui != null ? ui.cachedCamera : Camera.main;
		}
	}

	// The camera that saw the current touch; there is one UI camera here.
	public static Camera currentCamera { get { return mainCamera; } }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Update() {
		if (Input.touchCount > 0) lastTouchPosition = Input.GetTouch(0).position;
		else if (Input.GetMouseButtonDown(0)) lastTouchPosition = Input.mousePosition;
	}

	// Nothing has physics colliders here, so no ray hits anything.
	public static bool Raycast(Vector3 inPos, out RaycastHit hit) {
		hit = new RaycastHit();
		return false;
	}
}

public class UIButtonColor : UIWidgetContainer {
	public enum State { Normal, Hover, Pressed, Disabled }

	protected State mState;

	public State state { get { return mState; } set { SetState(value, false); } }

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	public virtual void SetState(State state, bool instant) { mState = state; }

	protected virtual void OnPress(bool isPressed) {
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}
}

public class UIButton : UIButtonColor {
	public static UIButton current;

	public string hoverSprite, pressedSprite, disabledSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] string mNormalSprite;

	// Off when the component or its collider is off, as NGUI's raycast would miss it.
	public override bool isEnabled {
		get {
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set {
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	UISprite sprite { get { return GetComponent<UISprite>(); } }

	public string normalSprite {
		get {
			if (mNormalSprite == null) {
				UISprite sp = sprite;
				if (sp != null) mNormalSprite = sp.spriteName;
			}
			return mNormalSprite;
		}
		set {
			mNormalSprite = value;
			if (mState == State.Normal) SetSprite(value);
		}
	}

	public override void SetState(State state, bool instant) {
		string normal = normalSprite;
		base.SetState(state, instant);
		string s = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : null;
		SetSprite(string.IsNullOrEmpty(s) ? normal : s);
	}

	void SetSprite(string name) {
		UISprite sp = sprite;
		if (sp != null && !string.IsNullOrEmpty(name)) sp.spriteName = name;
	}

	void OnClick() {
		if (current != null || !isEnabled) return;
		current = this;
		try {
			EventDelegate.Execute(onClick);
		} finally {
			current = null;
		}
	}
}

public class UIToggle : UIWidgetContainer {
	static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group;
	public bool startsActive, optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mSet, mIsActive;

	public bool value {
		get { return mSet ? mIsActive : startsActive; }
		set {
			bool was = this.value;
			mSet = true;
			mIsActive = value;
			if (was == value) return;
			if (value && group != 0)
				foreach (UIToggle t in list.ToArray()) if (t != this && t != null && t.group == group) t.value = false;
			UIToggle before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void OnClick() {
		if (enabled && (!value || group == 0 || optionCanBeNone)) value = !value;
	}
}

public class UIInput : UIWidgetContainer {
	public static UIInput current;

	public UILabel label;
	public int characterLimit;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";
	string mDefaultText;

	public string value {
		get { return mValue; }
		set {
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			if (label != null) {
				if (mDefaultText == null) mDefaultText = label.text;
				label.text = value.Length > 0 ? value : mDefaultText;
			}
			Fire(onChange);
		}
	}

	[Obsolete("Use 'value' instead")]
	public string text { get { return value; } set { this.value = value; } }

	void OnSubmit() { Fire(onSubmit); }

	void Fire(List<EventDelegate> l) {
		UIInput before = current;
		current = this;
		EventDelegate.Execute(l);
		current = before;
	}
}

public class UISlider : UIWidgetContainer {
	public static UISlider current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			UISlider before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}
}

public class UIPopupList : UIWidgetContainer {
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue;

	// Setting the selection runs onChange, except from inside this list's own onChange.
	public string value {
		get { return mValue; }
		set {
			mValue = value;
			if (current == this) return;
			UIPopupList before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	// The first selection is announced at start, as NGUI does.
	void Start() { value = mValue ?? (items.Count > 0 ? items[0] : null); }
}
