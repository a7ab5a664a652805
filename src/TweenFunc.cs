/*
 * Drives an arbitrary callback from NGUI's tween timing. TweenFunc.Begin starts the tween on a
 * GameObject, and every update passes the eased factor and the finished flag to the stored
 * delegate.
 */
using UnityEngine;
public class TweenFunc : UITweener
{

    public delegate void UpdateFunc(float factor, bool isFinished);

    private UpdateFunc onUpdate;

    public TweenFunc()
    {
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (null != this.onUpdate) this.onUpdate(factor, isFinished);
    }

    public static TweenFunc Begin(GameObject go, float duration,
                                  UpdateFunc onUpdate)
    {
        // A null GameObject gives no tween and returns null.
        if (null == go) { return null; }

        TweenFunc comp = UITweener.Begin<TweenFunc>(go, duration);

        comp.onUpdate = onUpdate;

        return comp;
    }
}
