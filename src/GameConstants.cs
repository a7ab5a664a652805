/// <summary>
/// The socket protocol's command ids and how each goes on the wire.
/// </summary>
public static class GameConstants {
	/// <summary>
	/// Command IDs sent over the socket. Values must match the server, and 0 is reserved.
	/// </summary>
	public enum CmdType
	{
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

	/// <summary>
	/// The command's wire prefix: its id as 4 digits (CMD_CALL = "0008"), followed directly by the content.
	/// </summary>
	public static string GetCommand(this CmdType cmd) {
		return ((int)cmd).ToString().PadLeft(4, '0');
	}
}
