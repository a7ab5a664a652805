/*
 * Fills one row of a ranking list: the setters push a player's avatar, nickname, position and
 * score into NGUI widgets, and the score text is prefixed according to which ranking the row
 * belongs to.
 */
using UnityEngine;

public class RankingItem : MonoBehaviour
{
    public enum Category {
        RANK_GOLD,      //0, 财富排行
        RANK_CHARM,     //1, 排行排行（玩家魅力值）
        RANK_WINS,      //2, 赢局排行
    };

    public Category category;
    public WebImage avatar;
    public UILabel nickname;
    public UILabel sortLabel;
    public UISprite sortSprite;
    public UILabel record;

    public string UserName {
        set {
            if (!string.IsNullOrEmpty(value)) {
                // The texture arrives through a callback, which checks that the avatar widget and
                // its target still exist before assigning it; a null or empty name requests
                // nothing.
                GameUtils.GetAvatarByName(value, delegate(Texture data) {
                    if (avatar != null && avatar.target != null) {
                        avatar.target.mainTexture = data;
                    }
                }, true);
            }
        }
    }
    public string NickName {
        set {
            nickname.text = value;
        }
    }
    public int SortIndex {
        set {
            // Positions 1 to 3 use medal sprites named rank_icon_1 to rank_icon_3; zero, negative
            // and larger values are shown as plain text.
            if (value > 0 && value <= 3) {
                // Sprite-based
                sortLabel.gameObject.SetActive(false);
                sortSprite.gameObject.SetActive(true);

                sortSprite.spriteName = "rank_icon_" + value;
                sortSprite.MakePixelPerfect();
            }
            else {
                // Label-based
                sortLabel.gameObject.SetActive(true);
                sortSprite.gameObject.SetActive(false);

                sortLabel.text = value.ToString();
            }
        }
    }
    public string rankingData {
        set {
            // Only the gold ranking adds a dollar sign, so a value of 5000 shows as the localized
            // label followed by ": $5000".
            switch (category) {
                case Category.RANK_GOLD:
                    record.text = Localization.Get("ranking_golds") + ": $" + value;
                    break;
                case Category.RANK_CHARM:
                    record.text = Localization.Get("ranking_charms") + ": " + value;
                    break;
                case Category.RANK_WINS:
                    record.text = Localization.Get("ranking_wins") + ": " + value;
                    break;
            }
        }
    }
}
