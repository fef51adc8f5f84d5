// Stand-in for NGUI's UITweener: the base of the tweens. While enabled it moves a factor from 0 to 1
// over game time (after an optional delay) and samples its value each Update; a Once tween then
// samples the end value, disables itself and runs its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public enum Style { Once, Loop, PingPong }

    // The tween whose onFinished delegates are running.
    public static UITweener current;

    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor = 0f;
    float mDirection = 1f;
    float mDelayLeft;
    bool mStarted;

    public float tweenFactor {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    // Rewinds to the start value; the delay counts again from the next Update.
    public void ResetToBeginning() {
        mStarted = false;
        mFactor = 0f;
        mDirection = 1f;
        Sample(mFactor, false);
    }

    public void Sample(float factor, bool isFinished) {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    // Exact at both ends, so the last sample lands on the end value.
    protected static float Lerp(float from, float to, float factor) {
        return from * (1f - factor) + to * factor;
    }

    protected void Update() {
        float delta = Time.deltaTime;
        if (!mStarted) {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f) {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f) return;
            delta = -mDelayLeft;
            mDelayLeft = 0f;
        }

        mFactor += duration > 0f ? mDirection * delta / duration : 1f;
        if (style == Style.Loop) {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        } else if (style == Style.PingPong) {
            if (mFactor > 1f) {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mDirection = -1f;
            } else if (mFactor < 0f) {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mDirection = 1f;
            }
        }

        if (style == Style.Once && mFactor >= 1f) {
            mFactor = 1f;
            Sample(1f, true);
            enabled = false;
            if (current == null) {
                current = this;
                try { EventDelegate.Execute(onFinished); }
                finally { current = null; }
            }
        } else {
            Sample(mFactor, false);
        }
    }

    protected void OnDisable() {
        mStarted = false;
    }
}
