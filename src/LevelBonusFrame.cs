/*
 * Runs a reward panel with two parts: a gift bag unlocked at a required level, and a five-day
 * login reward row. Start fills the gift grid from cached bonus JSON, hides the login-row widgets,
 * then asks the server for the login state; a complete reply reveals the claim button and marks
 * the current day. Claiming calls the same endpoint with an action, moves the day marker and plays
 * gold or star rewards. Unpacking sends the shown level to another server URL and rebuilds the
 * grid from the returned data. The static threshold feeds CanAcceptBonus, which both login
 * callbacks use to switch the hall's availability animation.
 */
using UnityEngine;
using System.Collections;

public class LevelBonusFrame : UIFrame
{
	/// <summary>
	/// With the default of 0, CanAcceptBonus holds for any player level of zero or more.
	/// </summary>
	public static int LevelThresHold = 0;
	public static bool CanAcceptBonus
	{
		get
		{
			return PlayerManager.PlayerInfo.Level >= LevelThresHold;
		}
	}

	public UILabel levelRestrict;
	public GameObject giftDesc;
    public GameObject giftDesc_TW;
	public UIGrid giftList;
	public UIButton unpackGiftBtn;
	public UILabel notice;
    public ParticleSystem shinningEffect;
    /// <summary>
    /// One label per login day, indexed 0 to 4 by Show_theDayUI, which wraps day 0's predecessor to
    /// index 4, so it needs at least five entries to match progressOfday.
    /// </summary>
    public UILabel[] receiveChips;
	public UISprite progress_line;
	public GameObject select_bg;
	public UILabel registlab;//連續登入訊息
	public UISprite loading;//服務器加載
	public BoxCollider Receive_Butt;//領取按鈕
	/// <summary>
	/// Fill amount of the progress line for each day index; for example, the third login day (index
	/// 2) fills 0.52 of the bar and the fifth fills all of it.
	/// </summary>
	private float[] progressOfday = new float[5] { 0.041f, 0.28f, 0.52f, 0.76f, 1f };

    /// <summary>
    /// SetupLevelBonus and RegistOfBegin run before RegistrationUrl sends its request, so the login
    /// widgets are hidden before the callback can reveal them; the spinner stays on until a usable
    /// reply arrives.
    /// </summary>
    private void Start()
	{
		SetupLevelBonus ();
		RegistOfBegin ();
		RegistrationUrl ();
		if (loading.gameObject != null) {
			loading.gameObject.SetActive (true);
		}

    }

    private void SetupLevelBonus()
	{
		string bonusData = PlayerManager.sBonusData[PlayerManager.BonusType.LEVEL_BONUS];
		Hashtable jsonData = MiniJSON.jsonDecode(bonusData) as Hashtable;
		Log.RichDebug("Level Bonus:" + jsonData.toJson());
		// The required level defaults to 5 when the key is missing. The label that shows it is
		// also the level that UnPackBonus sends to the server.
		int level = GameUtils.GetJsonIntSafely(jsonData, "level", 5);
		levelRestrict.text = level.ToString();
		BoxCollider collider = unpackGiftBtn.GetComponent<BoxCollider>();
		UILabel label = unpackGiftBtn.GetComponentInChildren<UILabel>();
		// If the required level is above the player's, the button is disabled, gets no clicks and
		// its text turns gray. For example, with a required level of 5, level 3 disables it and
		// level 5 enables it.
		if (level > PlayerManager.PlayerInfo.Level)
		{
			unpackGiftBtn.SetState(UIButtonColor.State.Disabled, true);
			collider.enabled = false;
			if (label) label.color = Color.gray;
		}
		else
		{
			unpackGiftBtn.SetState(UIButtonColor.State.Normal, true);
			collider.enabled = true;
			if (label) label.color = Color.white;
		}

		ArrayList bonusList = GameUtils.GetJsonValueSafely(jsonData, "list") as ArrayList;
		// A missing or empty list only logs, and the grid keeps the rows it already had.
		if (bonusList == null || bonusList.Count <= 0) Log.Error("There is nothing in the bonus gift bag!!!");
		else
		{

			// This needs at least one child in the grid. The rows of an earlier run go first; after
			// the template is destroyed, the first of them serves as the template and goes too.
			for (int i = giftList.transform.childCount - 1; i > 0; i--)
				DestroyImmediate(giftList.transform.GetChild(i).gameObject);
			// Whatever child is first after the loop becomes the row to clone, whether it is the
			// scene template or a row from an earlier run.
			GameObject template = giftList.transform.GetChild(0).gameObject;
			foreach (var item in bonusList)
			{
				string giftName = item as string;
				// Entries that are not strings, or are empty, are skipped, so the grid can have
				// fewer rows than the list.
				if (string.IsNullOrEmpty(giftName)) continue;
				GameObject giftItem = Instantiate(template) as GameObject;
				giftItem.name = "gift";
				GameUtils.InitTransform(giftItem.transform, giftList.transform, 0.0f, 0.0f);
				UILabel giftLabel = giftItem.GetComponent<UILabel>();
				giftLabel.text = giftName;
			}
			// The template is turned off and destroyed at once, so Reposition lays out only the
			// new gift rows.
			template.SetActive(false);
			DestroyImmediate(template);
			giftList.enabled = true;
			giftList.Reposition();
		}

        // The description label is blank when "desc" is missing.
        notice.text = GameUtils.GetJsonStringSafely(jsonData, "desc", string.Empty);

        // Simplified Chinese shows the first description object and Traditional Chinese the
        // second. For any other language both keep the active state they already had.
        if (Common.Normalize(Common.Language.ZH_CN).Equals(Localization.language))
        {
            giftDesc.gameObject.SetActive(true);
            giftDesc_TW.gameObject.SetActive(false);
        }
        else if (Common.Normalize(Common.Language.ZH_TW).Equals(Localization.language))
        {
            giftDesc.gameObject.SetActive(false);
            giftDesc_TW.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 登入進來，列出所有關於領取相關的資料
    /// </summary>
    public void RegistrationUrl()
    {
        // The session key goes in the query string; the log line below prints the URL without it.
        string url = GameConfigs.sgHttpServerUrl + "/main/daily_new.php?&sk=" + PlayerManager.cachedSession;
		Debug.Log("RegistrationUrl==>" + GameConfigs.sgHttpServerUrl + "/main/daily_new.php");
        GameUtils.ExecQuery(url, new HttpRequestCallBack((object data) =>
		{
			Debug.Log("RegistrationUrlData:"+data.ToString());
			// A reply that does not decode to a JSON object returns early, leaving the spinner
			// showing and the claim button hidden.
			Hashtable response = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			if(response == null)
				return;
			
			ArrayList chips = response["DailyLoginReward"] as ArrayList;//連續登入資訊列表
			Hashtable state = response["DailyLogin"] as Hashtable;//目前領取狀況
			// Both the reward list and the state object are needed before any widget changes.
			if(state==null||chips==null)
				return;
			
			//判斷轉loading情形
			if (loading.gameObject != null) {
				loading.gameObject.SetActive (false);
			}
			Receive_Butt.transform.parent.gameObject.SetActive(true);
			
			// islogin is -1 when missing. The hall animation turns on when islogin is 0 or when
			// the level bonus can be claimed.
			int islogin = GameUtils.GetJsonIntSafely (state, "islogin", -1);
			if(islogin==0||CanAcceptBonus)
			{
				GameApplication.sHallManager.EnableLevelBonusAvailableAnim(true);
			} else {
				GameApplication.sHallManager.EnableLevelBonusAvailableAnim(false);
			}
			int day=GameUtils.GetJsonIntSafely(state,"day",0);
			
			
			// Only islogin == 1 turns off the collider and shows the "already claimed" text; 0 or
			// a missing value (-1) leaves the button clickable.
			Receive_Butt.enabled=islogin==1?false:true;
			UILabel registbuttLable=Receive_Butt.transform.FindChild("Label").GetComponent<UILabel>();
			registbuttLable.text=islogin==1? Localization.Get("regist_already"):Localization.Get("regist_butt");//領取鍵
			
			//找出目前連續登入的天數，並顯示
			if(day > 0)
			{
				// The server's day count starts at 1 and is turned into an array index; a day of
				// 0, or a missing day, places no marker.
				Show_theDayUI (day - 1);
			}
			
			//依據資料載入連續登入的暱稱籌碼
			if(chips.Count>0)
			{
				// Each reward amount, converted to text, goes into the label with the same index.
				for(int i=0;i<chips.Count;i++)
				{
					receiveChips[i].text=System.Convert.ToString(chips[i]);
				}
			}
		}), BGHttpRequest.RequestType.TEXT, false);
	}

	/// <summary>
	/// 按下領取獎勵按鈕,並連接Server
	/// </summary>
	public void RegistButtUrl()
	{
		// The same endpoint as RegistrationUrl, with ac=getbonus to claim today's reward.
		string url = GameConfigs.sgHttpServerUrl + "/main/daily_new.php?ac=getbonus&sk=" + PlayerManager.cachedSession;
		GameUtils.ExecQuery(url, new HttpRequestCallBack((object data) =>
		{
			Debug.Log("RegistButtUrl:"+data.ToString());
			Hashtable response = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			if(response==null)
				return;
			
			// Turned off as soon as any JSON reply arrives; a failed claim turns it on again below.
			Receive_Butt.enabled=false;//點擊完後先取消碰撞碟，以免一直按到結果
			
			// ret is 0 when missing, so a reply without it is handled as a success.
			int ret = GameUtils.GetJsonIntSafely(response, "ret", 0);
			if(ret==0)
			{
                long jettons=GameUtils.GetJsonLongSafely(response,"golds",0L);//金幣
				int day=GameUtils.GetJsonIntSafely(response,"day",0);//領取登入狀態
				int bonusprops=GameUtils.GetJsonIntSafely(response,"bonusprops",0);//贈送喇叭&vip
				int bonusprops_num=GameUtils.GetJsonIntSafely(response,"bonusprops_num",0);//喇叭數
				int bonusprops_day=GameUtils.GetJsonIntSafely(response,"bonusprops_day",0);//vip數
                int stones = GameUtils.GetJsonIntSafely(response, "stones", 0);//星星數

                // The hall animation is only turned off here. If the level bonus can still be
                // claimed it keeps its current state.
                if (!CanAcceptBonus)
				{
					GameApplication.sHallManager.EnableLevelBonusAvailableAnim(false);
				}
				//尋找並顯示用戶是第幾天登入
				Show_theDayUI(day - 1);
				//若有取得金幣，則執行動畫
				if (jettons > 0)
				{
					// Gold animates at once. The star animation or gift dialog and the button text
					// change run 2 seconds later. All of this happens only when gold was granted.
					GameApplication.sHallManager.ShowObtainGoldAnim(jettons);
                    FrameDelayCall.AddTime(() => {
                        string message = string.Empty;
                        // Stars take priority. Otherwise bonusprops 16 shows the speaker dialog
                        // with its count and 18 shows the VIP dialog with its days. Any other
                        // value shows nothing.
                        if (stones > 0)
                        {
                            GameApplication.sHallManager.ShowObtainStarAnim(stones);
                        }
                        else if (bonusprops == 16)
                        {
                            message = string.Format(Localization.Get("grant_speaker"), bonusprops_num);
                            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                        .SetContent(message)
                        .SetPositiveButton(true, null).SetNegativeButton(false, null)
                        .Show();
                        }else if(bonusprops == 18){
                            message = string.Format(Localization.Get("grant_Vip"), bonusprops_day);
                            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                        .SetContent(message)
                        .SetPositiveButton(true, null).SetNegativeButton(false, null)
                        .Show();
                        }
                  
                        UILabel registbuttLable=Receive_Butt.transform.FindChild("Label").GetComponent<UILabel>();
                        registbuttLable.text=Localization.Get("regist_already");
				    },2f);
					//刷新大廳的資料
					PlayerManager.AsyncUserInfoIfNeed(null);
					GameApplication.sHallManager.RefreshUserInfo();
				}
			}
			else
			{
				// A non-zero ret turns the collider back on so the player can try again.
				Receive_Butt.enabled=true;
			}
		}), BGHttpRequest.RequestType.TEXT, false);
	}

	/// <summary>
	/// 尋找並顯示用戶是第幾天登入
	/// </summary>
	public void Show_theDayUI(int day)
	{
		// A negative index, from a day of 0 or less, changes nothing.
		if(day < 0)
			return;
		// The marker is placed 2 units above the parent of that day's label. The previous day's
		// label, which an earlier call may have hidden, is shown again. For index 0 the previous
		// day wraps to index 4.
		select_bg.SetActive (true);
		receiveChips [day].gameObject.SetActive (false);
		Vector3 buttleblepostion = receiveChips [day].transform.parent.localPosition + new Vector3 (0, 2, 0);
		//將背景依據進度登入點顯示
		if(day - 1 < 0)
		{
			receiveChips [4].gameObject.SetActive (true);
		} 
		else 
		{
			receiveChips [day - 1].gameObject.SetActive (true);
		}
		select_bg.transform.localPosition = buttleblepostion;
		receiveChips [day].gameObject.SetActive (false);
		// For example, day 3 from the server gives index 2 and a fill of 0.52.
		progress_line.fillAmount = progressOfday [day];
	}

	/// <summary>
	/// 一開始將所有物件設定為不可視
	/// </summary>
	private void RegistOfBegin()
	{
		// Hides the marker, empties the progress bar and hides the claim button's parent until the
		// login reply arrives.
		select_bg.SetActive (false);
		progress_line.fillAmount = 0f;
		Receive_Butt.gameObject.transform.parent.gameObject.SetActive (false);
	}

    public void CloseBonusFrame()
    {
        // The particle effect is stopped and hidden before the frame closes.
        if (shinningEffect)
        {
            shinningEffect.Stop();
            shinningEffect.gameObject.SetActive(false);
        }
        Close();
    }

    public void UnPackBonus()
    {
        // Uses the request URL rather than the HTTP server URL, and sends the level shown in
        // levelRestrict.
        GameUtils.ExecQuery(GameConfigs.sgServerRequestUrl + "?ac=level_bonus&level=" + levelRestrict.text + "&sk=" + PlayerManager.cachedSession, new HttpRequestCallBack((object data) =>
         {
             Log.Error("unpack bonus:" + data.ToString());
             Hashtable response = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
             if (response == null) return;

             // Unlike the claim callback, ret is 1 when missing, so a reply without ret counts as
             // a failure.
             int ret = GameUtils.GetJsonIntSafely(response, "ret", 1);
             if (ret == 0)
             {
                 Hashtable levelBonus = GameUtils.GetJsonValueSafely(response, "levelBonus") as Hashtable;
                 // Assumes a successful reply always holds a levelBonus object. Without one, levelBonus
                 // is null here.
                 Log.Error("bonusData:" + levelBonus.toJson());
                 // The returned bonus replaces the cached LEVEL_BONUS string, and SetupLevelBonus
                 // then reads that cache again to rebuild the grid and button state.
                 PlayerManager.LoadBonusData(PlayerManager.BonusType.LEVEL_BONUS, levelBonus.toJson());
                 SetupLevelBonus();
                 AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                 .SetContent(Localization.Get("get_bonus_hint"))
                 .SetPositiveButton(true, null).SetNegativeButton(false, null)
                 .Show();

                 PlayerManager.AsyncUserInfoIfNeed(null);
             }

         }), BGHttpRequest.RequestType.TEXT, false);
    }

    public void ExchangeCDKey(UIInput input)
    {
        // A null input does nothing. An empty code shows a hint dialog and sends no request.
        if (input == null) return;

        string cdKey = input.value;
        if (string.IsNullOrEmpty(cdKey))
        {
            AlertDialogBuilder.Builde(framePanel.transform)
                .SetContent(Localization.Get("cdkey_empty_hint"))
                .SetNegativeButton(false, null)
                .SetPositiveButton(true, null)
                .Show();
            return;
        }

        const string file = "activity/exchange/index.php";
        // The code is escaped for the query string.
        string url = GameConfigs.sgHttpServerUrl + "/" + file + "?ac=exchange&code=" + WWW.EscapeURL(cdKey) + "&sk=" + PlayerManager.cachedSession;

        Log.Error("CDKey Exchange Url:" + GameConfigs.sgHttpServerUrl + "/" + file);

        GameUtils.ExecQuery(url, new HttpRequestCallBack((object data) =>
            {
                if (data == null) return;

                Hashtable response = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
                if (response == null) return;

                // ret is 0 when missing and selects the dialog text key. For example, ret 2 reads
                // "cdkey_exchange_result_2". Confirming clears the input, and user info is
                // refreshed only when ret is 0.
                int ret = GameUtils.GetJsonIntSafely(response, "ret", 0);

                AlertDialogBuilder.Builde(framePanel.transform)
                    .SetContent(Localization.Get("cdkey_exchange_result_" + ret))
                    .SetNegativeButton(false, null)
                    .SetPositiveButton(true, (go) => { 
                      input.value = string.Empty;
                      if (ret == 0) PlayerManager.AsyncUserInfoIfNeed(null);
                    })
                    .Show();
            }), BGHttpRequest.RequestType.TEXT, false);
    }
}
