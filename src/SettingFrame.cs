/*
 * Settings panel: Init shows the player's id and name, loads the four gesture toggles and both
 * volume sliders from GameConfigs.GameSetting, and makes each toggle write its state back. The
 * slider callbacks store the new values. Logout closes the panel first, then leaves the current
 * game or, in the hall, logs out and resets the language to English.
 */
using UnityEngine;

public class SettingFrame : UIFrame
{
    public UILabel userId;
    public UILabel userName;
    public ToggleButton gestureCall;
    public ToggleButton gestureShow;
    public ToggleButton gestureFold;
    public ToggleButton gestureComp;

    public UISlider sliderVolumn;
    public UISlider sliderMusic;

    public override void Init(Transform parent)
    {
        base.Init(parent);

        userId.text = PlayerManager.PlayerInfo.Uid.ToString();
        userName.text = PlayerManager.PlayerInfo.nickname;

        SetToggle(gestureCall, GameConfigs.GameSetting.GestureCall);
        SetToggle(gestureShow, GameConfigs.GameSetting.GestureCheck);
        SetToggle(gestureFold, GameConfigs.GameSetting.GestureFold);
        SetToggle(gestureComp, GameConfigs.GameSetting.GestureComp);

        // The show toggle maps to GestureCheck; each handler stores true only when its toggle is
        // ON.
        gestureCall.onToggled = ()=>{GameConfigs.GameSetting.GestureCall = gestureCall.state == ToggleButton.State.ON;};
        gestureShow.onToggled = ()=>{GameConfigs.GameSetting.GestureCheck = gestureShow.state == ToggleButton.State.ON;};
        gestureFold.onToggled = ()=>{GameConfigs.GameSetting.GestureFold = gestureFold.state == ToggleButton.State.ON;};
        gestureComp.onToggled = ()=>{GameConfigs.GameSetting.GestureComp = gestureComp.state == ToggleButton.State.ON;};

        sliderVolumn.value = GameConfigs.GameSetting.AudioEffectVolumn;
        sliderMusic.value = GameConfigs.GameSetting.MusicVolumn;
    }

    public void Logout()
    {
        CloseImmediately();
        if (GameApplication.IsInGame)
        {
            GameApplication.sInGameScreen.LeaveGame();
        }
        else if (GameApplication.IsInHall)
        {
            GameApplication.LogOut();
            Localization.language = "English";
        }
    }

    void SetToggle(ToggleButton btn, bool toggled)
    {
        btn.state = toggled? ToggleButton.State.ON : ToggleButton.State.OFF;
    }

    /// <summary>
    /// Adds the observer to the clicks of the toggle's UIEventListener, which must already be
    /// attached.
    /// </summary>
    void BindToggle(ToggleButton toggler, UIEventListener.VoidDelegate observer)
    {
        toggler.GetComponent<UIEventListener>().onClick += observer;
    }

    /// <summary>
    /// UISlider values run from 0 to 1 and are stored as they are.
    /// </summary>
    public void OnAudioVolumnChanged(UISlider slider)
    {
        GameConfigs.GameSetting.AudioEffectVolumn = slider.value;
    }

    public void OnMusicVolumnChanged(UISlider slider)
    {
        GameConfigs.GameSetting.MusicVolumn = slider.value;
    }
}
