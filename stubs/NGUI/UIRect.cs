// Stand-in for NGUI's UIRect: the base of widgets and panels, holding an alpha that multiplies
// down the hierarchy (there is no renderer, and no anchoring).
using UnityEngine;

public abstract class UIRect : MonoBehaviour {
    public abstract float alpha { get; set; }

    // Own alpha times the final alpha of the nearest UIRect above this object.
    public float finalAlpha {
        get {
            Transform p = transform.parent;
            UIRect parentRect = p != null ? NGUITools.FindInParents<UIRect>(p.gameObject) : null;
            return parentRect != null ? alpha * parentRect.finalAlpha : alpha;
        }
    }

    public void ResetAnchors() { }
}
