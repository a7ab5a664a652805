/// <summary>
/// How a socket command goes on the wire.
/// </summary>
public static class CmdTypeExtensions {
	/// <summary>
	/// The command's wire prefix: its id as 4 digits (CMD_CALL = "0008"), followed directly by the content.
	/// </summary>
	public static string GetCommand(this CmdType cmd) {
		return ((int)cmd).ToString().PadLeft(4, '0');
	}
}
