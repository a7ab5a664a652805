using System.Collections;

/// <summary>
/// One product of the store's list, as the native store SDK hands it over.
/// </summary>
public class PayItem {
	/// <summary>
	/// In the order of the groups of the product list: chips, star money, VIP cards, props.
	/// </summary>
	public enum ProductCategory {
		PRO_JETTON,
		PRO_STAR,
		PRO_VIP_CARD,
		PRO_PROP,
	}

	public string productId;
	public string name;
	public string description;
	public string price;
	public string icon;
	public long golds;
	public ProductCategory category;

	public PayItem(Hashtable data) {
		productId = GameUtils.GetJsonStringSafely(data, PayDataKey.PRODUCT_ID);
		name = GameUtils.GetJsonStringSafely(data, PayDataKey.PRODUCT_NAME);
		description = GameUtils.GetJsonStringSafely(data, PayDataKey.DESCRIPTION);
		price = GameUtils.GetJsonStringSafely(data, PayDataKey.PRICE);
		icon = GameUtils.GetJsonStringSafely(data, PayDataKey.PRODUCT_ICON);
		golds = GameUtils.GetJsonLongSafely(data, "golds");
		category = (ProductCategory)GameUtils.GetJsonIntSafely(data, "category");
	}
}
