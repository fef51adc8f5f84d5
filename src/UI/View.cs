using System;
using Game.UI;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Base of every screen view. SetVisible switches the view and raises Showed or Hided. A view
    /// with a TweenAlpha of its own fades out on Hided, and its TweenAlphaAnimEnd switches it off.
    /// </summary>
    public class View : MonoBehaviour {
        public enum Options {
            Default,
            Modal,
            DestroyOnHide
        }

        public event Action Showed;
        public event Action Hided;

        private Options _options = Options.Default;
        private bool _isShown;

        public void Init(Options options) {
            _options = options;
        }

        public void SetVisible(bool visible, bool immediately = false) {
            if (visible) {
                gameObject.SetActive(true);
                _isShown = true;
                if (_options == Options.Modal) {
                    ViewsController controller = Core.App.Instance.ViewsController;
                    controller.IncModalLevel();
                    UIPanel panel = GetComponent<UIPanel>();
                    if (panel != null) {
                        panel.depth = controller.ModalLevel;
                    }
                }
                if (Showed != null) {
                    Showed();
                }
                return;
            }
            if (_isShown) {
                _isShown = false;
                if (_options == Options.Modal) {
                    Core.App.Instance.ViewsController.DecModalLevel();
                }
                if (Hided != null) {
                    Hided();
                }
                if (!immediately && GetComponent<TweenAlpha>() != null && gameObject.activeInHierarchy) {
                    return;
                }
            }
            if (_options == Options.DestroyOnHide) {
                Destroy(gameObject);
            } else {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the view at once, without waiting for a fade.
        /// </summary>
        public void OnHided() {
            SetVisible(false, true);
        }
    }
}
