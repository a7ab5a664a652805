using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The platform SDKs (sign-in, store) reached through the native layer.
/// </summary>
public class PlatformTools {
	public delegate void PlatformCallback(PlatformType type, string data);
	public delegate void ProductListCallback(PlatformType type, List<List<PayItem>> data);

	/// <summary>
	/// A payment request for the store SDK: which product, for which player.
	/// </summary>
	public class PayInfo {
		public PlatformType platform;
		public string data;

		public PayInfo(PlatformType platform, Player player, PayItem item) {
			this.platform = platform;
			data = DataUtil.Hash(PayDataKey.PRODUCT_ID, item.productId, PayDataKey.PRODUCT_NAME, item.name,
				PayDataKey.PRICE, item.price, PayDataKey.APP_USER_ID, player.Uid, PayDataKey.APP_USER_NAME, player.nickname,
				PayDataKey.PLATFORM, platform.NormalizePlatform()).toJson();
		}
	}

	private static PlatformTools _instance;

	public static PlatformTools instance {
		get {
			if (_instance == null) {
				_instance = new PlatformTools();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Starts the platform's sign-in. onIssued runs once it is under way; onResult gets the web
	/// login reply the SDK hands back, or null when the sign-in was refused.
	/// </summary>
	public void IssuePlatformLogin(PlatformType type, PlatformCallback onIssued, PlatformCallback onResult) {
		if (onIssued != null) {
			onIssued(type, null);
		}
		ExternalInterface.callExtern(Constants.CMDID_UCA_LOGIN, (data) => {
			if (onResult != null) {
				onResult(type, data);
			}
		}, type.ToString());
	}

	/// <summary>
	/// Asks the store SDK for its products. onResult gets them grouped by PayItem.ProductCategory,
	/// or null when the SDK gave no list.
	/// </summary>
	public void GetProductList(PlatformType type, PlatformCallback onIssued, ProductListCallback onResult) {
		ExternalInterface.callExtern(Constants.CMDID_UCA_GET_PRODUCT, (data) => {
			List<List<PayItem>> groups = null;
			ArrayList list = MiniJSON.jsonDecode(data) as ArrayList;
			if (list != null) {
				groups = new List<List<PayItem>>();
				for (int i = System.Enum.GetValues(typeof(PayItem.ProductCategory)).Length; i > 0; i--) {
					groups.Add(new List<PayItem>());
				}
				foreach (object item in list) {
					PayItem payItem = new PayItem(item as Hashtable);
					groups[(int)payItem.category].Add(payItem);
				}
			}
			if (onResult != null) {
				onResult(type, groups);
			}
		}, type.ToString());
	}

	/// <summary>
	/// Starts a payment. onFinished gets the SDK's result {status, data, extra_data} (status "1" is
	/// paid); onChecked runs after it, once the SDK has done with the order.
	/// </summary>
	public void IssuePlatformPay(PayInfo info, PlatformCallback onIssued, PlatformCallback onFinished, PlatformCallback onChecked) {
		ExternalInterface.callExtern(Constants.CMDID_UCA_PAY, (data) => {
			if (onFinished != null) {
				onFinished(info.platform, data);
			}
			if (onChecked != null) {
				onChecked(info.platform, data);
			}
		}, info.data);
	}
}
