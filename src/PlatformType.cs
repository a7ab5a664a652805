/// <summary>
/// Distribution platforms. The integer values identify them, so do not renumber.
/// </summary>
public enum PlatformType
{
	PLATFORM_UNDEFINE = 0, 		// default

	PLATFORM_GOOGLE = 1, // google play
	PLATFORM_BAIDU = 2,  // baidu 91
	PLATFORM_91_GAME = 3,// 91
	PLATFORM_ANDROID_MK = 4,//魔看
	PLATFORM_QIHOO_360 = 5,//360
	PLATFORM_TENCENT = 6,//腾讯
	PLATFORM_CHINA_MM = 7,//移动
	PLATFORM_MMY = 8,//木蚂蚁
	PLATFORM_ANZHI = 9,//安智
	PLATFORM_YINGYH = 10,//应用汇
	PLATFORM_JIFENG = 11,//机锋
	PLATFORM_MEIZU = 12,//魅族
	PLATFORM_DANGLE = 13,//当乐
	PLATFORM_PP = 14,//PP
	PLATFORM_VIVO = 15,
	PLATFORM_OPPO = 16,
	PLATFORM_YIYH = 17,//易用汇
	PLATFORM_APP_STORE = 18,//苹果商店
}
