// Stand-in for NGUI's UIScrollView: names the panel that clips the scrolled content (there is no
// dragging; the game moves the content and the clip offset itself).
using UnityEngine;

public class UIScrollView : MonoBehaviour {
    public UIPanel panel {
        get { return GetComponent<UIPanel>(); }
    }
}
