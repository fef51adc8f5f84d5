// Stand-in for NGUI's UIButton: answers the OnClick message by running its onClick delegates,
// and shows its normal sprite name on the UISprite of its object.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
    // The button whose onClick delegates are running.
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;
    [SerializeField] bool mIsEnabled = true;

    public string normalSprite {
        get { return mNormalSprite; }
        set {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    public bool isEnabled {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; }
    }

    void OnClick() {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
