/*
 * Turns each NGUI click on an in-game button into the one action chosen in the inspector. That
 * action may toggle a chat chooser, flip music or effect volume from a toggle's state, or open the
 * store, settings, speaker chat, poker intro, table switch or last-round cards. Clicks are
 * debounced by a lock that a delayed callback clears, and the emoji and message lists are filled
 * only on first open.
 */
using UnityEngine;

/// <summary>
/// In game widget listener.
/// </summary>
public class InGameListener : MonoBehaviour {
	/// <summary>
	/// Selects which single behaviour OnClick performs for this component.
	/// </summary>
	public enum Action{
		SEND_EMOJI,
		SEND_MESSAGE,
		MUTE_MUSIC,
		MUTE_AUDIO_EFFECT,
		SHOW_STORE,
		SHOW_SETTING,
		SHOW_SPEAKER_CHAT,
		SHOW_POKER_INTRO,
		SWITCH_TABLE,
		SHOW_LAST_ROUND_POKER
	}
	public Action action;

	//Show emoji/expression 
	[HideInInspector] public GameObject expressionChosser;
	[HideInInspector] public SelectorWidget selectorWidget;
	[HideInInspector] public GameObject emojiContainer;
	[HideInInspector] public GameObject expressionContainer;
	/// <summary>
	/// Set after the first build so the emoji and expression lists are filled once per component.
	/// </summary>
	private bool hasBuildEmoji = false;

	//Show chat messages
	[HideInInspector] public GameObject messagesChooser;
	[HideInInspector] public UITable messagesLayout;
	private bool hasBuildMessages = false;
    //Show speakers chat panel
    public GameObject speakerChatPanel;

	public PokerIntro pokerIntro;

    [HideInInspector]
	public PokerRecorder pokerRec;

	private bool clickLocked = false;

    void OnClick(){
		if (clickLocked) {
			return;
		}
		clickLocked = true;
		// Every click, handled or not, locks further clicks until the callback queued with 0.5
		// seconds clears the flag.
		FrameDelayCall.AddTime (()=>{clickLocked = false;}, 0.5f);
		switch (action) {
		case Action.SEND_EMOJI:
			ShowExpressionChooser();
			break;
		case Action.SEND_MESSAGE:
			ShowMessageChooser();
			break;
		case Action.MUTE_MUSIC:
			DoMute();
			break;
		case Action.MUTE_AUDIO_EFFECT:
			MuteAudioEffect();
			break;
		case Action.SHOW_STORE:
			ShowStore();
			break;
		case Action.SHOW_SETTING:
			ShowSetting();
			break;
        case Action.SHOW_SPEAKER_CHAT:
			ShowSpeakerChat();
			break;
        case Action.SHOW_POKER_INTRO:
            pokerIntro.Show();
			break;
		case Action.SWITCH_TABLE:
			SwitchTable();
			break;
		case Action.SHOW_LAST_ROUND_POKER:
			ShowLastRoundPokers();
			break;
		default:
			break;
		}
    }

	void ShowExpressionChooser(){
		// Without an assigned chooser the click only logs an error.
		if (expressionChosser == null) {
			Log.Error("Can not Get Expression Chooser.");
			return;
		}
		// The lists are built before the panel is shown, so it opens already populated.
		if (!hasBuildEmoji) {
			Messager.SetupExpressionList(emojiContainer, ExpressionItem.Category.Emoji);
			Messager.SetupExpressionList(expressionContainer, ExpressionItem.Category.Expression);
			hasBuildEmoji = true;
		}
		// A second click on the same button closes the panel the first one opened.
		if (!expressionChosser.activeSelf) {
			Messager.ShowExpressionPanel(expressionChosser);
		} else {
			Messager.CloseExpressPanel();
		}
	}

	void ShowMessageChooser(){
		if (messagesChooser == null) {
			Log.Error("Can not Get message Chooser.");
			return;
		}
		if (!hasBuildMessages) {
			Messager.SetupMessageList(messagesLayout);
			hasBuildMessages = true;
		}
		if(!messagesChooser.activeSelf){
			Messager.ShowChatMsgPanel(messagesChooser);
		}else{
			Messager.CloseChatMsgPanel();
		}
	}

    void DoMute() {
        UIToggle toggle = GetComponent<UIToggle>();
        if (toggle != null) {
            // A checked toggle means muted, so volume goes to 0; unchecked restores 1.
            GameConfigs.GameSetting.MusicVolumn = toggle.value ? 0 : 1;
        }
    }

    void MuteAudioEffect() {
        UIToggle toggle = GetComponent<UIToggle>();
        if (toggle != null) {
            GameConfigs.GameSetting.AudioEffectVolumn = toggle.value ? 0 : 1;
        }
    }

	void ShowStore(){
		StoreFrame.ShowFrame(GameUtils.GetRootPanel().transform);
	}

	void ShowSetting(){
		UIFrame.ShowFrame(Res.Prefabs.SETTING_PANEL, GameUtils.GetRootPanel().transform, UIFrame.ShowStyle.STYLE_FADE_IN_OUT);
	}

    /// <summary>
    /// Show Speaker Chat
    /// </summary>
    void ShowSpeakerChat() {
		speakerChatPanel.SetActive(true);
    }

	void SwitchTable(){
		GameApplication.sInGameScreen.ChangeTable ();
	}

    public void ShowLastRoundPokers(){
        pokerRec.Show();
    }
}
