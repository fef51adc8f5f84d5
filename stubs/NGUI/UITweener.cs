// Stand-in for NGUI's UITweener: the base of the tweens. While enabled it moves a factor from 0 to 1
// over game time and samples its value each Update; a Once tween then
// samples the end value, disables itself and runs its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public enum Style { Once, PingPong }

    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor = 0f;
    float mDirection = 1f;

    // Rewinds to the start value.
    public void ResetToBeginning() {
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
        mFactor += duration > 0f ? mDirection * Time.deltaTime / duration : 1f;
        if (style == Style.PingPong) {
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
            EventDelegate.Execute(onFinished);
        } else {
            Sample(mFactor, false);
        }
    }
}
