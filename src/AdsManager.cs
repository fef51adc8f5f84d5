using UnityEngine;

/// <summary>
/// Shows and hides the ad banner unless ads were bought off, and shares a screenshot.
/// </summary>
public class AdsManager : MonoBehaviour {
    public static AdsManager Instance { get; private set; }

    /// <summary>
    /// Set once the "no ads" purchase is found in the store's inventory.
    /// </summary>
    public bool IsDisabled { get; set; }

    void Awake() {
        Instance = this;
    }

    public void ShowBanner() {
        if (!IsDisabled) {
            AddealHandler.Show(true);
        }
    }

    public void HideBanner() {
        AddealHandler.Show(false);
    }

    public void Share() {
        StartCoroutine(ShareItManager.instance.Share_Image());
    }
}
