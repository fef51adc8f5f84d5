// Stand-in for NGUI's UIRoot: the top of a UI hierarchy; active roots are listed, and one UI
// unit is one screen pixel.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour {
    public static List<UIRoot> list = new List<UIRoot>();

    public float pixelSizeAdjustment {
        get { return 1f; }
    }

    void OnEnable() {
        list.Add(this);
    }

    void OnDisable() {
        list.Remove(this);
    }
}
