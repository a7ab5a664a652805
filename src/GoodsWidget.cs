/*
 * One store entry. Assigning GoodsInfo fills the name, price, icon and description from a PayItem,
 * choosing the icon sprite and layout by product category. Purchase and DiscountGoods both build a
 * PayInfo from the current platform, the player and the item and pass it to PlatformTools.
 * OnPayFinished reports the result in an alert, and a second callback syncs user info and
 * refreshes the owning StoreFrame. Purchase closes the store at once, while DiscountGoods first
 * replaces the widget's item with the one passed in.
 */
using System.Collections;
using UnityEngine;

public class GoodsWidget : MonoBehaviour
{
    public UISprite goodsIcon;
    public UILabel goodsName;
    public UILabel goodsDesc;
    public UILabel goodsPrice;
    public StoreFrame store;
    private PayItem _goodsInfo;
    public PayItem GoodsInfo 
    {
        get { return _goodsInfo; }
        set {
                _goodsInfo = value;
                if (_goodsInfo != null)
                {
                    goodsName.text = _goodsInfo.name;
                    goodsPrice.text = "$" + _goodsInfo.price;
                    // The icon stays empty, and the sprite name is cleared, when the item has no
                    // icon string or its category matches no case.
                    string icon = string.Empty;
                    if (!string.IsNullOrEmpty(_goodsInfo.icon))
                    {
                        switch (_goodsInfo.category)
                        {
                            case PayItem.ProductCategory.PRO_JETTON:
                                // Each category reads one character of the icon string at its own
                                // index (jetton 0, star 1, VIP 2) and appends it to a sprite
                                // prefix. For example, icon "42" for a jetton gives
                                // icon_jetton_04. The string must be long enough for the index
                                // that is read.
                                icon = "icon_jetton_0" + _goodsInfo.icon[0];
                                goodsDesc.text = _goodsInfo.description;
                                break;
                            case PayItem.ProductCategory.PRO_PROP:
                                icon = "icon_speaker";
                                // Subtracting the current local y moves the name label to a local
                                // y of 0, where it stands alone once the description is hidden.
                                goodsName.transform.localPosition -= new Vector3(0, goodsName.transform.localPosition.y, 0);
                                goodsDesc.gameObject.SetActive(false);
                                break;
                            case PayItem.ProductCategory.PRO_STAR:
                                icon = "icon_star_money_0" + _goodsInfo.icon[1];
                                goodsName.transform.localPosition -= new Vector3(0, goodsName.transform.localPosition.y, 0);
                                goodsDesc.gameObject.SetActive(false);
                                break;
                            case PayItem.ProductCategory.PRO_VIP_CARD:
                                icon = "icon_vip_0" + _goodsInfo.icon[2];
                                Transform detail= transform.FindChild("Detail");
                                // The VIP description is split on '|' and each part goes to the
                                // child of Detail at the same index, so "a|b|c" fills children 0,
                                // 1 and 2. Detail needs at least as many children as there are
                                // parts.
                                var descs = _goodsInfo.description.Split('|');
                                for (int i = 0, imax = descs.Length; i < imax; i++)
                                {
                                    UILabel descLabel = detail.GetChild(i).GetComponent<UILabel>();
                                    if (descLabel != null)
                                        descLabel.text = descs[i];
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    goodsIcon.spriteName = icon;
                    goodsIcon.MakePixelPerfect();
                }
             }
    }

    public void Purchase()
    {
        PlatformTools.PayInfo payInfo = new PlatformTools.PayInfo(Configs.currPlatform, PlayerManager.PlayerInfo, _goodsInfo);
        PlatformTools.instance.IssuePlatformPay(payInfo, null, OnPayFinished, delegate(PlatformType type, string data)
        {
            PlayerManager.AsyncUserInfoIfNeed(delegate()
            {
                if (store != null)
                {
                    store.RefreshUserInfo();
                }
            });
        });
        // The store closes right after the pay request is issued, without waiting for either
        // callback. The refresh callback checks store for null before using it.
        StoreFrame.intance.Close();
    }

    /// <summary>
    /// ShoppingFrame calls this to buy its first product directly. Unlike Purchase, it closes
    /// nothing.
    /// </summary>
    public void DiscountGoods(PayItem mPayInfos)
    {
        _goodsInfo = mPayInfos;
        PlatformTools.PayInfo payInfo = new PlatformTools.PayInfo(Configs.currPlatform, PlayerManager.PlayerInfo, _goodsInfo);
        PlatformTools.instance.IssuePlatformPay(payInfo, null, OnPayFinished, delegate(PlatformType type, string data)
        {
            PlayerManager.AsyncUserInfoIfNeed(delegate()
            {
                if (store != null)
                {
                    store.RefreshUserInfo();
                }
            });
        });
    }

    /// <summary>
    /// Only a reply with status "0" shows the success alert, and user info and the store are
    /// refreshed after the player confirms. Any other status shows nothing.
    /// </summary>
    public void onPayFinish(string data)
    {
       Hashtable result = MiniJSON.jsonDecode(data) as Hashtable;
       if (result.ContainsKey("status") && result["status"].ToString().Equals("0"))
       {
           AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
           .SetContent(Localization.Get("pay_success"))
           .SetNegativeButton(false)
           .SetPositiveButton(true, go =>
           {
               PlayerManager.AsyncUserInfoIfNeed(delegate()
               {
                   if (store != null)
                   {
                       store.RefreshUserInfo();
                   }
               });
           })
           .Show();
       }
    }


    /// <summary>
    /// An empty reply shows nothing. Status "1" counts as success; when extra_data holds
    /// email_for_goods, that text is shown in place of the localized success message. Any other
    /// status shows the failure alert.
    /// </summary>
    private void OnPayFinished(PlatformType platform, string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        Hashtable result = MiniJSON.jsonDecode(data) as Hashtable;
        string status = result["status"].ToString();
        if (!string.IsNullOrEmpty(status) && "1".Equals(status))
        {
            if (result.Contains("data"))
            {
                Hashtable dataJson = result["data"] as Hashtable;
                Hashtable extraData = result.Contains("extra_data")?result["extra_data"] as Hashtable : null;
                if (extraData != null && extraData.Contains("email_for_goods"))
                {
                    AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                       .SetContent(extraData["email_for_goods"].ToString())
                       .SetNegativeButton(false)
                       .SetPositiveButton(true)
                       .Show();
                }
                else
                {
                    AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                        .SetContent(Localization.Get("pay_success"))
                        .SetNegativeButton(false)
                        .SetPositiveButton(true)
                        .Show();
                }

            }
            else
            {
                AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                   .SetContent(Localization.Get("pay_success"))
                   .SetNegativeButton(false)
                   .SetPositiveButton(true)
                   .Show();
            }
        }
        else
        {
            AlertDialogBuilder.Builde(GameUtils.GetRootPanel().transform)
                .SetContent(Localization.Get("pay_failed"))
                .SetNegativeButton(false)
                .SetPositiveButton(true)
                .Show();
		}
	}
}
