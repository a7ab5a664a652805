/*
 * Shows a reward popup: an obtain call writes the gold or star amount into the label, and
 * StartAnim grows and fades the popup in over half a second, plays a sound and hides it one second
 * after the tween ends. Start picks the English or default logo sprite.
 */
using UnityEngine;

public class ObtainBonusAnim : MonoBehaviour {

    public UILabel goldDesc;
    public UIPanel panel;

    public UISprite logo;

    // Use this for initialization
	void Start () {
        if (logo != null)
        {
            if (Localization.language == "English")
            {
                logo.spriteName = "logo1_en";
            }
            else
            {
                logo.spriteName = "logo1";
            }
           
        }
	}
	
	public void ObtainJettons(long golds) {
		goldDesc.text = string.Format(Localization.Get ("obtain_golds"), golds);
		
		StartAnim();
	}

    public void ObtainStars(int stars)
    {
        goldDesc.text = string.Format(Localization.Get("obtain_star"), stars);

        StartAnim();
    }  

    private void StartAnim()
    {
        // The popup starts at zero width and fully transparent before it is activated, so it does
        // not appear at full size for a frame.
        transform.localScale = new Vector3(0, 1, 1);
        panel.alpha = 0.0f;

        gameObject.SetActive(true);

        TweenFunc.Begin(gameObject, 0.5f, delegate(float factor, bool isFinished)
        {
            // Each step lerps from the current scale rather than from zero, so the width closes in
            // on 1 faster than the factor alone.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, factor);
            panel.alpha = Mathf.Lerp(0f, 1.0f, factor);

            if (isFinished)
            {
                FrameDelayCall.AddTime(() =>
                {
                    gameObject.SetActive(false);
                }, 1.0f);
            }
        });

        GameApplication.AudioController.PlayAudioEffect("Obtain", 1);
    }
  
}
