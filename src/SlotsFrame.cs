/*
 * Runs the one-arm-bandit slot screen. Start fetches the jackpot, the once flag and the winners
 * list, and fills the player panel. A spin press confirms the cost in a dialog or requests a spin
 * at once. A successful reply charges the spin locally, writes the result ids into the static
 * FruitId that each RollingSprites reads when it stops, starts every reel, and later ticks the
 * jackpot digits. When the digits settle, a win plays the gold animation and adds the player to
 * the winners list, and the spin button is enabled again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlotsFrame : UIFrame
{

    public RollingSprites[] rollingItems;
    string lottoValue;
    public UILabel[] NumText;
    long WinGolds;
    /// <summary>
    /// Result ids of the latest spin, 1-based, one per column; static so RollingSprites reads them
    /// without a reference. -1 marks no result.
    /// </summary>
    public static int[] FruitId = { -1, -1, -1 };
    public List<GameObject> RewardNameList = new List<GameObject>();
    public GameObject rewardGrid;

    public GameObject Spin;
    /// <summary>
    /// 1 asks for confirmation before a spin and 0 spins at once; the first reply sets it and a
    /// successful spin clears it.
    /// </summary>
    private int once;
    public UISprite record_Sprite;
    public UILabel playerName;
    public UITexture playweAvatar;
    public UILabel playerGolds;
    public UILabel playerLevel;
    public GameObject vipIcon;
    string change_handsel = string.Empty;
    void Awake()
    {

    }
    void Start()
    {
        AnalySlotsFirstData();
        SetupPlayerInfo();
    }

    void SetupPlayerInfo()
    {
        playerName.text = PlayerManager.PlayerInfo.nickname;
        playerLevel.text = "Lv." + PlayerManager.PlayerInfo.Level.ToString();
        vipIcon.SetActive(PlayerManager.PlayerInfo.VipLevel > 0);
        // The custom format "#,###" turns 0 into an empty string, so 0 is written out by hand;
        // 1234567 shows as $1,234,567 where the group separator is a comma.
        if (PlayerManager.PlayerInfo.Golds == 0)
        {
            playerGolds.text = "$ 0";
        }
        else
        {
            playerGolds.text = "$" + PlayerManager.PlayerInfo.Golds.ToString("#,###");
        }
        // The avatar is fetched only while none is cached on PlayerInfo, and a null texture leaves
        // the current image.
        if(PlayerManager.PlayerInfo.cachedAvatar == null)
        {
            GameUtils.GetAvatarByName(PlayerManager.PlayerInfo.Username, 
            (Texture data) => {
                if(data != null)
                {
                    playweAvatar.mainTexture = data;
					PlayerManager.PlayerInfo.cachedAvatar = data;
                }
            }, false);
        }
        else
        {
            playweAvatar.mainTexture = PlayerManager.PlayerInfo.cachedAvatar;
        }
        if (record_Sprite != null)
        {
            // Picks record_EN, record_CN or record_TW from the UI language, with EN for any other
            // language.
            string Langeuage = "EN";
            if (Localization.language == "English")
            {
                Langeuage = "EN";
            }
            else if (Localization.language == "zh_CN")
            {
                Langeuage = "CN";
            }
            else if (Localization.language == "zh_TW")
            {
                Langeuage = "TW";
            }
            record_Sprite.spriteName = "record_" + Langeuage;
        }
    }

    /// <summary>
    /// once == 1 (no spin yet) has the player confirm the cost in a dialog, whose confirm button
    /// calls SecondRequireData; once == 0 spins straight away.
    /// </summary>
    public void StartSlots()
    {
        // Clears the previous spin's results before a new one starts.
        WinGolds = 0;
        change_handsel = string.Empty;
        if (once == 1)
        {
            string message = Localization.Get("slots_tips4") + PlayerManager.PlayerInfo.OnceSloteGolds + Localization.Get("store_tab_jetton") + Localization.Get("slots_tips5");
            ShowDialogBox(message,false,ShowStyle.STYLE_FADE_IN_OUT);
        }
        else if (once == 0)
        {
            SecondRequireData();
        }
    }

    void SecondRequireData()
    {
        if (Spin != null)
        {
            // The collider stays off and the alpha halved until ShowSpinBtn restores them, so the
            // button can't be pressed while a request or a spin is under way.
            Spin.GetComponent<BoxCollider>().enabled = false;
            Color color = new Color(255, 255, 255);
            color.a = 0.5f;
            Spin.GetComponent<UISprite>().color = color;
        }
        AnalySlotsSecondData();
    }

    void ShowlotteryValue(string lotto)
    {
        if (NumText == null) return;
        for (int i = 0; i < NumText.Length; i++)
        {
            NumText[i].text = "0";
        }

        // Writes the string right to left: with "1234", NumText[0] gets 4 and NumText[3] gets 1,
        // and any further labels keep 0. NumText needs at least as many labels as the string has
        // characters.
        for (int i = 0; i < lotto.Length; i++)
        {
            NumText[lotto.Length - 1 - i].text = lotto.Substring(i, 1);
        }
    }

    /// <summary>
    /// Per-digit counters for the ticking animation; they keep counting across spins.
    /// </summary>
    int[] index = new int[12];

    void ChangeLotttoValue(string value)
    {
        // For one second, each tween callback queues a step that bumps the first value.Length
        // digit counters and shows each one mod 10, so those digits tick through 0 to 9; value is
        // used only for its length.
        TweenFunc.Begin(gameObject, 1, delegate(float factor, bool isFinished) {

            FrameDelayCall.Add(delegate()
            {
                for (int i = 0; i < value.Length; i++)
                {
                    NumText[i].text = index[i]++ % 10 + "";
                }
            }, 1);
            // At the end the real jackpot replaces the ticking digits. A win adds a winners row,
            // which enables spin when its tween ends; a loss enables spin at once.
            if (isFinished)
            {
                FrameDelayCall.Add(delegate()
                {
                    ShowlotteryValue(lottoValue);
                }, 3);
                if (WinGolds > 0)
                {
                    GameApplication.sHallManager.ShowObtainGoldAnim(WinGolds);
                    PlayerManager.AsyncUserInfoIfNeed();
                    SetupPlayerInfo();
                }
                print("WinGolds==>" + WinGolds);
                if (WinGolds > 0)
                {
                    FrameDelayCall.AddTime(delegate()
                    {
                        refreshRewardNamelist();
                    }, 2);
                }
                else
                {
                    ShowSpinBtn();
                }
            }
        });

    }

    void AnalySlotsFirstData()
    {
        // Asks for the slot parameters with the cached session; an empty reply, one that isn't a
        // JSON object, or a state other than 0 leaves the screen as it is.
        string url = GameConfigs.sgHttpServerUrl + "/activity/one-arm-bandit/param.php?&sk=" + PlayerManager.cachedSession;

        GameUtils.ExecQuery(url, delegate(object data)
        {
            if (data == null)
            {
                return;
            }
            Debug.Log("第一次请求老虎机数据==>" + data);
            Hashtable MessageInfo = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            if (MessageInfo == null)
            {
                return;
            }
            int state = GameUtils.GetJsonIntSafely(MessageInfo, "state", -1);
            if (state == 0)
            {
                lottoValue = GameUtils.GetJsonStringSafely(MessageInfo, "handsel", string.Empty);
                // A missing once defaults to 0, so the first press spins without a prompt.
                once = GameUtils.GetJsonIntSafely(MessageInfo, "once", 0);
                // win_users is expected as an array of objects with name and aol_win.
                ArrayList rewardNameList = MessageInfo["win_users"] as ArrayList;
                ShowlotteryValue(lottoValue);
                CopyRewardObj(rewardNameList);
            }
            else if (state == 1)
            {

            }
        });
    }

    public void AnalySlotsSecondData()
    {
        string url = GameConfigs.sgHttpServerUrl + "/activity/one-arm-bandit/index.php?&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            // Queued before the null check, so it runs after every reply; it shows the network
            // error only when this reply had no data, and that Sure-only dialog enables spin
            // again.
            FrameDelayCall.AddTime(delegate()
            {
                string tips = Localization.Get("network_loading_error");
                if (data == null)
                {
                    ShowDialogBox(tips,true,ShowStyle.STYLE_DROP_DOWN_UP);
                }
            }, 5.0f);
            if (data == null)
            {
                return;
            }
            Debug.Log("第二次请求老虎机数据==>" + data);
            Hashtable MessageInfo = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            if (MessageInfo == null)
            {
                return;
            }
            int state = GameUtils.GetJsonIntSafely(MessageInfo, "state", -1);
            if (state == 0)
            {
                // After a successful spin once is 0, so the next press goes straight to a
                // request. The spin cost is taken off the local gold before the profile is synced.
                once = 0;
                PlayerManager.PlayerInfo.Golds -= PlayerManager.PlayerInfo.OnceSloteGolds;
                PlayerManager.AsyncUserInfoIfNeed();
                SetupPlayerInfo();
                WinGolds = GameUtils.GetJsonLongSafely(MessageInfo, "win_golds", 0);
                lottoValue = GameUtils.GetJsonStringSafely(MessageInfo, "total_handsel", string.Empty);
                change_handsel = GameUtils.GetJsonStringSafely(MessageInfo, "change_handsel", string.Empty);
                // get_item is read as at most three ids, one per column in order.
                ArrayList fruitIndex = MessageInfo["get_item"] as ArrayList;
                for (int i = 0; i < fruitIndex.Count; i++)
                {
                    FruitId[i] = System.Convert.ToInt32(fruitIndex[i]);
                }

                // FruitId is filled before the reels start because each reel reads it when it
                // stops.
                foreach (RollingSprites rolling in rollingItems)
                {
                    rolling.StartRolling();
                }
                GameApplication.AudioController.PlayAudioEffect("wheel_button3");
                // The jackpot digits start ticking after a delay of 2.
                FrameDelayCall.AddTime(delegate()
                {
                    ChangeLotttoValue(change_handsel);
                }, 2);
            }
            else if (state == 1)
            {
                // State 1 is logged as the player not being logged in, and spin is simply enabled
                // again.
                print("玩家没有登录!");
                ShowSpinBtn();
            }
            else if (state == 2)
            {
                // State 2 is logged as too few chips; the dialog quotes SloteGolds, and its single
                // Sure button enables spin again.
                print("玩家筹码不足!");
                string message = Localization.Get("slots_tips6") + PlayerManager.PlayerInfo.SloteGolds + Localization.Get("slots_tips7");
                ShowDialogBox(message,true,ShowStyle.STYLE_FLY_IN_OUT);
            }
        });
    }


    public void InsuranceButton()
    {
        Res.Prefabs prefabs = Res.Prefabs.SlotsInstructionUI;
        ShowStyle style = ShowStyle.STYLE_DROP_DOWN_UP;
        UIFrame.ShowFrame(prefabs, base.transform.parent, style ,150, 13);
    }

    /// <summary>
    /// Rebuilds the winners list from scratch: old rows are destroyed, then one row per entry is
    /// placed 40 below the last, at y 0, -40, -80 and so on. The first entry that is not an object
    /// ends the list.
    /// </summary>
    void CopyRewardObj(ArrayList rewardNamelist = null)
    {
        for (int i = 0; i < RewardNameList.Count; i++)
        {

            Destroy(RewardNameList[i]);
        }
        float count = 0;
        RewardNameList.Clear();
        for (int i = 0; i < rewardNamelist.Count; i++)
        {
            Hashtable Nameitem = rewardNamelist[i] as Hashtable;
            if (Nameitem == null)
            {
                break;
            }
            string Name = GameUtils.GetJsonStringSafely(Nameitem, "name", string.Empty);
            string Gold = GameUtils.GetJsonStringSafely(Nameitem, "aol_win", string.Empty);
            GameObject nameObj = Res.LoadGameObject(Res.Prefabs.RewardName, true);
            nameObj.transform.parent = rewardGrid.transform;
            nameObj.transform.localScale = new Vector3(1f, 1f, 1f);
            nameObj.transform.localPosition = new Vector3(0f, count, 0f);
            nameObj.transform.FindChild("nameLabel").GetComponent<UILabel>().text = Name;
            nameObj.transform.FindChild("goldLabel").GetComponent<UILabel>().text = Gold;
            count -= 40f;
            RewardNameList.Add(nameObj);
        }
    }

    void refreshRewardNamelist()
    {
        // Every row slides 40 down over 0.2 seconds to make room at y 0.
        for (int i = 0; i < RewardNameList.Count; i++)
        {
            Vector3 oldpos = RewardNameList[i].transform.localPosition + new Vector3(0, -40, 0);
            TweenPosition.Begin(RewardNameList[i], 0.2f, oldpos);
        }
        GameObject nameObj = Res.LoadGameObject(Res.Prefabs.RewardName, true);
        nameObj.transform.parent = rewardGrid.transform;
        nameObj.transform.localScale = new Vector3(1f, 1f, 1f);
        nameObj.transform.localPosition = new Vector3(0f, 40, 0f);
        nameObj.transform.FindChild("nameLabel").GetComponent<UILabel>().text = PlayerManager.PlayerInfo.nickname;
        nameObj.transform.FindChild("goldLabel").GetComponent<UILabel>().text = System.Convert.ToString(WinGolds);
        // Each callback scales the new row's current y by 1 - factor, so it falls from 40 toward 0
        // and lands exactly on 0 when factor reaches 1.
        TweenFunc.Begin(nameObj, 0.2f, delegate(float factor, bool isFinished)
        {
            float poLastY = nameObj.transform.localPosition.y;
            nameObj.transform.localPosition = new Vector3(0f, poLastY * (1 - factor), 0f);
            if (isFinished)
            {
                print("我中奖了");
                // Rows at y <= -200 are removed, going backwards so that no row is skipped.
                for (int i = RewardNameList.Count - 1; i >= 0; i--)
                {
                    Vector3 pos = RewardNameList[i].transform.localPosition;
                    if (pos.y <= -200)
                    {
                        Destroy(RewardNameList[i]);
                        RewardNameList.Remove(RewardNameList[i]);
                    }
                }
                // The new row is added after the cleanup, so this pass never removes it; with rows
                // 40 apart, the row pushed from -160 to -200 is the one dropped.
                RewardNameList.Add(nameObj);
                ShowSpinBtn();
            }
        });
    }

    public void ShowDialogBox(string message,bool isShowSureOrcancleBtn , ShowStyle mStyle = ShowStyle.STYLE_DROP_DOWN_UP)
    {
        // The CHANGE_NAME_ERROR prefab serves as the message box; the instance is loaded first and
        // handed to ShowFrame, and then its ErrorChangeName label and Sure action are set.
        Res.Prefabs prefab = Res.Prefabs.CHANGE_NAME_ERROR;
        GameObject errorNickname = Res.LoadGameObject(prefab, true);
        UIFrame.ShowFrame(prefab, base.transform.parent, mStyle, 0, 0, errorNickname);
        errorNickname.GetComponent<ErrorChangeName>().label.text = message;
        // With false the dialog shows Sure and Cancel, and Sure confirms a spin by calling
        // SecondRequireData; with true it shows Sure alone, which just enables the spin button again.
        if(!isShowSureOrcancleBtn)
        {
            errorNickname.GetComponent<ErrorChangeName>().mRunSureBtn = SecondRequireData;
        }
        else
        {
            errorNickname.GetComponent<ErrorChangeName>().mRunSureBtn = ShowSpinBtn; 
        }
        errorNickname.GetComponent<ErrorChangeName>().showSureOrcancleBtn(isShowSureOrcancleBtn);
    }

    /// <summary>
    /// Undoes SecondRequireData: collider back on and full alpha.
    /// </summary>
    void ShowSpinBtn()
    {
        if (Spin != null)
        {
            Spin.GetComponent<BoxCollider>().enabled = true;
            Color color = new Color(255, 255, 255);
            color.a = 1;
            Spin.GetComponent<UISprite>().color = color;
        }
    }

    public void close()
    {
        Close();
    }
}
