/*
 * A per-seat Unity widget for a three-card betting game: it shows one player's name, gold, avatar,
 * VIP mark, cards, bet chips, chat and action hints. Round progress is kept as a bit set in
 * _state. The State setter works out which bits were newly set and reacts to the first of DEALED,
 * FOLD, CHECKED or LOST it finds. Game-flow methods such as OnReadyToGame, PlaceBet, DoFold,
 * CheckCards and OnGameRoundEnd OR bits into State and change the player's gold, copying it into
 * PlayerManager.PlayerInfo when the seat is BOTTOM_CENTER. BettorHelper breaks a bet into chip
 * sprites and animates clones of a stub into a pool area. Reset, or Clean plus ResetUI, returns
 * the seat to IDEL between rounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InGamePlayerWidget : MonoBehaviour
{
    /// <summary>
    /// When the local seat receives its first card, OnAcceptCard tweens the widget to local
    /// position (-65, 0, 0). Any earlier offset is not added to this.
    /// </summary>
    private const int LOCAL_USER_POS_OFFSET = 65;

    /// <summary>
    /// Seat position. BOTTOM_CENTER alone makes IsLocalUser true and puts the cards in CAT_USER
    /// mode.
    /// </summary>
    public enum PDirection
    {
        DIRECTION_NONE = 0,
        BOTTOM_CENTER, 
        BOTTOM_LEFT, 
        LEFT_TOP, 
        RIGHT_TOP, 
        BOTTOM_RIGHT
    }

    /// <summary>
    /// Flags that are ORed together in _state. IDEL is the value with no bits set, so IsIdel tests
    /// for equality and does not mask.
    /// </summary>
    public struct PState
    {
        public const int IDEL = 0x00;
        public const int PREPARED = 1;
        public const int DEALED = 1 << 1;
        public const int GAME_OVER = 1 << 2;
        public const int CHECKED = 1 << 4;
        public const int COMPARING = 1 << 8;
        public const int ALL_IN = 1 << 9;
        public const int FOLD = 1 << 12;
        public const int LOST = 1 << 13;
        public const int WIN = 1 << 14;
    }

    /// <summary>
    /// Starts at DIRECTION_NONE. The Direction setter returns early when the value is unchanged, so
    /// cardsSet.category is first set when a different direction is assigned.
    /// </summary>
    private PDirection _direction;
    private int _state = PState.IDEL;

    public BettorHelper bettor;
    public PlayerInfoWidget playerInfoWidget;

    /// <summary>
    /// Serializable so its references can be filled in the Unity inspector. Each setter writes a
    /// single UI element.
    /// </summary>
    [System.Serializable]
    public class PlayerInfoWidget
    {
        public Transform parent;
        public AutoScrollingLabel playerName;
        public UITexture playerPic;
        public UISprite vipIndicator;
        public AutoScrollingLabel playerGolds;

        public void SetPlayerName(String name)
        {
            playerName.Text = name;
        }

        public void SetGolds(long golds)
        {
            // The amount goes through its decimal string before NumberUtil formats it for the
            // label.
            playerGolds.Text = NumberUtil.formatLongNumber(Convert.ToString(golds), 0);
        }

        public void SetAvatar(Texture texture)
        {
            playerPic.mainTexture = texture;
        }

        public void SetVip(bool isVip)
        {
            vipIndicator.gameObject.SetActive(isVip);
        }
    }

    /// <summary>
    /// Null until Player is assigned. PlaceBet, BettedNum, OnReadyToGame and the other gold methods
    /// dereference it.
    /// </summary>
    private InGameNotifier.InGamePlayerInfo _player;

    public CardsWidget cardsSet;
    public GameObject disableShadow;
    public UISprite cardIndicator;
    public GameObject bankerIndicator;
    public GameProp propButton;

    /// <summary>
    /// Turns a gold amount into 1, 2 and 5 chips times a power of ten, and animates clones of
    /// bettorStub into jettonsPool.
    /// </summary>
    [System.Serializable]
    public class BettorHelper
    {
        public const string JETTON_SPRITE_PREFIX = "jetton_";
        public const int MANTISSA_ONE = 1;
        public const int MANTISSA_TWO = 2;
        public const int MANTISSA_FIVE = 5;

        /// <summary>
        /// Chips run from 10^1 to 10^6, so an amount below 10 produces no chips.
        /// </summary>
        public const int EXPOENT_MAX = 6;
        public const int EXPOENT_MIN = 1;


        public UISprite bettorStub;
        public Transform jettonsPool;

        public class JettonBean
        {
            public int mantissa ;
            public int expoent = EXPOENT_MIN;

            public JettonBean(int m, int e)
            {
                mantissa = m;
                // Exponents outside the range are clamped. For example, JettonBean(5, 8) becomes 5
                // × 10^6.
                expoent = Mathf.Clamp(e, EXPOENT_MIN, EXPOENT_MAX);
            }

            public String sprite
            {
                get
                {
                    // Index = (exponent − 1) × 3, plus 0, 1 or 2 for mantissa 1, 2 or 5. For
                    // example, 2 × 10^3 gives 2 × 3 + 1 = 7, which is "jetton_7", and 5 × 10^6
                    // gives 17.
                    int result = (expoent - EXPOENT_MIN) * 3;
                    if (mantissa == MANTISSA_FIVE)
                    {
                        result += 2;
                    }
                    else
                    {
                        result += (mantissa - MANTISSA_ONE);
                    }
                    return JETTON_SPRITE_PREFIX + result;
                }
            }
        }

        /// <summary>
        /// A greedy split by leading digit that recurses on the lower digits. Trace for 3,700:
        /// rough 3 gives one 2×10^3 chip and one 1×10^3 chip. The call on 700 gives one 5×10^2 chip
        /// and one 2×10^2 chip. The call on 0 returns empty, because "0" has length 1 and the
        /// exponent is 0.
        /// </summary>
        public List<JettonBean> CreateJettonForGolds(long gold)
        {
            List<JettonBean> result = new List<JettonBean>();
            // The exponent is the digit count minus one. For example, 450 gives 2.
            int expoent = gold.ToString().Length - 1;
            if (expoent < EXPOENT_MIN)
            {
                return result;
            }

            if (expoent > EXPOENT_MAX)
            {
                // Keeps only the part below 10^7. The recursive call then handles it on the
                // ordinary path.
                long remainder = Mathf.FloorToInt(gold % Mathf.Pow(10, EXPOENT_MAX + EXPOENT_MIN));
                // Two "5 × 10^6" chips stand for each whole 10^7. For example, gold = 23,000,000
                // gives remainder 3,000,000 and topChipCount = 4, so four chips are passed as the
                // count.
                int topChipCount = (int)((gold - remainder) / Mathf.Pow(10, EXPOENT_MAX + EXPOENT_MIN) * 2);
                CreateJetton(result, BettorHelper.MANTISSA_FIVE, EXPOENT_MAX, topChipCount);
                result.AddRange(CreateJettonForGolds(remainder));
                return result;
            }

            // remained holds the digits below the leading one, and rough holds the leading digit.
            // For example, 7,300 gives rough 7 and remained 300.
            long remained = Mathf.FloorToInt(gold % Mathf.Pow(10, expoent));
            int rough = Mathf.FloorToInt(gold / Mathf.Pow(10, expoent));

            // A leading digit of 5 to 9 takes one five chip first, which leaves 0 to 4.
            if (rough >= BettorHelper.MANTISSA_FIVE)
            {
                CreateJetton(result, BettorHelper.MANTISSA_FIVE, expoent);
                rough -= BettorHelper.MANTISSA_FIVE;
            }

            // When the leading digit was exactly 5 nothing is left of it; the lower digits still
            // go to the recursive call.
            if (rough < BettorHelper.MANTISSA_ONE)
            {
                result.AddRange(CreateJettonForGolds(remained));
                return result;
            }

            // The remaining 1 to 4 becomes twos plus at most one one. A 4 gives two 2-chips and a
            // one-count of 0, and a 3 gives one of each.
            int twoChipCount = Mathf.FloorToInt(rough / 2);
            if (twoChipCount > 0)
            {
                CreateJetton(result, BettorHelper.MANTISSA_TWO, expoent, twoChipCount);
            }
            // The count here can be 0. CreateJetton then adds nothing, because its loop does not
            // run.
            CreateJetton(result, BettorHelper.MANTISSA_ONE, expoent, rough - twoChipCount * 2);


            result.AddRange(CreateJettonForGolds(remained));
            return result;
        }

        /// <summary>
        /// Appends count identical beans. A count of zero or less adds nothing.
        /// </summary>
        private void CreateJetton(List<JettonBean> dstList, int man, int exp, int count = 1)
        {
            for (; count > 0; count--)
            {
                dstList.Add(new JettonBean(man, exp));
            }
        }

        /// <summary>
        /// Does nothing without a pool. Each chip gets a random point within the pool widget's
        /// width and height around the pool's local position, at z = 1, and is then flown there
        /// over one tween of length 1.
        /// </summary>
        public void SprinkleJetton(long gold)
        {
            if (jettonsPool == null)
            {
                return;
            }
            UIWidget uiWidget = jettonsPool.GetComponent<UIWidget>();
            List<JettonBean> jettons = CreateJettonForGolds(gold);
            Vector3 localOrigin = jettonsPool.localPosition;
            foreach (JettonBean jetton in jettons)
            {
                // width and height are ints, so the int overload of Random.Range is used and the
                // offsets are whole numbers.
                float dX = UnityEngine.Random.Range(-1 * uiWidget.width / 2, uiWidget.width / 2);
                float dY = UnityEngine.Random.Range(-1 * uiWidget.height / 2, uiWidget.height / 2);
                Vector3 emptyPosition = new Vector3(localOrigin.x + dX, localOrigin.y + dY, 1f);

                Transform jettonObj = GetJettonObject(jetton);

                JettonPond.BetJetton(jettonsPool, jettonObj);
                // localOrigin is in the pool parent's space, so that parent's TransformPoint gives
                // the world target that is compared with jettonObj.position.
                Vector3 targetPos = jettonsPool.parent.transform.TransformPoint(emptyPosition);

                Quaternion targetRot = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f));
                // Each step lerps from the chip's current pose, so motion eases toward the target
                // and lands exactly on it when factor reaches 1.
                TweenFunc.Begin(jettonObj.gameObject, 1, (factor, isFinished) =>
                {
                    jettonObj.position = Vector3.Lerp(jettonObj.position, targetPos, factor);
                    jettonObj.localRotation = Quaternion.Lerp(jettonObj.localRotation, targetRot, factor);
                });
            }
        }

        /// <summary>
        /// Clones the stub under the stub's own parent, on its layer, so Clean can later find and
        /// remove the clone. The 0.5 scale is set after MakePixelPerfect, so it is the final scale.
        /// </summary>
        public Transform GetJettonObject(JettonBean jetton)
        {
            GameObject subStub = GameObject.Instantiate(bettorStub.gameObject) as GameObject;
            subStub.SetActive(true);
            Transform transform = subStub.transform;
            GameUtils.InitTransform(transform, this.bettorStub.transform.parent, 0, 0);
            subStub.layer = bettorStub.gameObject.layer;

            UISprite uiSprite = subStub.GetComponent<UISprite>();
            uiSprite.spriteName = jetton.sprite;
            uiSprite.MakePixelPerfect();
            transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            return transform;
        }

        /// <summary>
        /// Deactivates every transform under the stub's parent, including inactive ones, except the
        /// parent itself. It destroys all of them except the stub, which stays as an inactive
        /// template for GetJettonObject. Exceptions are caught and ignored.
        /// </summary>
        public void Clean()
        {
            try
            {
                Transform[] children = bettorStub.transform.parent.GetComponentsInChildren<Transform>(true);

                foreach (Transform child in children)
                {
                    if (child != null && !child.Equals(bettorStub.transform.parent))
                    {
                        child.gameObject.SetActive(false);

                        if (child.gameObject.GetInstanceID() != bettorStub.gameObject.GetInstanceID())
                        {
                            GameObject.Destroy(child.gameObject);
                        }
                    }
                }

                
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// A null value is ignored, and the previous player stays shown.
    /// </summary>
    public InGameNotifier.InGamePlayerInfo Player
    {
        set
        {
            if (value == null)
            {
                return;
            }
            _player = value;
            playerInfoWidget.SetPlayerName(_player.nickname);
            playerInfoWidget.SetGolds(_player.goldInGame);
            // The avatar is loaded once per player and then kept in cachedAvatar. A null texture
            // leaves the old picture in place and is not cached, so a later assignment tries
            // again. A picture that arrives after the seat got another player is only cached.
            if (_player.cachedAvatar == null)
            {
                // The player is copied into a local so that the callback tells whether the seat
                // still shows the player who asked for the picture, and caches it on that player.
                InGameNotifier.InGamePlayerInfo loading = _player;
                GameUtils.GetAvatarByName(loading.Username, delegate(Texture data)
                {
                    if (data != null)
                    {
                        if (loading == _player)
                        {
                            playerInfoWidget.SetAvatar(data);
                        }
                        loading.cachedAvatar = data;
                    }
                });
            }
            else
            {
                playerInfoWidget.SetAvatar(_player.cachedAvatar);
            }
            playerInfoWidget.SetVip(_player.isVip);
        }
        get
        {
            return _player;
        }
    }

    public UILabel chatBox;

    public bool HasCheckedCard
    {
        get
        {
            return (_state & PState.CHECKED) > 0;
        }
    }

    public bool HasDealed
    {
        get
        {
            return (_state & PState.DEALED) > 0;
        }
    }

    /// <summary>
    /// Starts true. DismissPlayer clears it and ShowPlayer sets it again.
    /// </summary>
    private bool _isShowing = true;
    public bool IsShowing
    {
        get
        {
            return _isShowing;
        }
    }

    public bool IsIdel
    {
        get
        {
            return _state == PState.IDEL;
        }
    }

    /// <summary>
    /// Round-end bits are only ORed in, so a state such as PREPARED|DEALED|GAME_OVER|WIN still
    /// counts as playing until State is replaced.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            if (!_isShowing)
            {
                return false;
            }

            return (_state & PState.PREPARED) > 0 || (_state & PState.DEALED) > 0 ||
                (_state & PState.CHECKED) > 0 || (_state & PState.ALL_IN) > 0 ||
                (_state & PState.COMPARING) > 0 || (_state & PState.FOLD) > 0;
        }
    }

    public bool IsLocalUser
    {
        get
        {
            return _direction == PDirection.BOTTOM_CENTER;
        }
    }

    public bool HasAllIn
    {
        get
        {
            return (_state & PState.ALL_IN) > 0;
        }
    }

    public bool HasFold
    {
        get
        {
            return (_state & PState.FOLD) > 0;
        }
    }

    public bool HasDefeat
    {
        get
        {
            return (_state & PState.LOST) > 0;
        }
    }

    /// <summary>
    /// Example: DEALED|CHECKED is alive, while DEALED|FOLD or DEALED|WIN is not. A seat that has
    /// not been dealt is never alive.
    /// </summary>
    public bool IsAlive
    {
        get
        {
            return (_state & PState.DEALED) > 0 && (_state & PState.FOLD) <= 0 && (_state & PState.LOST) <= 0 && (_state & PState.WIN) <= 0;
        }
    }


    public PDirection Direction
    {
        get
        {
            return _direction;
        }
        set
        {
            if (_direction == value)
            {
                return;
            }
            _direction = value;
            if (_direction == PDirection.BOTTOM_CENTER)
            {
                cardsSet.category = CardsWidget.CardsCategory.CAT_USER;
            }
            else
            {
                cardsSet.category = CardsWidget.CardsCategory.CAT_ENEMY;
            }

        }
    }

    /// <summary>
    /// newBits holds only the bits that turn on. For example, going from PREPARED (1) to
    /// PREPARED|DEALED (3) gives newBits = 2. Only the first match among DEALED, FOLD, CHECKED and
    /// LOST runs, so setting DEALED and FOLD in one assignment only shows the ante counter.
    /// Clearing bits changes nothing but the shadow.
    /// </summary>
    public int State
    {
        get
        {
            return _state;
        }
        set
        {
            if (_state == value)
            {
                return;
            }

            int newBits = ((~_state) & (value));
            _state = value;

            if (_state == PState.IDEL)
            {
                // The shadow is on only for IDEL here. The FOLD and LOST branches below turn it
                // back on.
                disableShadow.SetActive(true);
            }
            else
            {
                disableShadow.SetActive(false);
            }

            if ((newBits & PState.DEALED) > 0)
            {
                anteCounter.transform.parent.gameObject.SetActive(true);

            }
            else if ((newBits & PState.FOLD) > 0)
            {
                disableShadow.SetActive(true);
                cardsSet.FoldCards();
                if (IsLocalUser && HasCheckedCard)
                {
                    // For a local player who has checked, the indicator update is queued with a
                    // 0.5 delay instead of running at once.
                    FrameDelayCall.AddTime(new FrameDelayCall.DelayCall(delegate()
                    {
                        SetCardIndicator();
                    }), 0.5f);
                }
                else
                {
                    SetCardIndicator();
                }

            }
            else if ((newBits & PState.CHECKED) > 0)
            {
                // Only other seats get the "checked" indicator. SetCardIndicator also excludes the
                // local user in that branch.
                if (!IsLocalUser)
                {
                    SetCardIndicator();
                }
            }
            else if ((newBits & PState.LOST) > 0)
            {
                disableShadow.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Kept so that ResetUI can run the local-seat move backwards through Toggle and then drop it.
    /// </summary>
    private UITweener _localUserOfssetTweener;

    /// <summary>
    /// ResetUI runs while the old state is still set. State is then replaced, not ORed, so the
    /// previous round's bits are dropped. Player must be assigned, because its seat is compared
    /// with the banker seat.
    /// </summary>
    public void OnReadyToGame()
    {
        ResetUI();
        State = PState.PREPARED;
        if (GameApplication.sInGameNotifier.BankerSeat == Player.seat)
        {
            bankerIndicator.SetActive(true);
        }
        else
        {
            bankerIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// The card with index 2 marks the seat as dealt. The card with index 0 starts the local seat's
    /// move.
    /// </summary>
    public void OnAcceptCard(int index)
    {
        if (index == 2)
        {
            State |= PState.DEALED;
        }

        if (index == 0 && IsLocalUser)
        {
            Vector3 offset = Vector3.zero;
            offset.x -= LOCAL_USER_POS_OFFSET;
            _localUserOfssetTweener = TweenPosition.Begin(this.gameObject, 0.5f, offset);
        }

        cardsSet.ShowNormalCards(index);
    }

    /// <summary>
    /// The hint is shown whether or not PlaceBet accepted the amount, and the same holds in the two
    /// methods below.
    /// </summary>
    public void DoRaiseAnte(long gold)
    {
        PlaceBet(gold);
        ShowActionHint(Localization.Get("act_raise"));
    }

    public void DoCallAnte(long gold)
    {
        PlaceBet(gold);
        ShowActionHint(Localization.Get("act_call"));
    }

    public void DoAll_In(long gold)
    {
        PlaceBet(gold);
        ShowActionHint(Localization.Get("act_all_in"));
    }

    /// <summary>
    /// An amount above goldInGame is logged and nothing changes. Otherwise Golds is reduced, the
    /// label is refreshed, and BettedNum grows. For example, 200 already bet plus 100 gives 300 and
    /// the label "$ 300". Chips and audio follow.
    /// </summary>
    public void PlaceBet(long gold)
    {
        if (gold > _player.goldInGame)
        {
            Log.Error("The golds to bet is more than gold in handle:" + _player.goldInGame + "|" + gold);
            return;
        }
        _player.Golds -= gold;
        if (IsLocalUser)
        {
            PlayerManager.PlayerInfo.Golds = _player.Golds;
        }
        RefreshPlayerGolds();
        BettedNum += gold;
        bettor.SprinkleJetton(gold);
        InGameAudioHelper.PlayBetAudio();
    }

    public void DoFold()
    {
        State |= PState.FOLD;
        ShowActionHint(Localization.Get("act_fold"));
    }

    /// <summary>
    /// A second check is refused. A local user with missing cards or a wrong card count is only
    /// logged, and the cards are still passed on. Setting CHECKED then lets the State setter show
    /// the indicator for other seats.
    /// </summary>
    public void CheckCards(String[] cards = null)
    {
        if (HasCheckedCard)
        {
            Log.Error("User has checked card already.");
            return;
        }

        if (IsLocalUser)
        {
            if (cards == null || cards.Length != 3)
            {
                Log.Error("Local User can not check without specific cards");
            }
        }

        cardsSet.CheckCards(cards);
        State |= PState.CHECKED;
        ShowActionHint(Localization.Get("act_check"));
    }

    /// <summary>
    /// A null target returns before any charge. Targeting this same widget still deducts costChip,
    /// but no animation plays.
    /// </summary>
    public void UserProp(int propId, InGamePlayerWidget toPlayer, long costChip)
    {
        if (toPlayer == null)
        {
            return;
        }
        _player.Golds -= costChip;
        if (IsLocalUser)
        {
            PlayerManager.PlayerInfo.Golds = _player.Golds;
        }
        RefreshPlayerGolds();

        if (Equals(toPlayer))
        {
            return;
        }

        propButton.ShowPropAnim(propId, this.transform, toPlayer.transform);
    }

    /// <summary>
    /// Bad cards are only logged. A local user who has already checked returns early. Any other
    /// seat hides its ante counter and indicator before showing the cards.
    /// </summary>
    public void ShowCardsAfterComp(String[] cards)
    {
        if (cards == null || cards.Length != 3)
        {
            Log.Error("Local User can not check without specific cards");
        }
        
        if (IsLocalUser && HasCheckedCard)
        {
            Log.Debug("Local User do not need showCards");
            return;
        }

        anteCounter.transform.parent.gameObject.SetActive(false);
        cardIndicator.gameObject.SetActive(false);
        cardsSet.ShowCards(cards);
    }

    public CompIndicator compIndicator;

    /// <summary>
    /// onChoose is replaced on each call, so only the latest listener runs. It receives this seat's
    /// number, or 0 when no player is set.
    /// </summary>
    public void ShowCompChooser(IntDelegate listener)
    {
        compIndicator.ShowCompChooser();
        compIndicator.onChoose = delegate()
        {
            if (listener != null)
            {
                listener(Player != null ? Player.seat : 0);
            }
            ShowActionHint(Localization.Get("act_compare"));
        };
    }

    public void CloseCompChooser()
    {
        compIndicator.CloseCompChooser();
    }

    /// <summary>
    /// With time at 0 or below, the VS indicator stays open and this method never calls onClose.
    /// </summary>
    public void ShowInComparing(float time = 0, VoidDelegate onClose = null)
    {
        State |= PState.COMPARING;
        compIndicator.ShowVsIndicator();
        if (time > 0)
        {
            FrameDelayCall.AddTime(new FrameDelayCall.DelayCall(delegate()
            {
                compIndicator.CloseVsIndicator();
                if (onClose != null) onClose();
            }), time);
        }
    }

    /// <summary>
    /// The LOST bit turns on the shadow through the State setter. SetCardIndicator shows the "lost"
    /// sprite only if COMPARING is also set.
    /// </summary>
    public void OnCompLose()
    {
        State |= PState.LOST;
        SetCardIndicator();
    }

    /// <summary>
    /// GAME_OVER is set first, so later SetCardIndicator calls hide the indicator. Winning sets
    /// WIN, which triggers none of the State setter branches. Losing sets LOST, which turns the
    /// shadow on.
    /// </summary>
    public void OnGameRoundEnd(bool win, int exp)
    {
        State |= PState.GAME_OVER;
        _player.GameRounds++;
        if (IsLocalUser)
        {
            PlayerManager.PlayerInfo.GameRounds = _player.GameRounds;
        }

        if (win)
        {
            State |= PState.WIN;
            // TotalAnte goes through its string form to a float, is multiplied by
            // PlayerManager.PlayerInfo.pumpingrate (read for every seat), and is floored. For
            // example, a pot of 1,000 at a rate of 0.05 gives 50, so the winner gains 950.
            long FloorOfGold = long.Parse(Mathf.FloorToInt(float.Parse(Convert.ToString(GameApplication.sInGameNotifier.TotalAnte)) * PlayerManager.PlayerInfo.pumpingrate).ToString());
             Debug.Log("1______________"+PlayerManager.PlayerInfo.pumpingrate);
             Debug.Log("2______________"+float.Parse(Convert.ToString(GameApplication.sInGameNotifier.TotalAnte)));             
             Debug.Log("3______________"+Mathf.FloorToInt(float.Parse(Convert.ToString(GameApplication.sInGameNotifier.TotalAnte)) * PlayerManager.PlayerInfo.pumpingrate).ToString());
            _player.Golds += GameApplication.sInGameNotifier.TotalAnte - FloorOfGold;//抽水
            _player.Exps += exp;
            _player.WinRounds++;
            if (IsLocalUser)
            {
                PlayerManager.PlayerInfo.Golds = _player.Golds;
                PlayerManager.PlayerInfo.WinRounds = _player.WinRounds;
                PlayerManager.PlayerInfo.Exps = _player.Exps;
            }
            RefreshPlayerGolds();
            Debug.Log("……………………………………………………………………===>/"+FloorOfGold);
        }
        else
        {
            State |= PState.LOST;
        }
    }

    /// <summary>
    /// Requires actMessager. A clone is placed under this widget at the messager's world position.
    /// Over 0.8 it fades from alpha 1 to 0 and rises 70 units, and it is destroyed when the tween
    /// finishes.
    /// </summary>
    public void ShowActionHint(String msg)
    {
        Assertor.Assert(actMessager != null);
        GameObject hint = GameObject.Instantiate(actMessager.gameObject) as GameObject;
        Transform trans = hint.transform;
        GameUtils.InitTransform(trans, transform, 0, 0);
        trans.position = actMessager.transform.position;
        UILabel label = hint.GetComponent<UILabel>();
        label.text = msg;
        hint.SetActive(true);
        Vector3 pos = trans.localPosition;
        pos.y += 70;
        TweenFunc.Begin(hint, .8f, delegate(float factor, bool isFinished)
        {
            float alpha = Mathf.Lerp(1, 0, factor);
            label.alpha = alpha;
            trans.localPosition = Vector3.Lerp(trans.localPosition, pos, factor);
            if (isFinished)
            {
                GameObject.Destroy(hint);
            }
        });
    }

    public void ShowChatMsg(string msg)
    {
        chatBox.text = msg;
        // Any tweener already on the chat box is disabled before the 3-long display tween hides
        // the box at its end.
        UITweener tweener = chatBox.GetComponent<UITweener>();
        if (tweener != null)
        {
            tweener.enabled = false;
        }
        chatBox.gameObject.SetActive(true);
        TweenFunc.Begin(chatBox.gameObject, 3, delegate(float factor, bool isFinished)
        {
            if (isFinished)
            {
                chatBox.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Chooses the first that applies: game over hides the indicator, then fold, then lost while
    /// COMPARING, then checked for other seats, and otherwise it is hidden. Fold and lost choose
    /// the zh_CN, zh_TW or _EN sprite. Checked uses _EN only for "English".
    /// </summary>
    private void SetCardIndicator()
    {
        if ((State & PState.GAME_OVER) > 0)
        {
            cardIndicator.gameObject.SetActive(false);
            return;
        }


        if (HasFold)
        {
            if (Localization.language == "zh_CN")
            {
                cardIndicator.spriteName = "bg_card_fold";
            }
            else if (Localization.language == "zh_TW")
            {
                cardIndicator.spriteName = "bg_card_fold_TW";
            }
            else
            {
                cardIndicator.spriteName = "bg_card_fold_EN";
            }

            cardIndicator.gameObject.SetActive(true);
        }
        else if (HasDefeat && (State & PState.COMPARING) > 0)
        {
            if (Localization.language == "zh_CN")
            {
                cardIndicator.spriteName = "bg_card_lost";
            }
            else if (Localization.language == "zh_TW")
            {
                cardIndicator.spriteName = "bg_card_lost_TW";
            }
            else
            {
                cardIndicator.spriteName = "bg_card_lost_EN";
            }
            cardIndicator.gameObject.SetActive(true);
        }
        else if (HasCheckedCard && !IsLocalUser)
        {
            if (Localization.language == "English")
            {
                cardIndicator.spriteName = "bg_card_checked_EN";
            }
            else
            {
                cardIndicator.spriteName = "bg_card_checked";
            }
            cardIndicator.gameObject.SetActive(true);
        }
        else
        {
            cardIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The given state replaces the whole bit set before the cards are reset and the indicator
    /// refreshed.
    /// </summary>
    public void ShowPlayer(int state = PState.IDEL)
    {
        anteCounter.transform.parent.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        _isShowing = true;
        State = state;
        cardsSet.Reset();
        SetCardIndicator();
    }

    public void RefreshPlayerGolds()
    {
        playerInfoWidget.SetGolds(_player.Golds);
    }

    public void ShowPlayerInfoDefail()
    {
        UIFrame popUpView = null;
        Transform parent = GameUtils.GetRootPanel().transform;
        if (IsLocalUser)
        {
            popUpView = UIFrame.ShowFrame(Res.Prefabs.USER_INFO_PANEL, parent, UIFrame.ShowStyle.STYLE_FADE_IN_OUT);
        }
        else
        {
            popUpView = UserInfoFrame.ShowEnemyDetail();
        }
        if (popUpView != null)
        {
            ((UserInfoFrame)popUpView).UserInfo = _player;
        }
    }

    /// <summary>
    /// State is reset before the UI, so ResetUI's SetCardIndicator sees IDEL. No branch matches
    /// then, and the indicator is hidden.
    /// </summary>
    public void Reset()
    {
        ResetStateAndData();
        ResetUI();
    }

    private void ResetStateAndData()
    {
        State = PState.IDEL;
        BettedNum = 0;
    }

    /// <summary>
    /// Other seats get their prop button set back to Normal, while the local seat has its position
    /// tween reversed.
    /// </summary>
    private void ResetUI()
    {
        SetCardIndicator();
        cardsSet.Reset();
        anteCounter.transform.parent.gameObject.SetActive(false);
        bettor.Clean();
        bankerIndicator.SetActive(false);
        if (!IsLocalUser)
        {
            propButton.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
        }
        else if(_localUserOfssetTweener != null)
        {
            _localUserOfssetTweener.Toggle();
            _localUserOfssetTweener = null;
        }
    }

    /// <summary>
    /// Clearing _isShowing makes IsPlaying false whatever the state bits are.
    /// </summary>
    public void DismissPlayer()
    {
        this.gameObject.SetActive(false);
        _isShowing = false;
    }

    /// <summary>
    /// The amount lives in Player.BetAnte, not in the widget, so reading or writing it needs a
    /// player. The setter also writes "$ " plus the value to the label.
    /// </summary>
    public long BettedNum
    {
        set
        {
            Player.BetAnte = value;
            anteCounter.text = "$ " + value;
        }
        get
        {
            return Player.BetAnte;
        }
    }

    public UILabel anteCounter;

    public UILabel actMessager;

    /// <summary>
    /// Resets state and bet amount like ResetStateAndData, but leaves the cards, chips and
    /// indicators as they are.
    /// </summary>
    public void Clean()
    {
        State = InGamePlayerWidget.PState.IDEL;
        BettedNum = 0;
    }
}
