/// <summary>
/// The bridge to the phone's native layer. A request goes out with its command and argument; the
/// native answer comes back later on the main thread, as UnitySendMessage brings it.
/// </summary>
public class ExternalInterface {
	public enum ExternalInterfaceCallbackType {
		GetCurrentLanguage,
	}

	public delegate void ExternCallback(string data);

	public static void callExtern(int command, ExternCallback callback, string param = null) {
		Answer(PhoneNative.Call(command.ToString(), param), callback);
	}

	public static void callExtern(ExternalInterfaceCallbackType type, ExternCallback callback) {
		Answer(PhoneNative.Call(type.ToString(), null), callback);
	}

	/// <summary>
	/// Registers this player for push messages: the alias is the uid, the tags its language,
	/// platform and version.
	/// </summary>
	public static void SetJPushAliasAndTags(string uid, string language, PlatformType platform, string version) {
		PhoneNative.Call("SetJPushAliasAndTags", uid + "|" + language + "," + platform + "," + version);
	}

	/// <summary>
	/// Opens the native web view on the feedback page.
	/// </summary>
	public static void StartFeedbackPage(string url) {
		PhoneNative.Call("StartFeedbackPage", url);
	}

	private static void Answer(string data, ExternCallback callback) {
		if (callback != null) {
			MonoApplication.RunOnMonoThread(delegate { callback(data); });
		}
	}
}
