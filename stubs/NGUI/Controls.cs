// A small replacement for NGUI 3's input side (UIEventListener, UICamera, UIButtonColor, UIButton, UIToggle,
// UIInput, UISlider, UIPopupList), written for this project from its callers. They react to the OnClick a tap
// delivers and run their EventDelegate lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick() { if (onClick != null) onClick(gameObject); }

	public static UIEventListener Get(GameObject go) {
		UIEventListener l = go.GetComponent<UIEventListener>();
		return l != null ? l : go.AddComponent<UIEventListener>();
	}
}

public class UICamera : MonoBehaviour {
	// The last place pressed: the device stand-in puts the pointer there on a tap.
	public static Vector2 lastTouchPosition { get { return Input.mousePosition; } }

	public static Camera mainCamera { get { return Camera.main; } }

	// The camera that saw the current touch; there is one UI camera here.
	public static Camera currentCamera { get { return Camera.main; } }

	// Nothing has physics colliders here, so no ray hits anything.
	public static bool Raycast(Vector3 inPos, out RaycastHit hit) {
		hit = new RaycastHit();
		return false;
	}
}

public class UIButtonColor : UIWidgetContainer {
	public enum State { Normal, Hover, Pressed, Disabled }

	protected State mState;

	public State state { get { return mState; } }

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	public virtual void SetState(State state, bool instant) { mState = state; }
}

public class UIButton : UIButtonColor {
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

	// The sprite the button shows; it has no other sprites for its states here.
	public string normalSprite {
		get {
			if (mNormalSprite == null) {
				UISprite sp = GetComponent<UISprite>();
				if (sp != null) mNormalSprite = sp.spriteName;
			}
			return mNormalSprite;
		}
		set {
			mNormalSprite = value;
			UISprite sp = GetComponent<UISprite>();
			if (sp != null && !string.IsNullOrEmpty(value)) sp.spriteName = value;
		}
	}

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

public class UIToggle : UIWidgetContainer {
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool mIsActive;

	public bool value {
		get { return mIsActive; }
		set {
			if (mIsActive == value) return;
			mIsActive = value;
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick() { if (enabled) value = !value; }
}

public class UIInput : UIWidgetContainer {
	public UILabel label;
	[SerializeField] string mValue = "";
	string mDefaultText;

	// The label shows the text typed, or its own text while there is none.
	public string value {
		get { return mValue; }
		set {
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) {
				if (mDefaultText == null) mDefaultText = label.text;
				label.text = value.Length > 0 ? value : mDefaultText;
			}
		}
	}

	[Obsolete("Use 'value' instead")]
	public string text { get { return value; } set { this.value = value; } }
}

public class UISlider : UIWidgetContainer {
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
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
