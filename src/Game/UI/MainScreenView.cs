using System.Collections;
using UI;
using UnityEngine;

namespace Game.UI {
    public class MainScreenView : View {
        [SerializeField]
        private TweenAlpha _textBlurTween;
        [SerializeField]
        private TweenAlpha _textTween;
        [SerializeField]
        private TweenAlpha _copyRightTween;

        [SerializeField]
        private TweenScale _playButtonTween;
	    [SerializeField]
        private TweenScale _achievButtonTween;
		[SerializeField]
		private TweenScale _shareButtonTween;

        [SerializeField]
        private UILabel versionLabel;
        [SerializeField]
        private TweenAlpha _versionTween;

        private bool _notFirstTime;

        protected void Awake() {
            Init(Options.Default);
        }

        private void OnEnable() {
            _textBlurTween.ResetToBeginning();
            _textTween.ResetToBeginning();
            _playButtonTween.ResetToBeginning();
            _achievButtonTween.ResetToBeginning();
		    _shareButtonTween.ResetToBeginning();
            _copyRightTween.ResetToBeginning();
            _versionTween.ResetToBeginning();
            // Clearing first means repeated enables leave exactly one OnVersion handler, not one
            // more per enable.
            _copyRightTween.onFinished.Clear();
            _copyRightTween.onFinished.Add(new EventDelegate(OnVersion));

            // _notFirstTime is false only on the first enable, so the 0.5 s delay runs once per
            // component lifetime.
            if (_notFirstTime) {
                StartAnimation();
            } else {
                StartCoroutine_Auto(DeferStart());
                _notFirstTime = true;
            }
        }

        private void OnVersion() {
            // For example, kAppVersion "1.2" gives "v 1.2".
            versionLabel.text = "v " + Core.App.Instance.kAppVersion;
        }

        private void StartAnimation() {
            _textBlurTween.enabled = true;
            _textTween.enabled = true;
        }

        private IEnumerator DeferStart() {
            yield return new WaitForSeconds(0.5f);
            StartAnimation();    
        }

        public void OnPlayButtonClick() {
            StartCoroutine(StartGame());
        }

        /// <summary>
        /// Plays the sound first, then waits 0.2 s before asking the views controller to start the
        /// game.
        /// </summary>
        private IEnumerator StartGame() {
            AudioController.Play("start");                       
            yield return new WaitForSeconds(0.2f);
            Core.App.Instance.ViewsController.SendMessage("StartGame", this);
        }

        public void OnAchievButtonClick() {
            Core.App.Instance.ViewsController.SendMessage("ShowAchievmentList", this);
        }

        public void OnShareButtonClick() {
            AdsManager.Instance.Share();
            Analytics.WriteLog("ShareIt");
        }
    }
}
