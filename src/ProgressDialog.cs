using UnityEngine;

/// <summary>
/// A modal progress bar with a cancel button. Its cancel button calls Dismiss(true), which hides
/// the dialog and tells onCancel; Dismiss(false) only hides it.
/// </summary>
public class ProgressDialog : MonoBehaviour {
	public UISlider progressBar;
	public UILabel progressText;

	public VoidDelegate onCancel;

	public void Show() {
		gameObject.SetActive(true);
	}

	public bool IsShowing() {
		return gameObject.activeSelf;
	}

	public void SetProgress(float degree) {
		degree = Mathf.Clamp01(degree);
		progressBar.value = degree;
		progressText.text = Mathf.RoundToInt(degree * 100) + "%";
	}

	public float GetDegree() {
		return progressBar.value;
	}

	public void SetOnCancelListener(VoidDelegate listener) {
		onCancel = listener;
	}

	public void Dismiss(bool cancel) {
		gameObject.SetActive(false);
		if (cancel && onCancel != null) {
			onCancel();
		}
	}
}
