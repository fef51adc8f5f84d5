using Game;
using Game.LeaderBoard;
using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// Shows the battle's score while it runs. When the battle fails, it sends the rank and shows
    /// the lose form, which counts the score up.
    /// </summary>
    public class BattleScreenView : View {
        [SerializeField]
        private UILabel _scoreLabel;

        [SerializeField]
        private View _endLoseForm;

        [SerializeField]
        private UICounterEffect _loseScoreCounter;

        private BattleScene _battleScene;

        public void Init(BattleScene battleScene) {
            _battleScene = battleScene;
            _battleScene.Player.ScoreChanged += OnScoreChanged;
            _battleScene.StatusChanged += OnStatusChanged;
            OnScoreChanged(_battleScene.Player.Score);
        }

        private void OnScoreChanged(int score) {
            _scoreLabel.text = score.ToString();
        }

        private void OnStatusChanged(BattleScene.Status status) {
            if (status != BattleScene.Status.Failed) {
                return;
            }
            LeaderBoardManager.Instance.SendRankOf(_battleScene.Player);
            _endLoseForm.SetVisible(true, false);
            _loseScoreCounter.SetValue(0, _battleScene.Player.Score, false);
        }
    }
}
