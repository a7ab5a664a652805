using UnityEngine;

/// <summary>
/// The panel that explains the poker types; it pops up on Show and closes when tapped.
/// </summary>
public class PokerIntro : MonoBehaviour
{
	public void Show()
	{
		transform.localScale = new Vector3(0.1f, 0.1f, 1f);
		gameObject.SetActive(true);
		TweenScale.Begin(gameObject, 0.2f, Vector3.one);
	}

	void OnClick()
	{
		gameObject.SetActive(false);
	}
}
