/*
 * Shows the signed-in player's list of agents and the details of the one chosen. Start requests
 * the list over HTTP with the cached session. On success, CloneAgentItem adds one AgentItem row
 * per entry and fills a parallel list of details, and the labels show the first row. Clicking a
 * row calls back through the static intance into SelectAgentItems, which moves the highlight and
 * shows that row's details. AgentGold holds the chosen agent's chip count as a number so
 * ChipToAgentFrame can add to it after a send.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using EventHandler = UIEventListener;

public class AgentInfoFrame : UIFrame
{
	public UILabel name;
	public UILabel id;
	public UILabel area;
	public UILabel chip;
	public UILabel sign;
	/// <summary>
	/// Numeric copy of the shown agent's chip string, set whenever a row is shown.
	/// </summary>
	public long AgentGold = 0;

	public AgentInfoDetail agentInfoDetail;

	/// <summary>
	/// Indexed by AgentItem.AgentItemID, so its order must match the order in which CloneAgentItem
	/// assigns ids.
	/// </summary>
	private List<AgentInfoDetail> mAgentInfoDetail = new List<AgentInfoDetail>();
	public class AgentInfoDetail
	{
		public string name;
		
		public string uid;
		
		public string area;
		
		public string chip;
		
		public string sign;
	}

	public GameObject SelectAgentItem;

	public GameObject Grid;

    public EventHandler sendChipButt;

    public EventHandler sendEmailButt;

    MailController mailController;

	public GameObject loading;
	public GameObject ShowInfoUI;

	public AgentItem mAgentItems;

	/// <summary>
	/// Set in Start so that AgentItem rows and ChipToAgentFrame can reach the open frame.
	/// </summary>
	public static AgentInfoFrame intance = null;

	/// <summary>
	/// True from Start until close().
	/// </summary>
	public static bool isAgent = false;
    // Use this for initialization
    void Start()
    {
		intance = this;
		isAgent = true;

	    // The request is sent before the buttons are wired up. Loading stays visible until a reply
	    // that parses as a table arrives.
	    RequireAgentUrl ();

        mailController = GameObject.Find("MailFrame").GetComponent<MailController>();

        this. sendChipButt.onClick += ToShowFunctionFrame;

        this. sendEmailButt.onClick += ToShowEmailFrame;

		ShowInfoUI.SetActive (false);
        loading.SetActive(true);
    }

	void RequireAgentUrl()
	{
		string url = GameConfigs.sgHttpServerUrl + "/main/saler.php?&sk=" + PlayerManager.cachedSession;
		GameUtils.ExecQuery(url, (data) => {
			
			// A null or unparsable reply returns early, so loading stays visible and the info
			// panel stays hidden.
			if (data == null) {
				return;
			}
			
			Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
			
			if (result == null) {
				return;
			}
			
			Debug.Log("Agent data:" + data.ToString());
            loading.SetActive(false);
            ShowInfoUI.SetActive(true);
			// A missing "ret" reads as -1, which matches neither branch, so the panel shows with
			// whatever the labels held before.
			int repNum = GameUtils.GetJsonIntSafely(result, "ret", -1);
			if (repNum == 0)
			{
				ArrayList agentList = result["list"] as ArrayList;
				CloneAgentItem(agentList);
			}
			else if (repNum == 1)
			{
				string tempInformation = GameUtils.GetJsonStringSafely(result, "error", string.Empty);
                ShowDialogBox(tempInformation, true, ShowStyle.STYLE_DROP_DOWN_UP);
			}
			
			
		},BGHttpRequest.RequestType.TEXT);
	}

	public void SelectAgentItems(AgentItem agentItem)
	{
		 if (SelectAgentItem != null)
		{
			// The highlight tweens to the row's position before the guard, so it moves even when
			// no details are shown.
			Vector3 moveToPos = agentItem.gameObject.transform.localPosition;
			TweenPosition.Begin(SelectAgentItem, 0.3f, moveToPos);
		}

	    // An id of -1 means the row was never given an index by CloneAgentItem.
	    if(agentItem.AgentItemID < 0 || mAgentInfoDetail.Count <= 0)
		{
			return ;
		}
		mAgentItems = agentItem;
		this.name.text =  mAgentInfoDetail[agentItem.AgentItemID].name;
		this.id.text =	 mAgentInfoDetail[agentItem.AgentItemID].uid;
		this.area.text = mAgentInfoDetail[agentItem.AgentItemID].area;
		this.chip.text =  "$ " + NumberUtil.formatAddDou(mAgentInfoDetail[agentItem.AgentItemID].chip);
		this.sign.text = Localization.Get("user_Signature") + mAgentInfoDetail[agentItem.AgentItemID].sign;

		// chip holds the server's "total_golds" text, or "0" when that key is missing, and is
		// parsed as a whole number.
		AgentGold =  Convert.ToInt64(mAgentInfoDetail[agentItem.AgentItemID].chip);
	}

	void CloneAgentItem(ArrayList agentList)
	{
		if(agentList.Count <= 0)
		{
			return;
		}
		
		// Rows are stacked downward 95 units apart. The third row, for example, sits at y = -190.
		float posY = 0;
		mAgentInfoDetail.Clear ();
		for(int i = 0; i < agentList.Count; i++)
		{
			Hashtable Item = agentList[i] as Hashtable;
			// Entries that are not tables are skipped without adding a prefab.
			if(Item != null){
				Player PlayerInfos = new Player();
				
				PlayerInfos.Uid = GameUtils.GetJsonStringSafely(Item, "uid", string.Empty);
				PlayerInfos.Sex = GameUtils.GetJsonStringSafely(Item, "gender", string.Empty);
				PlayerInfos.nickname = GameUtils.GetJsonStringSafely(Item, "nickname", string.Empty);
				PlayerInfos.Username = GameUtils.GetJsonStringSafely(Item, "username", string.Empty);
				GameObject agentPrefab =(GameObject)Instantiate(Resources.Load("Prefabs/AgentPrefab/AgentItem"));

				agentPrefab.transform.parent = this.Grid.transform;
				agentPrefab.transform.localScale = new Vector3(1,1,1);
				agentPrefab.transform.localPosition = new Vector3(0,posY,0);
				
				AgentItem agentItem = agentPrefab.GetComponent<AgentItem>();
				agentItem.PlayerInfo = PlayerInfos;
				// The id is the index of the detail row added below; entries that are not tables
				// add no row.
				agentItem.AgentItemID = mAgentInfoDetail.Count;
				// The first row that gets a detail entry becomes the current item, matching the
				// labels filled below.
				if(mAgentInfoDetail.Count == 0)
				{
					mAgentItems = agentItem;
				}
				AgentInfoDetail detaiInfo = new AgentInfoDetail();
				detaiInfo.area = GameUtils.GetJsonStringSafely(Item, "region", string.Empty);
				detaiInfo.chip = GameUtils.GetJsonStringSafely(Item, "total_golds", "0");
				detaiInfo.name =  PlayerInfos.nickname;
				detaiInfo.sign = GameUtils.GetJsonStringSafely(Item, "sign", string.Empty);
				detaiInfo.uid = PlayerInfos.Uid;
				mAgentInfoDetail.Add(detaiInfo);
				posY -= 95;
			}
		}

		// With no table entries nothing is shown, so the labels keep their previous text.
		if(mAgentInfoDetail.Count > 0)
		{
			this.name.text =  mAgentInfoDetail[0].name;
			this.id.text =	 mAgentInfoDetail[0].uid;
			this.area.text = mAgentInfoDetail[0].area;
			this.chip.text =  "$ " + NumberUtil.formatAddDou(mAgentInfoDetail[0].chip);
			this.sign.text =  Localization.Get("user_Signature") + mAgentInfoDetail[0].sign;
			AgentGold =  Convert.ToInt64(mAgentInfoDetail[0].chip);
		}
	}

    public void ToShowFunctionFrame(GameObject obj)
    {
        Res.Prefabs frame = Res.Prefabs.PREFABS_NONE;

		ShowStyle mShowStyle = ShowStyle.STYLE_FADE_IN_OUT;
        //判断是哪一个发送框
        if (obj == sendChipButt.gameObject)
        {
            frame = Res.Prefabs.AgentChipsPanel;
			mShowStyle =  ShowStyle.STYLE_FADE_IN_OUT;
        }
		ShowFrame(frame, transform,mShowStyle,0,0);
    }

    public void ToShowEmailFrame(GameObject gObj)
    {
        if (mailController != null)
        {
            mailController.ShowMailPanel();
        }
    }

	public void ShowDialogBox(String message,bool isShowSureOrcancleBtn, ShowStyle mStyle=ShowStyle.STYLE_DROP_DOWN_UP)
    {
        // Reuses the CHANGE_NAME_ERROR prefab as a message box and parents it to this frame's
        // parent. The message text and the button visibility are set after ShowFrame.
        Res.Prefabs framePrefab = Res.Prefabs.CHANGE_NAME_ERROR;
        GameObject gamePrefab = Res.LoadGameObject(framePrefab, true);

        ShowFrame(framePrefab, transform.parent, mStyle, 0, 0, gamePrefab);
        gamePrefab.GetComponent<ErrorChangeName>().label.text = message;
        gamePrefab.GetComponent<ErrorChangeName>().showSureOrcancleBtn(isShowSureOrcancleBtn);
    }

	public void close()
	{
		// Clears isAgent as well as closing the frame.
		Close ();
		isAgent = false;
	}
}
