/*
 * A two-state switch drawn as an "on" sprite and an "off" sprite that share one track, with an
 * indicator knob. The split point between the two sprites and the knob's position follow a single
 * 0..1 value. A click flips the state and tweens that value through TweenFunc. Dragging moves it
 * directly, and releasing either settles at an end or tweens to the nearer one. isProcessing
 * blocks clicks while a tween runs, and onToggled fires whenever the state changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ToggleButton : UIWidgetContainer
{

    public UISprite onSprite;

    public UISprite offSprite;

    public Transform indicator;

    public enum State
    {
        ON,
        OFF,
    }

    public State state;

    Vector3 _off_indecator_pos;

    Vector3 _on_indecator_pos;

    bool isProcessing = false;

    public VoidDelegate onToggled;

    private float SWITCH_TIME = 0.3f;

    void Start()
    {
        // NGUI local corners run bottom-left, top-left, top-right, bottom-right, so index 0 gives
        // left and bottom and index 2 gives right and top.
        Vector3[] corners
            = (null == onSprite) ? offSprite.localCorners : onSprite.localCorners;

        float left = corners[0].x;
        float bottom = corners[0].y;

        float right = corners[2].x;
        float top = corners[2].y;

        this._off_indecator_pos
            = new Vector3(left, (bottom + top) /  2, indicator.localPosition.z);

        this._on_indecator_pos
            = new Vector3(right, (bottom + top) / 2, indicator.localPosition.z);

        UIWidget wid = indicator.GetComponent<UIWidget>();

        // Shifts each end position inward by the indicator's pivot so it stays inside the track:
        // the off end by the part left of the pivot, the on end by the part right of it.
        // For example, with a centre pivot (0.5, 0.5) and width 40, the off position moves right
        // by 20, the on position moves left by 20, and y is unchanged.
        if (null != wid)
        {
            Vector2 pivotFactor = wid.pivotOffset;

            this._off_indecator_pos.x += pivotFactor.x * wid.width;

            // For a bottom pivot (y 0) and height 30, the knob moves down 15 so it stays centred
            // on the track's midline.
            this._off_indecator_pos.y += (pivotFactor.y - 0.5f) * wid.height;

            this._on_indecator_pos.x -= (1f - pivotFactor.x) * wid.width;

            this._on_indecator_pos.y += (pivotFactor.y - 0.5f) * wid.height;
        }

        this.indicator.localPosition = (State.ON == this.state) ? _on_indecator_pos : _off_indecator_pos;

        // A full-factor, finished update draws both sprites for the current state and clears
        // isProcessing.
        ForceUpdate(1.0f, true);
    }

    void OnClick()
    {
        if (this.isProcessing)
        {
            return;
        }

        // The state flips before the tween starts, so ForceUpdate animates toward the new state.
        // onToggled fires right away, not when the animation ends.
        this.state = (State.OFF == state) ? State.ON : State.OFF;

        this.isProcessing = true;

        TweenFunc.UpdateFunc tween_func = ForceUpdate;

        UITweener tween = TweenFunc.Begin(gameObject, this.SWITCH_TIME,
                                          tween_func);

        if (null != onToggled)
        {
            onToggled();
        }
    }

    void ForceUpdate(float factor, bool isFinished)
    {
        if (isFinished)
        {
            this.isProcessing = false;
        }

        // The factor runs from 0 to 1 over the tween. In the ON case at 0.25, the on sprite draws
        // the left 25%, the off sprite the rest, and the knob is a quarter of the way from off to
        // on. The OFF case mirrors this.
        if (State.OFF == this.state)
        {
            this.onSprite.drawRegion = new Vector4(0, 0, 1.0f - factor, 1);

            this.offSprite.drawRegion = new Vector4(1.0f - factor, 0, 1, 1);

            this.indicator.localPosition
                = Vector3.Lerp(_on_indecator_pos, _off_indecator_pos, factor);
        }
        else if (State.ON == this.state)
        {
            this.onSprite.drawRegion = new Vector4(0, 0, factor, 1);

            this.offSprite.drawRegion = new Vector4(factor, 0, 1, 1);

            this.indicator.localPosition
                = Vector3.Lerp(_off_indecator_pos, _on_indecator_pos, factor);
        }
    }

    private float mDragValue;

    private float DragValue
    {
        get
        {
            return this.mDragValue;
        }

        set
        {
            // Clamping to 0..1 keeps the knob and the split point inside the track.
            this.mDragValue = Mathf.Clamp01(value);

            this.onSprite.drawRegion = new Vector4(0, 0, this.mDragValue, 1);

            this.offSprite.drawRegion = new Vector4(this.mDragValue, 0, 1, 1);

            this.indicator.localPosition
                = Vector3.Lerp(_off_indecator_pos, _on_indecator_pos,
                               this.mDragValue);
        }
    }

    private bool mDragStard = false;

    void OnDrag(Vector2 delta)
    {
        if (!this.mDragStard)
        {
            this.mDragStard = true;

            // The first drag event seeds the value from the current state: 1 for ON, 0 for OFF.
            this.mDragValue = (State.ON == this.state) ? 1.0f : 0.0f;
        }

        this.indicator.localPosition += (Vector3)delta;

        // Converts horizontal drag distance to a fraction of the track width. On a 100-wide
        // sprite, a 25-unit move adds 0.25.
        DragValue += (delta.x / onSprite.width);
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed && this.mDragStard)
        {
            this.mDragStard = false;

            State oldState = this.state;

            bool needJump = true;

            // A drag that reached a clamped end sets the state directly with no tween.
            if (DragValue >= 1.0f)
            {
                this.state = State.ON;

                needJump = false;
            }
            else if (DragValue <= 0.0f)
            {
                this.state = State.OFF;

                needJump = false;
            }

            if (!needJump)
            {
                mDragValue = 0.0f;

                this.isProcessing = false;

                if (null != this.onToggled && oldState != this.state)
                {
                    this.onToggled();
                }

                return;
            }

            float fromV = DragValue;

            float toV = DragValue;

            // Otherwise the nearer end wins, and a value of exactly 0.5 goes OFF.
            if (DragValue > 0.5f)
            {
                this.state = State.ON;

                toV = 1.0f;
            }
            else
            {
                this.state = State.OFF;

                toV = 0.0f;
            }

            if (null != this.onToggled && oldState != this.state)
            {
                this.onToggled();
            }

            // The tween time is proportional to the distance left. Releasing at 0.7 goes ON over
            // 0.3 × 0.3 = 0.09 seconds.
            float duration = (State.ON == this.state) ? this.SWITCH_TIME * (1.0f - DragValue)
                                            : this.SWITCH_TIME * DragValue;

            this.isProcessing = true;

            TweenFunc.Begin(gameObject, duration,
                            delegate(float interpFactor, bool _isFinished) {

                                DragValue = Mathf.Lerp(fromV, toV, interpFactor);

                                if (_isFinished)
                                {
                                    mDragValue = 0.0f;

                                    this.isProcessing = false;
                                }
                            });
        }
    }

}
