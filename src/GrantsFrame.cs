/*
 * Lets the player claim the new-user free gold grant. StartData, run from Start, sets the button
 * and labels from PlayerInfo.ReceiveGrant, and GrantsButtUrl sends the claim request.
 */
using UnityEngine;
using System.Collections;

public class GrantsFrame : UIFrame
{
    public UILabel valueLab;
    public BoxCollider receiveButt;
    public UILabel receivelab;

    void Start()
    {
        StartData();
    }

    public void GrantsButtUrl()
    {
        string url = GameConfigs.sgHttpServerUrl + "/activity/new-user-free/free.php?ac=get_free&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            Debug.Log("RegistButtUrl:" + data.ToString());
            Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            if (result == null)
            {
                return;
            }
            // A get_free_golds of 0 with a positive free_golds counts as a claimed grant. Any
            // other reply leaves the frame open and unchanged.
            int getGrants = GameUtils.GetJsonIntSafely(result, "get_free_golds");
            if (getGrants == 0) {
                long golds = GameUtils.GetJsonLongSafely(result, "free_golds");
                if (golds > 0) {
                    GameApplication.sHallManager.ShowObtainGoldAnim(golds);
                    receiveButt.enabled = false;
                    receivelab.text = Localization.Get("task_accepted");
                    Close();
					// The frame closes first. Later, through FrameDelayCall, the amount is shown
					// in an alert and added to the local gold count, so the hall display updates
					// without waiting for the server sync.
					FrameDelayCall.AddTime(delegate()
					{
						string content = string.Empty;
						content = string.Format(Localization.Get("grant_receiveChip"), golds);
						AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
							.SetContent(content)
							.SetPositiveButton(true)
							.SetNegativeButton(false)
							.Show();
						PlayerManager.AsyncUserInfoIfNeed(null);
						PlayerManager.PlayerInfo.Golds += golds;
						GameApplication.sHallManager.RefreshUserInfo();

					}, 2f);

                }

            }
        }, BGHttpRequest.RequestType.TEXT, false);
    }

    void StartData()
    {
        // A ReceiveGrant of 1 means already claimed: the button's collider is disabled and the
        // label reads as accepted.
        receiveButt.enabled = PlayerManager.PlayerInfo.ReceiveGrant == 1 ? false : true;
        receivelab.text = PlayerManager.PlayerInfo.ReceiveGrant == 1 ? Localization.Get("task_accepted") : Localization.Get("accept_task");
        valueLab.text =  string.Format(Localization.Get("grant_Tips"), HallManager.GrantGolds);
    }
    
	
}
