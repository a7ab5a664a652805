using UnityEngine;
using System.Text;

/// <summary>
/// The speaker panel: the speaker messages heard so far, and an input to send one to everybody.
/// </summary>
public class SpeakerChat : MonoBehaviour
{
	public static BetterList<string> cachedChatHistory = new BetterList<string>();

	public UILabel history;
	public UIInput input;

	void OnEnable()
	{
		StringBuilder lines = new StringBuilder();
		for (int i = 0; i < cachedChatHistory.size; i++)
		{
			lines.AppendLine(cachedChatHistory[i]);
		}
		history.text = lines.ToString();
	}

	public void Send()
	{
		if (string.IsNullOrEmpty(input.value)) return;
		GameApplication.SendCmdToServer(CmdType.CMD_LABA, input.value);
		input.value = string.Empty;
		Close();
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
