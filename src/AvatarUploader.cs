using UnityEngine;

/// <summary>
/// Holds the avatar the player picked among its AvatarItem children.
/// </summary>
public class AvatarUploader : MonoBehaviour {

	public AvatarItem Selection { get; private set; }

	public void SetSelection(AvatarItem item)
	{
		Selection = item;
	}
}
