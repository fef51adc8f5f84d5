/*
 * Drives the game screen's UI flow across the main menu, tutorial, pause, lose form, leaderboard,
 * achievements and popups, plus background music. Views are switched with SetVisible, and each
 * modal remembers what it hid in _prevModelView, _closeModalAction or _lastView so closing it
 * restores that view. The device back button walks these views in a fixed priority order. Starting
 * a game builds a _startGame action that loads the battle scene the first time and restarts it
 * afterwards. That action runs at once or waits until the tutorial or achievements view closes.
 */
using System;
using Core;
using Game;
using Store;
using UI;
using UI.Views;
using UnityEngine;

namespace Game.UI {
    public sealed class GameScreenViewsController : ViewsController {
        [SerializeField]
        private LeaderBoardView _leaderBoardView;

        [SerializeField]
        private PopupView _popupView;

        [SerializeField]
        private PopupView _updatePopupView;

        [SerializeField]
        private MainScreenView _mainScreenView;

        [SerializeField]
        private MoreGame _moreGame;

        [SerializeField]
        private TutorialView _tutorialView;

        [SerializeField]
        private AchievmentsView _achievmentsView;

        [SerializeField]
        private UIGamePause _gamePause;

        [SerializeField]
        private View _endLoseForm;

        [SerializeField]
        private UIPanel _gamePanel;

        [SerializeField]
        private GameObject _gameUI;


        /// <summary>
        /// Set by the first RestartGame; later starts restart the loaded battle scene instead of
        /// loading it again.
        /// </summary>
        private Boolean _isGameStarted = false;

        private TweenAlpha _gameTweenAlpha;
        /// <summary>
        /// One-shot callback set by CloseModal and run by GamePanelAlphaAnimEnd after a fade-in.
        /// </summary>
        private System.Action _gameTweenAlphaEnd;

        [SerializeField]
        private BattleScreenView _battleScreenView;

        public BattleScreenView BattleScreenView {
            get {
                return _battleScreenView;
            }
        }

        /// <summary>
        /// The view hidden by the open leaderboard, achievements or popup, shown again when that
        /// modal closes.
        /// </summary>
        private View _prevModelView;
        /// <summary>
        /// Used instead of _prevModelView when achievements were opened with an Action rather than
        /// a View.
        /// </summary>
        private System.Action _closeModalAction;
        private Action _startGame;
        /// <summary>
        /// The view hidden by ShowUpdatePopup and restored by HidePopup.
        /// </summary>
        private View _lastView;

        private void Start () {
            _gameTweenAlpha = _gamePanel.GetComponent<TweenAlpha>();

            App app = App.Instance;
            app.BackButtonClick += OnBackButtonClick;

            // Cleared so the next game start shows the tutorial; GoMainMenu clears it too.
            app.CurrentUserProfile.IsTutorialShown = false;
            _mainScreenView.SetVisible(true, false);


            _gamePause.Hided += () => {
                _moreGame.gameObject.SetActive(false);
            };

            _endLoseForm.Showed += () => {
                GamePanelHide();
                PlayMusic("mainmenu_music");
                _moreGame.gameObject.SetActive(true);
            };

            // Closing the tutorial resumes music and runs the start action RestartGame stored, so
            // _startGame must be set before the tutorial can close.
            _tutorialView.Hided += () => {
                AudioController.UnpauseCategory("Music", 0);
                _startGame();

            };

            PlayMusic("mainmenu_music");

        }

        /// <summary>
        /// Stops both known tracks first so only the requested one plays.
        /// </summary>
        private void PlayMusic(string musicName) {
            AudioController.Stop("mainmenu_music");
            AudioController.Stop("battle_music");
            AudioController.Play(musicName);
        }

        private void OnDestroy() {
            App.Instance.BackButtonClick -= OnBackButtonClick;
         
        }

        /// <summary>
        /// Checks views from most to least specific and only the first active one handles the
        /// press; on the main menu the app quits, and with none of them active the game pauses.
        /// </summary>
        void OnBackButtonClick(System.Object sender, System.EventArgs args) {
            if (_gamePause.gameObject.activeSelf) {
                GoMainMenu();
            } else if (_endLoseForm.gameObject.activeSelf) {
                _endLoseForm.SetVisible(false, false);

                GoMainMenu();
            } else if (_achievmentsView.gameObject.activeSelf) {
                HideAchievmentList();
            } else if (_leaderBoardView.gameObject.activeSelf) {
                HideLeaderBoard();
            } else if (_popupView.gameObject.activeSelf) {
                HidePopup();
            } else if (_tutorialView.gameObject.activeSelf) {
                _tutorialView.OnCloseClick();
            } else if (_mainScreenView.gameObject.activeSelf) {
                Application.Quit();
            } else {
                Pause();
            }
        }

        /// <summary>
        /// Stops the battle and resumes music paused by Pause, then hides the game UI and any pause
        /// or leaderboard view before showing the main menu.
        /// </summary>
        public void GoMainMenu() {
            App.Instance.CurrentUserProfile.IsTutorialShown = false;
            AppGame.BattleSceneInstance.StopBattle();
            AudioController.UnpauseCategory("Music", 0);
            PlayMusic("mainmenu_music");

            _gameUI.SetActive(false);

            if (_gamePause.gameObject.activeSelf) {
                _gamePause.SetVisible(false, false);
            }

            if (_leaderBoardView.gameObject.activeSelf) {
                _leaderBoardView.SetVisible(false, false);
            }
            _mainScreenView.SetVisible(true, false);
            _moreGame.gameObject.SetActive(true);
        }

        /// <summary>
        /// An alpha below 0.1 means a fade-out ended, so the panel is deactivated; otherwise a
        /// fade-in ended and the pending callback runs once and is cleared.
        /// </summary>
        public void GamePanelAlphaAnimEnd() {
            if (_gamePanel.alpha < 0.1f) {
                _gamePanel.gameObject.SetActive(false);
            } else if (_gameTweenAlphaEnd != null) {
                _gameTweenAlphaEnd();
                _gameTweenAlphaEnd = null;
            }
        }

        /// <summary>
        /// parentView must be a View here, since it is hidden now and restored by HideLeaderBoard.
        /// </summary>
        private void ShowLeaderBoard(object parentView) {
            _prevModelView = parentView as View;
            _prevModelView.SetVisible(false, false);

            _leaderBoardView.SetVisible(true, false);
        }

        private void HideLeaderBoard() {
            _leaderBoardView.SetVisible(false, false);
            _prevModelView.SetVisible(true, false);
        }

        /// <summary>
        /// Accepts either a View to hide and later restore, or an Action to run on close, as
        /// RestartGame passes _startGame.
        /// </summary>
        private void ShowAchievmentList(object parentView) {
            _prevModelView = parentView as View;
            if (_prevModelView == null) {
                _closeModalAction = parentView as Action;
            } else {
                _prevModelView.SetVisible(false, false);
            }

            _achievmentsView.SetVisible(true, false);

        }


        /// <summary>
        /// parentView may be null, and then HidePopup restores nothing.
        /// </summary>
        public void ShowPopup(View parentView, string message, System.Action ok, System.Action cancel) {
            _popupView.Message = message;
            _popupView.OkAction = ok;
            _popupView.CancelAction = cancel;
            _prevModelView = parentView;
            if (_prevModelView != null) {
                _prevModelView.SetVisible(false, false);
            }
            _popupView.SetVisible(true, false);
        }

        /// <summary>
        /// Hides whichever known view is active; if several are, the last check wins and only that
        /// one is restored. If none is, the game is paused and the pause view is hidden at once so
        /// HidePopup can reveal it later.
        /// </summary>
        public void ShowUpdatePopup(System.Action ok, System.Action cancel) {
            _updatePopupView.OkAction = ok;
            _updatePopupView.CancelAction = cancel;
            _lastView = null;

            if (_mainScreenView.gameObject.activeSelf) {
                _lastView = _mainScreenView;
                _mainScreenView.SetVisible(false, false);
            }

            if (_achievmentsView.gameObject.activeSelf) {
                _lastView = _achievmentsView;
                _achievmentsView.SetVisible(false, false);
            }

            if (_leaderBoardView.gameObject.activeSelf) {
                _lastView = _leaderBoardView;
                _leaderBoardView.SetVisible(false, false);
            }

            if (_endLoseForm.gameObject.activeSelf) {
                _lastView = _endLoseForm;
                _endLoseForm.SetVisible(false, false);
            }

            if (_popupView.gameObject.activeSelf) {
                _lastView = _popupView;
                _popupView.SetVisible(false, false);
            }
            if (_gamePause.gameObject.activeSelf) {
                _lastView = _gamePause;
                _gamePause.SetVisible(false, false);
            }

            if (_lastView == null) {
                Pause();
                _lastView = _gamePause;
                _gamePause.SetVisible(false, false);
            }

            _updatePopupView.SetVisible(true, false);
        }

        /// <summary>
        /// Closes the regular popup if it is open, otherwise the update popup; in that case
        /// _lastView must have been set by ShowUpdatePopup.
        /// </summary>
        private void HidePopup() {
            if (_popupView.gameObject.activeSelf) {
                _popupView.SetVisible(false, false);
                if (_prevModelView != null) {
                    _prevModelView.SetVisible(true, false);
                }
                
            } else {
                _updatePopupView.SetVisible(false, false);
                _lastView.SetVisible(true, false);
                _lastView = null;
            }

        }

        private void HideAchievmentList() {
            _achievmentsView.SetVisible(false, false);
            if (_prevModelView == null) {
                _closeModalAction();           
            } else {
                _prevModelView.SetVisible(true, false);
            }
                     
        }

        /// <summary>
        /// Music paused here is resumed by GoMainMenu, GoRestartGame or the tutorial closing.
        /// </summary>
        public void Pause() {
            AudioController.PauseCategory("Music", 0);
            _gamePause.IsPaused = true;
            _gamePause.SetVisible(true, false);
            GamePanelHide();
            _moreGame.gameObject.SetActive(true);

        }

        /// <summary>
        /// Fades 1 to 0; when GamePanelAlphaAnimEnd runs after this, alpha is below 0.1 and the
        /// panel is deactivated.
        /// </summary>
        private void GamePanelHide() {
            _gameTweenAlpha.from = 1f;
            _gameTweenAlpha.to = 0;
            _gameTweenAlpha.ResetToBeginning();
            _gameTweenAlpha.enabled = true;
        }

        /// <summary>
        /// Activates the panel before fading 0 to 1, since a hidden panel may have been
        /// deactivated.
        /// </summary>
        private void GamePanelShow() {
            _gamePanel.gameObject.SetActive(true);
            _gameTweenAlpha.from = 0f;
            _gameTweenAlpha.to = 1f;
            _gameTweenAlpha.ResetToBeginning();
            _gameTweenAlpha.enabled = true;
        }

        /// <summary>
        /// endCb must be a System.Action or null; it runs after the fade-in via
        /// GamePanelAlphaAnimEnd.
        /// </summary>
        private void CloseModal(object endCb) {
            GamePanelShow();

            _gameTweenAlphaEnd = (System.Action)endCb;
        }

        private void GoRestartGame() {
            AudioController.UnpauseCategory("Music", 0);
            RestartGame();

        }

        /// <summary>
        /// Alpha is set to 1 directly so the panel shows fully without a fade.
        /// </summary>
        private void StartGame() {
            _mainScreenView.SetVisible(false, false);
            _gameUI.SetActive(true);
            _gamePanel.alpha = 1f;

            RestartGame();
        }

        /// <summary>
        /// The start action is built now but may run later: immediately, after the tutorial closes,
        /// or after the achievements view closes.
        /// </summary>
        private void RestartGame() {
            _moreGame.gameObject.SetActive(false);
            UserProfile currentUserProfile = App.Instance.CurrentUserProfile;
            if (_isGameStarted) {
                _startGame = () => {
                    _gamePanel.gameObject.SetActive(true);
                    PlayMusic("battle_music");
                    AppGame.RestartBattleScene();
                };

            } else {
                _isGameStarted = true;
                _startGame = () => {
                    PlayMusic("battle_music");
                    AppGame.LoadBattleScene();
                };

            }

            // With the tutorial already shown, from the third session on (SessionsCount 3 or more)
            // and achievements not yet shown, the achievements view opens first and starts the
            // game when closed.
            if(currentUserProfile.IsTutorialShown){
                if (currentUserProfile.GameStatistic.SessionsCount >= 3 && !currentUserProfile.IsAchieveShown) {
                    ShowAchievmentList(_startGame);
                    return;
                }
            }
            else {
                // First start since the flag was cleared: pause music, mark the tutorial shown,
                // and let the tutorial's Hided handler run _startGame.
                AudioController.PauseCategory("Music", 0);
                currentUserProfile.IsTutorialShown = true;
                _tutorialView.SetVisible(true , false);
                Analytics.WriteLog("Start_Game");
                return;
            }

            _startGame();
                
            
        }
    }
}
