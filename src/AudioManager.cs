using UnityEngine;

/// <summary>
/// Plays the background music and the sound effects by clip name (Resources "Audio/<name>"), at
/// the volumes in GameConfigs.GameSetting.
/// </summary>
public class AudioManager : MonoBehaviour {
	private AudioSource _music;
	private AudioSource _effect;

	void Awake() {
		_music = gameObject.AddComponent<AudioSource>();
		_music.loop = true;
		_effect = gameObject.AddComponent<AudioSource>();
	}

	void Update() {
		// Follows the settings frame's sliders while the music plays.
		_music.volume = GameConfigs.GameSetting.MusicVolumn;
	}

	public void PlayerMainBgAudio() {
		PlayBgAudio("Audio/main_bg");
	}

	public void PlayInGameBgAudio() {
		PlayBgAudio("Audio/game_bg");
	}

	private void PlayBgAudio(string path) {
		AudioClip clip = Resources.Load(path) as AudioClip;
		if (_music.clip == clip && _music.isPlaying) {
			return;
		}
		_music.clip = clip;
		_music.Play();
	}

	public void PlayAudioEffect(string clipName, float volume = 1f) {
		PlayAudioEffect(Resources.Load("Audio/" + clipName) as AudioClip, volume);
	}

	public void PlayAudioEffect(AudioClip clip, float volume = 1f) {
		if (clip != null) {
			_effect.PlayOneShot(clip, volume * GameConfigs.GameSetting.AudioEffectVolumn);
		}
	}
}
