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

    private int _current;

    void Awake() {
        instance = this;
        ChangeBGNormal();
    }

    public void ChangeBG() {
        SetBG((_current + 1) % _backgrounds.Length);
    }

    public void ChangeBGNormal() {
        SetBG(0);
    }

    public string CurrentBG() {
        return bg.spriteName;
    }

    private void SetBG(int index) {
        _current = index;
        bg.spriteName = _backgrounds[index];
        staticBG.spriteName = _backgrounds[index];
    }
}
