/*
 * Drives the visuals at the centre of the card table. It deals three cards to each player along
 * curved paths and marks the current turn with a timer. It also shows the table info, the ante
 * counter, the chat board, broadcasts and the all-in, compare and winner animations, plus call and
 * action hints. Most effects are frame callbacks passed to TweenFunc.Begin, mapping a 0–1 factor
 * to scale, position or alpha, and FrameDelayCall schedules the follow-up steps. Many methods take
 * a completion callback so callers can chain steps such as shuffle, deal and compare.
 */
using UnityEngine;

/// <summary>
/// Game table dealer. 
/// </summary>
public class Dealer : MonoBehaviour
{
	
	private const int BROADCAST_MSG_FONT_SIZE = 20;	//广播消息字体大小
	
	private InGameScreen _inGameScreen;
	private Transform _cachedTrans;
	
	//UI组件
	public UILabel broadcaster;					//系统消息广播
	public UILabel bAnteLabel;					//Min Bet label.
	public UILabel mAnteLabel;					//Max Bet label.
	public UILabel tableName;
	public TicketDigits anteCounter;
	/// <summary>
	/// Curve control points for dealt cards, indexed by the player's local seat from the in-game
	/// notifier; without a notifier no anchor is found and card positions are not updated.
	/// </summary>
	public Transform[] bezierAnchors;
	public Transform allinObj;					//all in 动画对象
	public Transform iconAll;
	public Transform iconIn;
	public UILabel boardContent;				//黑板：消息内容
	public UILabel msgPerson;					//黑板：聊天对象
	public ShuffleAnim shuffleAnim;
	public GameObject spot;
	
	//定时器
	public GameTicker ticker;
	//比牌动画
	public CompAnim compareAnim;
	//自动开始倒计时
	public GameStartCountDown gameCountDown;
	//赢家动画标志
	public Transform winAnim;
	//赢家类型标志
	public Transform winPokerType;
	//叫牌提示
	public CallHint callHint;
	//动作提示
	public ActionHint actionHint;
	//上轮输赢牌型
	public PokerRecorder pokerRecorder;
	
	/// <summary>
	/// Time budget for the three dealing rounds: each round's tween lasts at most a third of it,
	/// and less as the player count moves away from five.
	/// </summary>
	public float sendingTotleTime = 3.0f;
	/// <summary>
	/// DispatchCard turns this delay into a fraction of one round's tween duration.
	/// </summary>
	public float sendingInterval  = 0.15f;	//每张牌间隔时间
	
	private Vector3 orginPos_All  = new Vector3(-60F, 0F, 0F);
	private Vector3 orginPos_In   = new Vector3(100F, 0F, 0F);
	private Vector3 startScale    = new Vector3(0.3F, 1F, 1F);
	
	[System.Serializable]
	public class CallHint 
	{
		public GameObject gameObject;
		public UILabel callHint;
		public UILabel allinHint;
		[HideInInspector]
		public UITweener showTween;
	}
	
	[System.Serializable]
	public class ActionHint 
	{
		public GameObject gameObject;
		public UILabel   content;
		[HideInInspector]
		public UITweener showTween;
	}
	
	/// <summary>
	/// Assigned in Start, so it is null until this component's Start has run.
	/// </summary>
	public static Dealer intance = null;
	
	void Start()
	{	
		intance = this;
		
		_inGameScreen = GameApplication.sInGameScreen;
		_cachedTrans = this.transform;
		
		InitSysBoard();
	}
	
	private void InitSysBoard()
	{
		msgPerson.text = string.Empty;
		boardContent.text = string.Empty;
	} 
 
    /// <summary> 
    /// 更新公屏内容，支持系统(0)和玩家(1)消息 
    /// </summary> 
	public void UpdateBoard(int type, string msg, string fromUser)
	{
		// Cancelling first leaves only one pending restore, so each new message gets the full 20
		// seconds. A type other than 0 or 1 changes no text but still restarts the timer.
		CancelInvoke("RestoreBoardMsg");
		
		if (0 == type)
		{
			msgPerson.text  = string.Empty;
			boardContent.text = msg;
		}
		else if (1 == type)
		{
			msgPerson.text  = fromUser + ":";
			boardContent.text = msg;
		}
		
		Invoke("RestoreBoardMsg", 20);
	}
	
	public void RestoreBoardMsg()
	{
		CancelInvoke("RestoreBoardMsg");
		InitSysBoard();
	}
	
	public void DoShuffle (VoidDelegate onFinished = null)
	{
		shuffleAnim.StartShuffle(onFinished);
	}
	
	public void DispatchCard(InGamePlayerWidget[] players, VoidDelegate onFinished)
	{
		// Both null and empty arrays only log; onFinished is not called in that case.
		if(players == null || players.Length <= 0) 
		{
			Log.Error("No Player to Dispatch Card.");
			return;
		}
		
		Log.RichDebug("DispatchCard:" + players.Length);
		
		// Starts at round 0; the recursive overload runs rounds 0, 1 and 2 and calls this lambda
		// once, after the third round, which collapses the pile before the caller's callback.
		DispatchCard(0, players, ()=> 
		{
			// 最后一张发完以后收扑克
			shuffleAnim.Collapsing();
			
			if(onFinished != null) onFinished();
		});
	}
	
	/// <summary>
	/// Deals card number index to every player in one tween, then recurses from the tween's finish
	/// frame, so rounds never overlap; any index outside 0–2 ends the chain by calling onFinished.
	/// </summary>
	private void DispatchCard(int index, InGamePlayerWidget[] players, VoidDelegate onFinished)
	{
		if(index<0 || index>2)
		{
			if(onFinished != null) onFinished();
			return;
		}
		
		int count = players.Length;
		
		float oneThird = sendingTotleTime / 3;
		// Parabola peaking at oneThird for five players: with the default 3.0 total, 5 players
		// give 1.0 and 2 players give 1 - 9/25 = 0.64.
		float duration = -1.0f * (oneThird / (25.0f)) * (count - 5) * (count - 5) + oneThird;
		
		// Stagger between players as tween progress. For 5 players and duration 1.0: intervalPer =
		// 0.15 and percent = 1 - 4*0.15 = 0.4, so each card flies for 40% of the tween and the
		// last starts at 60%, landing exactly at factor 1.
		float intervalPer    = sendingInterval / duration;	
		float percent        = 1.0f - ((count - 1)* intervalPer);
		
		// A string of count zeros parses to 0. Bits 0–15 mark cards that have landed and bits from
		// 16 up mark cards whose sound has played.
		int finishFlag       = int.Parse(string.Empty.PadLeft(count, '0'));
		float delta = 0.0f;
		
		// Cache players start card dispatch position.
		Transform[] cachedCards = new Transform[count];
		Vector3[] startPos      = new Vector3[count];
		// Pops one card per player from the shuffle pile up front and records each start point, so
		// every round takes count cards from the pile.
		for(int i=0; i<count; i++) {
			cachedCards[i] = shuffleAnim.PopCards().transform;
			startPos[i]    = cachedCards[i].position;
		}
			
		// Dispatch card.
		TweenFunc.Begin(this.gameObject, duration, (float factor, bool isFinished)=> {
			delta += RealTime.deltaTime;
			
			for(int i=0; i<count; i++) {
				// Player i starts i*intervalPer later and is stretched by percent; only the lower
				// end is clamped, so landing is detected at 1 or above.
				float realFactor = Mathf.Max(factor-(i*intervalPer), 0.0f) / percent;
				
				int     flag = 1 << i;
				int sendFlag = 1 << 16 << i;
				// Plays the deal sound once per card, on the first frame of its flight, delayed
				// 0.03 s per player index.
				if(realFactor>0.0f && (finishFlag & sendFlag)<=0) {
					FrameDelayCall.AddTime(() => {
						InGameAudioHelper.PlayDispatchCardAudio();
					}, 0.03f * i);
					finishFlag |= sendFlag;	//Finish send flag.
				}

				
				if((finishFlag & flag)>0) continue;	//Skip when player is finish.

				InGamePlayerWidget pWidget  = players[i];
				Vector3 endPos = pWidget.cardsSet.normalCards.cardsArray[index].transform.position;
				// The local user's first card flies to the player widget itself instead of card
				// slot 0.
				if(pWidget.IsLocalUser && index == 0)
					endPos = pWidget.transform.position;
				
				// 发牌动画
				Transform card = cachedCards[i];
				card.gameObject.SetActive(true);
				
				Transform anchor = null;
				if (GameApplication.sInGameNotifier != null)	
				{
					anchor = bezierAnchors[GameApplication.sInGameNotifier.GetPlayerLocalSeat(pWidget.Player.seat)];
				}
				
				if (anchor != null)
				{
					// Quadratic Bezier from the start through the seat anchor to the slot; at
					// realFactor 0.5 the point is 0.25*start + 0.5*anchor + 0.25*end.
					card.position = (1-realFactor)*(1-realFactor)*startPos[i] + 2*realFactor*(1-realFactor)*anchor.position + realFactor*realFactor*endPos;
				}
					
				card.localRotation = Quaternion.Lerp (card.localRotation, Quaternion.Euler (0f, 0f, 0f), realFactor);
					
				// On landing the widget is told which card index arrived and the flying card is
				// destroyed; the landed bit keeps later frames from touching it.
				if(realFactor >= 1.0f) {
					pWidget.OnAcceptCard(index);
					card.gameObject.SetActive(false);
					Object.DestroyImmediate(card.gameObject);
						
					finishFlag |= flag;	//Finish card dispatch
				}
			}
			
			if(isFinished) 
				DispatchCard(index + 1, players, onFinished);
		});
	}
	
	/// <summary>
	/// Parents the ticker to the current player and grows the spot; when the ticker times out it
	/// clears the highlight before calling onTimeOut.
	/// </summary>
	public void HighLightAndWaitCurTurn(Transform curPlayer, float waitTime, VoidDelegate onTimeOut)
	{
		ticker.transform.parent = curPlayer;
		ticker.transform.localPosition = Vector3.zero;
		waitTime = waitTime * GameApplication.GetServerTimeScale(waitTime); //需要根据服务器时间进行时间修正
		
		if (ticker != null) {
			ticker.StartTicker(waitTime, ()=> {
				ClearHighlight();
				
				if(onTimeOut != null) onTimeOut();
			});
		}
		
		TweenScale.Begin (spot, 0.5f, Vector3.one);
		ticker.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Undoes HighLightAndWaitCurTurn: shrinks the spot to 0.1 and puts the ticker back under the
	/// dealer, hidden and reset.
	/// </summary>
	public void ClearHighlight()
	{
		TweenScale.Begin (spot, 0.5f, new Vector3(0.1f, 0.1f, 0.1f));
		ticker.transform.parent = this.transform;
		ticker.transform.localPosition = Vector3.zero;
		ticker.gameObject.SetActive (false);
		if (ticker != null) {
			ticker.Reset ();
		}
	}
	
	public void SetupTableInfo(int roomid, long baseAnte, long maxAnte)
	{
		Debug.Log("roomid==>"+roomid+"/"+baseAnte+"/"+maxAnte);
		// The localization key is "room" followed by the id, e.g. room 3 reads key room3.
		tableName.text = Localization.Get("room" + roomid);
		bAnteLabel.text = baseAnte.ToString();
		mAnteLabel.text = maxAnte.ToString();
	}
	
	public void StartGameCountDown(int leftTime)
	{
		gameCountDown.StartCountDown(leftTime);
	}
	
	public void BroadcastGameMessage(string msg)
	{
		// The label's own tweener is disabled so the message shows as set; it hides after a fixed
		// 1 second.
		broadcaster.gameObject.SetActive(true);
		broadcaster.fontSize = BROADCAST_MSG_FONT_SIZE;
		broadcaster.text = msg;
		
		UITweener tweener = broadcaster.GetComponent<UITweener> ();
		if (tweener != null) {
			tweener.enabled = false;
		}
		
		// 广播消息停留1秒
		FrameDelayCall.AddTime(()=> {
			broadcaster.gameObject.SetActive(false);
		}, 1.0f);
	}
	
	/// <summary>
	/// Shows or hides the parent of anteCounter with a 0.5 s horizontal scale between 0.1 and 1.
	/// After showing, it waits 0.2 s and calls UpdateTableAntes, which then finds the counter open
	/// and writes the value.
	/// </summary>
	public void ActiveTableAnteCounter(bool active, long ante = 0)
	{
		float srcAlpha     = active ? 0.0f : 1.0f;
		float destAlpha    = active ? 1.0f : 0.0f;
		Vector3 activeScale   = Vector3.one;
		Vector3 inactiveScale = new Vector3(0.1f, 1.0f, 1.0f);
		
		Transform counter = anteCounter.transform.parent;
		counter.localScale = active ?  inactiveScale : activeScale;
		counter.gameObject.SetActive(active);
		
		TweenFunc.Begin(counter.gameObject, 0.5f, (float factor, bool isFinished)=> {
			if(active) {
				// Scale
				counter.localScale = Vector3.Lerp(inactiveScale, activeScale, factor);
			} else {
				counter.localScale = Vector3.Lerp(activeScale, inactiveScale, factor);
			}

			if(isFinished && active) {
				FrameDelayCall.AddTime(()=> {
					UpdateTableAntes(ante);
				}, 0.2f);
			}
		});
	}
	
	/// <summary>
	/// Writes into an open counter, or opens it first; opening calls back here with the same ante
	/// once its animation and delay are over.
	/// </summary>
	public void UpdateTableAntes(long ante)
	{
		if(anteCounter == null) return;
		
		if(anteCounter.transform.parent.gameObject.active) 
		{
			//此时公共底注显示已经打开。
			anteCounter.value = ante;				
		}
		else
		{
			//此时公共底注显示还没打开。
			ActiveTableAnteCounter(true, ante);
		}
	}
	
	/// <summary>
	/// Flies the two icons in from 2000 units to either side while the object grows from startScale
	/// and fades in over 0.5 s. It then waits 0.5 s and plays the same tween backwards. Only the
	/// end of the reverse pass hides the object and calls onFinish.
	/// </summary>
	public void ShowAllinNotifier(VoidDelegate onFinish)
	{
		allinObj.gameObject.SetActive(true);
		
		// 渐变
		UIRect rect      = allinObj.GetComponent<UIRect>();
		bool canAlphaAnim = rect != null;
		float startAlpha   = 0.0f;
		
		// 对象运动
		Vector3 startPos_All = GameUtils.MoveBy(iconAll.localPosition, Vector3.left, 2000);
		Vector3 startPos_In  = GameUtils.MoveBy(iconIn.localPosition,  Vector3.right, 2000);
		
		// 起始状态
		allinObj.localScale = startScale;
		if(canAlphaAnim) rect.alpha = startAlpha;
		
		// Tells the two finish frames apart: true at the end of the forward pass, false at the end
		// of the reverse pass.
		bool show = true;	// Flag of show or hide.
		UITweener tweener = null;
		tweener = TweenFunc.Begin(allinObj.gameObject, 0.5f, (float factor, bool isFinished)=> {
			allinObj.localScale = Vector3.Lerp(startScale, Vector3.one, factor);
			
			if(canAlphaAnim) rect.alpha = Mathf.Lerp(startAlpha, 1.0f, factor);
			
			// 对象运动
			iconAll.localPosition = Vector3.Lerp(startPos_All, orginPos_All, factor);
			iconIn.localPosition  = Vector3.Lerp(startPos_In,  orginPos_In,  factor);
			
			if(isFinished) {
				// Show finished.
				if(show) {
					show = false;
					
					// 复原状态
					iconAll.localPosition = orginPos_All;
					iconIn.localPosition  = orginPos_In;
					
					if(canAlphaAnim) rect.alpha = 1.0f;
					FrameDelayCall.AddTime(()=>{
						// tweener is assigned by the time this delayed call runs, since
						// TweenFunc.Begin has returned; Toggle reverses the direction so the icons
						// fly back out.
						tweener.Toggle();
					}, 0.5f);
				} else {
					iconAll.localPosition = orginPos_All;
					iconIn.localPosition  = orginPos_In;
					
					if(canAlphaAnim) rect.alpha = 1.0f;
					allinObj.localScale = Vector3.one;
					allinObj.gameObject.SetActive(false);
					
					if (onFinish != null) 
						onFinish();
				}
			}
		});
		
		InGameAudioHelper.PlayAllInAudio();
	}
	
	public void ShowCompAnim(InGamePlayerWidget fromPlayer, InGamePlayerWidget toPlayer, bool result, VoidDelegate onFinished)
	{
		compareAnim.StartCompAnim(fromPlayer, toPlayer, result, onFinished);
	}
	
	public void ShowCompAnim(InGamePlayerWidget fromPlayer, InGamePlayerWidget[] toPlayers, bool result, VoidDelegate onFinished)
	{
		compareAnim.StartCompAnim(fromPlayer, toPlayers, result, onFinished);
	}
	
	/// <summary>
	/// Places the effect at the winner and, when the hand has a type, fades in its picture. A 2.5 s
	/// tween pulses and turns the lights and floats the amount upward; its finish resets the
	/// number, shrinks the type picture and calls onFinished.
	/// </summary>
	public void ShowWinner(InGamePlayerWidget winner, long num, VoidDelegate onFinished = null)
	{
		Assertor.Assert(winAnim != null);
		
		winAnim.position = winner.transform.position;
		winAnim.gameObject.SetActive(true);
		
		// 赢家类型
		CardsWidget.PokerTypes pokerType = winner.cardsSet.PokerType;
		if(CardsWidget.PokerTypes.None != pokerType) {
			
			UITexture texture = winPokerType.GetComponent<UITexture>();
			// 设置图片，设置图片以及中英文。
			Vector3 srcScale = new Vector3(0.2f, 0.2f, 0.2f);
			string textureName = string.Empty;
			if(Localization.language == "English") {
				textureName ="win_poker_type_EN_";
			} else {
				textureName = "win_poker_type_";
			}
			// The prefix plus the type number padded to two digits: type 3 gives win_poker_type_03
			// or win_poker_type_EN_03, and zh_CN adds _simple.
			string typeName = textureName + ((int)pokerType).ToString().PadLeft(2, '0');
						
			if(Localization.language == "zh_CN") {
				typeName += "_simple";
			}
						
			texture.mainTexture = Resources.Load("Texture/win_pokers/" + typeName) as Texture;
						
			// The picture's placed position is kept as the target so it can fly there from the
			// winner.
			Vector3 destPos      = winPokerType.position;
			texture.alpha        = 0.0f;
			winPokerType.gameObject.SetActive(true);
						
			
			TweenFunc.Begin(winPokerType.gameObject, 0.5f, (float factor, bool isFinished)=> {
				texture.alpha             = Mathf.Lerp(0.0f, 1.0f, factor);
				winPokerType.localScale = Vector3.Lerp(srcScale, Vector3.one, factor);
				winPokerType.position   = Vector3.Lerp(winner.transform.position, destPos, factor);
				
			});
		}
		
		Transform innerLight = winAnim.FindChild("Inner_light");
		Transform outerLight = winAnim.FindChild("Outer_light");
		Transform winNum     = winAnim.FindChild("Win_Num");
		UILabel numLabel = winNum.GetComponent<UILabel>();
		
		numLabel.text = "+" + num;
		Vector3 originPos = winNum.localPosition;
		Vector3 targetPos = GameUtils.MoveBy(originPos, Vector3.up, 200);
		
		TweenFunc.Begin(innerLight.gameObject, 2.5f, (float factor, bool isFinished)=> {
			if(isFinished) {
				winAnim.gameObject.SetActive(false);
				winNum.localPosition = originPos;
				numLabel.alpha = 1.0f;	//Cause of tween function
				
				// 牌型放大过程
				TweenFunc.Begin(winPokerType.gameObject, 0.3f, (float f, bool finished)=> {
					if(finished) {
						winPokerType.gameObject.SetActive(false);
					} else {
						winPokerType.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.1f, 0.1f, 1.0f), f);
					}
				});
				
				if(onFinished != null) onFinished();
				
				return;
			}
			
			//赢家特效:0.25，r=0.25
			float r = 0.25f;
			// Cosine starting at its low point: scale is 0.5 at factor 0, 1.0 at 0.5 and 0.5 again
			// at 1; the outer ring maps this to 1.0–1.1.
			float scale    = Mathf.Cos(factor * 1f * 2 * Mathf.PI + Mathf.PI) * r + (0.5f - (-1*r));
			innerLight.localScale = new Vector3(scale, scale, 1);
			
			float outerScale = scale / 5 + 0.9f;
			outerLight.localScale = new Vector3(outerScale, outerScale, 1);
			
			float rotaDegree = 180 * factor;
			innerLight.localRotation = Quaternion.Euler(0f, 0f, rotaDegree);
			outerLight.localRotation = Quaternion.Euler(0f, 0f, rotaDegree);
			
			winNum.localPosition = Vector3.Lerp(originPos, targetPos, factor);
			numLabel.alpha     = Mathf.Lerp(1.0f, 0.0f, factor);
		});
		
		InGameAudioHelper.PlayWinAudio();
	}
	
	// Set call hint enable.
	public void SetCallHintActive(bool active)
	{		
		// Showing pops the hint in with scale 0.2*(-12f² + 17f): 0 at f=0, peaking near 1.2 at
		// f≈0.71 and ending at exactly 1.0. Hiding plays the stored show tween backwards and
		// deactivates at its end; with no stored tween it hides at once.
		if(active) {
			Vector3 startScale = new Vector3(0.2f, 0.2f, 0.2f);
			callHint.gameObject.SetActive(true);
			
			callHint.showTween = TweenFunc.Begin(callHint.gameObject, 0.5f, (float factor, bool isFinished)=> {
				float delta = -12 * factor * factor + 17 * factor;
				
				callHint.gameObject.transform.localScale = delta * startScale;
			});
			
			callHint.showTween.SetOnFinished(new EventDelegate.Callback(()=> {
				callHint.gameObject.SetActive(active);
				callHint.gameObject.transform.localScale = Vector3.one;
			}));
		} else if (callHint.showTween != null) {
			callHint.showTween.Toggle();
			callHint.showTween.SetOnFinished(new EventDelegate.Callback(()=> {
				callHint.gameObject.SetActive(active);
			}));
		} else {
			callHint.gameObject.SetActive(false);
		}
	}
	
	public void UpdateCallHint(long callAnte, long allInAnte)
	{
		// Opens the hint first if it is hidden, then fills both lines from localized format
		// strings.
		if(! callHint.gameObject.active) SetCallHintActive(true);
		
		callHint.callHint.text  = string.Format(Localization.Get("call_amount_hint"), callAnte);
		callHint.allinHint.text = string.Format(Localization.Get("all_in_amount_hint"), allInAnte);
	}
	
	/// <summary>
	/// Sets the text and pops the hint in like the call hint; after it lands it waits 1 s, then
	/// plays the same tween backwards and hides at the end. Each call stores a new tween in
	/// showTween.
	/// </summary>
	public void ShowActionHint(string hint)
	{
		actionHint.content.text = hint;
		
		Vector3 startScale = new Vector3(0.2f, 0.2f, 0.2f);
		actionHint.gameObject.SetActive(true);
		
		actionHint.showTween = TweenFunc.Begin(actionHint.gameObject, 0.5f, (float factor, bool isFinished)=> {
			float delta = -12 * factor * factor + 17 * factor;
			
			actionHint.gameObject.transform.localScale = delta * startScale;
		});
		
		actionHint.showTween.SetOnFinished(new EventDelegate.Callback(()=> {
			actionHint.gameObject.SetActive(this.active);
			actionHint.gameObject.transform.localScale = Vector3.one;
			
			FrameDelayCall.AddTime(()=> {
				actionHint.showTween.Toggle();
				actionHint.showTween.SetOnFinished(new EventDelegate.Callback(()=> {
					actionHint.gameObject.SetActive(false);
				}));
			}, 1.0f);
		}));
	}
	
	//Record curent round game datas.
	public void RecordLastRoundPokers(Player winner)
	{
		// Needs GameApplication.sInGameNotifier to be set, as its poker cache is read directly.
		pokerRecorder.RecordPokerData(GameApplication.sInGameNotifier.PokerCache, winner);
	}
}
