// Stand-in for NGUI's UIWidget: a rectangle with size, colour and depth (there is no renderer).
using UnityEngine;

public class UIWidget : UIRect {
    public delegate bool HitCheck(Vector3 worldPos);

    // Extra test for a touch on this widget; null means any point counts.
    public HitCheck hitCheck;

    [SerializeField] Color mColor = Color.white;
    [SerializeField] int mWidth = 100;
    [SerializeField] int mHeight = 100;
    [SerializeField] int mDepth = 0;

    public Color color {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int width {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public int height {
        get { return mHeight; }
        set { mHeight = value; }
    }

    public int depth {
        get { return mDepth; }
        set { mDepth = value; }
    }

    // Shown when its object is active, the widget enabled, and its final alpha above zero.
    public bool isVisible {
        get { return NGUITools.GetActive(this) && finalAlpha > 0f; }
    }

    public void MarkAsChanged() { }
}
