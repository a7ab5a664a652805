using UnityEngine;

/// <summary>
/// Scales a frame laid out for 1136x640 down so that it fits a narrower screen.
/// </summary>
public class ScreenAdaptor : MonoBehaviour {
	public void UpdateSize() {
		float scale = Mathf.Min(1f, (float)Screen.width / Screen.height * 640f / 1136f);
		transform.localScale = new Vector3(scale, scale, 1f);
	}
}
