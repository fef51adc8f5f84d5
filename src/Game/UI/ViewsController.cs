/*
 * Base controller for screens: keeps a modal level counter that starts at 25 and writes the app
 * version into a label found under MiscPanel.
 */
using UnityEngine;

namespace Game.UI {
    public class ViewsController : MonoBehaviour {
        public int ModalLevel { get; protected set; }

        public void IncModalLevel() {
            ModalLevel++;
        }

        public void DecModalLevel () {
            ModalLevel--;
        }

        [SerializeField]
        protected Transform MiscPanel;

        private UILabel _versionLabel;

        /// <summary>
        /// The label is looked up as the direct child "Version Label" of MiscPanel; if either is
        /// missing, SetAppVersion only logs a warning.
        /// </summary>
        protected void Awake() {
            ModalLevel = 25;

            if (MiscPanel != null) {
                var versionLabel = MiscPanel.FindChild("Version Label");
                if (versionLabel != null) {
                    _versionLabel = versionLabel.GetComponent<UILabel>();
                }
            }
        }

        public void SetAppVersion(string appVersion) {
            if (_versionLabel == null) {
                Debug.LogWarning("Version label seems to be not exist");
                return;
            }
            _versionLabel.text = string.Format("Version: {0}", appVersion);
        }
    }
}
