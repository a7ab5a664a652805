/*
 * Composes and sends mail. OnShowSendPage clears the form and rebuilds the friend list, loading it
 * first if needed. IsShowAgentUI then picks which recipient panels to show, based on three things:
 * reply mode, whether the account has isAgent == 1, and whether the session was opened through
 * AgentInfoFrame. The recipient comes from one of three places: the mail being answered, a clicked
 * friend row, or playerInfo (filled by an ID lookup or by the agent item). SendMail checks the
 * title, asks for confirmation if the content is empty, and sends through MailController,
 * attaching InputGolds only in the merchant case. State is shared through curReceiverId,
 * playerInfo and mCachedSenderList.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Mail send page.
/// 邮件：编辑发送邮件的界面
/// </summary>
/// 
public class MailSendPage : MonoBehaviour {
	public GameObject receiverInfo;				
	public UITexture toAvatar;					
	public UILabel toName;						
	public GameObject receiverChooser;			
	public UIGrid receiverList;
	public WhirlyProgress loading;
	public MailController mailCtrl;
	public UILabel noReceiverHint;
	public UIInput title;
	public UIInput content;	
	public UIButton sendBtn;	
	/// <summary>
	/// Uid of the chosen recipient. It is not cleared when the page reopens, so an earlier choice
	/// survives. While it is empty, SetupSenderList preselects the first friend.
	/// </summary>
	string curReceiverId;

	#region 商人  经纪人个人信息
	//代理
	public UILabel leftChips;
	public UIInput InputGolds; 
	public GameObject AgentChips; 
	public GameObject FindPlayerID;
	public GameObject Select_Receive;
	public UIInput putId;
	public GameObject Promptlab;
	public GameObject PromptGolds;
	public GameObject FindPlayer;
	public UITexture FindAvator;
	public UILabel FindNickName;
	public UISprite FindSex;

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened page.
	/// </summary>
	public static MailSendPage intance = null;
	Player mPlayer; 
	/// <summary>
	/// Setting null only clears the field; the card's name, sex and avatar keep their old values.
	/// Setting a player refreshes all three.
	/// </summary>
	public Player playerInfo
	{
		get
		{ 
			return mPlayer;
		}
		set
		{
			mPlayer = value;
			if(mPlayer != null)
			{
				FindNickName.text = mPlayer.nickname;
				// Only "m" gives the male sprite; any other gender string, including empty, shows
				// the female one.
				bool isMale = mPlayer.Sex.Equals("m");
				FindSex.spriteName= isMale ? "img_male":"img_female";//true 男   false 女
				// The avatar is fetched once per Player object and cached on it, so the callback
				// writes the cache of the Player it was asked for, and the texture while that
				// Player is still the one shown.
				if(mPlayer.cachedAvatar == null)
				{
					Player player = mPlayer;
					GameUtils.GetAvatarByName(player.Username, delegate(Texture data) {
						if(mPlayer == player) FindAvator.mainTexture = data;
						player.cachedAvatar = data;
					});
				}
				else
					FindAvator.mainTexture = mPlayer.cachedAvatar;
			}
		}
	}
	//缓存
	private Dictionary<GameObject, Player> mCachedSenderList = new Dictionary<GameObject, Player>();

	void Awake(){
		intance = this;

	}
	/// <summary>
	/// Worked case for an account with isAgent == 1, not on the agent frame and not replying:
	/// AgentChips and FindPlayerID show, Select_Receive and FindPlayer hide, and the form stays
	/// locked until a player is found. For isAgent == 0 outside the agent frame, only
	/// Select_Receive shows.
	/// </summary>
	void IsShowAgentUI()
	{
		// Cleared before ShowPlayerToAgentEmail can refill it. This means the hint check at the
		// end sees null only when no player is known.
		playerInfo = null;
		putId.text = string.Empty;
		InputGolds.text = string.Empty;
		PromptGolds.SetActive(true);  //金币数预警，确保显示
		Promptlab.SetActive(true);	  //ID预警，确保显示
		/**先确定是否登录是商人，还是经纪人先，赋值********************************/
		if(AgentInfoFrame.isAgent){ ShowPlayerToAgentEmail();}  //判断登录是否为经纪人
		//非回复邮件、当前登录账户为商人、当前账户登录不是经纪人
		AgentChips.SetActive (!MailController.isReplyEmail && PlayerManager.PlayerInfo.isAgent == 1 && !AgentInfoFrame.isAgent);
		//非回复邮件、当前登录账户为商人、当前账户登录不是经纪人
		FindPlayerID.SetActive (!MailController.isReplyEmail && PlayerManager.PlayerInfo.isAgent == 1 && !AgentInfoFrame.isAgent);
		//回复邮件或者当前商人/经纪人登录本人，且不是邮件回复状态，才显示【撰写邮件】界面
		Select_Receive.SetActive (MailController.isReplyEmail||(PlayerManager.PlayerInfo.isAgent == 0 && !AgentInfoFrame.isAgent));
		//是经纪人，且不是回复邮件状态
		FindPlayer.SetActive (AgentInfoFrame.isAgent && !MailController.isReplyEmail);
		// Only accounts with isAgent == 1 get the balance refresh, matching the condition that
		// shows AgentChips.
		if(PlayerManager.PlayerInfo.isAgent == 1)
		{
			//更新代理数
			InputGolds.text = string.Empty;
			RefreshLeftChips();
		}

		//被代理人为0时，提示
		if(!MailController.isReplyEmail)//不是回复(转发邮件)
		{
			// In both agent modes the recipient is playerInfo. On the agent frame it is already
			// filled here, so the form opens. For a merchant it stays locked until FindID
			// succeeds.
			if(PlayerManager.PlayerInfo.isAgent == 1 || AgentInfoFrame.isAgent)
			{
				ShowNoReceiverHint(playerInfo == null);
			}
		}
	}

	//更新兑换筹码个数
	public void RefreshLeftChips()
	{
		// Shows the account's Golds, formatted by NumberUtil, after the localized agentBalance
		// text and a dollar sign.
		leftChips.text =  Localization.Get("agentBalance")+ " $ " + NumberUtil.formatAddDou(PlayerManager.PlayerInfo.Golds.ToString());
	}
	#endregion
	/* 玩家、经纪人 撰写邮件显示 */
	public void OnShowSendPage()
	{
		receiverChooser.SetActive (false);
		title.value = string.Empty;
		content.value = string.Empty;
		SetupSenderList ();
		mailCtrl.enditObj.SetActive (false);
		//经纪人信息更新
		IsShowAgentUI ();

	}

	/// <summary>
	/// Besides swapping the hint and the receiver card, this disables the colliders of the title,
	/// content and send button, so the form cannot be used without a recipient.
	/// </summary>
	public void ShowNoReceiverHint(bool noReceiver) {
		Debug.Log ("ShowNoReceiverHint:"+noReceiver);
		noReceiverHint.gameObject.SetActive (noReceiver);
		receiverInfo.SetActive(!noReceiver);
		title.GetComponent<BoxCollider> ().enabled = !noReceiver;
		content.GetComponent<BoxCollider> ().enabled = !noReceiver;
		sendBtn.GetComponent<BoxCollider> ().enabled = !noReceiver;
	}

	//游戏玩家 好友列表
	public void SetupSenderList() {
		loading.Show ();
		if (PlayerManager.friendList == null) {
			PlayerManager.LoadFriendList (delegate() {
				SetupSenderList ();
			});
			return;
		}
		if (loading.IsShowing ())
			loading.Dismiss (false);

		mCachedSenderList.Clear();
		int childCount = receiverList.transform.childCount;
		// Children are removed back to front, because DestroyImmediate detaches a child at once
		// and shifts the indices of the ones after it.
		for(int i = childCount - 1; i >= 0; i --) {
			Transform child = receiverList.transform.GetChild (i);
			child.gameObject.SetActive (false);
			UnityEngine.GameObject.DestroyImmediate (child.gameObject);
		}

		//相应邮件（转发邮件）
		if (mailCtrl.mailToReply != null) {
			ShowNoReceiverHint (false);
			toAvatar.mainTexture = mailCtrl.mailToReply.senderAvatar.mainTexture;
			toName.text = mailCtrl.mailToReply.MailInfo.senderNickName;
			curReceiverId = mailCtrl.mailToReply.MailInfo.senderId;
		}

		// With no friends outside reply mode, the list stays empty and the form is locked. Replies
		// go on, since their recipient is already set.
		if(PlayerManager.friendList.Count <= 0 && !MailController.isReplyEmail)////不是回复(转发邮件)
		{
			ShowNoReceiverHint(true);
			return;
		}

		//玩家好友
		UnityEngine.Object itemSrc = Resources.Load("Prefabs/Panels/Email/MailSenderItem");
		// Each friend gets one row with a nickname, an avatar (downloaded only while the Player
		// has no cachedAvatar) and an OnChooseSender click handler.
		foreach (var player in PlayerManager.friendList) {
			GameObject item = Instantiate(itemSrc) as GameObject;
			GameUtils.InitTransform(item.transform, receiverList.transform, 0, 0);

			UILabel nameLabel = item.transform.FindChild("Receiver_Name").GetComponent<UILabel>();
			if(nameLabel != null) {
				nameLabel.text = player.nickname;
			}
			UITexture avatar = item.transform.FindChild("Receiver_Avatar").GetComponent<UITexture>();
			if(avatar != null) {
				if(player.cachedAvatar == null)
				{
					GameUtils.GetAvatarByName(player.Username, delegate(Texture data) {
						player.cachedAvatar = data;
						avatar.mainTexture = player.cachedAvatar;
					});
				} else
					avatar.mainTexture = player.cachedAvatar;
			}

			UIEventListener listener = item.GetComponent<UIEventListener>();
			listener.onClick += OnChooseSender;

			if(mCachedSenderList.ContainsKey(item))
				mCachedSenderList.Add(item, player);
			else
				mCachedSenderList[item] = player;
		}

		// A reply has already set curReceiverId, so its sender is not replaced by the first
		// friend.
		if(string.IsNullOrEmpty (curReceiverId) && PlayerManager.friendList.Count > 0) {
			ShowNoReceiverHint(false);
			ChooserReceiver(PlayerManager.friendList[0]);
		}
		// Lays out the rows created above.
		receiverList.Reposition ();
	}

	//发送邮件
	public void SendMail() {
		if(string.IsNullOrEmpty(title.value)) {
			string hint = Localization.Get ("mail_send_failed_without_title");
			Toast.Build ().SetContent (hint).Show (5f);
		} else {
			if(string.IsNullOrEmpty(content.value)) {
				string hint = Localization.Get ("mail_send_hint_without_content");
				AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
					.SetContent(hint).SetNegativeButton(true, null).SetPositiveButton(true, delegate(GameObject gObj) {
					//玩家
					if (PlayerManager.PlayerInfo.isAgent == 1 && !AgentInfoFrame.isAgent && !MailController.isReplyEmail) {
						// In both agent cases nothing is sent without a found player. This return
						// leaves only the dialog's button handler.
						if (playerInfo == null)return;
						curReceiverId = playerInfo.Uid;
						mailCtrl.SendMail (curReceiverId, title.value, content.value, 
						                   new BoolDelegate (OnSendMailSuccess),InputGolds.text);
					} 
					//经纪人
					else if (AgentInfoFrame.isAgent && !MailController.isReplyEmail) {
						if (playerInfo == null)return;
						curReceiverId = playerInfo.Uid;
						mailCtrl.SendMail (curReceiverId, title.value, content.value, 
						                   new BoolDelegate (OnSendMailSuccess),string.Empty);
					} 
					//普通玩家之间发邮件
					else {
						mailCtrl.SendMail (curReceiverId, title.value, content.value, 
						                   new BoolDelegate (OnSendMailSuccess),string.Empty);
					}
					Debug.Log ("curReceiverId==>" + curReceiverId +"/"+MailController.isReplyEmail);	 //不是回复(转发邮件)				

				}).Show();
			} else {
				// Same three-way choice as in the confirmation handler, made directly because
				// content is present.
				if (PlayerManager.PlayerInfo.isAgent == 1 && !AgentInfoFrame.isAgent && !MailController.isReplyEmail) {
					if (playerInfo == null)return;
					curReceiverId = playerInfo.Uid;
					mailCtrl.SendMail (curReceiverId, title.value, content.value, 
					                   new BoolDelegate (OnSendMailSuccess),InputGolds.text);
				} 
				else if (AgentInfoFrame.isAgent && !MailController.isReplyEmail) {
					if (playerInfo == null)return;
					curReceiverId = playerInfo.Uid;
					mailCtrl.SendMail (curReceiverId, title.value, content.value, 
					                   new BoolDelegate (OnSendMailSuccess),string.Empty);
				} 
				else {
					mailCtrl.SendMail (curReceiverId, title.value, content.value, 
					                   new BoolDelegate (OnSendMailSuccess),string.Empty);
				}
				
			}
		}
	}

	/// <summary>
	/// On failure the server's message is shown as is and the form is kept; on success the form is
	/// cleared only after the dialog is confirmed.
	/// </summary>
	public void OnSendMailSuccess(bool result, string message = null) { 
		// Used as the completion callback of every SendMail call. The dialog has its negative
		// button switched off, so confirming is the only way out.
		string hintMessage = string.Empty;
		if (result) {
			hintMessage = Localization.Get ("mail_send_suc");
		} else {
			hintMessage = message;
		}
		AlertDialogBuilder.Builde (GameUtils.GetRootPanel ().transform).SetContent(hintMessage).SetNegativeButton(false, null)
			.SetPositiveButton(true, delegate(GameObject go) {
			if(!result) return;
			title.value = string.Empty;
			content.value = string.Empty;
		}).Show();
	}

	//点击收件人栏，显示收件人列表
	public void ShowReceiverChooser() {
		if (!receiverChooser.active){
			receiverChooser.SetActive(true);
		}
		receiverList.Reposition ();
	}

	//关闭收件人列表
	public void CloseReceiverChooser() {
		receiverChooser.SetActive (false);
	}

	//点击右侧收件人列表，选择收件人，下拉列表收回
	public void OnChooseSender (GameObject gObj) {
		// Clicks on objects not in the map are ignored. Otherwise the row's player becomes the
		// recipient and the list closes.
		if (mCachedSenderList.ContainsKey (gObj)) {
			Player player = mCachedSenderList[gObj];
			ChooserReceiver(player);
			receiverChooser.SetActive (false);
		}
	}

	//选择收件人
	private void ChooserReceiver (Player player) {
		if (player == null)
			return;
		// The avatar callback checks that curReceiverId still matches, so a late download cannot
		// replace the avatar of a newer choice. The cache is filled either way.
		curReceiverId = player.Uid;
		toName.text = player.nickname;
		if(player.cachedAvatar == null)
		{
			GameUtils.GetAvatarByName(player.Username, delegate(Texture data) {
				player.cachedAvatar = data;
				if(curReceiverId == player.Uid) toAvatar.mainTexture = player.cachedAvatar;
			});
		} else
			toAvatar.mainTexture = player.cachedAvatar;
	}
	#region  代理代码
	/// <summary>
	/// The placeholder prompts hide on focus and come back on deselect only if the field is still
	/// empty.
	/// </summary>
	public void OnClickFindID()
	{
		if(Promptlab != null)Promptlab.SetActive(false);
	}
	public void OnDeselectFindID(){
		if(Promptlab != null && putId.text == string.Empty)Promptlab.SetActive(true);
	}
	public void OnClickInputGold(){
		if(PromptGolds != null)PromptGolds.SetActive(false);
	}
	public void OnDeselectInputGolds(){
		if(PromptGolds != null && InputGolds.text == string.Empty)PromptGolds.SetActive(true);	
	}

	//根据id查找玩家
	public void FindID()
	{
		if(putId.text == string.Empty)//初始状态，无文本输入
		{
			string hintMessage = Localization.Get ("agentPutId");
			Toast.Build ().SetContent (hintMessage).SetPostion(new Vector3(0,245,0)).Show (3f);
		}
		else
		{
			// The typed text is sent as suid, together with the cached session key.
			string url = GameConfigs.sgHttpServerUrl + "/main/mail.php?ac=getuid&suid="+ putId.text+ "&sk=" + PlayerManager.cachedSession;
			loading.transform.localPosition = new Vector3(0,0,0);
			loading.Show();
			GameUtils.ExecQuery(url , new HttpRequestCallBack(delegate (object data){
				// The spinner goes before the early returns on a null or non-JSON reply.
				if(loading.IsShowing())
					loading.Dismiss(false);
				if(data == null){ return;}
				Hashtable ret = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
				if(ret == null) {return;}
				Debug.LogError("FindID data:"+ data.ToString());
				// A missing rel reads as -1, which matches neither branch, so such replies change
				// nothing.
				int status = GameUtils.GetJsonIntSafely(ret, "rel", -1);
				//通过用户名或者ID搜索,成功，则显示用户的昵称，用户ID，头像，邮箱
				if(status == 1)
				{
					Hashtable suserInfo = ret["suser"] as Hashtable;
					if(suserInfo != null)
					{
						Player player = new Player();
						player.Uid = GameUtils.GetJsonStringSafely(suserInfo, "uid", string.Empty);
						player.Username = GameUtils.GetJsonStringSafely(suserInfo, "username", string.Empty);
						player.nickname = GameUtils.GetJsonStringSafely(suserInfo, "nickname", string.Empty);
						player.Sex = GameUtils.GetJsonStringSafely(suserInfo, "gender", string.Empty);
						playerInfo = player;
						ShowFindPayer();
						if(playerInfo != null){ ShowNoReceiverHint(false);}
					}
				}
				else if(status == 0)//失败
				{
					//无法找到用户
					string hintMessage = Localization.Get ("friend_no_find");
					Toast.Build ().SetContent (hintMessage).SetPostion(new Vector3(0,245,0)).Show (3f);
				}
			}), BGHttpRequest.RequestType.TEXT, false);
		}
	}
	//普通提示框
	public void ShowDialogBox(string message,bool isShowSureOrcancleBtn,UIFrame.ShowStyle mStyle = UIFrame.ShowStyle.STYLE_DROP_DOWN_UP){
		// Loads the CHANGE_NAME_ERROR dialog under this page's parent, then sets its message. The
		// bool true gives a confirm-only layout; false adds the cancel button.
		Res.Prefabs prefab = Res.Prefabs.CHANGE_NAME_ERROR;
		GameObject errorPreFab = Res.LoadGameObject(prefab, true);
		UIFrame.ShowFrame(prefab, this.transform.parent, mStyle,0,0, errorPreFab);
		errorPreFab.GetComponent<ErrorChangeName>().label.text = message;
		errorPreFab.GetComponent<ErrorChangeName>().showSureOrcancleBtn(isShowSureOrcancleBtn);
	}

	//显示玩家列表
	void ShowFindPayer(){
		// Swaps the ID search panel for the found-player card.
		FindPlayerID.SetActive(false);
		FindPlayer.SetActive(true);
	}

	//赋值 经纪人到玩家
	public void ShowPlayerToAgentEmail(){
		// Copies only uid, username, nickname and sex from the agent item's player into a new
		// Player. Assigning it through playerInfo fills the card.
		Player player = new Player();
		
		AgentItem agentItem = AgentInfoFrame.intance.mAgentItems;
		player.Uid = agentItem.PlayerInfo.Uid;
		player.Username = agentItem.PlayerInfo.Username;
		player.nickname = agentItem.PlayerInfo.nickname;
		player.Sex = agentItem.PlayerInfo.Sex;
		playerInfo = player;
	}

	#endregion
}
