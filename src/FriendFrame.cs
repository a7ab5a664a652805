/*
 * Shows the player's friend list with a detail panel for the selected friend, and sends friend
 * search, add, delete and follow requests to the friends server URL. Init either builds the list
 * from PlayerManager.friendList at once or loads the list first and builds it in the callback.
 * OnActive and SetupFriendList can each select the first row; _hasSetupList and _isFrameActive
 * make sure whichever of them runs last does it. SetCurSelectFriend is where the detail labels are
 * filled, the indicator is moved and _curSelectFriend is recorded, and AddFriend and DeleteFriend
 * read that selection. Server replies are parsed with MiniJSON, and a "state" of 0 is taken as
 * success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendFrame : UIFrame
{
    /// <summary>
    /// Set in Init and cleared in OnClose. SetupFriendList returns early while it is false, so a
    /// list load that finishes after the frame closed builds no rows.
    /// </summary>
    private bool _isFrameShowing = false;
    /// <summary>
    /// Set in OnActive and not cleared here. It lets SetupFriendList select the first row when the
    /// list arrives after activation.
    /// </summary>
    private bool _isFrameActive = false;
    /// <summary>
    /// Set only after rows are built. It stays false for an empty or null list, because
    /// SetupFriendList returns before it is set.
    /// </summary>
    private bool _hasSetupList = false;

    //FriendList Related
    public UIGrid friendsContainer;
    /// <summary>
    /// Serializable so its label references can be assigned in the inspector as one group.
    /// SetCurSelectFriend fills every label, and gameObject is the panel that is hidden when
    /// nothing is selected.
    /// </summary>
    [System.Serializable]
    public class FriendDetail
    {
        public GameObject gameObject;
        public UILabel name;
        public UILabel id;
        public UILabel golds;
        public UILabel level;
        public UILabel winRate;
        public UILabel winDesc;
        public UILabel charm;
        public UILabel userSignature;
    }
    public FriendDetail friendDetail;
    public WhirlyProgress loading;
    public GameObject optButtons;
    public GameObject selectIndicator;
    /// <summary>
    /// Null when no row is selected. AddFriend selects the new friend only while this is null, and
    /// DeleteFriend does nothing while it is null.
    /// </summary>
    private FriendItem _curSelectFriend;

    //Not Friend Hint
    public GameObject noFriendHint;

    //Search Related
    public UIGrid searchContainer;
    public WhirlyProgress searchLoading;

    /// <summary>
    /// The detail panel and option buttons start hidden until a row is selected. A null
    /// PlayerManager.friendList is loaded first, with SetupFriendList as the callback and the
    /// spinner showing; otherwise the cached list is built at once.
    /// </summary>
    public override void Init(Transform parent)
    {
        base.Init(parent);
        // Must be set before the synchronous branch below calls SetupFriendList, since that method
        // returns early while this is false.
        _isFrameShowing = true;
        //Clean States
        optButtons.SetActive(false);
        friendDetail.gameObject.SetActive(false);

		if(PlayerManager.friendList == null)
		{
			loading.Show();
			PlayerManager.LoadFriendList(SetupFriendList);
		}
		else
		{
			SetupFriendList();
		}
    }

    public override void OnActive()
    {
        base.OnActive();
        _isFrameActive = true;
        // Init and OnActive can run in either order relative to the list load, so whichever
        // finishes last selects the first friend.
        // Friends all deleted before this leave no item to select (the no-friend hint shows).
        if (_hasSetupList && friendsContainer.transform.childCount >= 1)
        {
            FriendItem fItem = friendsContainer.GetChild(0).GetComponent<FriendItem>();
            SetCurSelectFriend(fItem);
        }
        // The UIPanel on the grid's parent is marked dirty so the scroll view redraws its rows
        // after activation.
        UIPanel scrollPanel = friendsContainer.transform.parent.GetComponent<UIPanel>();
        scrollPanel.SetDirty();
    }

    public override void OnClose()
    {
        base.OnClose();
        _isFrameShowing = false;
    }

    /// <summary>
    /// Builds one FriendItem row for each Player under friendsContainer and links each row back to
    /// this frame. A null or empty list shows the no-friend hint instead, which also clears the
    /// selection.
    /// </summary>
    private void SetupFriendList()
    {
        if (!_isFrameShowing)
            return;

        if (loading.IsShowing())
        {
            loading.Dismiss(false);
        }

        List<Player> friends = PlayerManager.friendList;
        if (friends == null || friends.Count < 1)
        {
            ShowNoFriend(true);
            return;
        }
        else
        {
            ShowNoFriend(false);
        }

        foreach (Player player in friends)
        {
            GameObject objItem = Res.LoadGameObject(Res.Prefabs.FRIEND_ITEM);
            GameUtils.InitTransform(objItem.transform, friendsContainer.transform);
            FriendItem fItem = objItem.GetComponent<FriendItem>();
            if (fItem != null)
            {
                fItem.PlayerInfo = player;
                fItem.friendFrame = this;
            }
        }
        friendsContainer.Reposition();
        _hasSetupList = true;
        // At this point friends has at least one entry and a row was added for it, so child 0
        // exists.
        if (_isFrameActive)
        {
            FriendItem fItem = friendsContainer.GetChild(0).GetComponent<FriendItem>();
            SetCurSelectFriend(fItem);
        }
    }

    public void OnSelectedFriendListTab()
    {
        friendsContainer.Reposition();
    }

    /// <summary>
    /// Previous search rows are discarded before the empty grid is laid out.
    /// </summary>
    public void OnSelectedSearchFriendTab()
    {
        CleanSearchResult();
        searchContainer.Reposition();
    }

    /// <summary>
    /// DestroyImmediate removes the rows from the hierarchy right away, so a Reposition or newly
    /// added rows that follow see an empty grid.
    /// </summary>
    public void CleanSearchResult()
    {
        FriendSearchItem[] items = searchContainer.transform.GetComponentsInChildren<FriendSearchItem>();
        foreach (FriendSearchItem item in items)
        {
            item.gameObject.SetActive(false);
            DestroyImmediate(item.gameObject);
        }
    }

    /// <summary>
    /// Showing the hint also clears the selection through SetCurSelectFriend(null).
    /// </summary>
    public void ShowNoFriend(bool noFriend)
    {
        noFriendHint.SetActive(noFriend);
        if (noFriend) {
            SetCurSelectFriend(null);
        }
    }

    /// <summary>
    /// A null item clears the selection and hides the detail panel and indicator, but leaves
    /// optButtons as they are.
    /// </summary>
    public void SetCurSelectFriend(FriendItem friendItem)
    {
        _curSelectFriend = friendItem;
        if (friendItem == null)
        {
            friendDetail.gameObject.SetActive(false);
            selectIndicator.SetActive(false);
            return;
        }
        Player player = friendItem.PlayerInfo;
        friendDetail.gameObject.SetActive(true);
        friendDetail.name.text = string.Format(Localization.Get("user_name"), player.nickname);
        friendDetail.id.text = string.Format(Localization.Get("user_id"), player.Uid);
        friendDetail.golds.text = Localization.Get("user_golds") + player.Golds;
        friendDetail.level.text = "LV." + player.Level;
        friendDetail.charm.text = string.Format(Localization.Get("user_charm"), player.Charms);
		friendDetail.userSignature.text = player.SignatureStr;
        //Game Statistics
        int gameRounds = player.GameRounds;
        int gameWins = player.WinRounds;
        // Win rate is wins divided by rounds, formatted with the "P" percent specifier. For
        // example, 3 wins in 8 rounds gives 0.375, shown as 37.50% under en-US, and losses are 8 -
        // 3 = 5. With zero rounds the division is skipped and fixed zero texts are shown.
        if (gameRounds > 0)
        {
            string winRateStr = (((float)gameWins) / gameRounds).ToString("P");
            friendDetail.winRate.text = string.Format(Localization.Get("user_win_rate"), winRateStr);
            int losedRounds = gameRounds - gameWins;
            friendDetail.winDesc.text = string.Format(Localization.Get("user_win_desc"), gameWins, losedRounds);
        }
        else
        {
            friendDetail.winRate.text = string.Format(Localization.Get("user_win_rate"), "0.0%");
            friendDetail.winDesc.text = string.Format(Localization.Get("user_win_desc"), 0, 0);
        }

        optButtons.SetActive(true);
        // Both positions are captured before the tween starts. The indicator then moves from where
        // it is now to the row over 0.3, with Lerp driven by the tween factor.
        Vector3 fromPos = selectIndicator.transform.position;
        Vector3 toPos = friendItem.transform.position;
        selectIndicator.SetActive(true);
        TweenFunc.Begin(selectIndicator, 0.3f, delegate(float factor, bool isFinished)
        {
            selectIndicator.transform.position = Vector3.Lerp(fromPos, toPos, factor);
        });
    }

    /// <summary>
    /// An empty or null key clears old results and shows an alert without sending a request.
    /// Otherwise the "list" array from the reply goes to ShowFriendSearchList.
    /// </summary>
    public void SearchFriend(string searchKey)
    {
        if (string.IsNullOrEmpty(searchKey))
        {
            CleanSearchResult();
            //Show Error
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                .SetNegativeButton(false)
                .SetPositiveButton(true)
                .SetContent(Localization.Get("seatch_error_without_key"))
                .Show();
            return;
        }
        searchLoading.Show();
        // The key is URL encoded, so characters such as "&" or "=" stay part of the key.
        string url = GameConfigs.sgServerFriendsUrl + "?ac=search&item=" + System.Uri.EscapeDataString(searchKey) + "&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            if (searchLoading.IsShowing())
            {
                searchLoading.Dismiss(false);
            }
            // A null reply is ignored after the assertion, and the previous search rows stay.
            Assertor.Assert(data != null);
            if (data == null)
                return;
            Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            ArrayList list = GameUtils.GetJsonValueSafely(result, "list") as ArrayList;
            ShowFriendSearchList(list);
        }, BGHttpRequest.RequestType.TEXT);
    }

    /// <summary>
    /// Clears the grid first, so a null or empty result leaves it empty under the not-found alert.
    /// </summary>
    void ShowFriendSearchList(ArrayList result)
    {
        CleanSearchResult();
        if (result == null || result.Count <= 0)
        {
            //Show Error
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                .SetContent(Localization.Get("friend_no_find"))
                .SetPositiveButton(true)
                .SetNegativeButton(false)
                .Show();
            return;
        }
        foreach (object item in result)
        {
            Hashtable dicItem = item as Hashtable;
            GameObject objItem = Res.LoadGameObject(Res.Prefabs.FRIEND_SEATCH_ITEM);
            GameUtils.InitTransform(objItem.transform, searchContainer.transform);
            FriendSearchItem sItem = objItem.GetComponent<FriendSearchItem>();
            // The setters fill the row. UserName sets the avatar URL, and UserId disables the add
            // button for the player or for an existing friend.
            sItem.UserName = GameUtils.GetJsonStringSafely(dicItem, "username");
            sItem.NickName = GameUtils.GetJsonStringSafely(dicItem, "nickname");
            sItem.UserId = GameUtils.GetJsonStringSafely(dicItem, "uid");
            sItem.Sex = GameUtils.GetJsonStringSafely(dicItem, "gender");
            sItem.frame = this;
        }
        searchContainer.Reposition();
    }

    /// <summary>
    /// On state 0, the "data" table is turned back into JSON, loaded into a new Player, added to
    /// PlayerManager.friendList and given a new row.
    /// </summary>
    public void AddFriend(string uid)
    {
        string url = GameConfigs.sgServerFriendsUrl + "?ac=addfriend&uid=" + uid + "&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            if (data == null)
                return;
            Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            int state = GameUtils.GetJsonIntSafely(result, "state");
            if (state == 0)
            {
                Hashtable dataDic = GameUtils.GetJsonValueSafely(result, "data") as Hashtable;
                Player friend = new Player();
                friend.FromJson(MiniJsonExtensions.toJson(dataDic));
                PlayerManager.friendList.Add(friend);
                GameObject objItem = Res.LoadGameObject(Res.Prefabs.FRIEND_ITEM);
                GameUtils.InitTransform(objItem.transform, friendsContainer.transform);
                FriendItem fItem = objItem.GetComponent<FriendItem>();
                if (fItem != null)
                {
                    fItem.PlayerInfo = friend;
                    fItem.friendFrame = this;
                }
                friendsContainer.Reposition();
                // When nothing was selected, including the empty-list case, the new friend is
                // selected and the no-friend hint is hidden.
                if (_curSelectFriend == null)
                {
                    SetCurSelectFriend(fItem);
                    ShowNoFriend(false);
                }
            }
        }, BGHttpRequest.RequestType.TEXT);
    }

    /// <summary>
    /// On state 0, the player is removed from PlayerManager.friendList and its row is destroyed.
    /// The first remaining row is then selected, or the no-friend hint is shown when no rows
    /// remain.
    /// </summary>
    public void DeleteFriend()
    {
        if (_curSelectFriend == null)
            return;
        
        FriendItem deleted = _curSelectFriend;
        string url = GameConfigs.sgServerFriendsUrl + "?ac=delinfriend&uid=" + deleted.PlayerInfo.Uid + "&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            if (data == null)
                return;
            Hashtable result = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
            int state = GameUtils.GetJsonIntSafely(result, "state");
            if (state == 0)
            {
                // The friend asked for is removed, even if another one was selected meanwhile.
                PlayerManager.friendList.Remove(deleted.PlayerInfo);
                //Recyle
                deleted.transform.parent = null;
                deleted.gameObject.SetActive(false);
                // The row was already detached from the grid, so the Reposition and childCount
                // below see only the remaining rows.
                DestroyImmediate(deleted.gameObject);
                friendsContainer.Reposition();
                if (friendsContainer.transform.childCount >= 1)
                {
                    SetCurSelectFriend(friendsContainer.GetChild(0).GetComponent<FriendItem>());
                }
                else
                {
                    ShowNoFriend(true);
                }
            }
        }, BGHttpRequest.RequestType.TEXT);
    }

    /// <summary>
    /// The reply is only written to the log; nothing in the frame changes.
    /// </summary>
    public void TrackFriend(string uid)
    {
        string url = GameConfigs.sgServerFriendsUrl + "?ac=follow&uid=" + uid + "&sk=" + PlayerManager.cachedSession;
        GameUtils.ExecQuery(url, delegate(object data)
        {
            Log.Error("Follow Friend:" + data);
        }, BGHttpRequest.RequestType.TEXT);
    }
    private static HttpRequestCallBack hw = null;
}
