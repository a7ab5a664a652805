using UnityEngine;

/// <summary>
/// A seat's prop button. A prop one player gives another flies from the giver's seat to the
/// receiver's, pops there and goes; its sprite is "prop_" + the prop id.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class GameProp : MonoBehaviour
{
	private const string PROP_SPRITE_PREFIX = "prop_";
	private const float FLY_TIME = 1.5f;

	public UISprite propStub;			//道具图模板，隐藏

	void Awake()
	{
		propStub.gameObject.SetActive(false);
	}

	public void ShowPropAnim(int propId, Transform from, Transform to)
	{
		GameObject prop = GameObject.Instantiate(propStub.gameObject) as GameObject;
		GameUtils.InitTransform(prop.transform, propStub.transform.parent, 0, 0);
		prop.GetComponent<UISprite>().spriteName = PROP_SPRITE_PREFIX + propId;
		prop.SetActive(true);
		Vector3 src = from.position;
		Vector3 dest = to.position;
		// Two thirds of the time flying, the last third popping up at the receiver.
		TweenFunc.Begin(prop, FLY_TIME, (float factor, bool isFinished) => {
			prop.transform.position = Vector3.Lerp(src, dest, Mathf.Min(factor * 1.5f, 1));
			prop.transform.localScale = (1 + Mathf.Max(factor * 3 - 2, 0)) * Vector3.one;
			if (isFinished) Destroy(prop);
		});
	}
}
