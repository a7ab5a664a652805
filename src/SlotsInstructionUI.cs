/*
 * Shows the slot rules with the current per-spin cost, and on click slides itself to (150, 768)
 * over 0.3 seconds and destroys itself after 0.4 seconds.
 */
using UnityEngine;

public class SlotsInstructionUI : UIFrame
{
    public UILabel TipsLabel;
    void Start()
    {
        if (TipsLabel != null)
        {
            TipsLabel.text = Localization.Get("slots_tips1") + PlayerManager.PlayerInfo.OnceSloteGolds + Localization.Get("store_tab_jetton") + Localization.Get("slots_tips2");
        }
    }

    void OnClick()
    {
        TweenPosition.Begin(gameObject, 0.3f, new Vector3(150, 768, 0f));
        Destroy(gameObject, 0.4f);
    }
}
