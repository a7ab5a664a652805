/*
 * Fills a player card's labels and avatar from a Player, and opens the other-player card on the
 * root panel. The avatar comes from the player's cachedAvatar when set; otherwise it is fetched by
 * username, stored on the player for later cards, and shown only if the widget still exists.
 */
using UnityEngine;

/// <summary>
/// A player's card: avatar, name, id, chips, level, charms and wins. The own card is USER_INFO_PANEL,
/// another player's ENEMY_INFO_PANEL.
/// </summary>
public class UserInfoFrame : UIFrame
{
    public UITexture avatar;
    public UILabel nickname;
    public UILabel userId;
    public UILabel golds;
    public UILabel level;
    public UILabel charms;
    public UILabel wins;

    public Player UserInfo
    {
        set
        {
            Player player = value;
            nickname.text = player.nickname;
            userId.text = player.Uid;
            golds.text = "$" + player.Golds;
            level.text = "Lv." + player.Level;
            charms.text = player.Charms.ToString();
            // Wins over games played, e.g. 3 wins in 10 rounds shows "3/10".
            wins.text = player.WinRounds + "/" + player.GameRounds;
            if (player.cachedAvatar != null)
            {
                avatar.mainTexture = player.cachedAvatar;
                return;
            }
            GameUtils.GetAvatarByName(player.Username, delegate(Texture data)
            {
                player.cachedAvatar = data;
                // The card may be destroyed before the fetched texture arrives.
                if (avatar != null)
                {
                    avatar.mainTexture = data;
                }
            }, true);
        }
    }

    public static UIFrame ShowEnemyDetail()
    {
        return ShowFrame(Res.Prefabs.ENEMY_INFO_PANEL, GameUtils.GetRootPanel().transform, ShowStyle.STYLE_FADE_IN_OUT);
    }
}
