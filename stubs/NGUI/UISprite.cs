// Stand-in for NGUI's UISprite: a widget that names the atlas sprite it shows (there is no renderer).
using UnityEngine;

public class UISprite : UIWidget {
    [SerializeField] string mSpriteName;

    public string spriteName {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
