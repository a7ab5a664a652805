/// <summary>
/// Codes for the targets content can be shared to, with 0 undefined.
/// </summary>
public enum ShareType
{
	SHARE_UNDEFINE = 0,

	SHARE_TO_FACEBOOK = 1,
	SHARE_TO_QQ = 2,
	SHARE_TO_QZONE = 3,
	SHARE_TO_WECHAT = 4,
	SHARE_TO_WECHAT_TIMELINE = 5,
	SHARE_TO_MAIL = 6,
	SHARE_TO_CONTACTS = 7
}
