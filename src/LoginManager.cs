/*
 * Runs the login screen. It picks guest, Facebook-token or platform login and sends the login
 * query, then fetches an XML game-info document. It feeds that document's items into player and
 * application state and loads the hall scene asynchronously. The single _loginStatus field moves
 * through in-process, game-info and scene-load states, or ends as failed or cancelled. Update
 * reads it every frame to advance the progress dialog, and the callbacks check it to drop replies
 * that arrive after a cancel. Product price data is fetched once through an external call and
 * cached in a static dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

#pragma warning disable 0219

using System;

public class LoginManager : MonoBehaviour
{
	/// <summary>
	/// LoginProtection proceeds while retryTimes is 0..3 and increments it each time, so a stalled
	/// guest login is reissued at most four times before the timer chain stops.
	/// </summary>
	private const int RETRY_TIMES = 3;
	private const int LOGIN_TIME_OUT = 10;

	public UISprite logo;

	public UILabel versionInfo;

	public LoginType[] supportedLoginType;

	/// <summary>
	/// Drives both the progress bar in StepLoading and the cancel checks in the HTTP callbacks.
	/// </summary>
	private LoginStatus _loginStatus = LoginStatus.LOGIN_IN_PROCESS;

	public ProgressDialog loginProgress;

	private AsyncOperation _loadScensSync;

	private int retryTimes;

	/// <summary>
	/// Holds -1 until a query is sent; it is the id that CancelLogin and LoginProtection cancel.
	/// </summary>
	private int _loginQueryId = -1;

	/// <summary>
	/// Static and keyed by ProductIdentifier, so it outlives scene reloads; once it is non-empty,
	/// loadAppPayInfoList does nothing.
	/// </summary>
	public  static Dictionary<string, LocalPayInfo> payinfos=new Dictionary<string, LocalPayInfo>();

	/// <summary>
	/// Points to the most recently awakened LoginManager.
	/// </summary>
	public static LoginManager intance=null;

	public struct LocalPayInfo
	{
		public string paykey;
		public string price;
		public string symbol;
		public string productid;
	}


    
    public enum LoginStatus {
		LOGIN_IN_PROCESS, 
		LOGIN_SUCCESS, 
		LOGIN_FAILED,
		LOGIN_CANCELED,
		LOAD_GAME_INFO, 
		LOAD_SCENE_AFTER_LOGIN,
	}
    
    public enum LoginType {
		LOGIN_UNDEFINE,
		LOGIN_GUEST,
		LOGIN_PLATFORM,
		LOGIN_PLATFORM_EXT,
	}

	void Awake()
	{
		intance = this;
		GameApplication.SetCurScene("LoginScene");
		// Paired with the unregister call in OnDestroy, so the handler does not outlive this
		// object.
		MonoApplication.RegisteOnBackKeyListener(OnBackKey);
		ChangeLogoUI();
	}
	
	// Use this for initialization
	void Start ()
	{
		versionInfo.text = string.Format(Localization.Get("game_version"), GameConfigs.version);
		if(GameConfigs.GameSetting.MusicOn){
			GameApplication.AudioController.PlayerMainBgAudio();
		}

		// The flag keeps the version check to one run per application session, not one per visit
		// to this scene.
		if (!GameApplication.sHasCheckVersion)
		{
			GameApplication.CheckGameVersion();
		}
		loadAppPayInfoList();
	}
	
	public void loadAppPayInfoList()
	{
		if (payinfos.Count > 0) {
			return;		
		} 
		// The reply arrives later in onListBack.
		ExternalInterface.callExtern(6, onListBack);
	}

	void onListBack(string data)
	{
		// A null or empty reply schedules loadAppPayInfoList again through FrameDelayCall; because
		// payinfos is still empty at that point, the request repeats until data arrives.
		if (data == null || data.Length ==0) {
			FrameDelayCall.Add(loadAppPayInfoList,600,null,false,false);
			return;
		} 

		// Expects a JSON array of objects, each carrying ProductIdentifier, ProductID, PriceSymbol
		// and Price; a repeated ProductIdentifier makes Dictionary.Add throw, leaving the entries
		// added before it.
		ArrayList list = MiniJSON.jsonDecode (data) as ArrayList; 
				
		payinfos.Clear();
		for(int i=0; i<list.Count; i++)
		{
			Debug.Log(MiniJSON.jsonEncode(list[i]));
			LocalPayInfo info ;
			info = new LocalPayInfo();
			info.paykey = (list[i] as Hashtable)["ProductIdentifier"].ToString();
			info.productid = (list[i] as Hashtable)["ProductID"].ToString();
			info.symbol = (list[i] as Hashtable)["PriceSymbol"].ToString();
			info.price = (list[i] as Hashtable)["Price"].ToString();
			Debug.Log(info.paykey);
			payinfos.Add(info.paykey, info);
		}	
	}
	

	// Update is called once per frame
	void Update () {
		// The bar only advances while the dialog is shown; status changes made while it is hidden
		// are not animated.
		if(loginProgress != null && loginProgress.IsShowing()){
			StepLoading();
		}
	}
	
	public static LoginType[] GetSupportedLoginType()
	{
		// Returns null when the current scene holds no LoginManager.
		LoginManager lm = GameObject.FindObjectOfType<LoginManager>();
		if (lm == null) {
			return null;
		}

		return lm.supportedLoginType;
	}
	
	
	/// <summary>
	/// This is the per-frame progress increment, and StepLoading may enlarge it during the
	/// game-info phase.
	/// </summary>
	private float STEP_INTERVAL = 0.02f;
	
	public void Login(LoginType type)
	{
		Log.Info("Login: " + type);
		// Resetting the counter here gives every user-started login a fresh retry budget.
		retryTimes = 0;
		if (!CheckNetwork()) {
			//没检测到网络连接,提示用户检网
			AlertDialogBuilder.Builde(transform)
					.SetContent(Localization.Get("network_unreachable"))
					.SetNegativeButton(true , Localization.Get("btn_ok"), null)
					.SetPositiveButton(false , null)
					.Show();
			Log.Error("Network Unavaliable.");
			return;
		}

		// An undefined type returns before loginType and _loginStatus are touched.
		if (type == LoginType.LOGIN_UNDEFINE) {
			Log.Error("Undefine Login Type.");
			return;
		} else if (type == LoginType.LOGIN_GUEST) {
			GuestLogin();

		} else if (type == LoginType.LOGIN_PLATFORM) {
			PlatformLogin(Configs.currPlatform);

		} else if (type == LoginType.LOGIN_PLATFORM_EXT) {
			PlatformLogin(Configs.currPlatformExt);
		}

		// LoginProtection reads loginType to decide whether a stalled request is reissued as a
		// guest login.
		GameApplication.loginType = type;
		_loginStatus = LoginStatus.LOGIN_IN_PROCESS;
	}
	
	/// <summary>
	/// Takes a JSON object with a status key; only when it also has a token is the web-server login
	/// sent, and otherwise nothing happens.
	/// </summary>
	public void handleLogin(string loginJsonStr)
    {
		Hashtable loginResult = MiniJSON.jsonDecode(loginJsonStr) as Hashtable;
		string status = loginResult["status"].ToString();
		if(loginResult.Contains("token"))
		{
			string token = loginResult["token"].ToString();
			//使用Token登录WebServer
			FBLogin(token);
		}
    }
    
    /// <summary>
    /// Resets the bar to zero, wires the cancel button and arms the five-second retry timer.
    /// </summary>
    private void ShowLoginProgress()
    {
	    loginProgress.Show();
	    loginProgress.SetProgress(0);
	    loginProgress.onCancel = CancelLogin;
	    StartLoginProtection();
    }
    
    private void CancelLogin()
    {
		GameUtils.CancelHttpQuery(_loginQueryId);
	    if (_loginStatus == LoginStatus.LOAD_GAME_INFO || _loginStatus == LoginStatus.LOAD_SCENE_AFTER_LOGIN) {
			StopCoroutine("LoadHallSceneSync");
	    }
	    // The cancelled status makes OnLoginFinished, the game-info callback and StepLoading
	    // ignore any later work.
	    _loginStatus = LoginStatus.LOGIN_CANCELED;
		AbortLoginProtection();
    }
	
	private void GuestLogin()
	{
		// The guest request sends an empty access_token with type "android" and platform "mobile";
		// FBLogin builds the same parameter set with the token, "apple" and "facebook".
		string url = GameConfigs.sgHttpServerUrl 
					 + "/facebook/mobile.php?" 
					 + StringTools.EncryptLoginVars(DataUtil.Hash(
										"devicetoken", BGTools.GetToken(), 
										"pid", BGTools.GetDeviceID(),
										"duid", BGTools.GetDeviceID(), 
										"device", BGTools.GetDeviceModel(), 
										"name", BGTools.GetDeviceName(), 
										"newgame", "1" ,
										"access_token", string.Empty , 
										"bundleid", GameConfigs.bunldid , 
										"ver", GameConfigs.version , 
										"gss", GameConfigs.game_id + "" , 
										"f", GameConfigs.channel ,
										"type", "android" ,
										"platform", "mobile" ,
										"lang", GameConfigs.sLanguage));
		Log.Info("Gesture Login: " + url);
		// The reply goes to OnLoginFinished; the id is kept so the request can be cancelled or
		// replaced.
		_loginQueryId = GameUtils.ExecQuery(url, new HttpRequestCallBack(this.OnLoginFinished), BGHttpRequest.RequestType.TEXT, false);

		
		ShowLoginProgress();
	}
    
    private void FBLogin(string token)
    {
		string url = GameConfigs.sgHttpServerUrl 
		+ "/facebook/mobile.php?" 
		+ StringTools.EncryptLoginVars(DataUtil.Hash(
	    //token:意义为token 此项为反Base64String操作
	    "devicetoken", BGTools.GetToken(),
	    //pid: 手机硬件标识 或者 手机唯一标识 如果是手机卡标识,需要指出设备类型额外参数type=s or a, s:sim card a:android device
	    "pid", BGTools.GetDeviceID(),
	    //duid: 多ID合并设备ID 因为pid有替换情况 所以采用多ID合并模式
	    "duid", BGTools.GetDeviceID(),
	    //设备名称 此项采用的base64String 反向处理
	    "device", BGTools.GetDeviceModel(),
	    //设备商标名称 此项采用的base64String 反向处理
	    "name", BGTools.GetDeviceName(),
	    /*newgame: 是否新游戏用户,第一次从某个地方登陆了,没有错误返回,则为新用户
	    应该通过接口返回得知,并采取相应操作 ,1:是 or 0:否*/
	    "newgame", "1",
	    "access_token", token,
	    "bundleid", GameConfigs.bunldid ,
	    "ver", GameConfigs.version ,
	    "gss", GameConfigs.game_id + "" ,
	    //f:标识游戏渠道来源    股票链接里默认都是77.          
	    "f", GameConfigs.channel,
	    //type:是否是假fb账号登陆 android or apple
	    "type", "apple",
	    //platform：登录平台信息
	    "platform", "facebook",
		"lang", GameConfigs.sLanguage));
		Log.Info("Guest Login url:" + url);
		_loginQueryId = GameUtils.ExecQuery(url, new HttpRequestCallBack(this.OnLoginFinished), BGHttpRequest.RequestType.TEXT, false);

		ShowLoginProgress();
    }
    
    public void StartLoginProtection()
    {
		// Invoke fires once; the next check is armed only when a retry calls ShowLoginProgress
		// again.
		Invoke("LoginProtection", 5f);
    }
    
    public void AbortLoginProtection()
    {
		CancelInvoke("LoginProtection");
    }
    
    private void LoginProtection()
    {
		if (retryTimes > RETRY_TIMES) {
			return;
		}
		
		// Only a still-pending login is cancelled. It is reissued only for guest login; any other
		// type is not reissued and arms no new timer.
		if (_loginStatus == LoginStatus.LOGIN_IN_PROCESS) {
			GameUtils.CancelHttpQuery(_loginQueryId);
			Log.RichDebug("Network Issue, Retry Login To WebServer.");
			if (GameApplication.loginType == LoginType.LOGIN_GUEST) {
				GuestLogin();
			}
		}
		
		retryTimes++;
    }
    
    private void OnLoginFinished(object data)
    {
		// A reply that arrives after the player cancelled is dropped.
		if (IsLoginCanceled()) {
			return;
		}
		
		// Stopping the timer here keeps a login that has already answered from being retried.
		AbortLoginProtection();
		
		if (data == null || (string.IsNullOrEmpty(data.ToString()))) {
			Log.Error("Login Request Failed!!!");
			// StepLoading sees this status on the next frame and dismisses the dialog.
			_loginStatus = LoginStatus.LOGIN_FAILED;
			
			return;
		}
		
		Log.Info("Login Success.");
		
		// Set before the game-info request, so the bar switches to its second phase while that
		// request runs.
		_loginStatus = LoginStatus.LOAD_GAME_INFO;
		
		PlayerManager.LoadLoginInfo(data.ToString());
		LoadGameMainModule();		
    }
	
	private void PlatformLogin(PlatformType type)
	{
		// The first callback fires when the platform request is issued and shows the progress
		// dialog; the second passes the platform result to OnLoginFinished.
		PlatformTools.instance.IssuePlatformLogin(type,
			(platformType, data) => {
				//提交平台登陆请求
				ShowLoginProgress();
			},
			(platformType, data) => {
				//处理登陆结果
				OnLoginFinished(data);
		});
	}
    
    private void LoadGameMainModule()
    {
		string url = GameUtils.GetQueryGameInfoUrl();
		Debug.Log("Get Server XML Url:" + url);
		GameUtils.ExecQuery(url, (data) => {
					// A reply that arrives after the player cancelled is dropped, as in OnLoginFinished.
					if (IsLoginCanceled()) {
						return;
					}
					//请求属性配置
					if (data == null || (string.IsNullOrEmpty(data.ToString()))) {
						Log.Error("Player info Request Failed!!!");
						_loginStatus = LoginStatus.LOGIN_FAILED;
						return;
					}
					
					Log.Info("Load game info.");
					// The finally block runs even when parsing throws, so the hall scene loads
					// once any non-empty reply arrives; only an empty reply stops the flow.
					try {
						XmlDocument xmlDoc = new XmlDocument();
						// With no resolver, LoadXml does not fetch external resources referenced
						// by the document.
						xmlDoc.XmlResolver = null;
						xmlDoc.LoadXml(data.ToString());
						
						// An item without a key attribute, or an int.Parse on non-numeric text
						// below, throws into the catch, and the items after it are never read.
						XmlNodeList itemNodes = xmlDoc.SelectNodes("/config/options/item");
						foreach (XmlNode itemNode in itemNodes) {
							string key = itemNode.Attributes["key"].Value;
							if (key.Equals("user")) {
								PlayerManager.LoadPlayerInfo(itemNode.InnerText);
							} else if (key.Equals("achievement")) {
								PlayerManager.LoadPlayerInfo(itemNode.InnerText);
							} else if (key.Equals("initdata")) {
								PlayerManager.LoadPlayerConfig(itemNode.InnerText);
							} else if (key.Equals("RoomServices")) {
								GameApplication.LoadRoomServerInfo(itemNode.InnerText, false);
								// The room servers loaded are ranked by their ping, round after round.
								PingMonitor.StartMonitor(GameApplication.sRoomData.roomAddrs);
							} else if (key.Equals("Channels")) {
								GameApplication.sRoomData.LoadRoomInfos(itemNode.InnerText);
							} else if (key.Equals("pkey")) {
								GameApplication.sGameConnKey = itemNode.InnerText;
							} else if (key.Equals("shortpkey")) {
								GameApplication.sChatConnKey = itemNode.InnerText;
							} else if (key.Equals("offline") || key.Equals("ChatServices")) {
								// These keys are skipped without any effect.
								continue;
							} else if (key.Equals("sysboard")) {
								// The notice is cleared whatever the item contains.
								GameApplication.SysBoardNotice = string.Empty;
							} else {
								// Each remaining key is tested separately; keys not listed here
								// are ignored.
								if (key.Equals("levelBonus")) {
									PlayerManager.LoadBonusData(PlayerManager.BonusType.LEVEL_BONUS, itemNode.InnerText);
								}
								if (key.Equals("dailyBonus")) {
									PlayerManager.LoadBonusData(PlayerManager.BonusType.DAILY_BONUS, itemNode.InnerText);
								}
								if (key.Equals("debugLevel")) {
									GameConfigs.sDebugLevel = int.Parse(itemNode.InnerText);
								}
								if (key.Equals("rateurl")) {
									GameConfigs.sRateUrl = itemNode.InnerText;
								}
								if (key.Equals("mobile_notice")) {
									PlayerManager.sMobileNotice = itemNode.InnerText;
								}
								if (key.Equals("isAgent")) {
									PlayerManager.PlayerInfo.isAgent = int.Parse(itemNode.InnerText);
									Debug.Log("____________isAgent:" + PlayerManager.PlayerInfo.isAgent);
								}
							}
						}
					} catch (Exception e) {
						Log.Error("Parse game info from xml failed.\n" + e.ToString());
					} finally {
						ExternalInterface.SetJPushAliasAndTags(PlayerManager.PlayerInfo.Uid, Localization.language, Configs.currPlatform, GameConfigs.version);
						// The scene-load status makes StepLoading map scene progress onto the last
						// quarter of the bar.
						_loginStatus = LoginStatus.LOAD_SCENE_AFTER_LOGIN;
						StartCoroutine(LoadHallSceneSync("HallScene"));
					}
				}, BGHttpRequest.RequestType.TEXT, false);
    }
	//
	public void ReLoadPkey(){
			// Fetches the same document but updates only the game connection key, leaving
			// _loginStatus alone and running even after a cancel.
			string url = GameUtils.GetQueryGameInfoUrl();
			Debug.Log("Again Get Server XML Url:" + url);
			GameUtils.ExecQuery(url, (data) => {
					//请求属性配置
					if (data == null || (string.IsNullOrEmpty(data.ToString()))) {
						Log.Error("Player info Request Failed!!!");
						return;
					}
					
					Log.Info("Load game info.");
					try {
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.XmlResolver = null;
						xmlDoc.LoadXml(data.ToString());
						
						XmlNodeList itemNodes = xmlDoc.SelectNodes("/config/options/item");
						foreach (XmlNode itemNode in itemNodes) {
							string key = itemNode.Attributes["key"].Value;
							if (key.Equals("pkey")) {
								GameApplication.sGameConnKey = itemNode.InnerText;
								Debug.Log("重新获取Pkey==》" +GameApplication.sGameConnKey);
							}
						}	
					} catch (Exception e) {
						Log.Error("Parse game info from xml failed.\n" + e.ToString());
					}
				}, BGHttpRequest.RequestType.TEXT, false);
	}	

	
	private bool CheckNetwork()
	{
		Log.Debug("Network Type:" + Application.internetReachability);
		// Any reachability other than NotReachable, carrier or local network, counts as connected.
		return Application.internetReachability != NetworkReachability.NotReachable;
	}
	
	/// <summary>
	/// 更新进度条状态
	/// </summary>
	/// <returns></returns>
	public void StepLoading()
	{
		switch (_loginStatus) {
		case LoginStatus.LOGIN_FAILED:
			//如果登陆失败，将遮罩设为false
			DismissLoginProgress();
			break;
		case LoginStatus.LOGIN_IN_PROCESS: {
				//如果在处于登陆状态首环,则按照固定的速率增长进度值,直到50%为止
				float progress = loginProgress.GetDegree() + STEP_INTERVAL;
				if (progress >= 0.5f) {
					progress = 0.49f;
				}
				loginProgress.SetProgress(progress);
			}
			break;
		case LoginStatus.LOAD_GAME_INFO: {
				float fCurDegree = loginProgress.GetDegree();
				if (fCurDegree < 0.5f - STEP_INTERVAL) {
					// 如果已经登陆,但获取游戏相关信息没有完成,则调整进度条速率值,保持完成进度
					float timeCost = 0.5f*(0.5f - fCurDegree)/STEP_INTERVAL;
					// The enlarged step lasts for this login screen's LoginManager.
					STEP_INTERVAL = timeCost > 1 ? timeCost * STEP_INTERVAL : STEP_INTERVAL;
					loginProgress.SetProgress(fCurDegree + STEP_INTERVAL);
				} else {
					//如果已经获取游戏相关信息,但场景没有加载完,则调整速率,直到75%为止
					float progress = fCurDegree + STEP_INTERVAL;
					if (progress >= 0.75f) {
						progress = 0.74f;
					}
					loginProgress.SetProgress(progress);
				}
			}
			break;
			
		case LoginStatus.LOAD_SCENE_AFTER_LOGIN:
			//如果已经登陆并解析游戏相关信息已经完成,则调整进度条速率值,保持完成进度
			if (_loadScensSync != null) {
				
				// Scene progress 0..1 maps onto 0.75..1; for example, 0.5 becomes 0.875.
				float progress = (float) (_loadScensSync.progress * 0.25 + 0.75);
				
				loginProgress.SetProgress(progress);
				
				if (_loadScensSync.progress >= 1) {
					DismissLoginProgress();
				}
			}
			break;
		// A cancel leaves the bar where it stopped.
		case LoginStatus.LOGIN_CANCELED:
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Lets other code force a state, which also changes what StepLoading and the cancel checks do.
	/// </summary>
	public void SetLoginStatus(LoginStatus status)
	{
		_loginStatus = status;
	}
	
	public bool IsLoginCanceled()
	{
		return _loginStatus == LoginStatus.LOGIN_CANCELED;
	}
	
	private void DismissLoginProgress()
	{
		// Dismissing only a showing dialog makes repeated calls from StepLoading harmless.
		if (loginProgress != null && loginProgress.IsShowing()) {
            loginProgress.Dismiss(false);
		}	
	}
	
	/// <summary>
	/// Stores the async operation in _loadScensSync, which StepLoading polls for progress and
	/// completion.
	/// </summary>
	public IEnumerator LoadHallSceneSync(string sceneName)
	{
		if (IsLoginCanceled()) {
			yield return _loadScensSync;
		}

		_loadScensSync = Application.LoadLevelAsync(sceneName);
        yield return _loadScensSync;
	}

	private bool OnBackKey()
	{	//退出确认 
		// The negative button quits the application, and the positive one closes the dialog.
		AlertDialogBuilder.Builde(transform)
					.SetContent(Localization.Get("exit_game_confirm"))
					.SetNegativeButton(true , Localization.Get("btn_ok"), (go) => {
						//退出当前程序
						Application.Quit();
					})
					.SetPositiveButton(true , Localization.Get("btn_cancel"), null)
					.Show();

		return false;
	}
	
	void OnDestroy()
	{
		MonoApplication.UnregisteOnBackKeyListener(OnBackKey);
	}
	
	public void ChangeLogoUI () 
	{
		// English uses the "_en" logo sprite, and every other language uses the default one.
		if (logo != null)
		{
			if (Localization.language == "English")
			{
				logo.spriteName = "logo1_en";
			}
			else
			{
				logo.spriteName = "logo1";
			}
		}
	}
}
