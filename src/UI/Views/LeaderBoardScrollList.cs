/*
 * Shows leaderboard ranks in three tabs: global, by country ("Locals") and Facebook friends. Rows
 * are loaded page by page through LeaderBoardManager, and each tab keeps its own saved index and
 * scroll position. A tab click saves the position of the tab being left, sets the toggler state
 * and calls ResetItems. ResetItems clears the rows and starts GetMyIndex, which counts
 * higher-scoring players through Parse to find the user's rank. GetMyIndex then calls GetItems,
 * whose callbacks pass rows to UpdateItems to place the container. Facebook login changes re-run
 * SetFacebookState, which picks the starting tab again and reloads the friend ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;

using UI.Views;
using Game.LeaderBoard;
using Game.Facebook;

namespace UI.Views {
    public class LeaderBoardScrollList : ScrollList {

        /// <summary>
        /// The default no-op handler means OnFacebookLoginClick can raise this event even when
        /// nothing has subscribed, without a null check.
        /// </summary>
        public static event Action<Action<FBResult> > OnLoginFBClick = (Action<FBResult> a) => { return; };

        /// <summary>
        /// Filled by the GetAppFriends callback together with the user's own id and cleared on
        /// logout. The Friends branch of GetItems pages through this list on the client.
        /// </summary>
        private List<long> _appFriendsId = new List<long>();
        private LeaderBoardManager _leaderBoardManager;
        private FacebookManager _facebookManager;
        [SerializeField]
        private UILabel _warningLabel;
        [SerializeField]
        private UILabel _newRecord;
        [SerializeField]
        private UILabel _challangeText;
        [SerializeField]
        private UILabel _loginLabel;
        [SerializeField]
        public LeaderBoardTabToggler _tabToggler;
        [SerializeField]
        public UIScrollView scrollView;
        /// <summary>
        /// Each tab has a saved index and container y. They are written when leaving a tab and read
        /// by ResetItems. A top position of exactly 0 counts as "nothing to restore".
        /// </summary>
        private int _friendsIndex;
        private float _friendsTopPosition;
        private int _localsIndex;
        private float _localsTopPosition;
        /// <summary>
        /// Set by ResetItems and used once in the UpdateItems callback, which clears it after
        /// putting back the saved tab position.
        /// </summary>
        private bool _isRestoreScrollPos;
        private int _globalsIndex;
        private float _globalsTopPosition;
        /// <summary>
        /// Runs once on the next login state change and is then set back to null. OnAddFriendClick
        /// keeps at most one pending action.
        /// </summary>
        private Action _afterLoginAddFriendsAction;
        /// <summary>
        /// Set in OnEnable and read by the tab handlers to decide whether they may touch the
        /// new-record label.
        /// </summary>
        private bool _isNewRecordSet = false;

    	// Use this for initialization
    	void Start () {
            base.Start();
            _leaderBoardManager = LeaderBoardManager.Instance;
            // Registers this list with the manager.
            _leaderBoardManager.leaderBoard = this;
            _facebookManager = FacebookManager.Instance;
            // The pending add-friend action runs before SetFacebookState, so an invite started
            // while logged out goes ahead once login succeeds.
            _facebookManager.LoginStateChanged += (sender, args) => {
                if (_afterLoginAddFriendsAction != null) {
                    _afterLoginAddFriendsAction();
                    _afterLoginAddFriendsAction = null;
                }
                SetFacebookState();
            };
            // The rows are reloaded for whatever tab is current.
            _leaderBoardManager.FacebookMeLogin += (sender, args) =>  {
                ResetItems();
            };
            SetFacebookState();
    	}

        void OnEnable() {
            var userProfile = Core.App.Instance.CurrentUserProfile;
            if (userProfile.MaxScore > userProfile.PrevScore) {
                _isNewRecordSet = true;
                userProfile.MaxScore = userProfile.MaxScore;
                _newRecord.alpha = 0f;
                _newRecord.gameObject.SetActive(true);
                var ta = _newRecord.GetComponent<TweenAlpha>();
                ta.from = 0;
                ta.to = 1;
                ta.ResetToBeginning();
                ta.enabled = true;
            } else {
                _newRecord.gameObject.SetActive(false);
                _isNewRecordSet = false;
            }
            // Unity can call OnEnable before Start on first activation. At that point the manager
            // is still null, so loading is left to SetFacebookState in Start.
            if (_leaderBoardManager == null) {
                return;
            }
            // && binds tighter than ||, so this reads Globals || (Locals && starts >= 3). For
            // example, Locals with 2 starts goes to the Globals tab, and Friends with 5 starts
            // only reloads.
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals || _tabToggler.State == LeaderBoardTabToggler.ToggleState.Locals && Core.App.Instance.CurrentUserProfile.CountOfStarts >= 3) {
                OnFriendsTabClick();
            } else if (Core.App.Instance.CurrentUserProfile.CountOfStarts < 3) {
                OnGlobalsTabClick();
            } else {
                ResetItems();
            }
        }

        private void SetFacebookState() {
            // The state is set to Undefined first so the tab handlers below don't return early on
            // "already on this tab". Because of that, the handler's else branch saves the current
            // index into the locals slot.
            _tabToggler.State = LeaderBoardTabToggler.ToggleState.Undefined;
            Debug.LogError("Loggin : " + _facebookManager.IsLoggedIn);
            if (_facebookManager.IsLoggedIn) {
                _loginLabel.text = Language.Get("ranking_logout");
                // The callback runs later. It reloads the rows only if the Friends tab is showing
                // when the list arrives.
                _facebookManager.GetAppFriends(
                    list => {
                        _appFriendsId = list;
                        // long.Parse throws if UserId is null or not numeric. If so, the list
                        // keeps the friend ids without the user's own.
                        _appFriendsId.Add(long.Parse(_facebookManager.UserId));
                        _newRecord.gameObject.SetActive(_appFriendsId.Count < 1);
                        if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                            ResetItems();
                        }
                    });
                // Three or more starts open the Friends tab and fewer open Globals. Both the
                // logged-in and the logged-out branches use this rule.
                if (Core.App.Instance.CurrentUserProfile.CountOfStarts >= 3) {
                    OnFriendsTabClick();
                } else {
                    OnGlobalsTabClick();
                }
            }
            else {
                _loginLabel.text = Language.Get("ranking_login");
                // The list is emptied so the Friends tab asks for no ids left over from the
                // previous account.
                _appFriendsId.Clear();
                if (Core.App.Instance.CurrentUserProfile.CountOfStarts >= 3) {
                    OnFriendsTabClick();
                } else {
                    OnGlobalsTabClick();
                }
            }
        }

        protected override void ResetItems(bool showMe=false) {
            Debug.Log("reset items");
            try {
                if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                    CurrentIndex = _globalsIndex;
                    // When showMe is true the restore flag is not touched and keeps its earlier
                    // value.
                    if (!showMe) {
                        _isRestoreScrollPos = _globalsTopPosition != 0;
                    }
                }
                else if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                    CurrentIndex = _friendsIndex;
                    if (!showMe) {
                        _isRestoreScrollPos = _friendsTopPosition != 0;
                    }
                }
                else{
                    CurrentIndex = _localsIndex;
                    if (!showMe) {
                        _isRestoreScrollPos = _localsTopPosition != 0;
                    }
                }
                // Rows are removed from the front until none remain. The clip offset y and the
                // container y are then reset to InitialScrollOffset, so new rows start from the
                // top.
                if (Items.Any()) {
                    while (Items.Any()) {
                        RemoveItem(0);
                    }
                    var t = ItemsContainer.transform;
                    Debug.Log("In ResetItems");
                    ItemsContainer.panel.clipOffset = new Vector2(ItemsContainer.panel.clipOffset.x, 0);
                    t.localPosition = new Vector3(t.localPosition.x, InitialScrollOffset, t.localPosition.z);
                }
                // This frees assets that the removed rows no longer reference.
                Resources.UnloadUnusedAssets();
                Debug.LogError("Call GetItems from LBSL ResetITems");
                // The rank lookup is asynchronous, so it runs as a coroutine and GetItems is
                // called only when the lookup ends.
                StartCoroutine(GetMyIndex(showMe));
            }
            catch (Exception e) {
                Debug.LogError("Error " + e.Message);
            }
        }

        /// <summary>
        /// The rank is the number of players with a higher score who are not Facebook-logged;
        /// Locals also filters by the same country. For example, with 57 such players CurrentIndex
        /// is 57 and the call is GetItems(37, 40, 57). For Friends, q stays null and no count is
        /// made, so the call is GetItems(0, 40, 0).
        /// </summary>
        private System.Collections.IEnumerator GetMyIndex(bool showMe = false) {
            CurrentIndex = 0;
            var needCount = false;
            ParseQuery<Parse.ParseUser> q = null;
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                q = ParseUser.Query.WhereGreaterThan("score", Core.App.Instance.CurrentUserProfile.MaxScore).WhereNotEqualTo("fbLogged", true);
                needCount = true;
            }
            else if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Locals) {
                q = ParseUser.Query.WhereGreaterThan("score", Core.App.Instance.CurrentUserProfile.MaxScore)
                    .WhereEqualTo("country", Core.App.Instance.CurrentUserProfile.Country).WhereNotEqualTo("fbLogged", true);
                needCount = true;
            }
            if (needCount) {
                var t = q.CountAsync();
                while (!t.IsCompleted) yield return null;
                if (t.IsFaulted || t.IsCanceled) {
                    foreach (var exc in t.Exception.InnerExceptions) {
                        Debug.LogError("Error in GetMyIndex: " + exc.Message);
                    }
                } else {
                    CurrentIndex = t.Result;
                    Debug.Log("CurrentIndex: " + CurrentIndex + "  score: " + Core.App.Instance.CurrentUserProfile.MaxScore);
                }
            }
            // "rankInFriends" holds the largest global rank index seen so far. It only grows: a
            // rank of 30 after a stored 40 leaves it at 40.
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                var myRankInFriends = PlayerPrefs.GetInt("rankInFriends", 0);
                if (CurrentIndex > myRankInFriends) {
                    PlayerPrefs.SetInt("rankInFriends", CurrentIndex);
                }
            }
            // The window is 40 rows starting 20 above the user's rank and clamped at 0. A rank of
            // 5 gives start 0.
            GetItems(Math.Max(0,CurrentIndex-20), 40, CurrentIndex);
        }

        /// <summary>
        /// NextIndex always records the latest requested start, even while a load is in progress.
        /// IsLoading lets only one request run at a time. When a reply arrives for a start that is
        /// no longer NextIndex, the newer start is requested instead. This uses the default count
        /// of 8, or 4 for Friends. A reply that arrives after the tab has changed triggers a reload
        /// for the new tab instead.
        /// </summary>
        protected override void GetItems(int start, int count = 8, int myPos = -1) {
            Debug.LogError("GetItems "+start+" "+count+" "+IsLoading);
            NextIndex = start;
            if (IsLoading) {
                return;
            }
            IsLoading = true;
            
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                // The manager gets the range as start and start + count.
                _leaderBoardManager.GetGlobalUserRanks(start, start + count, 
                    (items, responseCode) => {
                        Debug.LogError("Callback in GetGlobalUserRanks, NextIndex: "+ NextIndex +"  start: "+start+"  count: "+ items.Count);
                        try {
                            IsLoading = false;
                            // If the tab changed while loading, this reply is dropped and the rows
                            // are rebuilt for the new tab.
                            if (_tabToggler.State != LeaderBoardTabToggler.ToggleState.Globals) {
                                ResetItems();
                                return;
                            }
                            if (NextIndex == start) {
                                if (items.Any()) {
                                    UpdateItems(items, start, myPos);
                                }
                            } else {
                                Debug.LogError("Call GetItems from GetGlobalUsersRank");
                                GetItems(NextIndex);
                            }
                        }
                        catch (Exception e) {
                            Debug.LogError("Error " + e.Message);
                        }
                    });
            }
            else if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                // The friends list is paged on the client. The request is capped at the ids that
                // remain, and nothing is asked for once start passes the end of the list. The
                // manager answers with the whole list, so it is placed from the first row.
                var remaining = _appFriendsId.Count - start;
                // Example: with 5 ids and start 5 while logged in, nothing is requested. While
                // logged out with an empty list and start 0, remaining is 0, so a request with
                // count 0 still goes out.
                if ((_facebookManager.IsLoggedIn && start >= _appFriendsId.Count) || remaining < 0) {
                    IsLoading = false;
                    return;
                }
                // Example: with 10 ids, start 8 and count 40, remaining is 2, so count becomes 2.
                count = count > remaining ? remaining : count;
                _leaderBoardManager.GetUserRanks(_appFriendsId, start, count, (items, responseCode) => {
                    try {
                        IsLoading = false;
                        if (_tabToggler.State != LeaderBoardTabToggler.ToggleState.Friends) {
                            ResetItems();
                            return;
                        }
                        if (NextIndex == start) {
                            if (items.Any()) {
                                UpdateItems(items, 0);
                            }
                        } else {
                            Debug.LogError("Call GetItems from GetUsersRank");
                            // The follow-up request uses a count of 4 and keeps myPos.
                            GetItems(NextIndex, 4, myPos);
                        }
                    }
                    catch (Exception e) {
                        Debug.LogError("Error " + e.Message);
                    }
                });
            }
            else if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Locals) {
                // Same flow as the global branch, using the country-filtered ranks.
                _leaderBoardManager.GetLocalUserRanks(start, start + count, 
                    (items, responseCode) => {
                        try { 
                        IsLoading = false;
                        if (_tabToggler.State != LeaderBoardTabToggler.ToggleState.Locals) {
                            ResetItems();
                            return;
                        }
                        if (NextIndex == start) {
                            if (items.Any()) {
                                UpdateItems(items, start, myPos);
                            }
                        } else {
                            Debug.LogError("Call GetItems from LBSL  GeTITems");
                            GetItems(NextIndex);
                        }
                        }
                        catch (Exception e) {
                            Debug.LogError("Error " + e.Message);
                        }
                    });
            }
        }

        /// <summary>
        /// This wraps the base overload. The callback receives the position and clip offset the
        /// base chose, may replace them, and applies the result. The final argument is true only
        /// when a rank was passed in myPos.
        /// </summary>
        private void UpdateItems(List<Game.LeaderBoard.UserRank> models, int start, int myPos = -1) {
            Debug.Log("UpdateItems");
            try {
                UpdateItems(models, start, (currentPosition, currentClipOffset) => {
                    Debug.Log("start: "+start+"  currentPosition: "+currentPosition + "   currentClipOffset: "+currentClipOffset);
                    try {
                        var t = ItemsContainer.transform;
                        // The saved top position of the current tab is used once, then the flag is
                        // cleared.
                        if (_isRestoreScrollPos) {
                            Debug.Log("UpdateItems #1");
                            _isRestoreScrollPos = false;
                            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                                currentPosition = _friendsTopPosition;
                            } else if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                                currentPosition = _globalsTopPosition;
                            } else {
                                currentPosition =  _localsTopPosition;

                            }
                        }
                        Debug.Log("In UpdateItems, currentClipOffset: "+currentClipOffset + "   currentPosition: "+currentPosition+"  myPos: "+myPos);
                        if (myPos >= 0) {
                            Debug.Log("myPos = "+myPos +"  start = "+start+"  ItemPrefab.Height = "+ItemPrefab.Height);
                            // This shifts the view toward the user's row. Example: with myPos 57
                            // and start 37, it adds (57 - 1 - 37) * 96 - 64 = 1760.
                            currentPosition += (myPos - 1 - start) * 96 - 32*2;
                        }
                        // The clip offset y changes by the old container y minus the new one,
                        // which is the opposite of the container's move. A move from 0 to 1760
                        // lowers the offset y by 1760.
                        ItemsContainer.panel.clipOffset = new Vector2(currentClipOffset.x, currentClipOffset.y + t.localPosition.y - currentPosition);
                        t.localPosition = new Vector3(t.localPosition.x, currentPosition, t.localPosition.z);
                    }
                    catch (Exception e) {
                        Debug.LogError("Error " + e.Message);
                    }
                }, myPos >= 0);
            } catch (Exception e) {
                Debug.LogError("Error " + e.Message);
            }
        }

        /// <summary>
        /// When logged in, this sends the invite directly. Otherwise it stores a retry and starts
        /// login, and the LoginStateChanged handler runs the retry only if login succeeded. A
        /// second click while a retry is pending does nothing.
        /// </summary>
        public void OnAddFriendClick() {
            Analytics.WriteLog("Add_Friend");
            if (_facebookManager.IsLoggedIn) {
                _facebookManager.InviteFriends(string.Empty);
            } else {
                if (_afterLoginAddFriendsAction != null) {
                    return;
                }
                _afterLoginAddFriendsAction = () => {
                    if (_facebookManager.IsLoggedIn) {
                        OnAddFriendClick();
                    }
                };
                OnFacebookLoginClick();
            }
        }
        
        public void OnMeButtonClick() {
            // showMe is true, so no saved scroll position is armed and the rows are placed around
            // the user's rank.
            ResetItems(true);
        }

        /// <summary>
        /// Any state other than Globals, including Locals and Undefined, has its index and y saved
        /// into the locals slot. This is the only tab handler that calls ResetItems without showMe,
        /// so a non-zero saved friends position is restored.
        /// </summary>
        public void OnFriendsTabClick() {
            if(_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                return;
            }
            if (_isNewRecordSet) {
                _newRecord.gameObject.SetActive(_appFriendsId.Count < 1);
            }
            if (_facebookManager.IsLoggedIn) {
                _warningLabel.gameObject.SetActive(false);
                _challangeText.gameObject.SetActive(false);
            }
            else {
                // When logged out, the warning is shown and the challenge text fades in from alpha
                // 0.
                _warningLabel.gameObject.SetActive(true);

                _challangeText.alpha = 0f;
                _challangeText.gameObject.SetActive(true);
                var ta = _challangeText.GetComponent<TweenAlpha>();
                ta.from = 0;
                ta.to = 1;
                ta.ResetToBeginning();
                ta.enabled = true;
            }
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Globals) {
                _globalsIndex = CurrentIndex;
                _globalsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            else {
    			_localsIndex = CurrentIndex;
    			_localsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            _tabToggler.State = LeaderBoardTabToggler.ToggleState.Friends;
            ResetItems();
        }

        /// <summary>
        /// When leaving Friends, that tab's position is saved. Any other state, including
        /// Undefined, is saved into the locals slot.
        /// </summary>
        public void OnGlobalsTabClick() {
            if(_tabToggler.State ==LeaderBoardTabToggler.ToggleState.Globals) {
                return;
            }
            if(_isNewRecordSet) {
                _newRecord.gameObject.SetActive(false);
            }
            _warningLabel.gameObject.SetActive(false);
            _challangeText.gameObject.SetActive(false);
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                _friendsIndex = CurrentIndex;
                _friendsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            else {
    			_localsIndex = CurrentIndex;
    			_localsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            Debug.Log("_tabToogler.State: "+_tabToggler.State);
            _tabToggler.State = LeaderBoardTabToggler.ToggleState.Globals;
            ResetItems(true);
        }

        /// <summary>
        /// When leaving Friends, that tab's position is saved. Any other state, including
        /// Undefined, is saved into the globals slot.
        /// </summary>
        public void OnLocalsTabClick() {
            if(_tabToggler.State==LeaderBoardTabToggler.ToggleState.Locals) {
                return;
            }
            if(_isNewRecordSet) {
                _newRecord.gameObject.SetActive(false);
            }
            _warningLabel.gameObject.SetActive(false);
            _challangeText.gameObject.SetActive(false);
            if (_tabToggler.State == LeaderBoardTabToggler.ToggleState.Friends) {
                _friendsIndex = CurrentIndex;
                _friendsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            else {
    			_globalsIndex = CurrentIndex;
    			_globalsTopPosition = ItemsContainer.transform.localPosition.y;
            }
            _tabToggler.State = LeaderBoardTabToggler.ToggleState.Locals;
            ResetItems(true);
        }
        public void OnShareResultsClick() {
            AdsManager.Instance.Share();
        }

        public void OnFacebookLoginClick() {
            Debug.LogError("OnFacebookLoginClick");
            Debug.Log("login FB delegate: " + OnLoginFBClick);
            // The static event is raised before the login state toggles, so it fires for both
            // logout and login.
            OnLoginFBClick(OnResultFB);
            if (_facebookManager.IsLoggedIn) {
                _facebookManager.Logout();
            } else {
                Debug.Log("#1 Current user name: "+(ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("name") ? ParseUser.CurrentUser["name"] : null));
                _facebookManager.Login();
            }
        }
        public void OnResultFB(FBResult res) {
        }

        public override void OnCloseFormClick()
        {
            AudioController.Play("start");
            // SendMessage asks the views controller to run its HideLeaderBoard method by name.
            Core.App.Instance.ViewsController.SendMessage("HideLeaderBoard");
        }

        public void OnItemClick(LeaderBoardItem item) {
            
        }
    }
}
