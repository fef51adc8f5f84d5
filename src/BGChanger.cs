using System;
using UnityEngine;

/// <summary>
/// The game's background: switched in turn through its backgrounds, and set back to the normal
/// one, the first of the list.
/// </summary>
public class BGChanger : MonoBehaviour {
    public static BGChanger instance;

    public UISprite bg;
    public UISprite staticBG;

    [SerializeField]
    private string[] _backgrounds;

    void Awake() {
        instance = this;
        ChangeBGNormal();
    }

    /// <summary>
    /// The next background after the one shown (the pause may have put back an earlier one).
    /// </summary>
    public void ChangeBG() {
        SetBG((Array.IndexOf(_backgrounds, bg.spriteName) + 1) % _backgrounds.Length);
    }

    public void ChangeBGNormal() {
        SetBG(0);
    }

    public string CurrentBG() {
        return bg.spriteName;
    }

    private void SetBG(int index) {
        bg.spriteName = _backgrounds[index];
        staticBG.spriteName = _backgrounds[index];
    }
}
