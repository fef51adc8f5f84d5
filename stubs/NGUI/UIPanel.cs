// Stand-in for NGUI's UIPanel: the alpha, depth and clipping state of a group of widgets
// (there is no renderer, so clipping is only kept, never applied).
using UnityEngine;

public class UIPanel : UIRect {
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;
    [SerializeField] Vector2 mClipOffset;
    [SerializeField] Vector4 mClipRange;

    public override float alpha {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Vector2 clipOffset {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    // Centre x, y and size x, y of the clipping rectangle.
    public Vector4 baseClipRegion {
        get { return mClipRange; }
        set { mClipRange = value; }
    }
}
