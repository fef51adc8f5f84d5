/*
 * Styles three leaderboard tab buttons so that exactly one looks selected. Assigning State swaps
 * the normal sprite and label colour of all three tabs together. The selected tab gets the pressed
 * sprite and SelectedUI, and the other two get the normal sprite and DefaultUI. Re-assigning the
 * current value does nothing. The default Undefined value matches no case, so assigning it stores
 * the state but leaves the visuals as they were.
 */
using UnityEngine;

namespace UI.Views {
    public class LeaderBoardTabToggler : MonoBehaviour {
        [SerializeField] private UIButton _friendsTab;
        [SerializeField] private UIButton _globalTab;
        [SerializeField] private UIButton _localTab;
        [SerializeField] private UILabel _friendsTabLabel;
        [SerializeField] private UILabel _globalTabLabel;
        [SerializeField] private UILabel _localTabLabel;

        private ToggleState _state;
        public ToggleState State {
            get { return _state; }
            // Every case writes all six widgets, so no earlier selection lingers. For example,
            // going from Friends to Globals gives Globals the pressed sprite and selected colour
            // and resets Friends and Locals.
            set {
                // An early return on an equal value skips redundant sprite writes. Because _state
                // starts as Undefined, the first assignment of any real tab always applies.
                if (_state == value) {
                    return;
                }

                _state = value;
                switch (_state) {
                    case ToggleState.Friends:
                        _friendsTab.normalSprite = "Bn2_rank_presed";
                        _friendsTabLabel.color = ScrollListTheme.SelectedUI;
                        _globalTab.normalSprite = "Bn2_rank_normal";
                        _globalTabLabel.color = ScrollListTheme.DefaultUI;
                        _localTab.normalSprite = "Bn2_rank_normal";
                        _localTabLabel.color = ScrollListTheme.DefaultUI;
                    break;
                    case ToggleState.Globals:
                        _globalTab.normalSprite = "Bn2_rank_presed";
                        _globalTabLabel.color = ScrollListTheme.SelectedUI;
                        _friendsTab.normalSprite = "Bn2_rank_normal";
                        _friendsTabLabel.color = ScrollListTheme.DefaultUI;
                        _localTab.normalSprite = "Bn2_rank_normal";
                        _localTabLabel.color = ScrollListTheme.DefaultUI;
                    break;
                    case ToggleState.Locals:
                        _localTab.normalSprite = "Bn2_rank_presed";
                        _localTabLabel.color = ScrollListTheme.SelectedUI;
                        _friendsTab.normalSprite = "Bn2_rank_normal";
                        _friendsTabLabel.color = ScrollListTheme.DefaultUI;
                        _globalTab.normalSprite = "Bn2_rank_normal";
                        _globalTabLabel.color = ScrollListTheme.DefaultUI;
                    break;
                }
            }
        }

        public enum ToggleState {
            /// <summary>
            /// Undefined is the default value of _state and has no visual case in the setter.
            /// </summary>
            Undefined, 
            Globals,
            Friends,
            Locals
        }

    }
}
