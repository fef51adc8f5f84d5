/*
 * A modal pause view that fades its panel in when shown and out when hidden. It shows an ad banner
 * while open and hides it on disable. While paused it switches to a standard background, then
 * restores the previous one on close. Its public methods are button handlers: sound and music
 * toggles that set audio category volumes, plus leaderboard, achievements, restart, resume,
 * progress reset and test mode. Several of them route through the app's views controller by
 * SendMessage.
 */
using System;
using UnityEngine;

namespace UI.Views
{
    public class UIGamePause : View
    {
        private TweenAlpha _tweenAlpha;
        private UIPanel _panel;
        private Boolean _isAwaked;

        [SerializeField]
        private Transform addeals=null;

        public bool IsPaused { get; set; }

		// this variable to store the current background to the memory
        String BgName;

        protected void Awake()
        {
            _panel = GetComponent<UIPanel>();
            _tweenAlpha = GetComponent<TweenAlpha>();

            // Showed runs the fade-in and Hided runs a fade from 1 to 0. TweenAlphaAnimEnd later
            // deactivates the object once the panel alpha drops below 0.1.
            Showed += ShowedImpl;
            Hided += () =>
            {
                _tweenAlpha.from = 1f;
                _tweenAlpha.to = 0f;
                _tweenAlpha.ResetToBeginning();
                _tweenAlpha.enabled = true;
            };

            Init(Options.Modal);
            // The addeals object is hidden only when ads are disabled at Awake; later changes are
            // not picked up.
            if (AdsManager.Instance.IsDisabled) 
            {
                this.addeals.gameObject.SetActive(false);
            }
        }

        private void ShowedImpl()
        {
            _tweenAlpha.from = 0f;
            _tweenAlpha.to = 1f;
            _tweenAlpha.ResetToBeginning();
            _tweenAlpha.enabled = true;
            AdsManager.Instance.ShowBanner();
			
			// standardize the backgrounds
            BGChanger.instance.ChangeBGNormal();
        }

        public void MuteSound( bool state)
        {
            // A value of true sets full volume and false sets 0. One switch controls both the GUI
            // and game sound categories.
            AudioController.SetCategoryVolume("GUISounds", state?1:0);
            AudioController.SetCategoryVolume("Sounds", state ? 1 : 0);
        }

        public void MuteMusic(bool state )
        {
            AudioController.SetCategoryVolume("Music", state ? 1 : 0);
        }

        public void OnLeaderBoardClick()
        {
            Core.App.Instance.ViewsController.SendMessage("ShowLeaderBoard", this);
        }

        public void OnAchievButtonClick()
        {
            Core.App.Instance.ViewsController.SendMessage("ShowAchievmentList", this);
        }

        public void Restart()
        {
            // The level-up popup is hidden first so it does not stay on screen in the restarted
            // game.
            GameObject.Find("Game_Bonus_UI").GetComponent<GameBonusUI>()._newLevelText.gameObject.SetActive(false);
            Core.App.Instance.ViewsController.SendMessage("GoRestartGame");

            SetVisible(false, false);
            Core.App.Instance.ViewsController.SendMessage("CloseModal", new Action(() => { }));
        }

        public void TweenAlphaAnimEnd()
        {
            if (_panel.alpha < 0.1f)
            {
                gameObject.SetActive(false);
            }
        }

        public void OnPlayClick()
        {
            // Music is unpaused only when its volume is above zero, so muted music stays paused.
            if( AudioController.GetCategoryVolume("Music") > 0 ) 
                AudioController.UnpauseCategory("Music", 0f);

            SetVisible(false, false);
            Core.App.Instance.ViewsController.SendMessage("CloseModal", new Action(() => { }));
        }

        void OnEnable()
        {
            // The background shown when the pause opens is the one OnDisable restores. The rest
            // runs only on the first enable.
            this.BgName = BGChanger.instance.CurrentBG();
            if (_isAwaked)
                return;

            _isAwaked = true;
            ShowedImpl();
        }

        void OnDisable()
        {
            AdsManager.Instance.HideBanner();
            // Both background sprites get back the name saved in OnEnable, which undoes
            // ChangeBGNormal.
            BGChanger.instance.bg.gameObject.GetComponent<UISprite>().spriteName = BgName;
            BGChanger.instance.staticBG.gameObject.GetComponent<UISprite>().spriteName = BgName;
        }

        public void ResetProgress()
        {
            // This deletes every PlayerPrefs key, not only progress, before reloading the profile.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Core.App.Instance.LoadUserProfile(true);
        }

        public void SetTestMode(Boolean state)
        {
            Core.App.Instance.IsTestMode = state;
        }
    }
}
