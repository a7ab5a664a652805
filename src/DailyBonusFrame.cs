/*
 * Shows a daily bonus popup only when the server's daily bonus config reports "islogin" as 0, and
 * lets the player claim the bonus. Show marks the frame as showing and calls AnalysisConfig,
 * either directly or as the callback of PlayerManager.LoadDailyBonusConfig when no config is
 * cached yet. AnalysisConfig fills the VIP and general descriptions from the cached bonus data, or
 * dismisses the frame. AcceptBonus sends the getbonus request, credits the returned golds, reloads
 * the config and user info, and then dismisses.
 */
using UnityEngine;
using System.Collections;

public class DailyBonusFrame : UIFrame
{
    public const string DAILY_BONUS_URL = "/main/daily.php";

    public UISprite vipSelection;
    public UILabel vipBonusDesc;
    public UILabel generalBonusDesc;

    /// <summary>
    /// Dismiss clears this flag, so a config callback that arrives after the frame was closed
    /// returns at once instead of reactivating it.
    /// </summary>
    private bool mIsShowing = false;

    public void Show()
    {
        mIsShowing = true;
        if (PlayerManager.sDailyBonusConfig == null)
        {
            PlayerManager.LoadDailyBonusConfig(AnalysisConfig);
        }
        else
        {
            AnalysisConfig();
        }
    }

    private void AnalysisConfig()
    {
        if(!mIsShowing) return;

        if (PlayerManager.sDailyBonusConfig == null)
        {
            return;
        }

        if (!GameApplication.IsInHall || !GameApplication.sHallManager.UIIsReady)
        {
            return;
        }

        // A missing key defaults to 0, so the frame is shown. Any non-zero value closes it
        // instead.
        int islogin = GameUtils.GetJsonIntSafely(PlayerManager.sDailyBonusConfig, "islogin", 0);
        if (islogin == 0)
        {
            gameObject.SetActive(true);
            // Example: VipLevel 0 tints the VIP row gray, and VipLevel 1 or more tints it white.
            if (PlayerManager.PlayerInfo.VipLevel > 0)
            {
                vipSelection.color = Color.white;
            }
            else
            {
                vipSelection.color = Color.gray;
            }
        
            string bonusDescs = PlayerManager.sBonusData[PlayerManager.BonusType.DAILY_BONUS];
            Hashtable dataH = MiniJSON.jsonDecode(bonusDescs) as Hashtable;
        
            vipBonusDesc.text = GameUtils.GetJsonStringSafely(dataH, "vip", string.Empty);
            generalBonusDesc.text = GameUtils.GetJsonStringSafely(dataH, "general", string.Empty);
        }
        else
        {
            Dismiss();
        }
        
    }

    public void AcceptBonus()
    {
        string qUrl = GameConfigs.sgHttpServerUrl + DAILY_BONUS_URL + "?ac=getbonus&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(qUrl, delegate(object data) {
            if (data == null)
            {
                return;
            }

            Log.Debug("On Accept daily Bonus:" + data.ToString());
            Hashtable resultH = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            if (resultH == null)
            {
                return;
            }

            int ret = GameUtils.GetJsonIntSafely(resultH, "ret", 0);

            if (ret == 0)
            {
                long golds = GameUtils.GetJsonLongSafely(resultH, "golds", 0);

                // The local gold total is raised before RefreshUserInfo, so the hall display and
                // the gain animation show the same amount.
                PlayerManager.PlayerInfo.Golds += golds;
                //update ui
                GameApplication.sHallManager.RefreshUserInfo();
                GameApplication.sHallManager.ShowObtainGoldAnim(golds);
            }
            else
            {
                AlertDialogBuilder.Builde(transform).SetNegativeButton(true).SetPositiveButton(false).SetContent("Can not Get the bonus.").Show();
            }

            //update config data
            PlayerManager.LoadDailyBonusConfig(null);
            // The config is reloaded with no callback, so the next Show reads the updated islogin
            // value.
            PlayerManager.AsyncUserInfoIfNeed(null);
            // Dismiss destroys the frame, so it only runs while the frame is still showing.
            if (mIsShowing) Dismiss();

        }, BGHttpRequest.RequestType.TEXT, false);
    }

    public void Dismiss()
    {
        mIsShowing = false;
        MonoApplication.UnregisteOnBackKeyListener(CloseFrame);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
