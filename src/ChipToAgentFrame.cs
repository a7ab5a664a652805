using UnityEngine;
using System.Collections;
using System;
using Hashtable = System.Collections.Hashtable;

/// <summary>
/// Form for sending chips to the agent currently shown in AgentInfoFrame.
/// </summary>
public class ChipToAgentFrame : UIFrame {

	public GameObject Promptlab;

    public UIInput inputAgentChip;

    public BoxCollider sendButt; 

	// Use this for initialization
	void Start () {

	}
	public void OnClickSign()
	{
		if (Promptlab != null)
			Promptlab.SetActive(false);
	}

	/// <summary>
	/// The placeholder prompt comes back only if the field was left empty.
	/// </summary>
	public void OnDeselectSign()
	{
		if (Promptlab != null && inputAgentChip.text == string.Empty)
			Promptlab.SetActive(true);
	}

    /// <summary>
    /// The send button is disabled first so that repeated taps cannot send twice. Every path must
    /// re-enable it, by timer, by the dialog's confirm button or, without a reply to show, at once.
    /// </summary>
    public void SendRequireChipUrl()
    {
        sendButt.enabled = false;
        if (inputAgentChip.text == string.Empty)
        {
            string hint = Localization.Get("agentPutChip");
            Toast.Build().SetContent(hint).SetPostion(new Vector3(0, 320, 0))
                   .Show(3);
            // Re-enabled just after the 3 s toast ends. The null check covers the frame being
            // destroyed in the meantime.
            FrameDelayCall.AddTime(delegate {

                                       if (null != sendButt)
                                       {
                                           sendButt.enabled = true;
                                       }
                                   },
                                   3.2f);
            
            return;
        }

        // The recipient is read from the detail label of the agent that is currently displayed.
        string uid = AgentInfoFrame.intance.id.text;
		string golds = inputAgentChip.text;

        // golds is sent as typed. The success path parses it with Convert.ToInt64, which throws on
        // non-numeric text.
        string url = GameConfigs.sgHttpServerUrl + "/main/mail.php?ac=sendout&toid=" + uid + "&golds=" + golds + "&sendtype=" + 1 + "&sk=" + PlayerManager.cachedSession;
		
		Debug.Log("玩家给代理商转账==>"+ golds+ "/" + uid);
        GameUtils.ExecQuery(url, (data) =>{

            if (data == null) {
                EnableSendButton();
                return;
            }
			
            Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            
            if (result == null) {
                EnableSendButton();
                return; }
			// A missing status reads as 0, which is taken as success. Negative values show nothing
			// and only enable the button again.
			int     repNum = GameUtils.GetJsonIntSafely(result, "status", 0);
			if (repNum == 0)
			{
                Close();
				// Balances are adjusted locally instead of being reloaded. AgentGold keeps each
				// send, so repeated sends add up on the agent's label.
				PlayerManager.PlayerInfo.Golds -= Convert.ToInt64(golds);
                AgentInfoFrame.intance.AgentGold += Convert.ToInt64(golds);
				AgentInfoFrame.intance.chip.text = "$ " + NumberUtil.formatAddDou(Convert.ToString(AgentInfoFrame.intance.AgentGold));
                GameApplication.sHallManager.RefreshUserInfo();
			    string tempInformation = Localization.Get("mail_send_suc");					
				ShowDialogBox(tempInformation, true, ShowStyle.STYLE_FADE_IN_OUT);
			}
			else if (repNum > 0)
			{
					string tempInformation = GameUtils.GetJsonStringSafely(result, "error", string.Empty);
					ShowDialogBox(tempInformation, true, ShowStyle.STYLE_DROP_DOWN_UP);
			}
			else
			{
				EnableSendButton();
			}
            
        },BGHttpRequest.RequestType.TEXT);
    }

	/// <summary>
	/// Unlike the AgentInfoFrame version, this one also re-enables the send button when the dialog
	/// is confirmed.
	/// </summary>
	public void ShowDialogBox(String message,bool isShowSureOrcancleBtn ,ShowStyle mStyle=ShowStyle.STYLE_DROP_DOWN_UP)
    {
        Res.Prefabs framePrefab = Res.Prefabs.CHANGE_NAME_ERROR;
        GameObject gamePrefab = Res.LoadGameObject(framePrefab, true);

        ShowFrame(framePrefab, transform.parent, mStyle, 0, 0, gamePrefab);
        gamePrefab.GetComponent<ErrorChangeName>().label.text = message;
        gamePrefab.GetComponent<ErrorChangeName>().showSureOrcancleBtn(isShowSureOrcancleBtn);
        gamePrefab.GetComponent<ErrorChangeName>().mRunSureBtn += EnableSendButton;

    }

    void EnableSendButton() {

        if (null != sendButt)
        {
            sendButt.enabled = true;
        }
    }
}
