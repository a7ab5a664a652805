/*
 * Drives a radial timer sprite that empties from full over a set duration, turning yellow and then
 * red, and calls a timeout delegate when it runs out.
 */
using UnityEngine;

public class GameTicker : MonoBehaviour {

	public UISprite ticketSprite;

	public float LeftTime {
		get {
			// Remaining seconds from progress; a duration of 10 and a factor of 0.25 give 7.5.
			return (1 - Mathf.Clamp01(_factor)) * _duration;
		}
	}
	private float _duration;

	private bool _startTicking = false;
	private float _factor = 0;

	private VoidDelegate timeOutDelegate;

	private const string TICKET_SPRITE_NORMAL = "bg_ticket_green";
	private const string TICKET_SPRITE_YELLOW = "bg_ticket_yellow";
	private const string TICKET_SPRITE_RED = "bg_ticket_red";
	
	public void StartTicker(float duration, VoidDelegate onTimeOut){
		if (ticketSprite.type != UIBasicSprite.Type.Filled) {
			ticketSprite.type = UIBasicSprite.Type.Filled;
			ticketSprite.fillDirection = UIBasicSprite.FillDirection.Radial360;
		}
		ticketSprite.spriteName = TICKET_SPRITE_NORMAL;
		_duration = duration;
		_factor = 0;
		timeOutDelegate = onTimeOut;
		_startTicking = true;
	}
	// Update is called once per frame
	void Update () {
		if(_startTicking){
			_factor += Mathf.Clamp01(RealTime.deltaTime/_duration);
			ticketSprite.fillAmount = Mathf.Lerp(1.0f, 0.0f, _factor);
			// The colour steps up at 40% and 70% elapsed; only StartTicker sets it back to green.
			if(_factor >= 0.7f){
				ticketSprite.spriteName = TICKET_SPRITE_RED;
			}else if(_factor >= 0.4f){
				ticketSprite.spriteName = TICKET_SPRITE_YELLOW;
			}
			if(_factor >= 1){
				if(timeOutDelegate != null){
					timeOutDelegate();
				}
				Reset();
			}
		}
	}

	public void RefreshTime(float leftTime){
		// Turns a remaining time into progress: a duration of 10 and a leftTime of 4 give 0.6, and
		// a leftTime above the duration gives 0.
		_factor = Mathf.Max (_duration - leftTime, 0) / _duration;
	}

	public void Reset(){
		_startTicking = false;
		_factor = 0;
		ticketSprite.fillAmount = 1f;
	}
}
