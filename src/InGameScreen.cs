/*
 * Runs one card table scene. Server events arrive through the proxy under integer tags and all go
 * to HandleEvent, which turns them into dealer animations and per-seat widget updates; the local
 * player's choices go back as CMD_CALL strings. Round progress is kept in _gState, a bit set of
 * State flags: a phase bit is ORed with DONE once that phase's animation ends, and steps such as
 * the base ante retry until the deal is done. A round runs shuffle, deal, base ante, turns and
 * actions, result, then a cleanup 3.5 seconds later that the next deal can force to run early. The
 * local stake lives in _refAnte, MinRefAnte, _maxAnte and _maxAllin; each turn sets them and the
 * double and less buttons change them. Leaving, re-entering and changing table end in Clean or
 * ChangeTableClean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameScreen : MonoBehaviour
{
    #region State define
    /// <summary>
    /// Each phase flag is a single bit: PREPARE 2, SHUFFLE 4, DEAL 8, IN_GAME 16, GAME_END 32 and
    /// LEAVED_GAME 64. DONE is bit 15 (32768) and is ORed onto a phase once that phase has
    /// finished, so STATE_DEAL | DONE is 32776. PROCESSING is 0 and adds nothing when ORed. The
    /// rest of the class tests phases with &amp; against these values rather than with equality.
    /// </summary>
    private struct State
    {
        private static int STATE_BASE = 1;

        public static int STATE_PREPARE = STATE_BASE << 1;
        public static int STATE_SHUFFLE = STATE_BASE << 2;
        public static int STATE_DEAL = STATE_BASE << 3;
        public static int STATE_IN_GAME = STATE_BASE << 4;
        public static int STATE_GAME_END = STATE_BASE << 5;
        public static int STATE_LEAVED_GAME = STATE_BASE << 6;

        public static int DONE = 32768;
        public static int PROCESSING = 0;
    }

    #endregion // === End of State define

    /// <summary>
    /// Seconds between the start of a local turn that offers a call and the automatic call made by
    /// InvokeAutoCall, when the auto call toggle is on.
    /// </summary>
    private const float AUTO_CALL_TIME = 3f;
    /// <summary>
    /// Tags passed to the proxy at registration and handed back as the first argument of
    /// HandleEvent, which switches on them. The E_TAG_GET_PLAYER_INFO and E_TAG_DEAL cases in that
    /// switch do nothing.
    /// </summary>
    private const int E_TAG_GET_ROOM_INFO = 1000;
    private const int E_TAG_GET_PLAYER_INFO = 1001;
    private const int E_TAG_DEAL = 1002;
    private const int E_TAG_PLAYER_MESSAGE = 1003;
    private const int E_TAG_GAME_STATE = 1004;
    private const int E_TAG_BASE_ANTE = 1005;
    private const int E_TAG_PLAYER_TURN = 1006;
    private const int E_TAG_PLAYER_ACTION = 1007;
    private const int E_TAG_GAME_RESULT = 1008;
    private const int E_TAG_EXPRESSION = 1009;
    private const int E_TAG_USE_PROP = 1010;
    private const int E_TAG_SEND_CHAT = 1011;
    private const int E_TAG_SEND_SPEAKER = 1012;
    private const int E_TAG_REC_SPEAKER = 1013;

    public UISprite DiWen;
    /// <summary>
    /// True while a compare or open animation is running. While it is set, a game result is held
    /// back 3.5 seconds so the animation can finish before OnGameOver runs.
    /// </summary>
    private bool isCompOrOpening;
    /// <summary>
    /// True while the all-in notifier is showing, and cleared by that notifier's callback. While it
    /// is set, a game result is held back 2 seconds.
    /// </summary>
    private bool isPendingAllIn;
    public Dealer dealer;

    public InGamePlayerWidget[] playerWidgets = new InGamePlayerWidget[5];
    public GameObject switchRoomBtn;
    public BoxCollider[] swipDetectors;
    /// <summary>
    /// Stake that the local player's next call sends. Each turn sets it from "base", and it is
    /// doubled when the cards have been checked. DOUBLE and LESS change it, always through
    /// ClampAnte.
    /// </summary>
    private long _refAnte;
    /// <summary>
    /// Stake at the start of the local turn. It is the floor for LESS, and it decides whether the
    /// current stake counts as a raised call (Is_doubleBet).
    /// </summary>
    private long MinRefAnte;
    /// <summary>
    /// Set when any player's all-in action arrives and cleared in CleanGameData. While it is set,
    /// ClampAnte stops capping at _maxAnte, and a later call shows the all-in notifier again.
    /// </summary>
    private bool _hasAllIn;
    public UIToggle autoCallBtn;
    private bool _autoCall;
    /// <summary>
    /// True from the start of a local turn until an action ends it or the turn times out. Gestures,
    /// double taps and OnAutoCall all check it.
    /// </summary>
    private bool _canOperate;
    /// <summary>
    /// Delayed OnGameOver call that is still pending, if there is one. DelayCleanGameState removes
    /// it so a stale result cannot replay after cleanup.
    /// </summary>
    private FrameDelayCall.CallTimeObj _delayHandleGameOver;
    private int _gState = State.STATE_PREPARE;
    /// <summary>
    /// Cap on a single stake. It holds 2000 until the first turn overwrites it from "maxbet", and
    /// it is doubled on local turns once the local cards are checked.
    /// </summary>
    private long _maxAnte = 2000;
    /// <summary>
    /// Turns postponed by a positive "sign" value. Each entry removes itself when it fires.
    /// OnPlayerTurn also runs any entries still pending before it handles a newer turn, so turns
    /// keep their order.
    /// </summary>
    private BetterList<FrameDelayCall.CallTimeObj> _delayHandleTurn = new BetterList<FrameDelayCall.CallTimeObj> ();
    /// <summary>
    /// Static flag. ChangeTableClean sets it to true, and OnGameOver sets it back to false for each
    /// non-idle seat.
    /// </summary>
    public static  bool _isChangeTable;



    /// <summary>
    /// True when the SHUFFLE, DEAL or IN_GAME bit is set, whether or not DONE is set. For example,
    /// STATE_DEAL | DONE (32776) gives true, while STATE_GAME_END | DONE (32800) and STATE_PREPARE
    /// (2) give false.
    /// </summary>
    public bool IsGameStarted
    {
        get { return (_gState & State.STATE_SHUFFLE) > 0 || (_gState & State.STATE_DEAL) > 0 || (_gState & State.STATE_IN_GAME) > 0; }
    }

    /// <summary>
    /// Once this is set, HandleEvent, OnStartGame, OnGameOver, OnPlayerTurn and PlaceTableAction
    /// all return early through CheckIfLeavedGame.
    /// </summary>
    public bool IsLeavedGame
    {
        get { return (_gState & State.STATE_LEAVED_GAME) > 0; }
    }
    /// <summary>
    /// Static handshake between Start and Update: Start clears it 0.1 seconds after the scene
    /// starts, and Update then runs PreUpdate once and sets it back to true.
    /// </summary>
    public static  bool _isSceneReady = true;


    /// <summary>
    /// Forwards to the static GameApplication.sInGameNotifier, so the room, the seats and the
    /// cached game info are shared with the rest of the application. Setting this to null in Clean
    /// clears the shared instance.
    /// </summary>
    private InGameNotifier _gameNotifier
    {
        get { return GameApplication.sInGameNotifier; }
        set { GameApplication.sInGameNotifier = value; }
    }
    /// <summary>
    /// Backs Is_doubleBet. It is true when DOUBLE or LESS has left the stake above MinRefAnte; the
    /// next call then goes out with the DOUBLE code instead of the CALL code.
    /// </summary>
    private bool mIs_doubleBet = false;
    /// <summary>
    /// Set when the local player sends CHECK. On the next local turn, _refAnte is kept instead of
    /// being read from "base", and this flag is cleared.
    /// </summary>
    private bool Is_lookcard = false;

    /// <summary>
    /// Marks the current scene, hooks the device back key to OnBackKey, and picks the background
    /// sprite. Any language other than "English" gets the CN sprite.
    /// </summary>
    void Awake()
    {
        GameApplication.SetCurScene("GameScene");
        MonoApplication.RegisteOnBackKeyListener(OnBackKey);
        if(DiWen != null)
        {
            if(Localization.language == "English")
            {
                DiWen.spriteName = "diwen_EN";
            }else
            {
                DiWen.spriteName = "diwen_CN";
            }
        }
    }

    /// <summary>
    /// Publishes this instance as GameApplication.sInGameScreen, disables all option buttons, and
    /// hooks server and swipe events before any seat is drawn.
    /// </summary>
    void Start()
    {
        GameApplication.sInGameScreen = this;
        OptButton.DisableOptButtons();
        RegisterGameEvent();
        RegisterTouchEvent();

        // 倒计时前面已经准备好，反映到游戏界面的话会有2-3秒的时间，所以使用这种显示方案，来保证进入游戏桌之后倒计时无延迟
        FrameDelayCall.AddTime(() =>
        {
            _isSceneReady = false;
        }, 0.1f);

        // Every seat starts dismissed; PostUpdatePlayerInfo, run later from PreUpdate, shows the
        // seats that have players.
        foreach (InGamePlayerWidget playerWidget in playerWidgets)
        {
            if (playerWidget != null)
            {
                playerWidget.DismissPlayer();
            }
        }


        if (GameConfigs.GameSetting.MusicOn)
        {
            GameApplication.AudioController.PlayInGameBgAudio();
        }
    }

    /// <summary>
    /// PreUpdate runs exactly once: on the first frame after Start's 0.1 second delayed call has
    /// cleared _isSceneReady.
    /// </summary>
    void Update()
    {
        if (!_isSceneReady)
        {
            //场景加载完成
            PreUpdate();
            _isSceneReady = true;
        }
    }

    /// <summary>
    /// Calls are paired through isPause: the first call records the time and the second call
    /// measures the gap. A gap over 5 seconds rebuilds the whole scene; a shorter gap shortens the
    /// turn ticker by the time lost. For example, 12 seconds left and a 3 second gap refresh the
    /// ticker to 9, while 2 seconds left and a 4 second gap give -2, so the highlight is cleared
    /// instead.
    /// </summary>
    void OnApplicationPause()
    {
        Log.Error("Application Pause:" + isPause);

        if (!isPause)
        {
            _startPauseTime = Time.realtimeSinceStartup;
            isPause = true;
        } else
        {
            // A zero start time means no pause was recorded. The method then returns without
            // resetting isPause.
            if (_startPauseTime <= 0)
                return;
            float timeDelta = Time.realtimeSinceStartup - _startPauseTime;
            if (timeDelta > 5)
            {
                ReEnterGameScreen();
            }
            else
            {
                float leftTime = dealer.ticker.LeftTime - timeDelta;
                if (leftTime > 0)
                {
                    dealer.ticker.RefreshTime(leftTime);
                }
                else
                {
                    dealer.ClearHighlight();
                }
            }

            isPause = false;
            _startPauseTime = 0;
        }
    }

    /// <summary>
    /// 重新进入游戏桌面
    /// </summary>
    public void ReEnterGameScreen()
    {
        // The scene is marked as left before Clean, so events that arrive while it unregisters are
        // dropped by CheckIfLeavedGame. GameScene is then loaded again.
        _gState = State.STATE_LEAVED_GAME;
        Clean();
        GameApplication.GoToSceneExt("GameScene");
    }
    /// <summary>
    /// 更换房间的方法
    /// </summary>
    public void ChangeTable()
    {
        // ChangeTableClean calls DelayCleanGameState, which overwrites _gState with STATE_GAME_END
        // | DONE, so the state this line sets does not last past the call. The change table
        // command goes to the server only after the local cleanup.
        _gState = State.STATE_IN_GAME;
        ChangeTableClean();
        GameApplication.SendCmdToServer(CmdType.CMD_CHANGETABLE, string.Empty);
    }

    /// <summary>
    /// Every server event goes to the same HandleEvent; only the tag tells the events apart. Clean
    /// undoes this through UnRegisterGameEvent.
    /// </summary>
    private void RegisterGameEvent()
    {
        GameNativeProxy api = GameApplication.sGameProxy;

        api.RegisterGetPlayerInfosEvent(E_TAG_GET_PLAYER_INFO, HandleEvent);
        api.RegisterPlayerStateEvent(E_TAG_PLAYER_MESSAGE, HandleEvent);
        api.RegisterGameStateEvent(E_TAG_GAME_STATE, HandleEvent);
        api.RegisterBaseAnteEvent(E_TAG_BASE_ANTE, HandleEvent);
        api.RegisterPlayerTurnEvent(E_TAG_PLAYER_TURN, HandleEvent);
        api.RegisterPlayerActionEvent(E_TAG_PLAYER_ACTION, HandleEvent);
        api.RegisterGameResultEvent(E_TAG_GAME_RESULT, HandleEvent);
        api.RegisterExpressionEvent(E_TAG_EXPRESSION, HandleEvent);
        api.RegisterUserPropEvent(E_TAG_USE_PROP, HandleEvent);
        api.RegisterTableChatEvent(E_TAG_SEND_CHAT, HandleEvent);
        api.RegisterSendSpeakerMsg(E_TAG_SEND_SPEAKER, HandleEvent);
        api.RegisterReceiveSpeakerMsg(E_TAG_REC_SPEAKER, HandleEvent);
        // The local server (offline proxy) never drops the connection.
        if (api is SocketGameProxy)
        {
            ((SocketGameProxy)api).onGameDisconnected = () =>
            {
                LeaveGame(true);
            };
        }
    }

    /// <summary>
    /// Mirrors RegisterGameEvent handler for handler, and also clears the socket disconnect
    /// callback. Clean calls it.
    /// </summary>
    private void UnRegisterGameEvent()
    {
        GameNativeProxy api = GameApplication.sGameProxy;

        api.UnRegisterGetPlayerInfosEvent(HandleEvent);
        api.UnRegisterPlayerStateEvent(HandleEvent);
        api.UnRegisterGameStateEvent(HandleEvent);
        api.UnRegisterBaseAnteEvent(HandleEvent);
        api.UnRegisterPlayerTurnEvent(HandleEvent);
        api.UnRegisterPlayerActionEvent(HandleEvent);
        api.UnRegisterGameResultEvent(HandleEvent);
        api.UnRegisterExpressionEvent(HandleEvent);
        api.UnRegisterUserPropEvent(HandleEvent);
        api.UnRegisterTableChatEvent(HandleEvent);
        api.UnRegisterSendSpeakerMsg (HandleEvent);
        api.UnRegisterReceiveSpeakerMsg (HandleEvent);
        if (api is SocketGameProxy)
            ((SocketGameProxy)api).onGameDisconnected = null;
    }

    public void RegisterTouchEvent()
    {
        // 比牌不注册手势操作
        if (GameConfigs.GameSetting.GestureCall ||
            GameConfigs.GameSetting.GestureFold ||
            GameConfigs.GameSetting.GestureCheck)
        {
            // Removing before adding keeps exactly one subscription, even when this method runs
            // more than once.
            SimpleTouchDetector.onSwipe -= OnSwipeAction;
            SimpleTouchDetector.onSwipe += OnSwipeAction;
        }
    }

    private void UnRegisterTouchEvent()
    {
        SimpleTouchDetector.onSwipe -= OnSwipeAction;
    }

    /// <summary>
    /// Reacts only while _canOperate is true. With GestureCall on, the three upward directions
    /// call; with GestureFold on, the three downward directions fold. Any other direction does
    /// nothing.
    /// </summary>
    private void OnSwipeAction(SimpleTouchDetector.SwipGesture gesture)
    {
        if (!_canOperate)
            return;
        bool setting = false;
        if (GameConfigs.GameSetting.GestureCall)
        {
            setting = true;
            // 跟注
            if (gesture.direction == SimpleTouchDetector.SwipDirection.UP ||
                gesture.direction == SimpleTouchDetector.SwipDirection.UP_LEFT ||
                gesture.direction == SimpleTouchDetector.SwipDirection.UP_RIGHT)
            {
                PlaceTableAction(OptButton.Action.ACT_CALL);
            }
        }

        if (GameConfigs.GameSetting.GestureFold)
        {
            setting = true;
            if (gesture.direction == SimpleTouchDetector.SwipDirection.DOWN ||
                gesture.direction == SimpleTouchDetector.SwipDirection.DOWN_LEFT ||
                gesture.direction == SimpleTouchDetector.SwipDirection.DOWN_RIGHT)
            {
                Log.Error("Gesture Fold");
                PlaceTableAction(OptButton.Action.ACT_FOLD);
            }
        }

        // When neither call nor fold gestures are enabled (for example, only GestureCheck is on),
        // the first swipe removes this handler for good.
        if (!setting)
        {
            UnRegisterTouchEvent();
        }
    }

    /// <summary>
    /// A double tap checks the local cards only when the setting is on, the local turn allows
    /// actions, and the cards are not checked yet.
    /// </summary>
    public void DoubleClickToCheckCard()
    {
        if (!GameConfigs.GameSetting.GestureCheck)
            return;
        if (!_canOperate)
            return;
        InGamePlayerWidget local = playerWidgets [0];
        if (!local.HasCheckedCard)
        {
            PlaceTableAction(OptButton.Action.ACT_CHECK);
        }
    }

    /// <summary>
    /// A double tap on an opponent compares with them only when the compare button is active in
    /// this turn. OptButton.sOptButtons must hold an ACT_COMPARE entry, because the indexer is used
    /// directly.
    /// </summary>
    public void DoubleClickToCompCard(InGamePlayerWidget player)
    {
        if (!GameConfigs.GameSetting.GestureComp)
            return;
        if(!_canOperate)
            return;
        if (player.IsAlive)
        {
            OptButton comp = OptButton.sOptButtons [OptButton.Action.ACT_COMPARE];
            if (comp.IsActive)
            {
                PlaceCompAction(player);
            }
        }
    }

    /// <summary>
    /// The layout of args depends on the tag; each case below reads its own positions. Every event
    /// is dropped once the scene is marked as left.
    /// </summary>
    void HandleEvent(int tag, object[] args)
    {
        if (CheckIfLeavedGame())
            return;
        switch (tag)
        {
            case E_TAG_SEND_CHAT:
                {
                    // args[0] is the server seat and args[1] is an index into
                    // Messager.PredefineMsgs, whose key is then localized. A seat that does not
                    // map to a UI seat in the range 0 to PLAYER_MAX_NUM - 1 is ignored.
                    int seat = int.Parse(args[0].ToString());
                    int messageId = int.Parse(args[1].ToString());
                    string content = Localization.Get(Messager.PredefineMsgs[messageId]);

                    Log.Error("Send Chat:" + seat + "|" + messageId + "|" + content);
                    int uiSeat = _gameNotifier.GetPlayerLocalSeat(seat);
                    if (uiSeat >= 0 && uiSeat < InGameNotifier.PLAYER_MAX_NUM)
                    {
                        InGamePlayerWidget player = playerWidgets [uiSeat];
                        if (player != null)
                        {
                            player.ShowChatMsg(content);
                        }
                    }
                }
                break;
            case E_TAG_PLAYER_MESSAGE:
                // A player state change rebuilds the seat widgets from the notifier's GamePlayers.
                PostUpdatePlayerInfo();
                break;
            case E_TAG_GET_PLAYER_INFO:
                break;
            case E_TAG_DEAL:
                break;
            case E_TAG_GAME_STATE:
                // The phase is read from the notifier's ServerGameState rather than from args;
                // args[1] is read only for the waiting countdown.
                switch (_gameNotifier.ServerGameState)
                {
                    case GameState.GS_WAITFORSTART:
                        int leftTime = 0;
                        switchRoomBtn.SetActive(false);
                        // A missing or unparsable countdown is logged and leaves leftTime at 0, so
                        // no countdown starts.
                        try
                        {
                            leftTime = int.Parse(args[1].ToString());
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }
                        Log.Debug("Game CountDown Time:" + leftTime);
                        if (leftTime > 0)
                        {
                            dealer.StartGameCountDown(leftTime);
                        }
                        // A round end whose cleanup is still pending keeps its state, so the deal
                        // below still finds it and runs the cleanup first.
                        if ((_gState & State.STATE_GAME_END) <= 0 || (_gState & State.DONE) > 0)
                        {
                            _gState = State.STATE_PREPARE;
                        }
                        break;
                    case GameState.GS_DEAL:
                        // The previous round ended but its cleanup has not run yet, so the Invoke
                        // is cancelled and the cleanup runs now, before the new deal.
                        if ((_gState & State.STATE_GAME_END) > 0 && (_gState & State.DONE) <= 0)
                        {
                            CancelInvoke("DelayCleanGameState");
                            // Try to avoid the jetton pour at wrong position.
                            JettonPond.StopPouringIfNeed();
                            DelayCleanGameState();
                        }
                        // args[4] maps each ready player's uid to a value. Only the keys are used:
                        // every uid that maps to a UI seat in range marks that seat ready.
                        Dictionary<string, int> ready = args[4] as Dictionary<string, int>;
                        foreach (string uid in ready.Keys)
                        {
                            int _localseat = _gameNotifier.GetPlayerLocalSeat(uid);
                            if (_localseat >= 0 && _localseat < InGameNotifier.PLAYER_MAX_NUM)
                            {
                                InGamePlayerWidget _player = playerWidgets[_localseat];
                                _player.OnReadyToGame();
                            }
                        }
                        switchRoomBtn.SetActive(false);
                        // Resetting to PREPARE (2) lets StartShuffle's check `_gState <
                        // STATE_SHUFFLE` pass, so the shuffle animation starts.
                        _gState = State.STATE_PREPARE;
                        OnStartGame();
                        break;
                    case GameState.GS_INVALID:
                        break;
                    default:
                        break;
                }
                break;
            case E_TAG_BASE_ANTE:
                // Put ante
                if (args != null)
                {
                    // args[0] maps each player's uid to the base ante. BetBaseAnte waits until the
                    // deal animation has finished.
                    Dictionary<string,long > anteDatas = args [0] as Dictionary<string,long >;
                    Assertor.Assert(anteDatas !=null);
                    BetBaseAnte(anteDatas);
                }
                break;
            case E_TAG_PLAYER_TURN:
                // Update hint, Count down!
                dealer.ClearHighlight();
                if (args != null)
                {
                    Hashtable data = args [0] as Hashtable;
                    Assertor.Assert(data !=null);
                    OnPlayerTurn(data);
                }
                break;
            case E_TAG_PLAYER_ACTION:
                // An action means the current turn is over, so the local buttons, the highlight
                // and any pending auto call are cancelled before the action is animated.
                OptButton.DisableOptButtons();
                dealer.ClearHighlight();
                CancelInvoke("InvokeAutoCall");
                if (args != null)
                {
                    Hashtable data = args [0] as Hashtable;
                    Assertor.Assert(data != null);
                    // "type" is compared with the OptButton.Action values below, and "pos" is the
                    // server seat of the acting player.
                    int action = GameUtils.GetJsonIntSafely(data, "type", 0);
                    int seat = GameUtils.GetJsonIntSafely(data, "pos", 0);
                    int localseat = _gameNotifier.GetPlayerLocalSeat(seat);
                    InGamePlayerWidget player = null;
                    if (localseat >= 0)
                    {
                        player = playerWidgets[localseat];
                    }
                    // When the seat has no widget, the handler returns here, so the total ante
                    // below is not updated for this event.
                    if(player == null)
                    {
                        return;
                    }
                    Assertor.Assert(player != null);
                    if (!player.IsPlaying)
                    {
                        Log.Error("The player is not in game, something should be wrong(State:" + player.State + ")");
                    }
                    if (action == (int)OptButton.Action.ACT_FOLD)
                    {
                        player.DoFold();
                        InGameAudioHelper.PlayFoldAudio(player.Player.IsMale);
                    } else if (action == (int)OptButton.Action.ACT_CALL)
                    {
                        // "bet" arrives as a string. An empty value fails long.Parse and throws.
                        long bet = long.Parse(GameUtils.GetJsonStringSafely(data, "bet", string.Empty));
                        if (player != null)
                        {
                            player.DoCallAnte(bet);
                        }
                        // A call made after someone went all-in shows the all-in notifier again,
                        // and isPendingAllIn holds back a game result until the notifier's
                        // callback runs.
                        if (_hasAllIn)
                        {
                            isPendingAllIn = true;
                            dealer.ShowAllinNotifier(()=>{ isPendingAllIn = false;});
                        }
                        InGameAudioHelper.PlayCallAudio(player.Player.IsMale);
                    } else if (action == (int)OptButton.Action.ACT_DOUBLE)
                    {
                        // Double Ante
                        long doubleAnte = long.Parse(GameUtils.GetJsonStringSafely(data, "bet", string.Empty));
                        if (player != null)
                        {
                            player.DoRaiseAnte(doubleAnte);
                            InGameAudioHelper.PlayRaseCallAudio(player.Player.IsMale);
                        }
                    } else if (action == (int)OptButton.Action.ACT_CHECK)
                    {
                        // Look card
                        InGameAudioHelper.PlayCheckAudio(player.Player.IsMale);
                        // The checked cards reach the widget only when "cs" is present; otherwise
                        // CheckCards gets null.
                        if (data.ContainsKey("cs"))
                        {
                            string cardsStr = GameUtils.GetJsonStringSafely(data, "cs", string.Empty);
                            player.CheckCards(ParseCardsArray(cardsStr));
                        } else
                        {
                            player.CheckCards(null);
                        }
                    } else if (action == (int)OptButton.Action.ACT_COMPARE)
                    {
                        // For a compare, "pos" is the initiator, "bet" holds the target's seat,
                        // and "rel" > 0 means the initiator won. "rbet" is what the initiator puts
                        // in. The loser is marked only in the animation callback, and
                        // isCompOrOpening covers that wait.
                        if (data.Contains("coins"))
                        {
                            _gameNotifier.TotalAnte = GameUtils.GetJsonLongSafely(data, "coins", 0);
                        }
                        int from = GameUtils.GetJsonIntSafely(data, "pos", 0);
                        int to = GameUtils.GetJsonIntSafely(data, "bet", 0);
                        int result = GameUtils.GetJsonIntSafely(data, "rel", 0);
                        InGamePlayerWidget fromPlayer = GetGamePlayerBySeat(from);
                        long betLoss = long.Parse(GameUtils.GetJsonStringSafely(data, "rbet", string.Empty));
                        fromPlayer.PlaceBet(betLoss);
                        InGamePlayerWidget toPlayer = GetGamePlayerBySeat(to);
                        isCompOrOpening = true;
                        dealer.ShowCompAnim(fromPlayer, toPlayer, result > 0, () =>
                        {
                            if (result > 0)
                            {
                                toPlayer.OnCompLose();
                            } else
                            {
                                fromPlayer.OnCompLose();
                            }
                            isCompOrOpening = false;
                        });
                        InGameAudioHelper.PlayCompAudio(fromPlayer.Player.IsMale);
                    } else if (action == (int)OptButton.Action.ACT_ALL_IN)
                    {
                        // After an all-in, _hasAllIn stays set for the rest of the round, which
                        // changes ClampAnte and later calls.
                        _hasAllIn = true;
                        isPendingAllIn = true;
                        dealer.ShowAllinNotifier(()=>{ isPendingAllIn = false;});
                        if (player != null)
                        {
                            // The all-in amount is the turn's "maxallin", doubled when the acting
                            // player has checked cards. For example, 500 becomes 1000.
                            player.DoAll_In(player.HasCheckedCard ? _maxAllin * 2 : _maxAllin);
                        }
                    }
                    else if (action == (int)OptButton.Action.ACT_SHOW)
                    {
                        try
                        {
                            // An open compares the initiator against every other alive player at
                            // once. "rel" > 0 means all of the others lose; otherwise the
                            // initiator loses.
                            int from = GameUtils.GetJsonIntSafely(data, "pos", 0);
                            int result = GameUtils.GetJsonIntSafely(data, "rel", 0);
                            InGamePlayerWidget fromPlayer = GetGamePlayerBySeat(from);
                            // The array has one slot for each alive player except the initiator,
                            // filled in seat order. For example, 4 alive players give 3 targets.
                            InGamePlayerWidget[] toPlayers = new InGamePlayerWidget[(GetAlivePlayerCount() - 1)];
                            int index = 0;
                            foreach (InGamePlayerWidget toPlayer in playerWidgets)
                            {
                                if (toPlayer.IsAlive && toPlayer.Player.seat != from)
                                {
                                    toPlayers[index++] = toPlayer;
                                }
                            }
                            isCompOrOpening = true;
                            long betLoss = long.Parse(GameUtils.GetJsonStringSafely(data, "bet", string.Empty));
                            fromPlayer.PlaceBet(betLoss);
                            dealer.ShowCompAnim(fromPlayer, toPlayers, result > 0, () =>
                                {
                                    if (result > 0)
                                    {
                                        foreach (InGamePlayerWidget toPlayer in toPlayers)
                                        {
                                            if (toPlayer != null)
                                            {
                                                toPlayer.OnCompLose();
                                            }
                                        }
                                    } else
                                    {
                                        fromPlayer.OnCompLose();
                                    }
                                    isCompOrOpening = false;
                                });
                        } catch (Exception e)
                        {
                            // A malformed open holds no later result back.
                            Log.Exception(e);
                            isCompOrOpening = false;
                        }
                    }
                    else
                    {
                        Log.Error("Unhandled player action.");
                    }
                    // "coins", when present, is the new pot total shown on the table.
                    if (data.ContainsKey("coins"))
                    {
                        _gameNotifier.TotalAnte = GameUtils.GetJsonLongSafely(data, "coins", 0);
                    }
                    dealer.UpdateTableAntes(_gameNotifier.TotalAnte);
                }
                break;
            case E_TAG_GAME_RESULT:
                if (args != null)
                {
                    // args[0] is the winner's server seat, args[1] the total ante, and args[2] one
                    // hashtable per player holding "pos", "exp" and "cs".
                    int winnerSeat = int.Parse(args [0].ToString());
                    long allAnte = long.Parse(args [1].ToString());
                    ArrayList playerInfos = args [2] as ArrayList; 
                    // A pending all-in notifier holds the result back 2 seconds, and a running
                    // compare or open holds it back 3.5 seconds. The handle is kept so that
                    // cleanup can drop it.
                    if (isPendingAllIn)
                    {
                        _delayHandleGameOver = FrameDelayCall.AddTime(()=>
                        {
                            OnGameOver (winnerSeat, allAnte, playerInfos);
                        }, 2.0f);
                    }
                    else if (isCompOrOpening)
                    {
                        _delayHandleGameOver = FrameDelayCall.AddTime(()=> {
                            OnGameOver (winnerSeat, allAnte, playerInfos);
                        }, 3.5f);
                    }
                    else
                    {
                        OnGameOver (winnerSeat, allAnte, playerInfos);
                    }

                }
                break;
            case E_TAG_EXPRESSION:
                {
                    //sendtype, pos, type, id
                    int sendType = int.Parse(args[0].ToString());
                    int seat = int.Parse(args[1].ToString());
                    if (sendType == 0)
                    {
                        int type = int.Parse(args[2].ToString());
                        int id = int.Parse(args[3].ToString());
                        Debug.Log(sendType + "/" + seat + "/" + type + "/" + id);
                        if (GetGamePlayerBySeat(seat).gameObject != null)
                            Messager.ShowExpression(GetGamePlayerBySeat(seat).transform,
                                (type == 0 ? ExpressionItem.Category.Emoji : ExpressionItem.Category.Expression), id);
                    } else
                    {
                        if (seat == _gameNotifier.UserMe.seat)
                            Toast.Build().SetContent(Localization.Get("expression_toast")).Show(3f);
                    }
                }
                
                break;
            case E_TAG_USE_PROP:
                {
                    // args[0] is the prop, args[1] and args[2] the sender and receiver uids,
                    // args[3] the charm, args[4] the coins, and args[5] the cost. Both players are
                    // found by Uid among seated widgets, and seats without a player are skipped.
                    int propId = int.Parse(args[0].ToString());
                    string senderID = args[1].ToString();
                    string reciverID = args[2].ToString();
                    InGamePlayerWidget senderPlayer = null;
                    InGamePlayerWidget reciverPlayer = null;
                    foreach (var player in playerWidgets)
                    {
                        if (player.Player == null)
                        {
                            continue;
                        }
                        if (player.Player.Uid.Equals(senderID))
                        {
                            senderPlayer = player;
                        }
                        if (player.Player.Uid.Equals (reciverID))
                        {
                            reciverPlayer = player;
                        }
                    }
                    // The sender plays the prop even when the receiver is not seated;
                    // reciverPlayer is then null.
                    long costChip = long.Parse(args[5].ToString());
                    if (senderPlayer != null)
                    {
                        senderPlayer.UserProp(propId, reciverPlayer, costChip);
                    }

                    if (reciverPlayer != null)
                    {
                        int charm = int.Parse(args[3].ToString());
                        long coins = long.Parse(args[4].ToString());
                        // The receiver's charm and golds rise by args[3] and args[4]. When the
                        // receiver is the local user, the PlayerManager profile rises by the same
                        // amounts.
                        reciverPlayer.Player.Charms += charm;
                        reciverPlayer.Player.Golds += coins;
                        if (reciverPlayer.IsLocalUser)
                        {
                            PlayerManager.PlayerInfo.Charms += charm;
                            PlayerManager.PlayerInfo.Golds += coins;
                        }
                    }
                }

                break;
            case E_TAG_REC_SPEAKER:
                // "type" 0 is posted without a nickname. "type" 1 carries a URL-encoded "nn",
                // which is decoded and stored in the history as "nick: info".
                Hashtable chatInfo = args [0] as Hashtable;
                if (chatInfo != null)
                {
                    int type  = GameUtils.GetJsonIntSafely(chatInfo, "type");
                    string info = GameUtils.GetJsonStringSafely(chatInfo, "info");
                    if (type == 0)
                    {
                        dealer.UpdateBoard(type, info, string.Empty);
                        SpeakerChat.cachedChatHistory.Add(info);
                        Debug.Log("SpeakerChat.cachedChatHistoryTyp=0==>" + SpeakerChat.cachedChatHistory.size);
                    } else if (type == 1)
                    {
                        string nickName = StringTools.urlDecode(GameUtils.GetJsonStringSafely(chatInfo, "nn"));
                        dealer.UpdateBoard(type, info, nickName);
                        SpeakerChat.cachedChatHistory.Add(nickName + ": " + info);
                    }
                }
                break;
            case E_TAG_SEND_SPEAKER:
                if (args != null)
                {
                    // args[0] is 0 on success, and then args[1] is the remaining speaker count. On
                    // success the "laba" cache is also cleared through its URL.
                    int ret = int.Parse(args[0].ToString());
                    if (ret == 0)
                    {
                        // If success, decrease the cached speakers number
                        int cachedSpeakers = int.Parse(args[1].ToString());
                        PlayerManager.PlayerInfo.Speakers = cachedSpeakers;
                        // If send speaker success, remove http cache
                        GameUtils.ExecQuery(GameConfigs.GetClearCacheUrl("laba"));
                    } else
                    {
                        Toast.Build().SetContent("Send Seapker Message Failed.").Show(5f);
                    }
                }
                break;
            default:
                Log.Error("Undifine event, hava I registered this ?");
                break;
        }
    }

    /// <summary>
    /// Runs once after the scene loads, and rebuilds the table from the notifier's cached state. In
    /// the middle of a round, it either replays the start animation or lays out dealt cards and
    /// bets at once, then replays any cached turn and action. While waiting, it resumes the
    /// countdown.
    /// </summary>
    void PreUpdate()
    {
        dealer.SetupTableInfo(_gameNotifier.Room.RoomId, _gameNotifier.Room.BaseAnte, _gameNotifier.Room.MaxAnte);
        // Deferred through FrameDelayCall.Add, so it runs after PostUpdatePlayerInfo below has
        // attached the players. The switch room button shows only while the local seat is not
        // playing.
        FrameDelayCall.Add(() => {
            switchRoomBtn.SetActive(!playerWidgets[0].IsPlaying);
            Debug.Log("playerWidgets [0].IsPlaying==>" + playerWidgets[0].IsPlaying);
        },5);
        PostUpdatePlayerInfo();

        // A state strictly between GS_WAITFORSTART and GS_END means a round is already running,
        // for example after a re-enter.
        if ((int)_gameNotifier.ServerGameState > (int)GameState.GS_WAITFORSTART && (int)_gameNotifier.ServerGameState < (int)GameState.GS_END)
        {
            // Setting player's state
            foreach (InGamePlayerWidget playerWidget in playerWidgets)
            {
                if (playerWidget.IsShowing)
                {
                    PlayerState curPlayerState = (PlayerState)playerWidget.Player.serverState;
                    // Server player states are mapped to widget states only during GS_DEAL and
                    // GS_CALL.
                    if (_gameNotifier.ServerGameState == GameState.GS_DEAL || _gameNotifier.ServerGameState == GameState.GS_CALL)
                    {
                        if (curPlayerState == PlayerState.PA_INVALID)
                        {
                            playerWidget.State = InGamePlayerWidget.PState.IDEL;
                        }
                        else if (curPlayerState == PlayerState.PA_PLAY)
                        {
                            playerWidget.OnReadyToGame();
                            playerWidget.State = InGamePlayerWidget.PState.DEALED;
                        }
                        else if (curPlayerState == PlayerState.PA_THAN)
                        {
                            playerWidget.OnReadyToGame();
                            // `|=` adds COMPARING and LOST on top of whatever state OnReadyToGame
                            // left, instead of replacing it.
                            playerWidget.State |= InGamePlayerWidget.PState.COMPARING | InGamePlayerWidget.PState.LOST;
                        }
                        else if (curPlayerState == PlayerState.PA_ALLIN)
                        {
                            playerWidget.OnReadyToGame();
                            playerWidget.State = InGamePlayerWidget.PState.DEALED | InGamePlayerWidget.PState.ALL_IN;
                        }
                        else if (curPlayerState == PlayerState.PA_FOLD)
                        {
                            playerWidget.OnReadyToGame();
                            playerWidget.State |= InGamePlayerWidget.PState.FOLD;
                        }
                        Debug.Log("player:"+playerWidget.State+"|"+playerWidget.Player.serverState);
                    }
                }
            }
            int leftTime = GameUtils.GetJsonIntSafely(_gameNotifier.cachedGameInfo, "leftTime");
            if (_gameNotifier.ServerGameState == GameState.GS_DEAL)
            {
                //发牌阶段剩余大于等于三秒的才有效，开始游戏的提示条显示
                if (leftTime >= 3)
                {
                    dealer.BroadcastGameMessage(Localization.Get("start_game_hint"));
                    OnStartGame();
                    return;
                }
                else
                {
                    // With less than 3 seconds of dealing left, or past the deal, the animations
                    // are skipped and the round counts as already dealt.
                    _gState = State.STATE_DEAL | State.DONE;
                }
            }
            else
            {
                _gState = State.STATE_DEAL | State.DONE;
            }
            // Always dispatch 3 cards, becase the dealer will dispatch anyway.
            foreach (InGamePlayerWidget playerWidget in playerWidgets)
            {
                Debug.Log("&*^*^*(^==>"+playerWidget.IsIdel);
                // Each non-idle seat gets its three card slots at once. Alive seats have their
                // earlier bet placed again, and any cards already known from CardsSet are shown.
                if (!playerWidget.IsIdel)
                {
                    playerWidget.OnAcceptCard(0);
                    playerWidget.OnAcceptCard(1);
                    playerWidget.OnAcceptCard(2);
                    if (playerWidget.IsAlive)
                    {
                        Log.Error("Already Bet Ante:" + playerWidget.BettedNum);
                        if (playerWidget.BettedNum > 0)
                        {
                            // BettedNum is zeroed before PlaceBet receives the earlier amount.
                            long preBetted = playerWidget.BettedNum;
                            playerWidget.BettedNum = 0;
                            playerWidget.PlaceBet(preBetted);
                        }
                    }
                    if (!string.IsNullOrEmpty(playerWidget.Player.CardsSet))
                    {
                        playerWidget.CheckCards(ParseCardsArray(playerWidget.Player.CardsSet));
                    }
                }
            }
            // The pot total comes from the cached "totalAnte", not from summing the seats.
            _gameNotifier.TotalAnte = GameUtils.GetJsonLongSafely(_gameNotifier.cachedGameInfo, "totalAnte");
            dealer.ActiveTableAnteCounter(true, _gameNotifier.TotalAnte);

            if ((int)_gameNotifier.ServerGameState < (int)GameState.GS_END)
            {
                // IN_GAME is added to DEAL | DONE, so BetBaseAnte's check still passes.
                _gState |= State.STATE_IN_GAME;

                // The cached entry under key 12312 is an object[] whose first element is a turn
                // hashtable. It is replayed through OnPlayerTurn, with a 0.5 second delay when the
                // turn maps to local seat 0.
                if (_gameNotifier.cachedGameInfo.ContainsKey(12312))
                {
                    object[] turnArgs = _gameNotifier.cachedGameInfo[12312] as object[];
                    if (turnArgs != null)
                    {
                        Hashtable data = turnArgs [0] as Hashtable;
                        if (data != null)
                        {
                            int turnSeat = GameUtils.GetJsonIntSafely(data, "turn", 0);
                            if (_gameNotifier.GetPlayerLocalSeat(turnSeat) == 0)
                            {
                                FrameDelayCall.AddTime(() =>
                                {
                                    OnPlayerTurn(data);
                                },0.5f);
                            }
                            else
                            {
                            OnPlayerTurn(data);
                            }

                        }
                    }
                }
                if (_gameNotifier.cachedGameInfo.ContainsKey(12374))
                {
                    // The cached entry under key 12374 is replayed as if a player action event had
                    // just arrived.
                    HandleEvent(E_TAG_PLAYER_ACTION, _gameNotifier.cachedGameInfo[12374] as object[]);
                }
            }
        }
        else if (_gameNotifier.ServerGameState == GameState.GS_WAITFORSTART)
        {
            int leftTime = GameUtils.GetJsonIntSafely(_gameNotifier.cachedGameInfo, "leftTime");
            if (leftTime > 0)
            {
                dealer.StartGameCountDown(leftTime);
            }
        }
        else
        {
            // Before waiting starts, or at or after the end of a round, the local player is free
            // to switch rooms.
            switchRoomBtn.SetActive(true);
        }
    }

    /// <summary>
    /// Notifier slot i always drives widget i, so local seat 0 is the bottom center. Each later
    /// seat takes the next PDirection value. An empty slot clears and dismisses its widget.
    /// </summary>
    public void PostUpdatePlayerInfo()
    {
        Log.Debug("PostUpdate Player Info.");
        InGamePlayerWidget.PDirection direction = InGamePlayerWidget.PDirection.BOTTOM_CENTER;
        for (int i = 0; i < InGameNotifier.PLAYER_MAX_NUM; i++)
        {
            InGameNotifier.InGamePlayerInfo info = _gameNotifier.GamePlayers [i];
            InGamePlayerWidget playerWidget = playerWidgets [i];
            // direction++ moves to the next enum value for each seat, starting at BOTTOM_CENTER.
            playerWidget.Direction = direction++;
            if (playerWidget == null)
            {
                Log.Error("Can not Attach Player Widget, Something should be wrong.");
                continue;
            }
            if (info == null)
            {
                playerWidget.Player = null;
                playerWidget.DismissPlayer();
                continue;
            }
            playerWidget.Player = info;
            if (!playerWidget.IsShowing)
            {
                playerWidget.ShowPlayer(0);
            }
        }
    }

    #region Game Handler

    /// <summary>
    /// 游戏开始
    /// </summary>
    void OnStartGame()
    {
        // Chains three steps: shuffle, then deal from the banker's local seat, and finally
        // STATE_DEAL | DONE once the cards are dispatched. Base ante events wait for that final
        // state.
        Log.Debug("Game Start(State: " + _gState + ")");
        if (CheckIfLeavedGame())
            return;
        dealer.UpdateCallHint(0, 0);
        dealer.ActiveTableAnteCounter(false, 0);
        dealer.SetCallHintActive(false);
        // Start dispatch card process
        StartShuffle(() =>
            {
                DealCardToPlayer(_gameNotifier.LocalBankerSeat, () =>
                    {
                        _gState = State.STATE_DEAL | State.DONE;
                    });
                // The game record starts as soon as the deal is started, not when it finishes.
                _gameNotifier.StartGameRecord();
            });
    }

    bool CheckIfLeavedGame()
    {
        if (IsLeavedGame)
        {
            Log.Error("Is Already Leaved Game");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets GAME_END without DONE, ends every non-idle seat, shows the winner and pours the pot.
    /// The cleanup is scheduled for 3.5 seconds later. A GS_DEAL that arrives before then runs the
    /// cleanup early.
    /// </summary>
    void OnGameOver(int winnerSeat, long allAnte, ArrayList playerInfos)
    {
        Log.Debug("Game Over");
        if (CheckIfLeavedGame())
            return;
        _gState = State.STATE_GAME_END | State.PROCESSING;

        dealer.ClearHighlight();

        InGamePlayerWidget winnerPlayer = GetGamePlayerBySeat(winnerSeat);
        foreach (InGamePlayerWidget playerWidget in playerWidgets)
        {
            if (playerWidget != null && !playerWidget.IsIdel)
            {
                bool hasEffectCards = false;
                int exp = 0;
                string effCards = string.Empty;
                // Finds this seat's entry by "pos" in the result list. When there is no entry, exp
                // stays 0 and no cards are shown.
                foreach (object info in playerInfos)
                {
                    if (info == null)
                        continue;
                    Hashtable infoData = info as Hashtable;
                    if (infoData == null)
                        continue;
                    int seat = GameUtils.GetJsonIntSafely(infoData, "pos", 0);
                    if (seat == playerWidget.Player.seat)
                    {
                        exp = GameUtils.GetJsonIntSafely(infoData, "exp", 0);
                        effCards = GameUtils.GetJsonStringSafely(infoData, "cs", string.Empty);
                        hasEffectCards = !string.IsNullOrEmpty(effCards);
                        break;
                    }
                }
                playerWidget.OnGameRoundEnd(playerWidget == winnerPlayer, exp);
                _isChangeTable = false;
                if (hasEffectCards)
                {
                    playerWidget.ShowCardsAfterComp(ParseCardsArray(effCards));
                }
            }
        }
            
        dealer.ShowWinner(winnerPlayer, _gameNotifier.TotalAnte);
        JettonPond.PourToWinnerExt(winnerPlayer.transform);

        // Invoke by name, so that the GS_DEAL handler can cancel it with CancelInvoke and run the
        // cleanup early.
        Invoke("DelayCleanGameState", 3.5f);
        _gameNotifier.EndGameRecord();
    }

    void DelayCleanGameState()
    {
        // DONE is set before the early return, so later state checks see the cleanup as finished
        // even when nothing else runs.
        _gState = State.STATE_GAME_END | State.DONE;
        if (!GameApplication.IsInGame)
        {
            return;
        }
        CleanGameData();
        _gameNotifier.CleanCacheData();
        foreach (InGamePlayerWidget player in playerWidgets)
        {
            if (player.IsShowing)
            {
                player.Reset();
            }
        }
        // A result still held back by the all-in or compare delay is dropped here, so it cannot
        // replay onto the next round.
        if (_delayHandleGameOver != null)
        {
            FrameDelayCall.removeTime(_delayHandleGameOver);
            _delayHandleGameOver = null;
        }
        switchRoomBtn.SetActive(true);
        if (_gameNotifier == null)
        {
            // 如果此时游戏已经退出, 导致游戏对象被释放, 这个方法会导致引用为空
            return;
        }
        // A local player whose golds have dropped below the room's lowGolds is sent out of the
        // table without a confirmation dialog.
        if (_gameNotifier.UserMe.Golds < _gameNotifier.Room.lowGolds)
        {
            LeaveGame(true);
        }
    }

    /// <summary>
    /// Resets the per-round betting fields and table widgets. Seat widgets and the notifier cache
    /// are reset separately in DelayCleanGameState.
    /// </summary>
    void CleanGameData()
    {
        InGameShowSelfGolds.intance.selfGold = 0;
        MinRefAnte = 0;
        Is_doubleBet = false;
        Is_lookcard = false;
        _refAnte = 0;
        _maxAllin = 0;
        _hasAllIn = false;
        autoCallBtn.value = false;
        OptButton.DisableOptButtons();
        dealer.ActiveTableAnteCounter(false, 0);
        dealer.SetCallHintActive(false);
        JettonPond.ClearJettons();
    }

    /// <summary>
    /// The start seat is always first, whether or not it is playing. The loop then walks the other
    /// seats in order, wrapping at 5, and keeps only playing seats. For example, start seat 3 gives
    /// the order 3, 4, 0, 1, 2, with non-playing seats 4, 0, 1 and 2 left out.
    /// </summary>
    void DealCardToPlayer(int startSeat, VoidDelegate onFinished)
    {
        Log.Debug("Game Start ==> 2: Deal Card");
        List<InGamePlayerWidget> willDealPlayers = new List<InGamePlayerWidget>();
        int player_count = 5;
        willDealPlayers.Add(playerWidgets[startSeat]);
        int index = (startSeat + 1) % player_count;
        while (index != startSeat)
        {
            InGamePlayerWidget player = playerWidgets[index];
            if (player.IsPlaying)
            {
                willDealPlayers.Add(player);
            }
            index = (index + 1) % player_count;
        }
        dealer.DispatchCard(willDealPlayers.ToArray(), onFinished);
    }

    /// <summary>
    /// Only a state below 4 starts a shuffle, which in practice means PREPARE (2). Any other state,
    /// such as STATE_DEAL | DONE (32776), skips the shuffle, and onFinished never runs.
    /// </summary>
    void StartShuffle(VoidDelegate onFinished)
    {
        Log.Debug("Game Start ==> 1: Shuffle");
        if (_gState < State.STATE_SHUFFLE)
        {
            _gState = State.STATE_SHUFFLE;
            dealer.DoShuffle(() =>
                {
                    _gState |= State.DONE;
                    if (onFinished != null)
                    {
                        onFinished();
                    }
                });
        }
    }

    /// <summary>
    /// Retries every second until DEAL | DONE holds, so the ante chips never fly before the cards
    /// are dealt. The banker bets at once and the other playing seats follow 0.2 seconds apart.
    /// </summary>
    void BetBaseAnte(Dictionary<string,long > data)
    {
        if (!CheckGameStateAndDelayCallIfNeed(State.STATE_DEAL, () =>
                                                                {
                                                                    BetBaseAnte(data);
                                                                }, 1f))
            return;
        Log.Debug("Game Start ==> 3: Base Ante");
        int MAX_PLAYERS = 5;
        int bankerSeat = _gameNotifier.LocalBankerSeat;
        InGamePlayerWidget player = playerWidgets[bankerSeat];
        // data must hold the Uid of the banker and of every playing seat; a missing key throws.
        player.DoCallAnte(data[player.Player.Uid]);
        int betIndex = 1;
        int index = (bankerSeat + 1) % MAX_PLAYERS;
        while (index != bankerSeat)
        {
            InGamePlayerWidget p = playerWidgets[index];
            if (p != null && p.IsPlaying)
            {
                // The delay grows with each playing seat. For example, banker seat 1 with seats 2
                // and 4 playing gives seat 2 at 0.2 seconds and seat 4 at 0.4 seconds.
                FrameDelayCall.AddTime(() =>
                {
                    p.DoCallAnte(data[p.Player.Uid]);
                }, 0.2f * betIndex);
                ++betIndex;
            }
            index = ++index % MAX_PLAYERS;
        }
        dealer.ActiveTableAnteCounter(true, _gameNotifier.TotalAnte);
    }

    /// <summary>
    /// Draws one turn. It runs any postponed turns first and honors a "sign" delay. It then
    /// highlights the seat with the remaining time, enables the local buttons from the "actions"
    /// bits, and recomputes the stake fields and the call hint.
    /// </summary>
    void OnPlayerTurn(Hashtable data)
    {
        Log.Debug("On Player Turn:" + MiniJsonExtensions.toJson(data));
        if (CheckIfLeavedGame())
            return;

        // Avoid the comp animation while happend on game over
        if (_delayHandleTurn != null && _delayHandleTurn.size > 0)
        {
            // Each postponed turn is taken off FrameDelayCall and run now, so an older turn never
            // lands after this one.
            for (int count = _delayHandleTurn.size, i = 0; i < count; i++)
            {
                FrameDelayCall.CallTimeObj callObj = _delayHandleTurn[i];
                if (callObj != null)
                {
                    try
                    {
                        FrameDelayCall.removeTime(callObj);
                        callObj.call();
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                }
            }
        }


        if (data.ContainsKey("sign"))
        {
            // A positive "sign" postpones the turn by that many seconds. The delay is added to
            // "costtime", so the countdown still ends on time, and "sign" is removed so the rerun
            // does not wait again.
            int delay = GameUtils.GetJsonIntSafely(data, "sign", 0);
            if (delay > 0)
            {
                int totalCostTime = GameUtils.GetJsonIntSafely(data, "costtime", 0);
                totalCostTime += delay;
                data["costtime"] = totalCostTime.ToString();
                data.Remove("sign");
                FrameDelayCall.CallTimeObj callObj = null;
                callObj = FrameDelayCall.AddTime(() =>
                {
                    _delayHandleTurn.Remove(callObj);
                    OnPlayerTurn(data);
                }, delay);
                _delayHandleTurn.Add(callObj);
                return;
            }
        }
        int seat = GameUtils.GetJsonIntSafely(data, "turn", 0);
        int localSeat = _gameNotifier.GetPlayerLocalSeat(seat);
        if (localSeat < 0 || localSeat >= InGameNotifier.PLAYER_MAX_NUM)
        {
            return;
        }
        float time = float.Parse(GameUtils.GetJsonStringSafely(data, "time", string.Empty));
        float costTime = float.Parse(GameUtils.GetJsonStringSafely(data, "costtime", string.Empty));
        // Remaining seconds are "time" minus "costtime", with at least 1. For example, 15 and 4
        // give 11, and 15 and 16 give 1.
        float handleTime = Mathf.Max(time - costTime, 1);
        InGamePlayerWidget player = playerWidgets[localSeat];
        // On timeout the highlight is cleared. For the local user, actions are also blocked, every
        // open compare chooser is closed, and the buttons are disabled.
        dealer.HighLightAndWaitCurTurn(player.transform, handleTime, ()=> {
            dealer.ClearHighlight();
            // Client handle timeout
            if (player.IsLocalUser)
            {
                Log.Error("Player Operation Timeout.");
                _canOperate = false;
                // Dismiss comp choie panel.
                for (int seatIndex = 1; seatIndex < InGameNotifier.PLAYER_MAX_NUM; seatIndex++)
                {
                    InGamePlayerWidget compPlayer = playerWidgets [seatIndex];
                    if (compPlayer != null && compPlayer.IsAlive)
                    {
                        compPlayer.CloseCompChooser();
                    }
                }
                OptButton.DisableOptButtons();
            }
        });
        if (player.IsLocalUser) // Handle local player's operation.
        {
            Log.RichDebug("On Local User Turn.");
            _canOperate = true;
            InGameAudioHelper.PlayOnMyTurnAudio();
            // Bits 1, 2, 4 and so on up to 64 are tested one by one. A set bit enables the
            // matching button and a clear bit disables it, but only for buttons present in
            // sOptButtons.
            int availableActions = GameUtils.GetJsonIntSafely(data, "actions", 0);
            bool canExplicitlyBet = false;
            for (int i = 1; i <= 64; i <<= 1)
            {
                // The DOUBLE bit enables both DOUBLE and LESS. It never disables them here; the
                // stake check further down settles their final state.
                if (i == (int)OptButton.Action.ACT_DOUBLE && (availableActions & i) > 0)
                {
                    if (OptButton.sOptButtons.ContainsKey(OptButton.Action.ACT_DOUBLE))
                    {
                        OptButton.EnableOptButton(OptButton.Action.ACT_DOUBLE);
                    }
                    if (OptButton.sOptButtons.ContainsKey(OptButton.Action.ACT_LESS))
                    {
                        OptButton.EnableOptButton(OptButton.Action.ACT_LESS);
                    }
                    continue;
                } else if (OptButton.sOptButtons.ContainsKey((OptButton.Action)i))
                {
                    if ((availableActions & i) > 0)
                    {
                        OptButton.EnableOptButton((OptButton.Action)i);
                        if (i == (int)OptButton.Action.ACT_SHOW)
                        {
                            ShowCardHint();
                        }
                        if (i == (int)OptButton.Action.ACT_CALL)
                        {
                            canExplicitlyBet = true;
                        }
                    } else
                    {
                        OptButton.DisableOptButton((OptButton.Action)i);
                    }
                }
            }
            // Fold is enabled on every local turn, whatever the bits say.
            OptButton.EnableOptButton(OptButton.Action.ACT_FOLD);
            // The auto call runs only when this turn offers CALL and the toggle is on. It is
            // rescheduled for AUTO_CALL_TIME seconds from now.
            if (canExplicitlyBet && _autoCall)
            {
                CancelInvoke("InvokeAutoCall");
                Invoke("InvokeAutoCall", AUTO_CALL_TIME);
            }
        } else
        {
            // Wait other players' operations.
            OptButton.DisableOptButtons();
        }

        // "maxbet" and "maxallin" arrive as strings on every turn. An empty value fails long.Parse
        // and throws.
        _maxAnte = long.Parse(GameUtils.GetJsonStringSafely(data, "maxbet", string.Empty));
        _maxAllin = long.Parse(GameUtils.GetJsonStringSafely(data, "maxallin", string.Empty));
        InGamePlayerWidget localplayer = playerWidgets [0];
        if (player.IsLocalUser)
        {
            // On the turn that follows checking cards, "base" is not read again. This keeps an amount
            // the player has already raised with DOUBLE/LESS, and the checked-card doubling below
            // still applies. Only that turn: later turns (after a compare, or in the next round)
            // read "base" again.
            if (!Is_lookcard)
            {
                _refAnte = long.Parse(GameUtils.GetJsonStringSafely(data, "base", string.Empty));
                Is_doubleBet = false;
            }
            Is_lookcard = false;
            // Checked cards double both the stake and the cap. For example, base 100 and maxbet
            // 500 give _refAnte 200 and _maxAnte 1000. Since 200 is below 1000, DOUBLE is enabled
            // and LESS starts disabled.
            _refAnte = playerWidgets [0].HasCheckedCard ? _refAnte * 2 : _refAnte;
            InGameShowSelfGolds.intance.selfGold = _refAnte;
            _maxAnte = playerWidgets [0].HasCheckedCard ? _maxAnte * 2 : _maxAnte;
            MinRefAnte = _refAnte;
            if (_refAnte>=ClampAnte (_maxAnte ))
            {
                OptButton.DisableOptButton (OptButton.Action.ACT_DOUBLE);
                OptButton.DisableOptButton (OptButton.Action.ACT_LESS);
            }
            else
            {
                OptButton.EnableOptButton (OptButton.Action.ACT_DOUBLE);
                OptButton.DisableOptButton (OptButton.Action.ACT_LESS);
            }
        } else
        {
            // On another player's turn, _refAnte becomes that player's stake, doubled when that
            // player has checked cards.
            _refAnte = long.Parse(GameUtils.GetJsonStringSafely(data, "base", string.Empty));
            _refAnte = playerWidgets [localSeat].HasCheckedCard ? _refAnte * 2 : _refAnte;
        }
       
        long targetAnte = _refAnte;
        long maxAnteAllin = _maxAllin;
        // The all-in figure in the hint is doubled when the local player is alive and has checked
        // cards. For example, maxallin 500 is shown as 1000.
        if (localplayer.IsAlive && localplayer.HasCheckedCard)
        {
            targetAnte = _refAnte;
            maxAnteAllin = _maxAllin * 2;
        }
        dealer.UpdateCallHint(targetAnte, maxAnteAllin);
    }

    public void ShowCardHint()
    {
        dealer.ShowActionHint(Localization.Get("action_hint_show"));
    }

    /// <summary>
    /// Runs through Invoke by name, so PlaceTableAction, PlaceCompAction and player actions can
    /// cancel it with CancelInvoke.
    /// </summary>
    void InvokeAutoCall()
    {
        PlaceTableAction(OptButton.Action.ACT_CALL);
    }

    /// <summary>
    /// Returns true only when both the triggerState bit and DONE are set. Otherwise, if call is
    /// given, it schedules call after delayTime and returns false. That lets a caller pass itself
    /// in and retry until the state is reached.
    /// </summary>
    bool CheckGameStateAndDelayCallIfNeed(int triggerState, FrameDelayCall.DelayCall call = null, float delayTime = 0.5f)
    {
        if ((_gState & triggerState) > 0 && (_gState & State.DONE) > 0)
        {
            // OK
            return true;
        }
        if (call != null)
        {
            FrameDelayCall.AddTime(call, delayTime, this, true);
        }
        return false;
    }

    #endregion

    #region Pulic Operation

    /// <summary>
    /// Most actions send a CMD_CALL string at once and end the local turn. DOUBLE and LESS only
    /// change _refAnte and the two buttons, and send nothing. COMPARE sends once a target is known
    /// and returns early. ACT_AUTO_CALL returns without sending.
    /// </summary>
    public void PlaceTableAction(OptButton.Action action)
    {
        CancelInvoke("InvokeAutoCall");
        if (CheckIfLeavedGame())
            return;
        // Compare, double and less do not end the turn at this point, so the buttons stay enabled.
        // Compare waits for a target to be chosen. Double and less only change the local stake, so
        // the gestures stay on as well.
        if (action != OptButton.Action.ACT_COMPARE &&
            action != OptButton.Action.ACT_DOUBLE &&
            action != OptButton.Action.ACT_LESS)
        {
            OptButton.DisableOptButtons();
        }
        if (action != OptButton.Action.ACT_DOUBLE && action != OptButton.Action.ACT_LESS)
        {
            _canOperate = false;
        }
        string content = string.Empty;
        // The action's integer value, left-padded with zeros to four characters, so a value of 8
        // becomes "0008". The amount or target seat is appended after it.
        string type = ((int)action).ToString().PadLeft(4, '0');
        InGamePlayerWidget player = playerWidgets [0];
        if (player == null || !player.IsPlaying)
        {
            Log.Error("Player is not in game.");
        }
        long content_Anta = 0;
        bool isChecked = player.HasCheckedCard;
        switch (action)
        {
            // A call sends the code followed by the clamped stake, with no separator. After a
            // DOUBLE or LESS that left the stake above MinRefAnte, the DOUBLE code is sent in
            // place of the CALL code.
            case OptButton.Action.ACT_CALL:
                content_Anta = _refAnte;
                if (Is_doubleBet == true)
                {
                    type = ((int)OptButton.Action.ACT_DOUBLE).ToString().PadLeft(4, '0');
                } 
                content = type + ClampAnte(content_Anta);
                Is_doubleBet = false;
                Is_lookcard = false;
                InGameShowSelfGolds.intance.selfGold = content_Anta;
                break;
            // Doubles the stake up to the cap. For example, with MinRefAnte 100, _refAnte 100,
            // _maxAnte 300 and no all-in, one DOUBLE gives 200 and marks a raised call; a second
            // gives 400, which ClampAnte cuts to 300.
            case OptButton.Action.ACT_DOUBLE:
                content_Anta = _refAnte * 2;
                if (content_Anta > MinRefAnte)
                {
                    Is_doubleBet = true;
                }else
                {
                    Is_doubleBet = false;
                }
                InGameShowSelfGolds.intance.selfGold = ClampAnte(content_Anta);
                _refAnte = ClampAnte(content_Anta);
                break;
            // Halves the stake, but never below MinRefAnte. Continuing the example, 300 halves to
            // 150, which is still a raised call. Halving again gives 75, which falls back to
            // MinRefAnte 100 and makes the next call a plain call.
            case OptButton.Action.ACT_LESS:
                content_Anta = _refAnte / 2;
                if (content_Anta > MinRefAnte)
                {
                    Is_doubleBet = true;
                }else
                {
                    Is_doubleBet = false;
                }
                if (content_Anta <= MinRefAnte)
                {
                    InGameShowSelfGolds.intance.selfGold = ClampAnte(MinRefAnte);
                    
                    _refAnte = ClampAnte(MinRefAnte);
                }else
                {
                    _refAnte = ClampAnte (content_Anta );
                    InGameShowSelfGolds.intance.selfGold = ClampAnte (content_Anta );
                }
                Debug.LogError("ACT_CALL==>"+_refAnte+"/"+ClampAnte (content_Anta ));
                break;
            // The auto call toggle goes through OnAutoCall; this value itself is never sent.
            case OptButton.Action.ACT_AUTO_CALL:
                Log.Debug("This commond should never send to server.");
                return;
            // With more than two players alive, every alive opponent shows a chooser, and the
            // first one picked sends the compare. With two alive, the compare goes straight to the
            // only alive opponent.
            case OptButton.Action.ACT_COMPARE:
                int cnt = GetAlivePlayerCount();
                Log.Error("Alives Count:" + cnt);
                for (int seatIndex = 1; seatIndex < InGameNotifier.PLAYER_MAX_NUM; seatIndex++)
                {
                    InGamePlayerWidget compPlayer = playerWidgets [seatIndex];
                    if (compPlayer != null && compPlayer.IsAlive)
                    {
                        if (cnt > 2)
                        {
                            compPlayer.ShowCompChooser((int seat)=> {
                                // One of them comp success.
                                content = type + seat;
                                Log.Debug("Send Compare Commond:" + content);
                                GameApplication.SendCmdToServer(CmdType.CMD_CALL, content);
                                OptButton.DisableOptButtons();
                                dealer.ClearHighlight();
                            });
                        } else
                        {
                            // Just itself in the table
                            OptButton.DisableOptButtons();
                            // Sends the compare to the first alive opponent found; the break ends
                            // the search there.
                            content = type + compPlayer.Player.seat;
                            Log.Debug("Send Compare Commond:" + content);
                            GameApplication.SendCmdToServer(CmdType.CMD_CALL, content);
                            dealer.ClearHighlight();
                            break;
                        }
                    }
                }
                return;

            case OptButton.Action.ACT_FOLD:
                content = type;
                Log.Debug("fold:" + content);
                break;
            default:
                content = type;
                break;
        }
        // Marks the check, so the next local turn keeps the current _refAnte instead of reading
        // "base".
        if (action == OptButton.Action.ACT_CHECK)
        {
            Is_lookcard = true;
        }

        if (action != OptButton.Action.ACT_DOUBLE &&
            action != OptButton.Action.ACT_LESS)
        {
            UnityEngine.Debug.Log("Send Command:" + content);
            GameApplication.SendCmdToServer(CmdType.CMD_CALL, content);
            dealer.ClearHighlight();
        }
        else if (action == OptButton.Action.ACT_DOUBLE ||
            action == OptButton.Action.ACT_LESS)
        {
            // With the earlier example (cap 300, MinRefAnte 100): a stake of 300 disables DOUBLE
            // and enables LESS; 150 enables both; 100 or less disables LESS and enables DOUBLE.
            if (ClampAnte(content_Anta) >= ClampAnte(_maxAnte))
            {
                OptButton.DisableOptButton (OptButton.Action.ACT_DOUBLE);
                OptButton.EnableOptButton (OptButton.Action.ACT_LESS);
            }else if(ClampAnte(content_Anta) < ClampAnte(_maxAnte) && ClampAnte(content_Anta) > MinRefAnte)
            {
                OptButton.EnableOptButton (OptButton.Action.ACT_DOUBLE);
                OptButton.EnableOptButton (OptButton.Action.ACT_LESS);
            }else if (ClampAnte(content_Anta) <= MinRefAnte)
            {
                OptButton.DisableOptButton (OptButton.Action.ACT_LESS);
                OptButton.EnableOptButton (OptButton.Action.ACT_DOUBLE);
            }
        }
    }

    /// <summary>
    /// Used by the double-tap compare. It ends the local turn and cancels the auto call whether or
    /// not the target is still alive, but the command is sent only for an alive target.
    /// </summary>
    public void PlaceCompAction(InGamePlayerWidget toPlayer)
    {
        CancelInvoke("InvokeAutoCall");
        OptButton.DisableOptButtons();
        _canOperate = false;
        dealer.ClearHighlight();
        if (toPlayer.IsAlive)
        {
            string type = ((int)OptButton.Action.ACT_COMPARE).ToString().PadLeft(4, '0');
            string content = type + toPlayer.Player.seat;
            GameApplication.SendCmdToServer(CmdType.CMD_CALL, content);
        }
    }

    /// <summary>
    /// If no one has gone all-in, the result is the smaller of ante and the cap; the local turn has
    /// already doubled the cap once the local cards are checked, so it is not doubled again here. For
    /// example, ante 500 and a maxbet of 200 give 200 unchecked or 400 checked. After an all-in, the
    /// result is ante raised to at least _refAnte.
    /// </summary>
    private long ClampAnte(long ante)
    {
        // After an all-in the ante is only raised. For example, ante 200 with _refAnte 300 gives
        // 300.
        long targetAnte = Math.Max(ante, _refAnte);
        if (!_hasAllIn)
        {
            targetAnte = Math.Min(ante, _maxAnte);
        }
        return targetAnte;
    }

    /// <summary>
    /// Maps a server seat to its widget, or returns null when the seat has no UI seat in range.
    /// </summary>
    private InGamePlayerWidget GetGamePlayerBySeat(int seat)
    {
        int local = _gameNotifier.GetPlayerLocalSeat(seat);
        if (local >= 0 && local < InGameNotifier.PLAYER_MAX_NUM)
        {
            return playerWidgets[local];
        }
        return null;
    }

    /// <summary>
    /// 获取玩家有效玩家数
    /// </summary>
    public int GetAlivePlayerCount()
    {
        // Counts alive seats among all five widgets, including the local one.
        int cnt = 0;
        foreach (InGamePlayerWidget player in playerWidgets)
        {
            if (player.IsAlive)
            {
                ++cnt;
            }
        }
        return cnt;
    }

    /// <summary>
    /// Turning the toggle on during the local player's own turn, while actions are open, calls at
    /// once instead of waiting AUTO_CALL_TIME.
    /// </summary>
    public void OnAutoCall(bool isToogle)
    {
        _autoCall = isToogle;
        if (_autoCall && _gameNotifier.CurTurnLocalSeat == _gameNotifier.UserMeLocalSeat && _canOperate)
        {
            PlaceTableAction(OptButton.Action.ACT_CALL);
        }
    }

    /// <summary>
    /// Returning false keeps the back key from being handled by the parent as well.
    /// </summary>
    public bool OnBackKey()
    {
        LeaveGame();
        // Do not handle the back key event on parent. 
        return false;
    }

    public void OnLeaveGame()
    {
        LeaveGame();
    }

    /// <summary>
    /// A player who is still in the round must confirm first, unless the leave is forced. Every
    /// other path leaves at once. Each path sets LEAVED_GAME before switching scenes and calling
    /// Clean, so late events are dropped.
    /// </summary>
    public void LeaveGame(bool forceToLeave = false)
    {
        if (playerWidgets[0].IsPlaying)
        {
            if (!forceToLeave)
            {
                AlertDialogBuilder.Builde(transform).SetContent(Localization.Get("leave_game_hint")).SetNegativeButton(true).SetPositiveButton(true, (GameObject go) =>
                    {
                        _gState = State.STATE_LEAVED_GAME;
                        PlayerManager.AsyncUserInfoIfNeed();
                        GameApplication.GoToScene("HallScene");
                        Clean();
                    }).Show();
            } else
            {
                _gState = State.STATE_LEAVED_GAME;
                PlayerManager.AsyncUserInfoIfNeed();
                GameApplication.GoToScene("HallScene");
                Clean();
            }
        } else
        {
            _gState = State.STATE_LEAVED_GAME;
            PlayerManager.AsyncUserInfoIfNeed();
            GameApplication.GoToScene("HallScene");
            Clean();
        }
        // This is set on every call, including while the confirmation dialog is still open.
        TaskFrame.ShouldAsyncTask = true;

    }

    /// <summary>
    /// Splits the first six characters into three two-character card codes. For example, "A1B2C3"
    /// gives "A1", "B2" and "C3". An empty or null string gives null, and a string shorter than six
    /// characters throws.
    /// </summary>
    string[] ParseCardsArray(string cardsStr)
    {
        if (string.IsNullOrEmpty(cardsStr))
        {
            return null;
        } else
        {
            string[] cardsData = new string[3];
            cardsData [0] = cardsStr.Substring(0, 2);
            cardsData [1] = cardsStr.Substring(2, 2);
            cardsData [2] = cardsStr.Substring(4, 2);
            return cardsData;
        }
    }

    #endregion

    #region Clean

    /// <summary>
    /// Tears down the notifier, the chips, the event handlers, the back key and the connection,
    /// then asks for a GC pass. All of it runs inside one try, so a failing step is logged and the
    /// steps after it are skipped.
    /// </summary>
    public void Clean()
    {
        try
        {
            _gameNotifier.Clean();
            // This clears the shared GameApplication.sInGameNotifier as well.
            _gameNotifier = null;
            InGameShowSelfGolds.intance.selfGold = 0;
            // Clean up
            JettonPond.ClearJettons();
            Log.Info("InGameScreen => Clean() : unregister events.");
            UnRegisterGameEvent();
            UnRegisterTouchEvent();
            MonoApplication.UnregisteOnBackKeyListener(OnBackKey);
            Log.Info("InGameScreen => Clean() : Disconnect Socket if need.");
            GameApplication.sGameProxy.Disconnect();
            GameApplication.sInGameScreen = null;
            Log.Info("InGameScreen => Clean() : release resource.");
            System.GC.Collect();
            GameApplication.CollectResMem();
        } catch (Exception e)
        {
            Log.Exception(e);
        }
    }
    /// <summary>
    /// Resets the round through DelayCleanGameState and tells the notifier to clear its table
    /// state, but keeps the event handlers and the connection for the next table.
    /// </summary>
    public void ChangeTableClean()
    {
        try
        {
            InGameShowSelfGolds.intance.selfGold = 0;
            MinRefAnte = 0;
            // This may also force a leave when the local golds are below the room's lowGolds.
            DelayCleanGameState();
            dealer.ClearHighlight();
            _gameNotifier.ChangeTableClean();

            _isChangeTable = true;
            Debug.Log("玩家换桌");
        } catch (Exception e)
        {
            Log.Exception(e);
        }

    }
    #endregion

    #region Game code

    private void InternalDevTest()
    {
    }

    #endregion

    #region Locked Properties

    /// <summary>
    /// Pause bookkeeping for OnApplicationPause: the time the pause began, and whether a pause is
    /// open.
    /// </summary>
    private float _startPauseTime;
    private bool isPause;

    public bool Is_doubleBet   // true 表示双倍下注；false 表示原来下注；
     {
        get
        {
            return mIs_doubleBet;
        }
        set{ mIs_doubleBet = value;}
    }


    /// <summary>
    /// Holds the turn's "maxallin". It is doubled for checked cards when the all-in amount and the
    /// all-in hint are computed, and it is reset to 0 each round.
    /// </summary>
    private long maxAllin;
    private long _maxAllin
    {
        get { return maxAllin; }
        set { maxAllin = value; }
    }
    public bool HasAllIn
    {
        get { return _hasAllIn; }
    }

    #endregion
}
