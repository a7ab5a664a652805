using UnityEngine;

/// <summary>
/// A texture that shows the image at url once it has been fetched.
/// </summary>
public class WebImage : MonoBehaviour
{
    public UITexture target;

    public string url
    {
        set
        {
            GameUtils.ExecQuery(value, delegate(object data)
            {
                // The row may be gone by the time the image arrives.
                Texture texture = data as Texture;
                if (texture != null && target != null)
                {
                    target.mainTexture = texture;
                }
            }, BGHttpRequest.RequestType.IMAGE, true);
        }
    }
}
