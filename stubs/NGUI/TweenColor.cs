// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object; with none, it
// only keeps the value.
using UnityEngine;

public class TweenColor : UITweener {
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;
    Color mValue = Color.white;

    UIWidget widget {
        get {
            if (mWidget == null) mWidget = GetComponent<UIWidget>();
            return mWidget;
        }
    }

    public Color value {
        get { UIWidget w = widget; return w != null ? w.color : mValue; }
        set {
            mValue = value;
            UIWidget w = widget;
            if (w != null) w.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) {
        value = new Color(Lerp(from.r, to.r, factor), Lerp(from.g, to.g, factor),
            Lerp(from.b, to.b, factor), Lerp(from.a, to.a, factor));
    }
}
