using UnityEngine;

/// <summary>
/// A short message (the Res TOAST view) shown on the root panel for some seconds:
/// Toast.Build().SetContent(text).Show(3f).
/// </summary>
public class Toast : MonoBehaviour {
	public UILabel content;

	private Vector3 _position = Vector3.zero;

	public static Toast Build() {
		return Res.LoadGameObject(Res.Prefabs.TOAST).GetComponent<Toast>();
	}

	public Toast SetContent(string text) {
		content.text = text;
		return this;
	}

	public Toast SetPostion(Vector3 position) {
		_position = position;
		return this;
	}

	public void Show(float seconds) {
		GameUtils.InitTransform(transform, GameUtils.GetRootPanel().transform, _position.x, _position.y);
		FrameDelayCall.AddTime(() => {
			Res.Dump(Res.Prefabs.TOAST, gameObject);
		}, seconds);
	}
}
