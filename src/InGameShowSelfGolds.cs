using UnityEngine;

/// <summary>
/// Shows the local user's stake for the turn, on the label it sits on.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class InGameShowSelfGolds : MonoBehaviour
{
	public static InGameShowSelfGolds intance = null;

	public long selfGold
	{
		set { GetComponent<UILabel>().text = value.ToString(); }
	}

	void Awake()
	{
		intance = this;
	}
}
