// Stand-in for NGUI's UILabel: a widget that holds text and a font size (there is no renderer).
using UnityEngine;

public class UILabel : UIWidget {
    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;

    public string text {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize {
        get { return mFontSize; }
        set { mFontSize = value; }
    }
}
