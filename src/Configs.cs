/// <summary>
/// The platforms this build signs in and pays through.
/// </summary>
public static class Configs {
	public static PlatformType currPlatform = PlatformType.PLATFORM_GOOGLE;
	public static PlatformType currPlatformExt = PlatformType.PLATFORM_UNDEFINE;
}
