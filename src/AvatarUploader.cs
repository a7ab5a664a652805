using UnityEngine;

/// <summary>
/// Holds the avatar the player picked among its AvatarItem children.
/// </summary>
public class AvatarUploader : MonoBehaviour {

	private AvatarItem _selection;

	public void SetSelection(AvatarItem item)
	{
		_selection = item;
	}
}
