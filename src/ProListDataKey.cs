/// <summary>
/// String keys for a product-list table: the request and callback URLs, the items list, and each
/// item's pay id, price, icon, pay code, name, description and extra data.
/// </summary>
public struct ProListDataKey
{
	public const string REQUEST_URL = "request_url";
	public const string CALLBACK_URL = "callback_url";
	public const string ITEMS = "items";
	public const string ITEM_PAYID = "payid";
	public const string ITEM_PRICE = "price";
	public const string ITEM_ICON = "icon";
	public const string ITEM_PAYCODE = "paycode";
	public const string ITEM_NAME = "name";
	public const string ITEM_DESC = "description";
	public const string ITEM_EXTRA = "extra";
}
