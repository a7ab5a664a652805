/*
 * Shared constants for the card-game client and its platform layer. The enums give numeric codes
 * for player state, the results of entering a room, turn actions, game phases, socket commands and
 * room messages. The structs group string keys for the fields of login, payment, share and push
 * tables. The structs hold only const strings, so they are used through the type name and never as
 * instances.
 */
using UnityEngine;

/// <summary>
/// 玩家的状态
/// </summary>
public enum PlayerState
{
    /// <summary>
    /// -1 keeps the invalid marker apart from the non-negative states 0x00 to 0x05.
    /// </summary>
    PA_INVALID   = -1,   // 无效
    PA_NEWJOIN   = 0x00, // 未参与
    PA_FOLD      = 0x01, // 弃牌
    PA_THAN      = 0x02, // 比牌
    PA_SHOW      = 0x03, // 等待Show/leave
    PA_PLAY  = 0x04,// 玩牌
    PA_ALLIN     = 0x05 // 全下
}

/// <summary>
/// 服务器错误码
/// </summary>
public enum ConnectResult {
    /// <summary>
    /// Zero is the only success code; every other value names a reason the entry did not go
    /// through.
    /// </summary>
    ENTER_OK            = 0, /// 成功
    ENTER_WRONG_INGAME  = 1, /// 重复登录
    ENTER_WRONG_RELOAD  = 2, /// 系统繁忙
    ENTER_WRONG_CHANNEL = 3, /// 用户不存在
    ENTER_WRONG_GOLDS   = 4, /// 金币不足
    ENTER_WRONG_ACCOUNT = 5, /// 用户不存在
    ENTER_WRONG_OTHERLOGIN = 6, /// 别处登录
};

/// <summary>
/// 玩家的动作
/// </summary>
public enum PlayerTurnAction
{
    /// <summary>
    /// Every action except PTA_NULL is a distinct power of two, so several actions fit in one int
    /// bit mask, e.g. PTA_CALL | PTA_FOLD gives 0x42; PTA_NULL (0) means no bits are set.
    /// </summary>
    PTA_NULL  = 0,
    PTA_ADD   = 0x01,
    PTA_CALL  = 0x02,
    PTA_CHECK = 0x04,
    PTA_COMP  = 0x08,
    PTA_SHOW  = 0x10,  // 比牌
    PTA_ALLIN = 0x20,
    PTA_FOLD  = 0x40,
    PTA_CHANGE= 0x80  // change
};

/// <summary>
/// 游戏状态
/// </summary>
public enum GameState
{
    /// <summary>
    /// Zero is GS_INVALID, so a default-initialised GameState reads as invalid.
    /// </summary>
    GS_INVALID = 0,
    GS_WAITFORSTART = 1,
    GS_DEAL = 2,
    GS_CALL=3,
    GS_SHOW =4,
    GS_END =5,
    GS_OFFLINE=6
}

public enum CmdType
{
    /// <summary>
    /// Zero is reserved, so an uninitialised command byte never matches a real command.
    /// </summary>
    CMD_UNDIFINE = 0x00, // can not use
    CMD_TONN     = 0x01,
    CMD_CONN     = 0x02,
    CMD_PING_SERVER   = 0x03,  // Query server status
    CMD_ENTER_ROOM   = 0x04,
    CMD_CHANGETABLE  = 0x05,  // return ConnectResult result;
    CMD_APBS    = 0x06,  // 准备
    CMD_SITD    = 0x07,  // 收到开局的消息
    CMD_CALL    = 0x08,  // 叫地主
    CMD_SDUP    = 0x09,  // 明牌
    CMD_SMIL    = 0x0A,  // 出牌
    CMD_TCHT    = 0x0B,  // 聊天

    CMD_LABA    = 0x0C,  // 拉把
    CMD_PROP    = 0x0D,  // 道具
    CMD_FRID    = 0x0E,  // 添加好友
    CMD_DELF    = 0x0F,   // 删除好友
    CMD_BUYS    = 0x10,
    CMD_DEAL_FINISH = 0x11, //发牌结束通知服务器
    CMD_CHAT_OPEN   = 0x12, //是否可以进行聊天操作
    
    CMD_CHAT_SCRT   = 0x13, //密聊通知
    CMD_TASK_LIST   = 0x14, //请求任务列表
    CMD_TASK_BONUS  = 0x15, //任务奖励
    CMD_GET_ONLINE_LIST = 0x16  //获取房间好友在线状态
}

public enum GameMessageType
{
    /// <summary>
    /// Values 4 to 9 are unassigned; RECONNECT is 10.
    /// </summary>
    NEW_PLAYER = 0,
    REQ_BANKER = 1,
    LEAVE_ROOM = 2,
    UPGRAD     = 3,
    RECONNECT  = 10
};

#region columns in tables

public struct LoginDataKey
{
    /// <summary>
    /// String keys for fields of a login response; status, data and error use the same strings as
    /// CommonKey.
    /// </summary>
    public const string status = "status";
    public const string data = "data";
    public const string error = "error";

    public const string token = "token";
    public const string user_id = "user_id";
    public const string user_name = "user_name";
    public const string platform = "platform";
    public const string expire_at = "expire_at";
}

public struct PayDataKey
{
    /// <summary>
    /// Field names for a payment request and its result; the existing notes say which fields are
    /// written back after a successful payment.
    /// </summary>
    public const string PRODUCT_NAME = "product_name";   // 商品的名称
    public const string PRODUCT_ID = "product_id";       // 商品的ID，游戏内来标识购买的商品
    public const string PRODUCT_ICON = "product_icon";   // 商品的icon
    public const string PRICE = "price";                 // 商品的价格，单位为元
    public const string NOTIFY_URI = "notify_uri";       // 支付通知URL，由游戏服务器提供，用于接受支付结果的通知
    public const string CONFRIM_URI = "confirm_uri";      // 支付后查询服务器订单和发送奖励URL由游戏服务器提供，用于接受支付结果的通知
    public const string APP_USER_ID = "app_user_id";     // 应用的用户唯一标识，如果没有账户系统，可以传入设备的唯一标识
    public const string APP_USER_NAME = "app_user_name";  // 应用用户的昵称

    // 下面两个是渠道的用户ID和名称，最好是由客户端登录时获取，然后在支付时传入，
    // 以便支付平台对用户进行自动登录。
    // 即如果使用支付网页登录功能，则将下面两项代码侵入到第三方账户安全认证网页的回调中。
    public const string PLATFORM_USER_ID = "pf_user_id";
    public const string PLATFORM_USER_NAME = "pf_user_name";

    // 支付平台的ID，目前定义如下
    // TestGameCenter = 0 // 测试中心
    // PlatformTest = 0 // 测试支付平台
    // PlatformAlipay = 27，支付宝充值平台
    // PlatformWexin = 35，微信充值平台
    public const string PLATFORM = "platform";

    public const string DESCRIPTION = "description";      // 购买产品的描述
    // 下面两个是支付信息的反馈就，根据文档中的定义形式，在支付成功后写入的信息
    public const string ORDER_ID = "order_id";           // 此订单的全球唯一的订单ID，该订单将由BG服务器生成。
    public const string EXCHAGE_RATE = "exchange_rate";    // 汇率信息，不能在客户端使用，仅有服务器使用.
    public const string EXTRA_DATA = "extra_data";       // 游戏服务器分配的扩展数据，用于提供额外信息，该数据将会以$(EXTRA_DATA)参数的形式，添加到相关URL中
    public const string PAY_CODE = "pay_code";           // 各个支付平台提供的支付代码，如支付宝老的移动客户端中的serviceId;中移动的MM支付计费代码; 中国电信支付的“计费代码”

    public const string PAY_TYPE = "pay_type";            // 支付类型，之前有旧的支付平台为定义，传入不同的支付类型可以使用不同的支付平台，导致了混乱。
    //　在新的SDK中，旧的支付平台均已隐藏了，将统一使用此类，支付中心会根据此类型，匹配此类型的当前最优支付平台
    //　如传入“中国移动支付类型”，支付中心会根据当前的网络状态类型，返回当前最优的支付平台（如移动MM，或者是支付宝支持的移动和世界行支付）
    //　如传入“支付宝支付类型”，支付中心会根据配置信息，返回从当前最优的支付平台（但目前仅设置了移动支付宝和网页Web支付宝）。

    public const string MESSAGE = "msg";                  // 由游戏服务器反馈的表示支付成功的反馈信息，游戏客户端可以显示在终端上，来表示付费是否成功。

    public const string MSG_EMAIL_FOR_GOODS = "email_for_goods"; //独立包专用，发送邮件标题
}

/// <summary>
/// 移动电信联通的选择支付方式
/// </summary>
public struct PayType
{
    /// <summary>
    /// This key is the same "pay_type" string as PayDataKey.PAY_TYPE, so both constants address the
    /// same field; the constants below are the values stored under it.
    /// </summary>
    public const string KEY_FOR_PAY_TYPE = "pay_type";

    public const string PAY_TYPE_CHINA_MM = "pt_china_mm";        // 指示使用中国移动的所有支付方式
    public const string PAY_TYPE_CHINA_UNICOM = "pt_china_unicom";    // 指示使用中国联通的所有支付方式
    public const string PAY_TYPE_CHINA_TELECOM = "pt_china_teltcom";   // 指示使用中国电信的所有支付方式
    public const string PAY_TYPE_ALIPAY = "pt_alipay";         // 指示使用支付宝的所有支付方式
    /// <summary>
    /// Value for a payment type that matches none of the others.
    /// </summary>
    public const string PAY_TYPE_UNKNOW = "pt_unknow";
}

public struct CommonKey
{
    /// <summary>
    /// Keys shared across response tables: a status, its data payload, an error, and extra data.
    /// </summary>
    public const string STATUS = "status";
    public const string DATA = "data";
    public const string ERROR = "error";
    public const string EXTRA_DATA = "extra_data";
}

public struct ShareDataKey
{
    /// <summary>
    /// Keys for the fields of a share request.
    /// </summary>
    public const string SHARE_TYPE = "share_type";
    public const string SHARE_TITLE = "share_title";
    public const string SHARE_SUMMARY = "share_summary";
    public const string SHARE_TARGET_URL = "target_url";
    public const string SHARE_IMAGE_URL = "image_url";
}

public struct JPushDataKey
{
    /// <summary>
    /// Keys for the user, language, platform and version fields of a push registration table.
    /// </summary>
    public const string USER_ID = "user_id";
    public const string LANGUAGE = "language";
    public const string PLATFORM = "platform";
    public const string VERSION = "version";
}
#endregion
