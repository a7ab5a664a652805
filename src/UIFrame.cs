/*
 * Base for popup frames that are loaded from a prefab, parented, animated in, and later animated
 * out and returned to Res. ShowFrame instantiates or reuses the object, finds its UIFrame on the
 * root or a child, records the root, style and prefab key, then plays the entry animation that
 * ends in OnActive. CloseFrame runs onDismiss, plays the matching exit animation unless told to
 * skip it, then calls OnClose, deactivates the root, hands it back to Res and removes the back-key
 * listener that Start added.
 */
using UnityEngine;

public class UIFrame : MonoBehaviour {

	public enum ShowStyle
	{
		STYLE_NONE = 0,
		STYLE_DROP_DOWN_UP = 1,
		STYLE_FADE_IN_OUT = 2,
		STYLE_FLY_IN_OUT = 3,
	};

	/// <summary>
	/// Chosen in ShowFrame and used for both the entry and the exit animation.
	/// </summary>
	protected ShowStyle showStyle;

	public UIPanel framePanel;
	/// <summary>
	/// The prefab root, which may be a parent of this component's object; it is what gets
	/// deactivated and dumped.
	/// </summary>
	[HideInInspector]
	public GameObject frameObj;

	public delegate void SimpleDelegate();
	public SimpleDelegate onDismiss;

	private Res.Prefabs _prefabs;
	/// <summary>
	/// Start position of the fade-in, reused as the fade-out target so the frame shrinks back to
	/// where it came from.
	/// </summary>
	private Vector3 _fadeInPos;
	void Start()
	{
		if (framePanel == null) {
			framePanel = GetComponent<UIPanel>();
		}

		MonoApplication.RegisteOnBackKeyListener(CloseFrame);
	}
	
	public void Close ()
	{
		CloseFrame ();
	}
	public void CloseImmediately()
	{
		CloseFrame (true);
	}
	protected bool CloseFrame()
	{
		return CloseFrame(false);
	}
	/// <summary>
	/// onDismiss fires at once, before any exit animation; the method returns false in every case.
	/// </summary>
	protected bool CloseFrame(bool immediately = false)
	{
		if (onDismiss != null)
			onDismiss ();
		if (immediately) {
			OnClose();
			frameObj.SetActive(false);
			Res.Dump(_prefabs, frameObj);
			MonoApplication.UnregisteOnBackKeyListener(CloseFrame);
		} else
						ShowCloseAnim (delegate {
								OnClose ();
								frameObj.SetActive (false);
								Res.Dump (_prefabs, frameObj);
								MonoApplication.UnregisteOnBackKeyListener (CloseFrame);
						});

		return false;
	}

	void ShowCloseAnim(EventDelegate.Callback onFinish)
	{
		UITweener tweener = null;

		switch (showStyle) {
		case ShowStyle.STYLE_DROP_DOWN_UP:
			// Drop-down frames leave by moving up to y 960 in 0.5 seconds.
			tweener = TweenPosition.Begin(gameObject, 0.5f, new Vector3 (0, 960, 0));
			tweener.SetOnFinished(onFinish);
			break;
		case ShowStyle.STYLE_FADE_IN_OUT:
			Vector3 beginScale = transform.localScale;
			Vector3 endScale = new Vector3(0.1f, 0.1f, 0.1f);
			// Fading out shrinks to a tenth of the scale, moves back to _fadeInPos and fades the
			// panel to zero.
			tweener = TweenFunc.Begin(gameObject,Common.Constants.COMMON_FRAME_ANIM_DURATION, delegate(float factor, bool isFinished) {
				transform.localPosition = Vector3.Lerp(Vector3.zero, _fadeInPos, factor);
				transform.localScale = Vector3.Lerp(beginScale, endScale, factor);
				framePanel.alpha = Mathf.Lerp(1f, 0f, factor);
				if(isFinished && onFinish != null)
					onFinish();
			});
			tweener.method = UITweener.Method.EaseInOut;
			break;
		case ShowStyle.STYLE_FLY_IN_OUT:
			tweener = TweenPosition.Begin(gameObject, Common.Constants.COMMON_FRAME_ANIM_DURATION, new Vector3(-1136f, 0, 0));
			tweener.method = UITweener.Method.EaseInOut;
			tweener.SetOnFinished(onFinish);
			break;
		case ShowStyle.STYLE_NONE:
			if(onFinish != null)
				onFinish();
			break;
		default:
			break;
		}
	}

	public virtual void Init(Transform parent)
	{

	}
	/// <summary>
	/// Runs after the entry animation; re-marks the panel and refits the adaptor for the current
	/// screen.
	/// </summary>
	public virtual void OnActive()
	{
		framePanel.SetDirty ();
		ScreenAdaptor adaptor = GetComponent<ScreenAdaptor>();
		if(adaptor != null)
			adaptor.UpdateSize();
	}
	public virtual void OnClose()
	{
	}

	public static UIFrame ShowFrame(Res.Prefabs fragmentPrefab, Transform parent, ShowStyle style = ShowStyle.STYLE_FADE_IN_OUT, float PosX = 0, float PosY = 0, GameObject frameObj = null)
	{
		// A passed frameObj is reused instead of loading the prefab.
		if(frameObj == null)
			frameObj = Res.LoadGameObject(fragmentPrefab, true);
		if(frameObj == null)
			return null;
		// The layer is copied from the parent so the frame renders with it.
		frameObj.layer = parent.gameObject.layer;
		UIFrame frame = frameObj.GetComponent<UIFrame>();
		if(frame == null){
			frame = frameObj.transform.GetComponentInChildren<UIFrame>();
			if(frame == null){
				Log.Error("Can not Load frame for:" + fragmentPrefab);
				return null;
			}
		}
		frame.frameObj = frameObj;
		// Init runs before showStyle and the prefab key are set and before the object is parented.
		frame.Init(parent);
		frame.showStyle = style;
		frame._prefabs = fragmentPrefab;
		GameUtils.InitTransform(frameObj.transform, parent, PosX, PosY);
		// STYLE_NONE returns here without calling OnActive, so the caller must activate such a
		// frame.
		if(style == ShowStyle.STYLE_NONE)
			return frame;
		return ShowFrame (frame);
	}

	protected static UIFrame ShowFrame(UIFrame frame)
	{
		Transform transfrom = frame.transform;
		UITweener tweener = null;
		switch (frame.showStyle) {
		case ShowStyle.STYLE_DROP_DOWN_UP:
			float offset = 30f;
			Vector3 tmpV = transfrom.localPosition;
			tweener = TweenFunc.Begin(frame.gameObject,1f,delegate(float factor, bool isFinished) {
				// A damped wobble: the offset is 30 * cos(7 * pi * f + pi / 2) * (1 - f), which is
				// 0 at f = 0, about -27.9 at f = 1/14 and 0 again at f = 1, so the frame settles
				// on its start position. tmpV is restored after each step so the base never
				// drifts.
				float diffY = offset * Mathf.Cos(factor * 7f * Mathf.PI + 90f*Mathf.Deg2Rad) * (1f - factor);
				tmpV.y += diffY;
				transfrom.localPosition = tmpV;
				tmpV.y -= diffY;
				if(isFinished)
					frame.OnActive();
			});
			break;
		case ShowStyle.STYLE_FADE_IN_OUT:
			// The frame starts at the last touch point, converted from screen to the frame's local
			// space, at a fifth of its scale and invisible, then moves to the centre while growing
			// and fading in from 0.3 alpha.
			Camera cam = UICamera.currentCamera;
			Vector3 viewportPoint = cam.ScreenToViewportPoint(new Vector3(UICamera.lastTouchPosition.x, UICamera.lastTouchPosition.y));
			Vector3 worldPoint = cam.ViewportToWorldPoint(viewportPoint);
			Vector3 beginP = transfrom.worldToLocalMatrix * worldPoint;
			transfrom.localPosition = beginP;
			frame._fadeInPos = beginP;
			UIRect frameRect = frame.GetComponent<UIRect>();
			if(frameRect == null)
				frameRect = frame.GetComponentInChildren<UIRect>();
			if(frameRect != null)
				frameRect.alpha = 0f;
			Vector3 beginS = new Vector3(0.2f,0.2f,0.2f);
			// The target scale is read after the adaptor refits and before the scale is shrunk;
			// reading it later would yield 0.2.
			Vector3 endS = transfrom.localScale;
			ScreenAdaptor adaptor = frame.GetComponent<ScreenAdaptor>();
			if(adaptor != null)
			{
				adaptor.UpdateSize();
				endS = adaptor.transform.localScale;
			}
			transfrom.localScale = beginS;
			tweener = TweenFunc.Begin(frame.gameObject, Common.Constants.COMMON_FRAME_ANIM_DURATION, delegate(float factor, bool isFinished) {
				transfrom.localScale = Vector3.Lerp(beginS, endS, factor);
				transfrom.localPosition = Vector3.Lerp(beginP, Vector3.zero, factor);
				if(frameRect != null)
					frameRect.alpha = Mathf.Lerp(0.3f, 1f, factor);
				// Child grids and selector widgets are re-laid out at full size before OnActive.
				if(isFinished)
				{
					UIGrid[] grids = transfrom.GetComponentsInChildren<UIGrid>();
					if(grids != null)
					{
						foreach(UIGrid grid in grids)
							grid.Reposition();
					}
					SelectorWidget[] widgets = transfrom.GetComponentsInChildren<SelectorWidget>();
					if(widgets != null)
					{
						foreach(SelectorWidget widget in widgets)
							widget.ResetPosition();
					}

					frame.OnActive();
				}
			});
			tweener.method = UITweener.Method.EaseInOut;
			break;
		case ShowStyle.STYLE_FLY_IN_OUT:
			// Flying frames slide in from x -1136 to the centre.
			Vector3 startPosition = new Vector3(-1136f, 0, 0);
			transfrom.localPosition = startPosition;
			tweener = TweenPosition.Begin(frame.gameObject, Common.Constants.COMMON_FRAME_ANIM_DURATION, Vector3.zero);
			tweener.method = UITweener.Method.EaseInOut;
			tweener.SetOnFinished(frame.OnActive);
			break;
		case ShowStyle.STYLE_NONE:
			frame.OnActive();
			break;
		default:
			frame.OnActive();
			break;
		}
		return frame;
	}
}
