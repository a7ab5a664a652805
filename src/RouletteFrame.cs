/*
 * Runs a 16-slot prize wheel that is either free once a day or paid with stars. Init reads the
 * daily bonus config to choose the mode, and OnClickStart checks the star balance and calls
 * StartRoulette, which spins the table in a decelerating tween while QueryForRouletteResult
 * fetches the prize. The reply sets bonusGolds, mEndAngle and hasQueryEnd; the spin watches
 * hasQueryEnd to hand over to a shorter tween that stops on the prize slot, credits the gold and,
 * after a free spin, switches to paid mode. Angles are radians, and the final angle becomes the
 * next spin's start.
 */
using UnityEngine;
using System;
using System.Collections;

public class RouletteFrame : UIFrame {
    const int MIN_STARS_FOR_PLAYING = 3;

    public Transform starList;
    public Transform roulette;
    public Transform rouletteTable;
    public UILabel myStars;

    public Transform chooseMask;
    public BoxCollider startBtn;
    public ParticleSystem popStars;
    public UISprite start;

    float mStartAngle;     // 开始时刻桌面旋转的角度
    float mEndAngle;       // 结束时刻桌面的转角

    /// <summary>
    /// Radians added per tween callback at the start; the spin slows linearly to 0 over
    /// mRotationTime seconds.
    /// </summary>
    float mStartSpeed = 0.2f;
    float mRotationTime = 10;
    float mDelta;

    bool hasQueryEnd = false;
    bool isFreeRouttle;
    long bonusGolds;

    // 幸运转盘数字（id），以及对应的转盘位置
    public UISprite[] TitlePic;
                                          //0号  这儿相当于占1位不用               
    int[,] bonusMap = new int[,] { { 0,0 },{ 1, 14 }, { 2, 6 },  //【xx,xx】位置，指向
                                          { 3, 10 }, { 4, 7 }, { 5, 5 },
                                          { 6, 15 }, { 7, 2 }, { 8, 13 },
                                          { 9,  4 }, { 10, 8 } , { 11, 11 },
                                          { 12, 9 }, { 13, 3 }, { 14, 12 },
                                          { 15, 1 }
    };

    // 扣除的Star数量
    int mPayStar = MIN_STARS_FOR_PLAYING;

	// Use this for initialization
	void Start () {
        mStartAngle = UnityEngine.Random.Range(0, Mathf.PI * 2);
        rouletteTable.localRotation = GameUtils.QuatFromAngleAxis(mStartAngle, Vector3.forward);

        myStars.text = PlayerManager.PlayerInfo.Stars.ToString();

        if (start != null)
        {
            if (Localization.language == "English")
            {
                start.spriteName = "zhuanpan_kaishi_03";
                // Title sprites are named by position from 1, so TitlePic[0] gets US_1 or CN_1.
                for (int i = 0; i < TitlePic.Length; i++)
                {
                    TitlePic[i].spriteName = "US_" + (i + 1);
                }
            }
            else
            {
                start.spriteName = "zhuanpan_kaishi_02";
                for (int i = 0; i < TitlePic.Length; i++)
                {
                    TitlePic[i].spriteName = "CN_" + (i + 1);
                }
            }
        }
	}

    public override void Init(Transform parent) {
        base.Init(parent);

        // 查询是否是免费转盘
        if (PlayerManager.sDailyBonusConfig == null) {
            PlayerManager.LoadDailyBonusConfig(AnalysisConfig);
        } else {
            AnalysisConfig();
        }
    }

    private void AnalysisConfig() {
        if (PlayerManager.sDailyBonusConfig == null) {
            return;
        }

        int turnPlate = GameUtils.GetJsonIntSafely(
                PlayerManager.sDailyBonusConfig, "turn_plate", 0);
        // A turn_plate of 0, also the result when the key is missing, selects the free wheel; any
        // other value keeps the paid one.
        if (turnPlate == 0) {
            // 每日一次免费转盘
            ShowFreeRoulette();
        }
    }

    // 免费转盘，隐藏Star列表
    private void ShowFreeRoulette() {
        isFreeRouttle = true;
        starList.gameObject.SetActive(false);
        roulette.localPosition = Vector3.zero;
    }

    // 转盘左移，并显示Star列表
    private void ShowPayRoulette() {
        // Slides the wheel 110 units left over half a second and grows the star list from zero
        // height to full size.
        TweenPosition.Begin(roulette.gameObject, .5f, GameUtils.MoveBy(roulette.localPosition, Vector3.left, 110));
        
        starList.localScale = new Vector3 (1, 0, 1);
        starList.gameObject.SetActive (true);
        TweenScale.Begin (starList.gameObject, .5f, Vector3.one);
    }
	
    public void OnClickStart () {
        // 转盘转动的时候不让点击
        startBtn.enabled = false;

        if (!isFreeRouttle) {
            if (PlayerManager.PlayerInfo.Stars < mPayStar) {
                // 星数量不够
                AlertDialogBuilder.Builde(transform)
                    .SetNegativeButton(false, null)
                    .SetPositiveButton(true, delegate(GameObject go) {
                            CloseImmediately();
                            // 跳转到购买星星界面
                            StoreFrame.ShowFrame(GameUtils.GetRootPanel().transform);
                        })
                    .SetContent(Localization.Get("lack_for_star"))
                    .Show();

                return;
            }

            popStars.Play(true);		// 播放散落星星的效果
            StartRoulette();
        } else {
            // 独立于非免费转盘，直接启动转盘
            StartRoulette();
        }
	}

    // 转动转盘
    public void StartRoulette() {
        Vector3 axis = new Vector3(0, 0, 1);
        float angle = mStartAngle;
        float speed = mStartSpeed;
        // Cleared before the query is sent, so a reply for this spin cannot be wiped out
        // afterwards.
        hasQueryEnd = false;

        UITweener tween = null;      // 动画
        tween = TweenFunc.Begin(rouletteTable.gameObject, mRotationTime, delegate(float factor, bool isFinished) {
            
            speed = Mathf.Lerp(mStartSpeed, 0f, factor);		
            rouletteTable.localRotation = GameUtils.QuatFromAngleAxis(angle, axis);

            // 查询到结果，减速过程中改变方向
            if (hasQueryEnd) {
                // 剩余时间
                float framerate = MonoApplication.currFrameRate;
                // Estimates the angle still to turn if speed falls linearly to 0 over the
                // remaining frames, speed × frames / 2; at 60 frames per second this drops below
                // one turn once factor passes about 0.68.
                float totalTurnn = speed * ((0 - 0) + (1 - factor) * mRotationTime * framerate) / 2;

                if (totalTurnn < Mathf.PI * 2) {
                    // Adding a turn keeps the target ahead of the current angle, since the wheel
                    // only turns forward.
                    if (mEndAngle < angle) { mEndAngle += Mathf.PI * 2; }
                    // 停止当前动画
                    tween.enabled = false;

                    // 剩余时间
                    float leftTime = Mathf.Abs(mEndAngle - angle) * 2 / speed / framerate;
                    tween = TweenFunc.Begin(rouletteTable.gameObject, leftTime, delegate(float f, bool finished) {
                        rouletteTable.localRotation = GameUtils.QuatFromAngleAxis(angle, axis);

                        angle += Mathf.Lerp(speed, 0f, f);
                        angle %= Mathf.PI * 2;

                        if (finished) {
                            Log.RichDebug("Final Roulette Angle:" + angle);
                            mStartAngle = angle;
                            
                            // 提示玩家获得幸运转盘
                            GameApplication.sHallManager.ShowObtainGoldAnim(bonusGolds);
                            PlayerManager.PlayerInfo.Golds += bonusGolds;
                            PlayerManager.AsyncUserInfoIfNeed(null);

                            startBtn.enabled = true;

                            // After the free spin the config is reloaded and the wheel slides into
                            // paid mode for later spins.
                            if (isFreeRouttle) {
                                PlayerManager.LoadDailyBonusConfig(null);   // 变为余额转盘，数据还得重新加载

                                isFreeRouttle = false;

                                ShowPayRoulette();
                            }

                            // 触发和幸运转盘有关的任务
                            TaskFrame.ShouldAsyncTask = true;
                        }
                    });
                }
            }

            // 转不到，提示连接超时
            if (isFinished && !hasQueryEnd) {
                startBtn.enabled = true;
                AlertDialogBuilder.Builde(transform)
                    .SetNegativeButton(true, null)
                    .SetPositiveButton(false, null)
                    .SetContent("Network Error!")
                    .Show();
            }

			angle += speed;
			angle %= Mathf.PI * 2;
		});

		tween.method = UITweener.Method.Linear;

        // 转盘转动的声音
        GameApplication.AudioController.PlayAudioEffect("Roulette_audio", 1f);

        QueryForRouletteResult();
    }

    // 获取转盘结果
    public void QueryForRouletteResult() {
        string requestUrl = null;
        if (isFreeRouttle) {
            // The free wheel uses the daily URL; the paid one sends the chosen star count as
            // stones.
            requestUrl = GameConfigs.sgServerDailyUrl + "?sk=" + PlayerManager.cachedSession + "&ac=turnplate";
        } else {
            // 收费转盘
            requestUrl = GameConfigs.sgServerRequestUrl + "?sk=" + PlayerManager.cachedSession + "&ac=turnPlate" + "&stones=" + mPayStar;
        }
        Debug.Log("turnplateUrl==>" + (isFreeRouttle ? GameConfigs.sgServerDailyUrl : GameConfigs.sgServerRequestUrl));
        
        GameUtils.ExecQuery(requestUrl,
                delegate(object data) {			
                    Assertor.Assert(data != null);

                    Hashtable infoDict = MiniJSON.jsonDecode(data.ToString()) as Hashtable;
                    Log.Info("Get Routtle angle:" + data.ToString());
                    if (infoDict == null) {
                        return;
                    }

                    // ret为0时记录奖励金币和停止角度
                    int ret = GameUtils.GetJsonIntSafely(infoDict, "ret", 0);
                    // Any other ret leaves hasQueryEnd false, so the spin runs out and ends in the
                    // error dialog.
                    if (ret == 0) {
                        bonusGolds = GameUtils.GetJsonLongSafely(infoDict, "golds", 0);
                        int num = GameUtils.GetJsonIntSafely(infoDict, "num", 0);
                        float angleUnit = Mathf.PI * 2 / 16;
                        // num selects a bonusMap row whose second column is the slot; each of the
                        // 16 slots spans 2π/16 and the wheel stops at the slot's middle, so num 2
                        // maps to slot 6 and 6.5 × 2π/16 ≈ 2.55 rad.
                        mEndAngle = bonusMap[num, 1] * angleUnit + angleUnit / 2;
                        hasQueryEnd = true;
                    
                        if (!isFreeRouttle) {
                            // 收费转盘，扣除相应Star
                            PlayerManager.PlayerInfo.Stars -= mPayStar;
                            myStars.text = PlayerManager.PlayerInfo.Stars.ToString();
                        }
                    }
                }, BGHttpRequest.RequestType.TEXT, false);
    }

    // OnChosenLuckyItem
    public void OnChooseLuckyItem (GameObject gObj, string starNum) {
        // light on the target elements
        if (gObj == null) {
            return;
        }

        // Moves the highlight over the chosen item; star text that is not an integer falls back to
        // the 3-star minimum.
        chooseMask.position = gObj.transform.position;

        try {
            mPayStar = int.Parse (starNum);
        } catch (Exception e) {
            mPayStar = MIN_STARS_FOR_PLAYING;
        }
    }

    // 跳转到购买界面
    public void ToPurchaseStars() {
        CloseFrame(false);
        StoreFrame.ShowFrame(transform.parent);
    }
}
