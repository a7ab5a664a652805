/*
 * Shows three leaderboards: gold, wins and charm. The ranking data is fetched once and kept in a
 * static table. OnActive either builds the lists from that table or shows a spinner and loads it
 * first, with SetupRankingList as the callback. SetupRankingList clones a loaded row template into
 * each grid, and tab changes reposition the chosen grid and show a hint when it is empty. The
 * static callback is the one the latest caller set, and OnClose drops it when it belongs to this
 * frame.
 */
using UnityEngine;
using System.Collections;

public class RankingFrame : UIFrame {
    /// <summary>
    /// Built once, when the class is first used, from the server URL at that moment.
    /// </summary>
    public static string RANK_URL = GameConfigs.sgHttpServerUrl + "/main/activity_rank.php";

    private static Hashtable _sRankingData = null;
    private static VoidDelegate _sOnLoaded;
    public static Hashtable RankingData
    {
        get
        {
            return _sRankingData;
        }
    }

    public UIGrid goldsRanking;
    public UIGrid charmRanking;
    public UIGrid winsRanking;
    public WhirlyProgress loadingProgress; 
    public GameObject noDataHint;

    public SelectorWidget tabSelector;

    private static bool _sIsLoading = false;

    public override void Init(Transform parent) {
        base.Init(parent);

    }

    public override void OnActive() {
        base.OnActive();
        noDataHint.SetActive(false);
        // Without cached data the spinner shows until the load callback runs SetupRankingList.
        if (_sRankingData == null)
        {
            loadingProgress.Show();

            LoadRankingData(SetupRankingList);
        }
        else
        {
            SetupRankingList();
        }
    }

    public static void LoadRankingData(VoidDelegate onLoaded)
    {
        // The callback is replaced even while a request is running, so the latest caller is the
        // one notified when it finishes.
        _sOnLoaded = onLoaded;

		if (_sIsLoading) return;

        // Cleared when the reply arrives, so only one request runs at a time.
        _sIsLoading = true;

        string url = RANK_URL + "?sk=" + PlayerManager.cachedSession;

        GameUtils.ExecQuery(url, new HttpRequestCallBack((object data) =>
        {
            _sIsLoading = false;
            // A failed reply leaves the spinner showing and gives no callback.
            if (data == null) return;
            
            try 
            { 
                Hashtable response = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
                // The "result" object of the reply becomes the cache; if it is missing the cache
                // is null.
                _sRankingData = GameUtils.GetJsonValueSafely(response, "result") as Hashtable;

                if (_sOnLoaded != null) _sOnLoaded();
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
            }
        }), BGHttpRequest.RequestType.TEXT, false);
    }

    private void SetupRankingList()
    {
        if(loadingProgress.IsShowing())
            loadingProgress.Dismiss(false);

        // The template is loaded through Res and destroyed after all three grids are filled.
        GameObject template = Res.LoadGameObject(Res.Prefabs.RANKING_ITEM, true);

        // gold ranking
        ArrayList list = GameUtils.GetJsonValueSafely(_sRankingData, "winner_gold_list") as ArrayList;
        // Ranks start at 1 and count up in list order, so the server's order sets the ranking.
        int index = 1;

        foreach (object entry in list)
        {
            // Each field reads through GetJsonStringSafely, with an empty string when it is
            // missing.
            Hashtable item = entry as Hashtable;
            GameObject itemObject = Object.Instantiate(template) as GameObject;
            RankingItem rankingItem = itemObject.GetComponent<RankingItem>();

            if (rankingItem != null)
            {
                rankingItem.category = RankingItem.Category.RANK_GOLD;
                rankingItem.UserName = GameUtils.GetJsonStringSafely(item, "username", string.Empty);
                rankingItem.NickName = GameUtils.GetJsonStringSafely(item, "nickname", string.Empty);
                rankingItem.rankingData = GameUtils.GetJsonStringSafely(item, "changes", string.Empty);
                rankingItem.SortIndex = index++;
            }
            GameUtils.InitTransform(itemObject.transform, goldsRanking.transform, 0.0f, 0.0f);
        }
        goldsRanking.Reposition();

        // win ranking
        list = GameUtils.GetJsonValueSafely(_sRankingData, "win_list") as ArrayList;
        index = 1;

        foreach (object entry in list)
        {
            Hashtable item = entry as Hashtable;
            GameObject itemObject = Object.Instantiate(template) as GameObject;
            RankingItem rankingItem = itemObject.GetComponent<RankingItem>();

            if (rankingItem != null)
            {
                rankingItem.category = RankingItem.Category.RANK_WINS;
                rankingItem.UserName = GameUtils.GetJsonStringSafely(item, "username", string.Empty);
                rankingItem.NickName = GameUtils.GetJsonStringSafely(item, "nickname", string.Empty);
                rankingItem.rankingData = GameUtils.GetJsonStringSafely(item, "wins", string.Empty);
                rankingItem.SortIndex = index++;
            }
            GameUtils.InitTransform(itemObject.transform, winsRanking.transform, 0.0f, 0.0f);
        }
        winsRanking.Reposition();

        // charm ranking
        list = GameUtils.GetJsonValueSafely(_sRankingData, "charms_list") as ArrayList;
        index = 1;

        foreach (object entry in list)
        {
            Hashtable item = entry as Hashtable;
            GameObject itemObject = Object.Instantiate(template) as GameObject;
            RankingItem rankingItem = itemObject.GetComponent<RankingItem>();

            if (rankingItem != null)
            {
                rankingItem.category = RankingItem.Category.RANK_CHARM;
                rankingItem.UserName = GameUtils.GetJsonStringSafely(item, "username", string.Empty);
                rankingItem.NickName = GameUtils.GetJsonStringSafely(item, "nickname", string.Empty);
                rankingItem.rankingData = GameUtils.GetJsonStringSafely(item, "charms", string.Empty);
                rankingItem.SortIndex = index++;
            }
            GameUtils.InitTransform(itemObject.transform, charmRanking.transform, 0.0f, 0.0f);
        }
        charmRanking.Reposition();

        Object.DestroyImmediate(template);
        // The tracked load is given back, so the entry leaves Res's in-use table.
        Res.Dump(Res.Prefabs.RANKING_ITEM, null);
    }

    public void OnTabChanged()
    {
        UIGrid targetGrid = null;

        // Tab indices 0, 1 and 2 select gold, wins and charm. Any other index selects no grid and
        // leaves the hint as it was.
        switch (tabSelector.selectedItem.index)
        {
            case 0: goldsRanking.Reposition(); targetGrid = goldsRanking; break;
            case 1: winsRanking.Reposition(); targetGrid = winsRanking; break; 
            case 2: charmRanking.Reposition(); targetGrid = charmRanking; break; 
        }

        // The hint is decided only when no load is running; a grid with no children shows it.
        if (!_sIsLoading && targetGrid != null)
        {
            if (targetGrid.transform.childCount <= 0)
                noDataHint.SetActive(true);
            else
                noDataHint.SetActive(false);
        }
    }

    public override void OnClose()
    {
        base.OnClose();
        // Delegate equality compares target and method, so only a callback bound to this frame's
        // SetupRankingList is cleared.
        if (_sOnLoaded == new VoidDelegate(SetupRankingList))
        {
            _sOnLoaded = null;
        }
    }
}
