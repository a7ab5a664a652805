/*
 * Runs the hall screen, which is the lobby shown after login. Awake registers this instance as
 * GameApplication.sHallManager, sets up the logo and the agent button, and may ask the server for
 * grant info. Start then fills the player header, wires every button to this manager, builds the
 * room list and schedules delayed work. Clicks go to ToShowFunctionFrame, which maps the clicked
 * object to a panel, or to OnStartGameClick, which picks a room for PlaceEnterRoom. Player, room
 * and session state are shared through the static PlayerManager, GameApplication and LoadingScene
 * fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// 大厅界面管理
/// </summary>
public class HallManager : MonoBehaviour
{
	private const int ENT_ROOM_CONNECTING = 1;
	private const int ENT_ROOM_CONNECTED = 2;
	private const int ENT_ROOM_CANCEL = 4;

	/// <summary>
	/// Serializable so the inspector can assign these widget references; its methods only push
	/// values into them and never read game state back, except PersistantLoginInfo.
	/// </summary>
	[Serializable]
	public class PlayerBrief
	{
		//玩家名称
		public UILabel playerName;
		//玩家头像
		public UITexture playweAvatar;
		//玩家筹码
		public UILabel playerGolds;
		//玩家等级
		public UILabel playerLevel;
		//vip icon
		public GameObject vipIcon;

		/// <summary>
		/// 设置名称
		/// </summary>
		/// <param name="name"></param>
		public void SetPlayerName(string name)
		{
			playerName.text = name;
		}

		/// <summary>
		/// 设置筹码
		/// </summary>
		/// <param name="golds"></param>
		public void SetGolds(long golds)
		{
			// The "#,###" format turns 0 into an empty string, so without this branch the label
			// would read just "$"; a non-zero value such as 1234567 becomes "$1,234,567", with no
			// space after the sign.
			if (golds == 0)
			{
				playerGolds.text = "$ 0";
			}
			else
			{
				playerGolds.text = "$" + golds.ToString("#,###");
			}
		}

		/// <summary>
		/// 设置头像
		/// </summary>
		/// <param name="avatar"></param>
		public void SetAvatar(Texture avatar)
		{
			// A null texture leaves the current avatar in place; this matters because
			// RefreshUserInfo passes cachedAvatar, which stays null until the async download in
			// SetupPlayerInfo finishes.
			if (avatar != null)
			{
				playweAvatar.mainTexture = avatar;
			}
		}

		/// <summary>
		/// 设置等级
		/// </summary>
		/// <param name="level"></param>
		public void SetLevel(int level)
		{
			// For example, level 5 shows as "Lv.5".
			playerLevel.text = "Lv." + level;
		}

		/// <summary>
		///持久化最后登录信息 
		/// </summary>
		public void PersistantLoginInfo()
		{
			// Saves the name as the label currently shows it, rather than re-reading the player
			// data, together with the cached session token and the login type as an int. The
			// values are stored as JSON under the PlayerPrefs key "last_login_info".
			Hashtable hashTable = new Hashtable();
			hashTable.Add("uname", playerName.text);
			hashTable.Add("token", PlayerManager.cachedSession);
			hashTable.Add("login_type", (int)GameApplication.loginType);

			PlayerPrefs.SetString("last_login_info", MiniJsonExtensions.toJson(hashTable));
		}
	}

	/// <summary>
	/// Groups the click sources of the hall buttons so the inspector can assign them;
	/// ToShowFunctionFrame identifies each button by comparing its GameObject with these fields.
	/// </summary>
	[Serializable]
	public class HallScreenListener
	{
		/// <summary>
		/// 设置界面事件
		/// </summary>
		public UIEventListener setting;
		/// <summary>
		/// 商城界面事件
		/// </summary>
		public UIEventListener store;
		/// <summary>
		/// 贵宾界面
		/// </summary>
		public UIEventListener vip;
		/// <summary>
		/// 任务界面
		/// </summary>
		public UIEventListener task;
		/// <summary>
		/// 用户信息
		/// </summary>
		public UIEventListener userInfo;
		/// <summary>
		/// 每日礼包
		/// </summary>
		public UIEventListener giftBag;
		/// <summary>
		///  排行榜
		/// </summary>
		public UIEventListener rankingList;
		/// <summary>
		/// 幸运转盘
		/// </summary>
		public UIEventListener roulette;
		/// <summary>
		/// 水果机
		/// </summary>
		public UIEventListener slots;
		/// <summary>
		/// 捉龙虾界面
		/// </summary>
		public UIEventListener ladder;
		/// <summary>
		/// 开始游戏事件
		/// </summary>
		public UIEventListener startGame;
		/// <summary>
		/// 好友界面
		/// </summary>
		public UIEventListener friendPanel;
        /// <summary>
        /// 邮件
        /// </summary>
        public UIEventListener emailPanel;


		/// <summary>
		/// 帮助界面
		/// </summary>
		public UIEventListener helpPanel;

		/// <summary>
		/// 代理界面
		/// </summary>
		public UIEventListener AgentPanel;

		/// <summary>
		/// 注册事件处理
		/// </summary>
		public void RegiesterListeners()
		{
			// The nested class has no reference to its outer instance, so it reaches the manager
			// through the static, which Awake sets first. Each call adds handlers again, so
			// calling it twice would make every click fire twice.
			HallManager manager = GameApplication.sHallManager;
			setting.onClick += manager.ToShowFunctionFrame;
			store.onClick += manager.ToShowFunctionFrame;
			vip.onClick += manager.ToShowFunctionFrame;
			task.onClick += manager.ToShowFunctionFrame;
			userInfo.onClick += manager.ToShowFunctionFrame;
			rankingList.onClick += manager.ToShowFunctionFrame;
			roulette.onClick += manager.ToShowFunctionFrame;
			slots.onClick += manager.ToShowFunctionFrame;
			ladder.onClick += manager.ToShowFunctionFrame;
			giftBag.onClick += manager.ToShowFunctionFrame;
			friendPanel.onClick += manager.ToShowFunctionFrame;
			// Mail and start game have their own handlers; every other button shares
			// ToShowFunctionFrame.
			emailPanel.onClick += manager.ToShowEmailFrame;
			helpPanel.onClick += manager.ToShowFunctionFrame;
			startGame.onClick += manager.OnStartGameClick;
			AgentPanel.onClick += manager.ToShowFunctionFrame;
		}
	}

	/// <summary>
	/// 玩家简要信息
	/// </summary>
	public PlayerBrief playerInfo;
	/// <summary>
	/// 界面各组件监听器
	/// </summary>
	public HallScreenListener listeners;
	/// <summary>
	/// 房间选择界面
	/// </summary>
	public RoomController roomCtrl;
    /// <summary>
    /// 邮件控制器
    /// </summary>
	public MailController mailController;

	public DailyBonusFrame dailyBonus;

	public ObtainBonusAnim obtainGoldAnim;

	/// <summary>
	/// GrantGolds, FristBuyChip and RegisterGolds stay at their defaults until the grant response
	/// in ShowGransUI fills them in.
	/// </summary>
	static public long GrantGolds = 0;

	//首次父付状态值
	static public int FristBuyChip;

	/// <summary>
	/// 注册奖励，仅当天注册才有
	/// </summary>
	static public long RegisterGolds = 0;

	/// <summary>
	/// 大厅Logo
	/// </summary>
	public UISprite logo;

	/// <summary>
	/// 判断是否加载完
	/// </summary>
	private bool _hallUIIsReady = false;

	/// <summary>
	/// 进度条对话框
	/// </summary>
	private ProgressDialog _progress;

	/// <summary>
	/// Becomes true only at the end of Start, after the header, listeners and room list are set up.
	/// </summary>
	public bool UIIsReady
	{
		get
		{
			return _hallUIIsReady;
		}
	}

	/// <summary>
	/// 房间数据
	/// </summary>
	private RoomData _roomData
	{
		// Reads the shared object on every access, so the hall always sees the room data
		// GameApplication currently holds.
		get
		{
			return GameApplication.sRoomData;
		}
	}

	/// <summary>
	/// 初始化
	/// </summary>
	void Awake()
	{
		// Must come before anything else, because the listener wiring and later delayed callbacks
		// reach this manager through the static.
		GameApplication.sHallManager = this;
		GameApplication.SetCurScene("HallScene");
		ChangeHallLogoUI();
		// Runs in Awake, before Start, so it reads _roomData.roomInfos and the player's chips;
		// this method indexes the key "1" directly, so room "1" must exist whenever any room is
		// loaded.
		ShowGransUI();
	}

	// Use this for initialization
	void Start()
	{
		// Only starts an async query; the daily login result is handled whenever the response
		// arrives.
		RegistrationUrl();
		
		UnityEngine.Debug.Log("抽水率（pumpingrate）==>" + PlayerManager.PlayerInfo.pumpingrate);

		PromptBox();

		SetupPlayerInfo();
		listeners.RegiesterListeners();

		// Shows the rate panel after a 0.5 delay, and only when the mobile notice is exactly
		// "RateStar".
		FrameDelayCall.AddTime(() =>
		{
			if ("RateStar".Equals(PlayerManager.sMobileNotice))
			{
				UIFrame.ShowFrame(Res.Prefabs.RATE_PANEL, GameUtils.GetUIRoot().transform);
			}
		}, 0.5f);

		// The list follows the dictionary's enumeration order; with no room data the room
		// controller is left untouched.
		if (_roomData.roomInfos != null)
		{
			List<RoomInfo> roomList = new List<RoomInfo>(_roomData.roomInfos.Values);
			roomCtrl.SetupRoomList(roomList);
		}

		// The back key logs out; Clean removes this listener when the hall is destroyed.
		MonoApplication.RegisteOnBackKeyListener(ProcessBackKey);
		// Invoke looks methods up by string name, so renaming SetupChatServer or PreLoadAcountData
		// would silently stop these calls.
		Invoke("SetupChatServer", 1.0f);

		if (GameConfigs.GameSetting.MusicOn)
		{
			GameApplication.AudioController.PlayerMainBgAudio();
		}

		Invoke("PreLoadAcountData", 2f);

		// Set before dailyBonus.Show, which depends on the hall being ready.
		_hallUIIsReady = true;
		// The daily bonus window fills in only once the hall is ready, and dismisses itself when
		// today's bonus is already taken.
		dailyBonus.Show();
	}

    private void PromptBox()
    {

        // A positive LoadingScene.result asks for a one-time prompt, and resetting it to 0 at the
        // end keeps it from showing again. The dialog fades in over 1, waits 2.5, fades out over
        // 2, then is destroyed 1.2 after the fade ends.
        if (LoadingScene.result > 0)
        {
            PlayerManager.AsyncUserInfoIfNeed(null);
            GameObject gObj = Res.LoadGameObject(Res.Prefabs.PromptDialogBox, true);
            gObj.transform.parent = this.transform;
            gObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            gObj.transform.localPosition = new Vector3(0f, 0, 0);
            TweenAlpha ta = null;
            ta = gObj.GetComponent<TweenAlpha>();
            if (ta == null)
            {
                ta = gObj.AddComponent<TweenAlpha>();
            }
            ta.style = UITweener.Style.Once;
            ta.duration = 1f;
            ta.from = 0;
            ta.to = 1f;

            FrameDelayCall.AddTime(() =>
            {
                // Unity's null check is needed because the dialog may already be gone when the
                // delay ends, for example after a scene change.
                if (gObj == null) { return; }
                TweenAlpha.Begin(gObj, 2f, 0).SetOnFinished(()=> {
                    Destroy(gObj,1.2f);
                });
            }, 2.5f);
            LoadingScene.result = 0;
        }

    }

	private void PreLoadAcountData()
	{
		// This runs 2 after Start, so it stops if the player has already left the hall by then.
		if (!GameApplication.IsInHall) { return; }

		// The friend list loads only once per session; later visits to the hall reuse it.
		if(PlayerManager.friendList == null)
		{
			PlayerManager.LoadFriendList(null);
		}

		// 检测可领取的任务
		if (TaskFrame.HasUnAcceptTask)
		{
			EnableTaskBonusAvailableAnim(true);
		}

		if (LevelBonusFrame.CanAcceptBonus)
		{
			GameApplication.sHallManager.EnableLevelBonusAvailableAnim(true);
		}
	}



	private void SetupPlayerInfo()
	{
		playerInfo.SetPlayerName(PlayerManager.PlayerInfo.nickname);
		playerInfo.SetGolds(PlayerManager.PlayerInfo.Golds);
		playerInfo.SetLevel(PlayerManager.PlayerInfo.Level);
		playerInfo.vipIcon.SetActive(PlayerManager.PlayerInfo.VipLevel > 0);

		// The avatar is downloaded only once and then cached on the player; a null result leaves
		// the default texture and the cache empty, so the next visit tries again.
		if (PlayerManager.PlayerInfo.cachedAvatar == null)
		{
			GameUtils.GetAvatarByName(PlayerManager.PlayerInfo.Username, (data) =>
			{
				if (data != null)
				{
					playerInfo.SetAvatar(data);
					PlayerManager.PlayerInfo.cachedAvatar = data;
				}
			}, false);
		}
		else
		{
			playerInfo.SetAvatar(PlayerManager.PlayerInfo.cachedAvatar);
		}
	}

	private void SetupChatServer()
	{
		// The notifier must exist before the login call uses it.
		GameApplication.SetupChatServerNotifier();
		GameApplication.sChatServerNotifier.LoginToChatServer();
	}

	/// <summary>
	/// 进入房间
	/// </summary>
	/// <param name="roomId"></param>
	public void PlaceEnterRoom(string roomId)
	{
		// Checks run in order: empty id, unknown room, not enough chips. For example, lowGolds
		// 10000 with 5000 chips opens the store prompt and stays in the hall; exactly 10000 chips
		// passes, because the test is strictly greater.
		if (string.IsNullOrEmpty(roomId))
		{
			Log.Error("Room Id is Null or Empty.");
			return;
		}

		Dictionary<string, RoomInfo> roomInfos = _roomData.roomInfos;
		RoomInfo roomInfo = null;
		if (roomInfos.ContainsKey(roomId))
		{
			roomInfo = roomInfos[roomId];
		}

		if (roomInfo == null)
		{
			Log.Error("No such room, something is wrong.");
			return;
		}

		if (roomInfo.lowGolds > PlayerManager.PlayerInfo.Golds)
		{
			AlertDialogBuilder.Builde(this.transform)
				.SetContent(Localization.Localize("enter_room_limit"))
				.SetPositiveButton(true, Localization.Localize("go_to_store"), (obj) =>
				{
					StoreFrame.ShowFrame(this.transform);
				})
				.SetNegativeButton(false).Show();
			return;
		}

		// The chosen room id is stored on the shared room data before the scene switch, so the
		// game scene can find it.
		_roomData.pengdingRoomId = roomId;
		GameApplication.GoToSceneExt("GameScene");
	}

	/// <summary>
	/// 显示功能界面
	/// </summary>
	/// <param name="gObj"></param>
	public void ToShowFunctionFrame(GameObject gObj)
	{
		// Defaults are no prefab and a fade style; friends, help and ranking keep the fade. The
		// store opens its own frame and returns early, and an object that matches no branch
		// reaches ShowFrame with PREFABS_NONE.
		Res.Prefabs prefab = Res.Prefabs.PREFABS_NONE;
		UIFrame.ShowStyle style = UIFrame.ShowStyle.STYLE_FADE_IN_OUT;
		if (gObj == listeners.setting.gameObject)
		{
			prefab = Res.Prefabs.SETTING_PANEL;
			style = UIFrame.ShowStyle.STYLE_DROP_DOWN_UP;
		}
		else if (gObj == listeners.store.gameObject)
		{
			StoreFrame.ShowFrame(this.transform);
			return;
		}
		else if (gObj == listeners.vip.gameObject)
		{
			prefab = Res.Prefabs.VIP_PANEL;
			style = UIFrame.ShowStyle.STYLE_FADE_IN_OUT;
		}
		else if (gObj == listeners.task.gameObject)
		{
			prefab = Res.Prefabs.TASK_PANEL;
			style = UIFrame.ShowStyle.STYLE_FADE_IN_OUT;
		}
		else if (gObj == listeners.userInfo.gameObject)
		{
			prefab = Res.Prefabs.USER_INFO_PANEL;
			style = UIFrame.ShowStyle.STYLE_FLY_IN_OUT;
		}
		else if (gObj == listeners.roulette.gameObject)
		{
			prefab = Res.Prefabs.ROULETTE_PANEL;
			style = UIFrame.ShowStyle.STYLE_FADE_IN_OUT;
		}
		else if (gObj == listeners.slots.gameObject)
		{
			prefab = Res.Prefabs.SLOTS_PANEL;
			style = UIFrame.ShowStyle.STYLE_FADE_IN_OUT;
		}
		else if (gObj == listeners.giftBag.gameObject)
		{
			prefab = Res.Prefabs.GIFT_PANEL;
			style = UIFrame.ShowStyle.STYLE_DROP_DOWN_UP;
		}
		else if (gObj == listeners.friendPanel.gameObject)
		{
			prefab = Res.Prefabs.FRIENDS_PANEL;
		}
		else if (gObj == listeners.helpPanel.gameObject)
		{
			prefab = Res.Prefabs.HELP_PANEL;
		}
		else if (gObj == listeners.rankingList.gameObject)
		{
			prefab = Res.Prefabs.RANKING_FRAME;
		}
		else if (gObj == listeners.AgentPanel.gameObject)
		{
			prefab = Res.Prefabs.AgentPanel;
			style = UIFrame.ShowStyle.STYLE_FLY_IN_OUT;
		}

		UIFrame uiFrame = UIFrame.ShowFrame(prefab, this.transform, style);

		// After the user info frame is created it is given the local player's data; the cast
		// assumes USER_INFO_PANEL creates a UserInfoFrame.
		if (uiFrame != null)
		{
			if (gObj == listeners.userInfo.gameObject)
			{
				((UserInfoFrame)uiFrame).UserInfo = PlayerManager.PlayerInfo;
			}
		}

	}

	/// <summary>
	/// The clicked object is ignored; the mail controller owns the panel.
	/// </summary>
	public void ToShowEmailFrame(GameObject gObj)
	{
		mailController.ShowMailPanel();
	}
    

	/// <summary>
	/// Only when the player has fewer chips than room "1" requires does this ask the server for
	/// grant info. Missing fields default to -1 for get_free_golds and first_pay and to 0 for the
	/// rest. For example, ReceiveGrant 0 with rounds 10 and GameRounds 3 opens GrantsFrame, while
	/// GameRounds 12 or a missing get_free_golds (-1) opens How_BuyChips.
	/// </summary>
	private void ShowGransUI()
	{
		if(_roomData.roomInfos != null && _roomData.roomInfos.Count > 0)
		{
			// The callback writes to this captured player object, which is the one current when
			// the request was sent.
			Player mPlayer = PlayerManager.PlayerInfo;
			if (PlayerManager.PlayerInfo.Golds < _roomData.roomInfos["1"].lowGolds)
			{
				string url = GameConfigs.sgHttpServerUrl + "/activity/new-user-free/free.php?&sk=" + PlayerManager.cachedSession;
				GameUtils.ExecQuery(url, (data) =>
				{
					if (data == null) { return; }
					UnityEngine.Debug.Log("GrantsUrl:" + data.ToString());
					Hashtable responseData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
					if (responseData == null)
					{
						return;
					}

					mPlayer.ReceiveGrant = GameUtils.GetJsonIntSafely(responseData, "get_free_golds", -1);
					mPlayer.MinGameGround = GameUtils.GetJsonIntSafely(responseData, "rounds", 0);
					HallManager.GrantGolds = GameUtils.GetJsonLongSafely(responseData, "free_golds", 0);
					HallManager.RegisterGolds = GameUtils.GetJsonLongSafely(responseData, "daily", 0);
					HallManager.FristBuyChip = GameUtils.GetJsonIntSafely(responseData, "first_pay", -1);

					//为0自动弹出 非0 搓 开始游戏。
					Res.Prefabs prefab = Res.Prefabs.How_BuyChips;
					UIFrame.ShowStyle style = UIFrame.ShowStyle.STYLE_DROP_DOWN_UP;
					if (mPlayer.ReceiveGrant == 0 && mPlayer.GameRounds < mPlayer.MinGameGround)
					{
						prefab = Res.Prefabs.GrantsFrame;
					}
					UIFrame uiFrame = UIFrame.ShowFrame(prefab, this.transform, style);
				});
			};
		};
	}

	public void OnStartGameClick(GameObject gObj)
	{
		// Tries the last room entered first, if CanEnterRoom still allows it, then the first
		// allowed room in dictionary order, and otherwise shows the limit alert. PlaceEnterRoom
		// still applies its own chip check.
		string lastEnterRoom = SessionRecorder.GetStringRecord(SessionRecorder.ROOM_RECORD);
		if (!string.IsNullOrEmpty(lastEnterRoom) && _roomData.CanEnterRoom(lastEnterRoom))
		{
			PlaceEnterRoom(lastEnterRoom);
			return;
		}

		foreach (string roomId in _roomData.roomInfos.Keys)
		{
			if (_roomData.CanEnterRoom(roomId))
			{
				PlaceEnterRoom(roomId);
				return;
			}
		}

		AlertDialogBuilder.Builde(this.transform)
			.SetContent(Localization.Get("enter_room_limit2"))
			.SetNegativeButton(false)
			.SetPositiveButton(true)
			.Show();
	}

	public void ShowObtainGoldAnim(long gold)
	{
		obtainGoldAnim.ObtainJettons(gold);
	}

	public void ShowObtainStarAnim(int stars)
	{
		obtainGoldAnim.ObtainStars(stars);
	}

	public void RefreshUserInfo()
	{
		playerInfo.SetPlayerName(PlayerManager.PlayerInfo.nickname);
		playerInfo.SetGolds(PlayerManager.PlayerInfo.Golds);
		playerInfo.SetLevel(PlayerManager.PlayerInfo.Level);
		playerInfo.vipIcon.SetActive(PlayerManager.PlayerInfo.VipLevel > 0);
		playerInfo.SetAvatar(PlayerManager.PlayerInfo.cachedAvatar);
	}

	public void RefreshOnLineUserData()
	{
		// Turns each room's list of online members into a count for the room controller; for
		// example, a room with 3 ids shows 3.
		Dictionary<string, List<string>> roomOnlinesData = GameApplication.sChatServerNotifier.RoomOnLineData;
		Dictionary<string, int> counts = new Dictionary<string, int>();
		foreach (string roomId in roomOnlinesData.Keys)
		{
			counts.Add(roomId, roomOnlinesData[roomId].Count);
		}

		roomCtrl.RefreshRoomOnlinesData(counts);
	}

	/// <summary>
	/// Swaps the gift button between its lit and plain sprites; MakePixelPerfect resizes the widget
	/// to the new sprite. Turning it off also resets scale and rotation, since stopping the
	/// animation can leave the button partway through a pose.
	/// </summary>
	public void EnableLevelBonusAvailableAnim(bool enable)
	{
		if (listeners.giftBag != null)
		{
			Animation anim = listeners.giftBag.animation;
			UISprite bg = listeners.giftBag.GetComponent<UISprite>();
			UIButton btn = listeners.giftBag.GetComponent<UIButton>();

			if (bg != null)
			{
				bg.spriteName = enable ? "btn_lvl_bonus_light" : "btn_lvl_bonus";
				bg.MakePixelPerfect();
			}

			if (btn != null)
			{
				btn.normalSprite = enable ? "btn_lvl_bonus_light" : "btn_lvl_bonus";
			}

			if (anim != null)
			{
				if (enable)
				{
					anim.wrapMode = WrapMode.Loop;
					anim.Play("Anim_Level_bonus");
				}
				else
				{
					anim.Stop("Anim_Level_bonus");
					listeners.giftBag.transform.localScale = Vector3.one;
					listeners.giftBag.transform.localRotation = Constants.Quaternion_zero;
				}
			}
		}
	}

	/// <summary>
	/// Unlike the level bonus version, this returns before touching any sprites when the button has
	/// no Animation, so without one the button never lights up.
	/// </summary>
	public void EnableTaskBonusAvailableAnim(bool enable)
	{
		if (listeners.task != null)
		{
			Animation anim = listeners.task.animation;
			UISprite bg = listeners.task.GetComponent<UISprite>();
			UIButton btn = listeners.task.GetComponent<UIButton>();
			if (anim == null) return;

			if (enable)
			{
				anim.wrapMode = WrapMode.Loop;
				anim.Play("Anim_Task");

				if (bg != null)
				{
					bg.spriteName = "btn_task_normal_light";
					bg.MakePixelPerfect();
				}

				if (btn != null)
				{
					btn.normalSprite = "btn_task_normal_light";
				}
			}
			else
			{
				anim.Stop("Anim_Task");

				listeners.task.transform.localScale = Vector3.one;
				listeners.task.transform.localRotation = Constants.Quaternion_zero;

				if (bg != null)
				{
					bg.spriteName = "btn_task_normal";
					bg.MakePixelPerfect();
				}
				if (btn != null)
				{
					btn.normalSprite = "btn_task_normal";
				}
			}
		}
	}

	/// <summary>
	/// 处理返回按钮
	/// </summary>
	/// <returns></returns>
	private bool ProcessBackKey()
	{
		GameApplication.LogOut();
		return false;
	}

	/// <summary>
	/// 释放资源
	/// </summary>
	public void Clean()
	{
		// Runs from OnDestroy, so leaving the hall always removes the back key handler; GC.Collect
		// then forces a full collection.
		MonoApplication.UnregisteOnBackKeyListener(ProcessBackKey);

		GC.Collect();
	}

	public void OnDestroy()
	{
		Clean();
	}

	private void ChangeHallLogoUI()
	{
		// Only a value of 1 shows the agent button; any other value hides it.
		if (PlayerManager.PlayerInfo.Show_Agent == 1 )
		{
			listeners.AgentPanel.gameObject.SetActive(true);
		}
		else
		{
			listeners.AgentPanel.gameObject.SetActive(false);
		}
		
		// Language "English" selects the English logo and agent sprites; any other language gets
		// the alternatives. The agent sprite is on the button's first child.
		if(logo != null)
		{
			if(Localization.language == "English")
			{
				logo.spriteName = "logo_en";
			}
			else
			{
				logo.spriteName = "logo_02";
			}
		}

		if (listeners.AgentPanel != null)
		{
			if (Localization.language == "English")
			{
				listeners.AgentPanel.transform.GetChild(0).GetComponent<UISprite>().spriteName = "agent_EN";
			}
			else
			{
				listeners.AgentPanel.transform.GetChild(0).GetComponent<UISprite>().spriteName = "agent_CH";
			}
		}
	}


	/// <summary>
	/// Checks the daily login state with the cached session. The response needs both the DailyLogin
	/// and DailyLoginReward entries, or nothing happens. When islogin is 0, the gift button is lit
	/// and, after FrameDelayCall's delay of 30, the gift panel opens through the same path as a
	/// click.
	/// </summary>
	public void RegistrationUrl()
	{
		//添加每日登录判断
		GameUtils.ExecQuery(GameConfigs.sgHttpServerUrl + "/main/daily_new.php?&sk=" + PlayerManager.cachedSession, (data) =>
		{
			if (data == null) { return; }
			Hashtable responseData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			if (responseData == null)
			{
				return;
			}
			ArrayList levelBonusInfo = responseData["DailyLoginReward"] as ArrayList;
			Hashtable congratulations = responseData["DailyLogin"] as Hashtable;
			if (congratulations == null || levelBonusInfo == null) { return; }
			int login = GameUtils.GetJsonIntSafely(congratulations, "islogin", -1);//1为登录过，0未登录
			if (login == 0)
			{
				FrameDelayCall.Add(() =>
				{

					GameApplication.sHallManager.EnableLevelBonusAvailableAnim(true);
					if (listeners.giftBag != null)
					{
						ToShowFunctionFrame(listeners.giftBag.gameObject);
					}

				}, 30);
			}
		});
	}
}
