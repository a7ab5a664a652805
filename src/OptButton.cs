using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An action button of the local user's turn. The values of Action are the server's action bits
/// (PlayerTurnAction) and are sent as the action code; LESS and AUTO_CALL stay on the client.
/// </summary>
public class OptButton : MonoBehaviour
{
	public enum Action
	{
		ACT_DOUBLE    = 0x01,	//加注
		ACT_CALL      = 0x02,	//跟注
		ACT_CHECK     = 0x04,	//看牌
		ACT_COMPARE   = 0x08,	//比牌
		ACT_SHOW      = 0x10,	//开牌
		ACT_ALL_IN    = 0x20,	//全下
		ACT_FOLD      = 0x40,	//弃牌
		ACT_LESS      = 0x100,	//减注
		ACT_AUTO_CALL = 0x200	//自动跟注(开关)
	}

	public static Dictionary<Action, OptButton> sOptButtons = new Dictionary<Action, OptButton>();

	public Action action;

	public bool IsActive
	{
		get { return GetComponent<UIButton>().isEnabled; }
	}

	void Awake()
	{
		// The auto-call switch is no turn button: it stays usable and tells the table when it flips.
		if (action == Action.ACT_AUTO_CALL)
		{
			UIToggle toggle = GetComponent<UIToggle>();
			EventDelegate.Add(toggle.onChange, () => {
				GameApplication.sInGameScreen.OnAutoCall(toggle.value);
			});
			return;
		}
		sOptButtons[action] = this;
	}

	void OnDestroy()
	{
		if (sOptButtons.ContainsKey(action) && sOptButtons[action] == this)
		{
			sOptButtons.Remove(action);
		}
	}

	void OnClick()
	{
		if (action != Action.ACT_AUTO_CALL && IsActive)
		{
			GameApplication.sInGameScreen.PlaceTableAction(action);
		}
	}

	private void SetActive(bool active)
	{
		GetComponent<UIButton>().isEnabled = active;
	}

	public static void EnableOptButton(Action action)
	{
		if (sOptButtons.ContainsKey(action)) sOptButtons[action].SetActive(true);
	}

	public static void DisableOptButton(Action action)
	{
		if (sOptButtons.ContainsKey(action)) sOptButtons[action].SetActive(false);
	}

	public static void DisableOptButtons()
	{
		foreach (OptButton button in sOptButtons.Values)
		{
			button.SetActive(false);
		}
	}
}
