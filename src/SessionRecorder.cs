using UnityEngine;

/// <summary>
/// session recorder to record cache in this running session, the data recorded will persisted in player local device
/// and will reload from device in this running session
/// </summary>
public class SessionRecorder
{
    public const string ROOM_RECORD = "room_record";
    /// <summary>
    /// Saved through PlayerPrefs, so the value outlives the session; it is written to disk on
    /// PlayerPrefs.Save or normal application quit.
    /// </summary>
    public static void RecordString(string key, string content)
    {
        PlayerPrefs.SetString(key, content);
    }

    public static string GetStringRecord(string key)
    {
        // Returns an empty string when the key was never recorded.
        return PlayerPrefs.GetString(key);
    }
}
