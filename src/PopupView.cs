/*
 * Implements a modal message popup that fades in when shown and fades out when hidden, using the
 * TweenAlpha on its own object. When a fade ends with the panel nearly transparent, the object is
 * switched off. The OK and Cancel handlers run an optional caller-supplied action and then ask the
 * views controller to hide the popup.
 */
using UI;
using UnityEngine;

public class PopupView : View {
    [SerializeField]
    private UILabel _message;

    /// <summary>
    /// Both actions may be left null. The click handlers skip a null action but still hide the
    /// popup.
    /// </summary>
    public System.Action OkAction;
    public System.Action CancelAction;

    #region Properties

    public string Message {
        get { return _message.text; }
        set { 
            _message.text = value;
        }
    }
    #endregion

    private TweenAlpha _tweenAlpha;
    private UIPanel _panel;
    private bool _isAwaked;

    protected void Awake() {
        _panel = GetComponent<UIPanel>();
        _tweenAlpha = GetComponent<TweenAlpha>();
        Showed += ShowedImpl;
        Hided += () => {
            _tweenAlpha.from = 1f;
            _tweenAlpha.to = 0f;
            _tweenAlpha.ResetToBeginning();
            _tweenAlpha.enabled = true;
        };
        Init(Options.Modal);
    }

    private void ShowedImpl() {
        _tweenAlpha.from = 0f;
        _tweenAlpha.to = 1f;
        _tweenAlpha.ResetToBeginning();
        _tweenAlpha.enabled = true;
    }

    /// <summary>
    /// Only the first enable runs the fade-in directly. Later shows rely on the Showed event wired
    /// in Awake.
    /// </summary>
    private void OnEnable() {
        if (_isAwaked) {
            return;
        }
        _isAwaked = true;
        ShowedImpl();
    }

    #region Handlers

    public void OnOkClick() {
        AudioController.Play("start");
        if (OkAction != null) {
            OkAction();
        }
        // This runs after OkAction, so the action sees the popup still open.
        Core.App.Instance.ViewsController.SendMessage("HidePopup");
    }

    public void OnCancelClick() {
        AudioController.Play("start");
        if (CancelAction != null) {
            CancelAction();
        }
	    Core.App.Instance.ViewsController.SendMessage("HidePopup");
    }

    /// <summary>
    /// The check tells the two tween endings apart. After a fade-in the alpha is near 1 and the
    /// popup stays active. After a fade-out it is below 0.1 and the object is deactivated.
    /// </summary>
    public void TweenAlphaAnimEnd() {
        if (_panel.alpha < 0.1f) {
            gameObject.SetActive(false);
        }
    }
    #endregion
}
