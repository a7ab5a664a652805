using UnityEngine;

/// <summary>
/// In game audio helper.
/// To play in game sound
/// </summary>
public class InGameAudioHelper {
    /// <summary>
    /// Static helpers that play table sounds by clip name through the application's audio manager.
    /// </summary>
    static AudioManager audioManager
    {
        get { return GameApplication.AudioController; }
    }

    /// <summary>
    /// Play PokerKing's disptach card audio 
    /// </summary>
    public static void PlayDispatchCardAudio() {
        audioManager.PlayAudioEffect("Dispatch_Card");
    }

    /// <summary>
    /// Plays bet call audio 
    /// </summary>
    public static void PlayBetAudio() {
		audioManager.PlayAudioEffect("bet_jettons");
    }
	
	/// <summary>
	/// Plays female/male call audio
	/// </summary>
    public static void PlayCallAudio(bool isMale) {
		// Voiced action sounds play only when the language is not English.
		if (Localization.language != "English") {
			audioManager.PlayAudioEffect((isMale? "male": "female") + "_call");
		}
    }

	public static void PlayRaseCallAudio(bool isMale) {
		if (Localization.language != "English") {
			audioManager.PlayAudioEffect((isMale ? "male" : "female") + "_raise");
		}
	}

	/// <summary>
	/// Plays check audio
	/// </summary>
	public static void PlayCheckAudio(bool isMale) {
		if (Localization.language != "English") {
			audioManager.PlayAudioEffect((isMale ? "male" : "female") + "_check");
		}
	}

	/// <summary>
	/// Plays comp  audio
	/// </summary>
	public static void PlayCompAudio(bool isMale) {
		if (Localization.language != "English") {
			audioManager.PlayAudioEffect((isMale ? "male" : "female") + "_comp");
		}
	}

	/// <summary>
	/// Plays fold audio
	/// </summary>
	public static void PlayFoldAudio(bool isMale) {
		if (Localization.language != "English") {
			audioManager.PlayAudioEffect((isMale ? "male" : "female") + "_fold");
		}
	}

    /// <summary>
    /// Plays all in audio
    /// </summary>
    public static void PlayAllInAudio() {
		audioManager.PlayAudioEffect("All-In");
    }


	/// <summary>
	/// Plays my turn audio
	/// </summary>
	public static void PlayOnMyTurnAudio(){
		audioManager.PlayAudioEffect("My_Turn");
	}

    /// <summary>
	/// Plays get money audio
    /// </summary>
    public static void PlayGetMoneyAudio() {
        audioManager.PlayAudioEffect("Get_All_Money");
    }

    /// <summary>
    /// Plays win audio
    /// </summary>
    public static void PlayWinAudio(){
        audioManager.PlayAudioEffect("win_audio");
    }
    /// <summary>
    /// Plays compAudio
    /// </summary>
    public static void PlayCompAudio() {
        // This overload loads its clip from Resources each time it is called instead of going
        // through a clip name.
        AudioClip clip = Resources.Load("Audio/Comp_Bg") as AudioClip;
        audioManager.PlayAudioEffect(clip);
    }
    /// <summary>
    /// Plays comp audio effect
    /// </summary>
    public static void PlayCompEffectAudio() {
        audioManager.PlayAudioEffect("comp_effect_bg");
    }
}
