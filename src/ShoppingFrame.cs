/*
 * Offers a chip purchase whose result depends on HallManager.FristBuyChip. At 0 it buys the first
 * product directly through mGoodWidget, at 1 it opens the store panel, and the frame closes in
 * both cases. Start requests the product list and fills the tip labels. The list callback stores
 * the list in a static cache and shows the first item of the first group.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShoppingFrame : UIFrame
{
    public UILabel chipValue;
    public UILabel ChipTip;
    public UILabel storeLabTip;

	public GoodsWidget mGoodWidget;
    private PayItem mPayItem;
    
    private static List<List<PayItem>> _sCachedProducts = null;

    void Start()
    { 
        StoreList();
    }

    void StartData()
    {
        // Values other than 0 and 1 leave storeLabTip unchanged here, and BuyChips does nothing
        // for them.
        if (HallManager.FristBuyChip == 0)
        {
            storeLabTip.text = Localization.Get("grant_buyChipTip");
        }
        else if (HallManager.FristBuyChip == 1)
        {
            storeLabTip.text = Localization.Get("grant_buyChipTip1");
        }
        ChipTip.text = string.Format(Localization.Get("sign_receiveChipTip"), NumberUtil.formatAddDou(HallManager.RegisterGolds.ToString()));
    }

    public void BuyChips()
    {
        if (HallManager.FristBuyChip == 0)
        {
            // mPayItem stays null until the product list arrives, so a click before then only
            // closes the frame.
            if (mPayItem != null)
            {
				mGoodWidget.DiscountGoods(mPayItem);
            }
            Close();
        }
        else if (HallManager.FristBuyChip == 1)
        {
			Res.Prefabs panelType = Res.Prefabs.STORE_PANEL;
			ShowStyle style = ShowStyle.STYLE_FLY_IN_OUT;
			UIFrame frame = ShowFrame(panelType, transform.parent, style);
            Close();
        }

    }

    public void StoreList()
    {
        PlatformTools.instance.GetProductList(Configs.currPlatform, null, OnGetProductList);
        StartData();

    }

    private void OnGetProductList(PlatformType type, List<List<PayItem>> data)
    {
        if (data == null)
        {
            Log.Error("Product list is null");
            return;
        }
        _sCachedProducts = data;

        mPayItem = data[0][0];
        chipValue.text = "$" + mPayItem.price + " = " + NumberUtil.formatAddDou(mPayItem.golds.ToString());
        Debug.Log("store==>" + LoginManager.payinfos[mPayItem.productId].price + "/" + mPayItem.productId + "/" + mPayItem.name + "/" + mPayItem.golds);
    }

}
