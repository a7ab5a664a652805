/*
 * Sends game log levels to Unity's console: Error and Exception go to the error channel, while
 * Info, Debug and RichDebug all use Debug.Log.
 */
using UnityEngine;

/// <summary>
/// Game log, written to the engine's console.
/// </summary>
public class Log {
	public static void Error(string msg) {
		UnityEngine.Debug.LogError(msg);
	}

	public static void Info(string msg) {
		UnityEngine.Debug.Log(msg);
	}

	public static void Debug(string msg) {
		UnityEngine.Debug.Log(msg);
	}

	public static void RichDebug(string msg) {
		UnityEngine.Debug.Log(msg);
	}

	public static void Exception(System.Exception e) {
		UnityEngine.Debug.LogException(e);
	}
}
