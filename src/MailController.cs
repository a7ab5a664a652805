/*
 * Keeps the player's server mailbox in sync and drives the mail panel UI. Update polls the mail
 * list every 30 seconds. RefreshMails rebuilds mailList from the reply, sorting unread mail first
 * and then newest first, and rebuilds the rows only while the panel is shown. mailItemList holds
 * reusable MailItem rows, and row i displays mailList[i] after a rebuild. Read, delete and send
 * requests are built through GetActionUrl. MailItem rows pass clicks back to ReadMail and
 * DeleteMail. The static isReplyEmail flag, set by ReplyMail, changes which parameters SendMail
 * adds.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System;

public class MailController : MonoBehaviour
{
    /// <summary>
    /// Each action maps to the "ac" value in GetActionUrl: read, delete, getgolds or sendout.
    /// </summary>
    public enum EmailAction
    {
        AC_READ ,
        AC_DELETE ,
        AC_ACCEPT_GOLD ,
        AC_SEND ,
    }
    private const float MAIL_QUERY_INTERVAL = 30.0f;

    /// <summary>
    /// Set by ReplyMail and cleared by Dismiss and OnSelectViewMailTab. While it is true, SendMail
    /// never adds the golds and sendtype parameters.
    /// </summary>
    public static bool isReplyEmail = false;       // 是否是回复邮件 

    public static string MAIL_OPT_URL
    {
        get { return new StringBuilder().Append(GameConfigs.sgHttpServerUrl).Append("/").Append("main/mail.php").ToString(); }
    }

    /// <summary>
    /// Each extra argument is appended as-is after "&amp;" through ToString, so callers pass
    /// ready-made "key=value" strings and escape values themselves. Example: AC_READ with "pid=7"
    /// gives ".../main/mail.php?sk=&lt;session&gt;&amp;ac=read&amp;pid=7".
    /// </summary>
    public static string GetActionUrl(EmailAction action, params object[] args)
    {
        StringBuilder sbUrl = new StringBuilder();
        sbUrl.Append(MAIL_OPT_URL).Append("?").Append("sk=").Append(PlayerManager.cachedSession);
        sbUrl.Append("&").Append("ac=");
        switch (action)
        {
            case EmailAction.AC_READ:
                sbUrl.Append("read");
                break;
            case EmailAction.AC_DELETE:
                sbUrl.Append("delete");
                break;
            case EmailAction.AC_ACCEPT_GOLD:
                sbUrl.Append("getgolds");
                break;
            case EmailAction.AC_SEND:
                sbUrl.Append("sendout");
                break;
        }

        if (args != null)
        {
            foreach (object arg in args)
            {
                sbUrl.Append("&").Append(arg.ToString());
            }
        }

        return sbUrl.ToString();
    }

    /// <summary>
    /// Each property reads and writes one server JSON key through GET and SET, for example mailId
    /// uses "pid" and mailContent uses "ps".
    /// </summary>
    public class MailBean : DependencyBean
    {
        public string mailId
        {
            get { return GET("pid", string.Empty); }
            set { SET("pid", value); }
        }

        public string mailTitle
        {
            get { return GET("title", string.Empty); }
            set { SET("title", value); }
        }
        
        public string mailContent
        {
            get { return GET("ps", string.Empty); }
            set { SET("ps", value); }
        }
        
        public string senderId
        {
            get { return GET("fromid", string.Empty); }
            set { SET("fromid", value); }
        }
        
        public string senderName
        {
            get { return GET("username", string.Empty); }
            set { SET("username", value); }
        }
        
        public string senderNickName
        {
            get { return GET("nickname", string.Empty); }
            set { SET("nickname", value); }
        }
        
        public string senderSex
        {
            get { return GET("gender", "m"); }
            set { SET("gender", value); }
        }
        
        public long sendTime
        {
            get { return GET("sendtime", 0L); }
            set { SET("sendtime", value); }
        }
        
        public long readTime
        {
            get { return GET("readtime", 0L); }
            set { SET("readtime", value); }
        }
        
        /// <summary>
        /// Reads the "golds" key. A value above zero shows the attachment icon and blocks deletion
        /// in MailItem.
        /// </summary>
        public long glods
        {
            get { return GET("golds", 0L); }
            set { SET("golds", value); }
        }
        
        /// <summary>
        /// A state of 0 means unread: it is counted for the unread icon, sorted first and shown as
        /// a checked toggle.
        /// </summary>
        public int state
        {
            get { return GET("state", 0); }
            set { SET("state", value); }
        }
    }

    public GameObject mailIcon;
	public UIGrid mailContainer;
	public GameObject mailPanel;
    public MailViewPage mailViewer;
    public GameObject noMailHint;
    public GameObject newMailHint;
    public WhirlyProgress loadingProgress;

    public GameObject enditObj;
    public SelectorItem Tab_Rec;
    public SelectorItem Tab_Send; 
 
	/// <summary>
	/// Frame time is added here until it reaches MAIL_QUERY_INTERVAL.
	/// </summary>
	private float _mailQueryDelta;
    
    // mail system on server
    private List<MailBean> mailList = new List<MailBean>();
	/// <summary>
	/// These rows are pooled by index. Their count can exceed mailList.Count, and the extra rows
	/// stay hidden.
	/// </summary>
	private List<MailItem> mailItemList = new List<MailItem>();
	private int unreadCount = 0;
    
    private bool _isShowingMailPanel = false;
    private Vector3 _originPos;
	private Transform _transform;
	private bool isEditMode;

    public MailItem mailToReply;
	// Use this for initialization
	void Start () 
	{
		// The starting position is cached for Dismiss to tween back to, since ShowMailPanel moves
		// the object to zero.
		_transform = transform;
        _originPos = _transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () 
	{
		_mailQueryDelta += Time.deltaTime;
		if (_mailQueryDelta >= MAIL_QUERY_INTERVAL)
		{
			// Subtracting the interval keeps the overshoot, so 30.02 seconds leaves 0.02 toward
			// the next poll. Polling also runs while the panel is hidden, which keeps the unread
			// icon current.
			_mailQueryDelta -= MAIL_QUERY_INTERVAL;
			RefreshMails();
		}
	}

	public void RefreshMails()
	{
        string qUrl = GameConfigs.sgServerRequestUrl + "?ac=mailList&sk=" + PlayerManager.cachedSession + "&refresh=12";
		GameUtils.ExecQuery(qUrl, delegate(object data) {
			if (data == null)
				return;

			Hashtable mailData = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			Debug.Log("mailData==>:" + mailData.toJson());

            if (mailData != null)
            {
                ArrayList ret = GameUtils.GetJsonValueSafely(mailData, "maillist") as ArrayList;
				// The list and unread count are rebuilt from scratch on every reply. Each received
				// key is copied into the bean as a string, replacing any existing value.
				mailList.Clear();
				unreadCount = 0;

                foreach (object item in ret)
                {
                    Hashtable ht = item as Hashtable;
					MailBean bean = new MailBean();
					foreach(string k in ht.Keys){
						if(bean.ContainsKey(k)){
							bean[k]=ht[k].ToString();
						}else{
							bean.Add(k,ht[k].ToString());
						}
					}
					
					if(bean.state == 0){
						unreadCount++;
					}
					
					mailList.Add(bean);
                }
            }

			// The icon reflects the count before sorting. Sorting does not change it.
			ShowUnReadIcon( unreadCount > 0 );

			/// 排序 未读邮件排在 已读邮件前面
			if (mailList.Count > 0) {
				mailList.Sort (delegate(MailBean x, MailBean y) {
					// Unread mail comes before read mail, and within each group the larger
					// sendTime comes first. Example: unread at 100, read at 200 and unread at 300
					// sort as 300, 100, 200.
					if (x.state == 0 && y.state != 0) { return -1; }
					else if(x.state != 0 && y.state == 0) { return 1; }
					else
					{
						if(x.sendTime > y.sendTime) { return -1; }
						else if(x.sendTime < y.sendTime) { return 1; }
						else { return 0; }
					}
				});
			}

			// While the panel is hidden, the sorted list is kept and ShowMailPanel rebuilds from
			// it later.
			if (_isShowingMailPanel) {
				ReBuildMailList();
			}

		}, BGHttpRequest.RequestType.TEXT);
	}

    private void ReBuildMailList()
    {
		// This closes the spinner that ShowMailPanel opens when it has to wait for the first list.
		if (loadingProgress.IsShowing()) 
		{
			loadingProgress.Dismiss(false);
		}

		// Rows beyond a shorter list are hidden, so no stale mail stays in view.
		for (int i = mailList.Count; i < mailItemList.Count; i++)
		{
			mailItemList[i].gameObject.SetActive(false);
		}
		if (mailList.Count <= 0) 
		{
			noMailHint.SetActive(true);
			return;
		}
		noMailHint.SetActive (false);
		// A re-sort can hand the viewer's row to another mail, so the viewer follows its mail.
		MailItem viewed = mailViewer.MailItem;
		// The id is taken before the rows are rebound, because the same row may receive a
		// different mail below.
		string viewedId = viewed != null ? viewed.MailInfo.mailId : null;
		for(int i=0 ; i<mailList.Count ; i ++)
		{
			MailItem item = null;
            // Item objects are reused by index and only created when the list grows. Extra items
            // from a longer earlier list were hidden above and show again when reused.
            if (mailItemList.Count < i + 1)
            {
                GameObject itemObj = Res.LoadGameObject(Res.Prefabs.MAIL_ITEM);
                GameUtils.InitTransform(itemObj.transform, mailContainer.transform, 0f, 0f);
                item = itemObj.GetComponent<MailItem>();
				mailItemList.Add(item);
				// A row made in edit mode shows its delete button like the others.
				if (isEditMode) { item.ShowDeleteButton(true); }
            }
            else
            {
				item = mailItemList[i];
				item.gameObject.SetActive(true);
            }

            item.mailController = this;
            item.MailInfo = mailList[i];
        }
		// GetMailItemById returns null when no row holds that id any more, so the viewer is then
		// cleared.
		if (viewed != null && viewed.MailInfo.mailId != viewedId) { mailViewer.MailItem = GetMailItemById(viewedId); }
        // The grid is laid out again after rows were activated, hidden or added.
        mailContainer.Reposition();
    }

	/// <summary>
	/// Agents start on the send tab through a selection made 0.1 seconds later. Everyone else
	/// starts on the receive tab.
	/// </summary>
	public void ShowMailPanel(){
		mailPanel.SetActive(true);
        UITweener tweener = TweenPosition.Begin(gameObject, Common.Constants.COMMON_FRAME_ANIM_DURATION, Vector3.zero);
		tweener.method = UITweener.Method.EaseInOut;
        tweener.SetOnFinished(() => {
            gameObject.SetActive(true);
        });

        // The flag must be set before RefreshMails, so that its reply rebuilds the rows. An empty
        // cached list counts as not loaded and triggers a fetch.
        _isShowingMailPanel = true;
        if (mailList.Count <= 0)
        {
            loadingProgress.Show();
            RefreshMails();
        }
        else
        {
            ReBuildMailList();
        }

		if (AgentInfoFrame.isAgent) 
		{
            MailSendPage.intance.OnShowSendPage();

            FrameDelayCall.AddTime(delegate { Tab_Send.SelectThis(1); }, 0.1f);
		}
		else 
		{
			OnSelectViewMailTab();
			Tab_Rec.SelectThis (0);
		}
    }

	/// <summary>
	/// Clearing the flag stops later polls from rebuilding hidden rows. The panel is deactivated
	/// only when the tween back finishes.
	/// </summary>
	public void Dismiss(){
        _isShowingMailPanel = false;
        isReplyEmail = false;
        UITweener tweener = TweenPosition.Begin(gameObject, Common.Constants.COMMON_FRAME_ANIM_DURATION, _originPos);
		tweener.method = UITweener.Method.EaseInOut;
        tweener.SetOnFinished(() => {
            mailPanel.SetActive(false);
            
            if(loadingProgress.IsShowing()){
                loadingProgress.Dismiss(false);
            }
        });
    }

	public void ShowUnReadIcon(bool show)
	{
		// Outside a ready hall the call is ignored, and the hint keeps its previous state until a
		// later poll succeeds.
		if(GameApplication.IsInHall && GameApplication.sHallManager.UIIsReady) 
		{
			newMailHint.SetActive (show);
		}
	}
    
    public void ReadMail(MailBean mail)
    {
        // The callback merges the reply's "read" object into the same bean and switches from the
        // list to the viewer.
        string url = GetActionUrl(EmailAction.AC_READ, "pid=" + mail.mailId);
        GameUtils.ExecQuery(url, delegate(object data)
        {
			Debug.Log("On Read Mail:" + data);
			Hashtable hash = MiniJSON.jsonDecode(data as string) as Hashtable;
			if(hash != null && hash["read"] is Hashtable)
			{
                Hashtable readDetail = GameUtils.GetJsonValueSafely(hash, "read") as Hashtable;
                // Values from the reply overwrite the bean's keys of the same name, stored as
                // strings.
                foreach (string k in readDetail.Keys)
                {
                    if (mail.ContainsKey(k))
                    {
                        mail[k] = readDetail[k].ToString();
                    }
                    else
                    {
                        mail.Add(k, readDetail[k].ToString());
                    }
                }

                mailContainer.gameObject.SetActive(false);
                mailViewer.gameObject.SetActive(true);
                MailItem item = GetMailItemById(mail.mailId);
                // Rebinding the row refreshes its labels and read toggle from the merged bean.
                item.MailInfo = mail;
                mailViewer.MailItem = item;

                if (loadingProgress.IsShowing())
                {
                    loadingProgress.Dismiss(false);
                }
			}
			else
			{
				// A failed read (no reply, or no mail read) leaves the list as it was.
				loadingProgress.Dismiss(false);
				enditObj.SetActive(true);
			}
            
        },BGHttpRequest.RequestType.TEXT);

        // The spinner starts right after the request is issued. The callback hides it again.
        if (!loadingProgress.IsShowing())
        {
            loadingProgress.Show();
        }
        // The edit button stays hidden while the read is pending. The failure branch or
        // ViewMailList shows it again.
        enditObj.SetActive(false);
    }

    public void ViewMailList()
    {
        enditObj.SetActive(true);
        mailContainer.gameObject.SetActive(true);
        mailViewer.gameObject.SetActive(false);
    }

	public void EditMails()
	{
		// Rows created later by ReBuildMailList check this flag, so they match the existing rows.
		isEditMode = !isEditMode;
		foreach(MailItem item in mailItemList)
		{
			item.ShowDeleteButton(isEditMode);
		}
	}
    
    /// <summary>
    /// The row fades and shrinks to 0.3 scale over 0.5 seconds. On finish it is removed from both
    /// lists and destroyed 0.1 seconds later. The server request is sent at once, apart from the
    /// animation, and its reply is only logged.
    /// </summary>
    public void DeleteMail(MailItem mail)
    {
		Vector3 toScale = new Vector3 ( 0.3f, 0.3f, 1.0f );
		UIRect uiRect = mail.GetComponentInChildren<UIRect> ();
		TweenFunc.Begin( mail.gameObject, 0.5f, delegate(float factor, bool isFinished) {
			
			if( isFinished ) {
				mail.gameObject.SetActive(false);
				mailItemList.Remove(mail);
				mailList.Remove(mail.MailInfo);
				mailContainer.Reposition();
				Destroy(mail.gameObject, 0.1f);
				return;
			}
			
			// Without a UIRect both the fade and the scale step are skipped, so the row only
			// vanishes when the tween finishes.
			if(null == uiRect) { return ; }
			uiRect.alpha = Mathf.Lerp( 1.0f, 0.0f, factor);
			mail.transform.localScale = Vector3.Lerp( Vector3.one, toScale, factor);
		});

        ArrayList args = new ArrayList();
        args.Add(mail.MailInfo.mailId);
		
        // The ids are sent as a JSON array, so a single id "42" becomes pids=["42"].
        string url = GetActionUrl(EmailAction.AC_DELETE, "pids=" + MiniJSON.jsonEncode(args));
        
        GameUtils.ExecQuery(url, delegate(object data) {
            Log.Debug("On Delete Email:" + data);
        },BGHttpRequest.RequestType.TEXT);
    }
    
	public void SendMail(string toId, string title, string content, BoolDelegate onFinish, string golds = "")
	{
		string url = GetActionUrl(EmailAction.AC_SEND, "toid=" + EscapeParam(toId), "title=" + EscapeParam(title), "ps=" + EscapeParam(content));

		// This path applies only to a player whose isAgent is 1, when the agent frame flag is off
		// and no reply is in progress. It adds the escaped golds and a raw "sendtype=2" inside the
		// same argument.
		if (PlayerManager.PlayerInfo.isAgent == 1 && !AgentInfoFrame.isAgent && !isReplyEmail) 
		{
			url = GetActionUrl (EmailAction.AC_SEND, "toid=" + EscapeParam(toId), "title=" + EscapeParam(title), "ps=" + EscapeParam(content), "golds=" + EscapeParam(golds) + "&sendtype=" + 2);
		}

		GameUtils.ExecQuery(url, delegate(object data)
		{
			if (data == null)
				return;
			Hashtable jsonH = MiniJSON.jsonDecode (data.ToString ()) as Hashtable;
			// The "status" key defaults to 0 when it is missing, which counts as success.
			int err = GameUtils.GetJsonIntSafely (jsonH, "status", 0);
			Debug.Log ("sendEmail==>" + url + "//////===>" + jsonH.toJson ());
			if (err == 0) 
			{
				if (onFinish != null) 
				{
					onFinish (true, null);
					// Gold is deducted locally only when a callback was given and golds is not
					// empty. The non-agent path defaults golds to "", so nothing is deducted
					// there.
					if (golds == string.Empty)
						return;
					PlayerManager.PlayerInfo.Golds -= Convert.ToInt64 (golds);
					MailSendPage.intance.RefreshLeftChips ();
					GameApplication.sHallManager.RefreshUserInfo ();
				}
			} 
			else 
			{
				if (onFinish != null) 
				{
					string strErr = GameUtils.GetJsonStringSafely (jsonH, "error", string.Empty);
					onFinish (false, strErr);
				}
			} 
		},BGHttpRequest.RequestType.TEXT);
	}

    private static string EscapeParam(string value)
    {
        // Null becomes empty, and other values are percent-encoded, so "a b&c" becomes "a%20b%26c"
        // and cannot split the query.
        return value == null ? string.Empty : Uri.EscapeDataString(value);
    }

    /// <summary>
    /// A linear search over the rows that returns the first row whose mail id matches, skipping
    /// null entries, or null if none matches.
    /// </summary>
    private MailItem GetMailItemById(string mailId)
    {
        foreach (MailItem item in mailItemList)
        {
            if (item != null && item.MailInfo.mailId.Equals(mailId))
            {
                return item;
            }
        }
        return null;
    }
	
	/// <summary>
	/// Looks up the bean the same way over mailList.
	/// </summary>
	private MailBean GetMailBeanById(string mailId)
    {
        foreach (MailBean item in mailList)
        {
            if (item != null && item.mailId.Equals(mailId))
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// The row is remembered in mailToReply, and the second selector entry is selected to open the
    /// send page.
    /// </summary>
    public void ReplyMail(string mailId)
    {
		isReplyEmail = true;
		mailToReply = GetMailItemById (mailId);
        // 跳到发送邮件界面
        SelectorWidget _selectorWidget = GetComponentInChildren<SelectorWidget>();
        if (_selectorWidget != null)
        {
            _selectorWidget.Selections[1].SelectThis();
        }
        enditObj.SetActive(false);
    }

    public void OnSelectViewMailTab()
    {
        enditObj.SetActive(true);
		isReplyEmail = false;
    }
}

/// <summary>
/// A single mail row. Assigning MailInfo copies the bean into the labels, toggle, attachment icon,
/// date and avatar.
/// </summary>
public class MailItem : MonoBehaviour 
{
    private MailController.MailBean _mailInfo;
	public MailController mailController;

	public UIToggle stateToggle;
	public UITexture senderAvatar;
	public UILabel senderName;
	public UILabel mailTitle;
	public UISprite attachmentIcon;
	public UILabel senderDate;
	public UILabel senderTime;
	public GameObject deleteObj;

    /// <summary>
    /// Computed once per row: the Unix epoch converted to local time.
    /// </summary>
    DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

	public MailController.MailBean MailInfo
    {
        get{
            return _mailInfo;
        }
        set{
            _mailInfo = value;
            if (_mailInfo != null)
            {
				senderName.text = _mailInfo.senderNickName;
				mailTitle.text = _mailInfo.mailTitle;

				stateToggle.value = _mailInfo.state == 0;
				attachmentIcon.gameObject.SetActive(_mailInfo.glods > 0);

                // sendTime is in seconds, and one second is 10,000,000 ticks. Example: 86400
                // becomes one day, shown as 1970-01-02 in local time.
                long lTime = _mailInfo.sendTime * 10000000; 
                TimeSpan toNow = new TimeSpan(lTime);
                DateTime dt = dtStart.Add(toNow);
				senderDate.text = dt.ToString("yyyy-MM-dd");
				senderTime.text = dt.ToString("T");

                // The avatar is looked up by senderName and applied in the callback.
                GameUtils.GetAvatarByName(_mailInfo.senderName, delegate(Texture data)
                {
					senderAvatar.mainTexture = data;
				});
            }
        }
    }

	/// <summary>
	/// Each call moves the date group and the attachment icon by 60 units. Calls must alternate
	/// true and false, or the offsets add up.
	/// </summary>
	public void ShowDeleteButton(bool enableDel) {
		if (enableDel) {
			deleteObj.SetActive(true);
			
			GameUtils.MoveBy(senderDate.transform.parent, Vector3.left, 60.0f);
			GameUtils.MoveBy(attachmentIcon.transform, Vector3.left, 60.0f);
		} else {
			deleteObj.SetActive(false);
			
			GameUtils.MoveBy(senderDate.transform.parent, Vector3.right, 60.0f);
			GameUtils.MoveBy(attachmentIcon.transform, Vector3.right, 60.0f);
		}
	}
	
    private void OnClick(){
		// Clicking a row asks the controller to read its mail.
		mailController.ReadMail (this.MailInfo);
    }

	public void DeleteMail() {
		// Mail with a gold attachment is not deleted. A localized alert is shown instead.
		if (this.MailInfo.glods > 0)
			AlertDialogBuilder.Builde (GameUtils.GetRootPanel().transform).SetContent (Localization.Get ("email_IsDel")).SetNegativeButton (false).Show ();
        else
		    mailController.DeleteMail (this);
	}
}
