/// <summary>
/// Shared definitions: the languages the game ships and the common UI constants.
/// </summary>
public static class Common {
	public enum Language {
		ZH_CN,
		ZH_TW,
		ENGLISH,
	}

	/// <summary>
	/// The name Localization.language uses for the language.
	/// </summary>
	public static string Normalize(Language language) {
		switch (language) {
		case Language.ZH_CN:
			return "zh_CN";
		case Language.ZH_TW:
			return "zh_TW";
		default:
			return "English";
		}
	}

	public static class Constants {
		public const float COMMON_FRAME_ANIM_DURATION = 0.3f;
	}
}
