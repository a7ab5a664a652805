/*
 * Runs a pre-game countdown on screen. StartCountDown seeds the total and remaining seconds, and
 * Update drains the remainder each frame, redrawing the digit and two tinted progress sprites. At
 * zero, OnCountEnd fades the digit and swaps the background for a start hint that pops in and out.
 * Reset then hides everything. Reset also deactivates the object, so StartCountDown calls it
 * before reactivating.
 */
using UnityEngine;

public class GameStartCountDown : MonoBehaviour {
	public UILabel countNum;
	public UISprite countProgress;
	public UISprite countProgress2;
	public UISprite startHint;
	public UISprite background;


	bool mStartCountDown = false;
	int mTotalTime;
	float mLeftTime;

	public void StartCountDown (int leftTime){
		// A zero or negative start means no countdown: the object is hidden and no state changes.
		if (leftTime <= 0) {
			gameObject.SetActive(false);
			return;
		}
		Reset ();
		gameObject.SetActive(true);
		mStartCountDown = true;
		mTotalTime = leftTime;
		mLeftTime = leftTime;
		ShowCountDownTime (mTotalTime);
		ShowCountProgress(mTotalTime);
	}

	void Start(){
		if (startHint != null) {
			string language = "EN";
			if(Localization.language == "English"){
				language = "EN";
			}else{
				language = "CN";
			}
			startHint.spriteName = "img_game_start_" + language;
		}
	}

	// Update is called once per frame
	void Update () {
		if (mStartCountDown && mTotalTime > 0) {
			// Elapsed real time is divided by the scale GameApplication returns for this total
			// before it is subtracted.
			mLeftTime -= RealTime.deltaTime / GameApplication.GetServerTimeScale(mTotalTime);
			if (mLeftTime > 0) {
				ShowCountDownTime (Mathf.CeilToInt (mLeftTime));
				ShowCountProgress (mLeftTime);
			} else {
				ShowCountDownTime (0);
				ShowCountProgress (0);
				mStartCountDown = false;
				OnCountEnd ();
			}
		}
	}

	void OnCountEnd(){

		TweenFunc.Begin(gameObject, 0.3f, delegate(float factor, bool isFinished) {
			float alpha = Mathf.Lerp(1, 0, factor);
			countNum.alpha = alpha;
			if (isFinished){
				background.gameObject.SetActive(false);
				startHint.gameObject.SetActive(true);
				TweenFunc.Begin(startHint.gameObject, 1, delegate(float f, bool finished) {
					float delta = 0;
					// Scale eases up over the first quarter, holds full size until 0.75, then
					// eases down; f = 0.125 gives delta 0.5 and a scale of sin(π/4) ≈ 0.71.
					if (f <= 0.25f){
						delta = f / 0.25f;
					} else if (f <= 0.75f){
						delta = 1;
					} else {
						delta = (1 - f) / 0.25f;
					}
					float finalScale = Mathf.Sin(delta * Mathf.PI / 2);
					startHint.transform.localScale = finalScale * Vector3.one;
					if(finished){
						Reset ();
					}
				});
			}
		});
	}

	void ShowCountDownTime (int leftTime){
		countNum.text = leftTime.ToString ();
	}

	void ShowCountProgress (float leftTime){
		// Fill is the fraction left in the current second, and the second sprite takes the next
		// lower second's tint: with 3.4 left, fill is 0.4, countProgress is green (4) and
		// countProgress2 is yellow (3).
		countProgress.fillAmount = leftTime - Mathf.FloorToInt(leftTime);
		
		countProgress.color = GetColorByTime (Mathf.CeilToInt (mLeftTime) % 6);
		countProgress2.color = GetColorByTime((Mathf.CeilToInt (mLeftTime) - 1) % 6);
	}

	/// <summary>
	/// Restores the pre-start look: background on, digit opaque, and the hint hidden at zero scale
	/// so its next pop grows from nothing.
	/// </summary>
	void Reset(){
		mTotalTime = 0;
		mLeftTime = 0;
		gameObject.SetActive(false);
		countNum.text = "0";
		countProgress.fillAmount = 1f;
		startHint.gameObject.SetActive(false);
		startHint.transform.localScale = Vector3.zero;
		countNum.alpha = 1;
		background.gameObject.SetActive (true);
	}

	Color GetColorByTime(int leftTime){
		Color colorCache = Color.white;
		switch (leftTime) {
		case 5:
			colorCache = Color.white;
			break;
		case 4:
			colorCache = Color.green;
			break;
		case 3:
			colorCache = Color.yellow;
			break;
		case 2:
			colorCache = new Color(255f/255, 100f/255, 0f);
			break;
		case 1:
			colorCache = Color.red;
			break;
		default:
			break;
		}
		return colorCache;
	}
}
