// Stand-in for NGUI's UIToggle: an on/off state flipped by the OnClick message; each change runs
// its onChange delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour {
    // The toggle whose onChange delegates are running.
    public static UIToggle current;

    // The state the toggle has when it starts.
    public bool startsActive = false;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;
    bool mStarted;

    public bool value {
        get { return mStarted ? mIsActive : startsActive; }
        set {
            if (!mStarted) { startsActive = value; return; }
            if (mIsActive == value) return;
            mIsActive = value;
            UIToggle prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = prev; }
        }
    }

    void Start() {
        if (mStarted) return;
        mStarted = true;
        mIsActive = startsActive;
    }

    void OnClick() {
        if (!enabled) return;
        if (!mStarted) Start();
        value = !value;
    }
}
