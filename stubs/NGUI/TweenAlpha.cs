// Stand-in for NGUI's TweenAlpha: tweens the alpha of the UIRect (panel or widget) on its object,
// or of the first one below it; with none, it only keeps the value.
using UnityEngine;

public class TweenAlpha : UITweener {
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;
    float mValue = 1f;

    UIRect rect {
        get {
            if (mRect == null) {
                mRect = GetComponent<UIRect>();
                if (mRect == null) mRect = GetComponentInChildren<UIRect>();
            }
            return mRect;
        }
    }

    public float value {
        get { UIRect r = rect; return r != null ? r.alpha : mValue; }
        set {
            mValue = value;
            UIRect r = rect;
            if (r != null) r.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) {
        value = Lerp(from, to, factor);
    }
}
