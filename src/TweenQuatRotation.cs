/*
 * Tweens a transform's local rotation between two quaternions. Begin records the current rotation
 * as the start, and each update blends toward the target with Quaternion.Lerp.
 */
using System;
using UnityEngine;

public class TweenQuatRotation : UITweener
{
    Quaternion _fromQuat;
    Quaternion _toQuat;

    Transform mTrans;

    public Transform
        cachedTransform
    {
        get
        {
            // Looks up the Transform on first use and reuses it on later calls.
            if (null == this.mTrans)
            {
                this.mTrans = this.transform;
            }

            return this.mTrans;
        }
    }

    public Quaternion value { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }

    [Obsolete("Use 'value' instead")]
    public Quaternion rotation { get { return value; } set { this.value = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = Quaternion.Lerp(_fromQuat, _toQuat, factor); }

    public static TweenQuatRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenQuatRotation comp = UITweener.Begin<TweenQuatRotation>(go, duration);
        // The start is captured from the current rotation at Begin, so the tween always starts
        // where the object already is.
        comp._fromQuat = comp.value;
        comp._toQuat = rot;

        // A zero or negative duration applies the target at once and disables the tweener, so no
        // further updates run.
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
