// Stand-in for NGUI's UIButton: answers the OnClick message by running its onClick delegates,
// and shows its normal sprite name on the UISprite of its object.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] string mNormalSprite;

    public string normalSprite {
        get { return mNormalSprite; }
        set {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    void OnClick() {
        if (enabled) EventDelegate.Execute(onClick);
    }
}
