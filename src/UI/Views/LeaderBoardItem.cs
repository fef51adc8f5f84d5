using Game.LeaderBoard;
using UnityEngine;

namespace UI.Views {
    /// <summary>
    /// A leaderboard row: rank, name, score and picture of a UserRank; the player's own row is
    /// selected.
    /// </summary>
    public class LeaderBoardItem : ScrollListItem {
        [SerializeField]
        private UILabel _nameLabel;

        [SerializeField]
        private UILabel _scoreLabel;

        [SerializeField]
        private UISprite _picture;

        public override void Init<T>(T model) {
            base.Init(model);
            var rank = model as UserRank;
            _nameLabel.text = rank.Name;
            _scoreLabel.text = rank.Score.ToString();
            _picture.spriteName = string.IsNullOrEmpty(rank.Picture) ? "default_avatar" : rank.Picture;
            isFbItem = rank.FacebookId > 0;
            IsSelected = rank.isMe;
            // Friends' rows carry the rank the manager gave them; other rows are numbered by position.
            if (rank.Rank > 0) {
                Index = rank.Rank;
            }
        }
    }
}
