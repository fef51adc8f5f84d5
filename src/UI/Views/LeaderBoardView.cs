/*
 * Implements a modal leaderboard panel with the same alpha fade-in and fade-out wiring as the
 * popup. When the fade-out ends, the panel hides itself through SetVisible. On its first enable it
 * also calls AddealHandler.Show(false), and every disable calls Show(true).
 */
using UnityEngine;

namespace UI.Views {
    public class LeaderBoardView : View {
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

        private void OnEnable() {
            if (_isAwaked) {
                return;
            }
            _isAwaked = true;
            ShowedImpl();
            // Called only on the first enable, because later enables return early above.
            AddealHandler.Show(false);
        }

        public void TweenAlphaAnimEnd() {
            // An alpha below 0.1 means the fade-out just finished, not the fade-in.
            if (_panel.alpha < 0.1f) {
                SetVisible(false, false);
            }
        }

        private void OnDisable() {
            AddealHandler.Show(true);
        }
    }
}
