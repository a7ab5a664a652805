using UnityEngine;

/// <summary>
/// Builds a message dialog (the "Prefabs/AlertDialog" view: a Content label and the
/// PositiveButton and NegativeButton, each with a Label) on the given parent. A button closes the
/// dialog, then calls its callback, if any. The positive button reads "OK" and the negative one
/// "Cancel" unless given a text.
/// </summary>
public class AlertDialogBuilder {
	private Transform _parent;
	private string _content = string.Empty;
	private bool _showPositive = true;
	private bool _showNegative = true;
	private string _positiveText;
	private string _negativeText;
	private UIEventListener.VoidDelegate _onPositive;
	private UIEventListener.VoidDelegate _onNegative;

	public static AlertDialogBuilder Builde(Transform parent) {
		AlertDialogBuilder builder = new AlertDialogBuilder();
		builder._parent = parent;
		return builder;
	}

	public AlertDialogBuilder SetContent(string content) {
		_content = content;
		return this;
	}

	public AlertDialogBuilder SetPositiveButton(bool show, string text, UIEventListener.VoidDelegate onClick) {
		_showPositive = show;
		_positiveText = text;
		_onPositive = onClick;
		return this;
	}

	public AlertDialogBuilder SetPositiveButton(bool show, UIEventListener.VoidDelegate onClick = null) {
		return SetPositiveButton(show, null, onClick);
	}

	public AlertDialogBuilder SetNegativeButton(bool show, string text, UIEventListener.VoidDelegate onClick) {
		_showNegative = show;
		_negativeText = text;
		_onNegative = onClick;
		return this;
	}

	public AlertDialogBuilder SetNegativeButton(bool show, UIEventListener.VoidDelegate onClick = null) {
		return SetNegativeButton(show, null, onClick);
	}

	public void Show() {
		GameObject dialog = Object.Instantiate(Resources.Load("Prefabs/AlertDialog")) as GameObject;
		GameUtils.InitTransform(dialog.transform, _parent);
		dialog.transform.Find("Content").GetComponent<UILabel>().text = _content;
		SetupButton(dialog, "PositiveButton", _showPositive, _positiveText ?? Localization.Get("btn_ok"), _onPositive);
		SetupButton(dialog, "NegativeButton", _showNegative, _negativeText ?? Localization.Get("btn_cancel"), _onNegative);
	}

	private static void SetupButton(GameObject dialog, string name, bool show, string text, UIEventListener.VoidDelegate onClick) {
		Transform button = dialog.transform.Find(name);
		button.gameObject.SetActive(show);
		button.Find("Label").GetComponent<UILabel>().text = text;
		UIEventListener.Get(button.gameObject).onClick = (go) => {
			Object.Destroy(dialog);
			if (onClick != null) {
				onClick(go);
			}
		};
	}
}
