using UnityEngine;

/// <summary>
/// One row in the friend list; setting PlayerInfo fills in the name, the sex icon and the avatar.
/// </summary>
public class FriendItem : MonoBehaviour
{
    private Player _playerInfo;
    public FriendFrame friendFrame;
    public UITexture friendAvatar;
    public UILabel friendName;
    public UISprite friendSex;
    public Player PlayerInfo
    {
        get
        {
            return _playerInfo;
        }
        set
        {
            _playerInfo = value;
            if (_playerInfo != null)
            {
                friendName.text = _playerInfo.nickname;
                // Any value other than "m" shows the female icon.
                bool isMale = _playerInfo.Sex.Equals("m");
                friendSex.spriteName = isMale ? "img_male" : "img_female";
                friendSex.MakePixelPerfect();
                // The avatar is fetched only once for each Player; after that the cached texture
                // is reused. It is cached on the Player it was asked for, and shown only while
                // the row still shows that Player.
                if (_playerInfo.cachedAvatar == null)
                {
                    Player player = _playerInfo;
                    GameUtils.GetAvatarByName(player.Username, delegate(Texture data)
                        {
                            if (_playerInfo == player)
                                friendAvatar.mainTexture = data;
                            player.cachedAvatar = data;
                        }, false);
                }
                else
                {
                    friendAvatar.mainTexture = _playerInfo.cachedAvatar;
                }
            }
        }
    }

    private void OnClick()
    {
        friendFrame.SetCurSelectFriend(this);
    }

}
