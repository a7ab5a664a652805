/*
 * Runs the store panel. Start publishes the instance through the static intance and removes the
 * scene object named Tab_VIP_Card, and Init fills the gold, star and speaker balances. Each
 * OnActive asks for the product list for the current platform and shows a loading dialog. The
 * reply is cached in a static list and, if the panel is still open, the jetton, star money and
 * prop grids are built by cloning one goods template. OnClose clears the open flag that guards
 * list building and balance refreshes.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreFrame : UIFrame
{
    public const string CURRENCY = "$";

    static int _queryFlag = 0;

    public UILabel myJettons;
    public UILabel myStars;
    public UILabel mySpeakers;
    public UILabel myVip;
    public UIGrid jettonCarrier;
    public UIGrid starMoneyCarrier;
    public UIGrid propCarrier;
    public UIGrid vipCardCarrier;
    public WhirlyProgress loadingDialog;

    GameObject goodsItem;

    /// <summary>
    /// Product categories from the last non-null reply, shared by all instances and kept after the
    /// panel closes.
    /// </summary>
    static List<List<PayItem>> _sCachedProducts;
    
    /// <summary>
    /// True between OnActive and OnClose.
    /// </summary>
    bool mIsShowing;
    public static StoreFrame intance;

    void Start()
    {
        intance = this;
        GameObject vipTab = GameObject.Find("Tab_VIP_Card");
        if (vipTab != null)
        {
            // Detached and deactivated first; DestroyImmediate then removes it at once rather than
            // at the end of the frame.
            vipTab.transform.parent = null;
            vipTab.SetActive(false);
            DestroyImmediate(vipTab.gameObject);
        }
    }

    public override void Init(Transform parent)
    {
        base.Init(parent);
        SetupUserInfo();
    }

    void SetupUserInfo()
    {
        Player player = PlayerManager.PlayerInfo;
        // Gold gets the $ prefix and no digit grouping, e.g. $1234567.
        myJettons.text = CURRENCY + player.Golds;
        myStars.text = player.Stars.ToString();
        mySpeakers.text = player.Speakers.ToString();
    }

    public void RefreshUserInfo()
    {
        if (mIsShowing)
        {
            SetupUserInfo();
        }
    }

    public override void OnActive()
    {
        base.OnActive();
        mIsShowing = true;
        // The product list is asked for each time the store opens. The loading dialog is dismissed
        // when the callback arrives, with data (in SetupStoreList) or without.
        PlatformTools.instance.GetProductList(Configs.currPlatform, null, OnGetProductList);
        loadingDialog.Show();
    }

    void OnGetProductList(PlatformType type, List<List<PayItem>> data)
    {
        if (data == null)
        {
			// A null list still dismisses the loading dialog and keeps the previous cache.
			Log.Error("Product list is null");
            loadingDialog.Dismiss();
            return;
        }
		
        _sCachedProducts = data;
        SetupStoreList();
    }
    
    void SetupStoreList()
    {
		Log.Info("SetupStoreList()");
        // A reply that arrives after OnClose builds nothing, while its data stays cached.
        if (!mIsShowing)
        {
            return;
        }

        if (loadingDialog.IsShowing())
        {
            loadingDialog.Dismiss();
        }
        
        // Categories 0, 1 and 3 fill the jetton, star money and prop grids, so a non-empty list
        // must hold at least four; category 2 is not shown here.
        if (_sCachedProducts == null || _sCachedProducts.Count <= 0)
        {
            return;
        }

        BuildProductList(jettonCarrier, _sCachedProducts[0]);
        BuildProductList(starMoneyCarrier, _sCachedProducts[1]);
        BuildProductList(propCarrier, _sCachedProducts[3]);

        // The template is handed back to Res.Dump once every grid is built.
        if (goodsItem != null)
        {
            Res.Dump(Res.Prefabs.GOODS_ITEM, goodsItem);
        }
    }

    void BuildProductList(UIGrid carrier, List<PayItem> list)
    {
        if (list == null || list.Count <= 0)
        {
            return;
        }
        
        // The template is loaded once and kept inactive, so clones start inactive and are
        // activated only after their GoodsWidget gets the item and the store.
        if (goodsItem == null)
        {
            goodsItem = Res.LoadGameObject(Res.Prefabs.GOODS_ITEM, true);
            goodsItem.SetActive(false);
        }

        foreach (PayItem item in list)
        {
            GameObject bItem = Instantiate(goodsItem) as GameObject;
            GameUtils.InitTransform(bItem.transform, carrier.transform, 0f, 0f);
            GoodsWidget gw = bItem.GetComponent<GoodsWidget>();
            if (gw != null)
            {
                gw.GoodsInfo = item;
                gw.store = this;
            }
            bItem.SetActive(true);
        }
        // Reposition lays the new children out in the grid.
        carrier.Reposition();
    }

    void BuildVipList(List<PayItem> list)
    {
        if (list == null || list.Count <= 0)
        {
            return;
        }
        // Works like BuildProductList with a VIP template, which is destroyed as soon as the VIP
        // grid is filled.
        GameObject vipItem = Res.LoadGameObject(Res.Prefabs.VIP_GOODS_ITEM, true);
        foreach (PayItem item in list)
        {
            GameObject bItem = Instantiate(vipItem) as GameObject;
            GameUtils.InitTransform(bItem.transform, vipCardCarrier.transform, 0f, 0f);
            GoodsWidget gw = bItem.GetComponent<GoodsWidget>();
            if (gw != null)
            {
                gw.GoodsInfo = item;
                gw.store = this;
            }
            bItem.SetActive(true);
        }
        vipCardCarrier.Reposition();
        vipItem.SetActive(false);
        DestroyImmediate(vipItem);
    }

    public override void OnClose()
    {
        base.OnClose();
        mIsShowing = false;
    }

    public void OnShowJettonStore()
    {
        // Each tab handler activates one balance display; the jetton, star and speaker labels are
        // switched through their parent objects, the VIP label directly.
        myJettons.transform.parent.gameObject.SetActive(true);
        myStars.transform.parent.gameObject.SetActive(false);
        mySpeakers.transform.parent.gameObject.SetActive(false);
        myVip.gameObject.SetActive(false);
    }

    public void OnShowStarMoneyStore()
    {
        myJettons.transform.parent.gameObject.SetActive(false);
        myStars.transform.parent.gameObject.SetActive(true);
        mySpeakers.transform.parent.gameObject.SetActive(false);
        myVip.gameObject.SetActive(false);
    }

    public void OnShowSpeakerStore()
    {
        myJettons.transform.parent.gameObject.SetActive(false);
        myStars.transform.parent.gameObject.SetActive(false);
        mySpeakers.transform.parent.gameObject.SetActive(true);
        myVip.gameObject.SetActive(false);
    }

    public void OnShowVipStore()
    {
        myJettons.transform.parent.gameObject.SetActive(false);
        myStars.transform.parent.gameObject.SetActive(false);
        mySpeakers.transform.parent.gameObject.SetActive(false);
        myVip.gameObject.SetActive(true);
    }


    public static StoreFrame ShowFrame(Transform parent)
    {
        // The as cast gives null if the frame shown is not a StoreFrame.
        return UIFrame.ShowFrame(Res.Prefabs.STORE_PANEL, parent, UIFrame.ShowStyle.STYLE_FADE_IN_OUT) as StoreFrame;
    }
}
