/*
 * One row of friend search results. Its setters fill the labels and avatar from a search entry,
 * and the add button asks the owning FriendFrame to add this user. The button is disabled once a
 * request is sent, and also when the user is the player or already a friend.
 */
using UnityEngine;

public class FriendSearchItem : MonoBehaviour
{
    private string _userId;
    public WebImage userAvatar;
    public UILabel nickName;
    public UISprite userSex;
    public UIButton addButton;

    [HideInInspector]
    public FriendFrame frame;

    /// <summary>
    /// The player and friend checks run only when PlayerManager.friendList is loaded; otherwise the
    /// button stays enabled, even for the player's own id.
    /// </summary>
    public string UserId
    {
        set
        {
            _userId = value;
            if (PlayerManager.friendList != null)
            {
                if (PlayerManager.PlayerInfo.Uid.Equals(_userId))
                {
                    DisableAddButton();
                }
                else
                {
                    foreach (Player player in PlayerManager.friendList)
                    {
                        if (player.Uid.Equals(_userId))
                        {
                            DisableAddButton();
                        }
                    }
                }
            }
        }
    }

    public string NickName
    {
        set { nickName.text = value; }
    }

    public string UserName
    {
        set {
            if (!string.IsNullOrEmpty(value))
            {
                userAvatar.url = GameConfigs.GetAvatarByUserName(value);
            }
        }
    }

    public string Sex
    {
        set
        {
            userSex.spriteName = "m".Equals(value) ? "img_male" : "img_female";
            userSex.MakePixelPerfect();
        }
    }

    public void AddFriend()
    {
        frame.AddFriend(_userId);
        DisableAddButton();
    }

    void DisableAddButton()
    {
        addButton.SetState(UIButtonColor.State.Disabled, true);
        BoxCollider box = addButton.GetComponent<BoxCollider>();
        box.enabled = false;
    }
}
