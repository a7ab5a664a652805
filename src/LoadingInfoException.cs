using System;

/// <summary>
/// Thrown when the login reply or the player's game-info query is missing or unreadable.
/// </summary>
public class LoadingInfoException : Exception {
	public enum InfoType {
		PLAYER,
		LOGIN,
	}

	public LoadingInfoException(InfoType type) : base("Loading " + type + " info failed.") {
	}
}
