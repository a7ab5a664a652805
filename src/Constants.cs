/*
 * Integer command ids for calls between the Unity side and the native Android side, plus extension
 * methods that map the PlatformType enum to rows of a two-column table of platform code and
 * display name. The enum's integer value is used directly as the row index, so the enum order and
 * the table's row order must stay in step. Parsing goes the other way by scanning the code column.
 */
using System;

#pragma warning disable 0219

public class Constants
{
    /// <summary>
    /// Each command id is this base plus a fixed offset, so CMDID_UCA_LOGIN is 1000 and
    /// CMDID_UCA_INVENTORY_CHECKING_FOR_GOOGLE is 1010.
    /// </summary>
    private const int CMDID_BASE = 1000;
	//Unity调用Android,请求账户登陆
	public const int CMDID_UCA_LOGIN = CMDID_BASE + 0;
	//Unity调用Android,请求Google订单支付
	public const int CMDID_UCA_PAY = CMDID_BASE + 1;
	//Unity调用Android,请求Web服务器登陆
	public const int CMDID_UCA_HTTP_LOGIN_FINISHED = CMDID_BASE + 2;
	//Android调用Unity,登录验证返回
	public const int CMDID_ACU_SDK_LOGIN_FINISH = CMDID_BASE + 3;
	//Android调用Unity,支付验证返回，true:成功,false:失,100:支付中
	public const int CMDID_ACU_SDK_PAY_FINISH = CMDID_BASE + 4;
	//Android调用Unity,通知U3D账号验证完成
	public const int CMDID_ACU_NOTIFY_PAY_CHECKED_OVER = CMDID_BASE + 5;
	//Unity调用Google Products
	public const int CMDID_UCA_GET_PRODUCT = CMDID_BASE + 6;
	//调用Products返回
	public const int CMDID_ACU_GET_PRODUCTS_FINISH = CMDID_BASE + 7;
	//Unit分享文件
	public const int CMDID_UCT_SHARE_APPLICATION = CMDID_BASE + 8;
	//Unity调用Android, 切换账号
	public const int CMDID_UCA_LOGOUT = CMDID_BASE + 9;
	//google订单查询
	public const int CMDID_UCA_INVENTORY_CHECKING_FOR_GOOGLE = CMDID_BASE + 10;
	// 无旋转
	public static readonly UnityEngine.Quaternion Quaternion_zero = UnityEngine.Quaternion.identity;
	
}
internal static class PlatformExtension
{
	/// <summary>
	/// 平台代码在字符二级数组中下标.
	/// </summary>
	private static int mIndexPlatformCode = 0;
	/// <summary>
	/// 平台名称在字符二级数组中下标
	/// </summary>
	private static int mIndexPlatformName = 1;
	/// <summary>
	/// 平台信息数组. 
	/// </summary>
	private static string[,] platformArray = new string[,] {
		{"undefine", "未知"},
	    {"pf_google", "谷歌应用商店"},
		{"pf_baidu", "百度应用"},
		{"pf_91_game", "91手机助手"},
		{"pf_android_mk", "谷歌应用商店"},
		{"pf_qihoo_360", "360手机助手"},
		{"pf_tencent", "腾讯手机助手"},
		{"pf_china_mm", "中国移动MM"},
		{"pf_mmy", "木蚂蚁"},
		{"pf_anzhi", "安智市场"},
		{"pf_yingyh", "应用汇"},
		{"pf_jifeng", "机锋"},
		{"pf_meizu", "魅族"},
		{"pf_dangle", "当乐"},
	    {"pf_pp", "pp助手"},
	    {"pf_vivo", "OPPO"},
        {"pf_oppo", "OPPO" },
	    {"pf_yiyh", "易用汇" },
	    {"pf_app_store", "苹果商店"}
	};
	/// <summary>
	/// 平台类型的中文描述
	/// </summary>
	/// <param name="platform">平台类型.</param>
	public static string NormalizePlatform(this PlatformType platform)
	{
		// The table has 19 rows, so an enum value outside 0..18 makes the array access throw
		// IndexOutOfRangeException.
		int index = (int)platform;
		return platformArray [index, mIndexPlatformCode];
	}

	/// <summary>
	/// 平台中文名称.
	/// </summary>
	public static string NomalizePlatformName(this PlatformType platform)
	{
		int index = (int)platform;
		return platformArray [index, mIndexPlatformName];
	}

	/// <summary>
	/// 转换平台为int型
	/// </summary>
	/// <returns>平台id.</returns>
	public static int NomalizePlatformId(this PlatformType platform)
	{
		return (int)platform;
	}

	/// <summary>
	/// 通过平台名称转换出PlatformType类型枚举.
	/// </summary>
	/// <returns>平台id.</returns>
	public static PlatformType ParsePlatformTypeFromName(string name)
	{
		// GetLength(0) is the row count. Rows are compared in order with case-sensitive string
		// equality, and the first match wins; for example, "pf_oppo" matches row 16 and returns
		// (PlatformType)16.
		int len = platformArray.GetLength(0);
		for (int i=0; i<len; ++i) {
			if (platformArray[i, mIndexPlatformCode].Equals(name)) {
				return (PlatformType)i;
			}
		}

		// Reached when no code matches, including when name is null, since Equals(null) is false
		// for every row.
		return PlatformType.PLATFORM_UNDEFINE;
	}

}
