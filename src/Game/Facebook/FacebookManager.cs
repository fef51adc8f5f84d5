using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;
using Json = Facebook.MiniJSON.Json;

namespace Game.Facebook {
    /// <summary>
    /// The game's door to Facebook: log-in state, the player's own data, the friends who play, and
    /// invitations. Made on first use in the loaded scene.
    /// </summary>
    public class FacebookManager : MonoBehaviour {
        private static FacebookManager _instance;

        public static FacebookManager Instance {
            get {
                if (_instance == null) {
                    _instance = new GameObject("FacebookManager").AddComponent<FacebookManager>();
                }
                return _instance;
            }
        }

        public event EventHandler LoginStateChanged;

        public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

        public string UserId { get { return FB.UserId; } }

        public string AccessToken { get { return FB.AccessToken; } }

        private void Awake() {
            FB.Init(() => Debug.Log("Facebook initialized"));
        }

        public void Login() {
            FB.Login("public_profile,user_friends", result => OnLoginStateChanged());
        }

        public void Logout() {
            FB.Logout();
            OnLoginStateChanged();
        }

        public void GetMe(Action<FacebookUser> onUser, Action<string> onError) {
            FB.API("/me?fields=id,name,picture", HttpMethod.GET, result => {
                if (!string.IsNullOrEmpty(result.Error)) {
                    if (onError != null) {
                        onError(result.Error);
                    }
                    return;
                }
                var me = (Dictionary<string, object>)Json.Deserialize(result.Text);
                onUser(new FacebookUser {
                    FacebookId = long.Parse(me["id"].ToString()),
                    Name = me["name"] as string,
                    Picture = me["picture"] as string
                });
            });
        }

        /// <summary>
        /// The Facebook ids of the player's friends who use the game.
        /// </summary>
        public void GetAppFriends(Action<List<long>> onFriends) {
            FB.API("/me/friends", HttpMethod.GET, result => {
                var ids = new List<long>();
                if (string.IsNullOrEmpty(result.Error)) {
                    var response = (Dictionary<string, object>)Json.Deserialize(result.Text);
                    foreach (Dictionary<string, object> friend in (List<object>)response["data"]) {
                        ids.Add(long.Parse(friend["id"].ToString()));
                    }
                }
                onFriends(ids);
            });
        }

        public void InviteFriends(string message) {
            FB.AppRequest(message, result => Debug.Log("Facebook invite: " + (result.Error ?? result.Text)));
        }

        private void OnLoginStateChanged() {
            if (LoginStateChanged != null) {
                LoginStateChanged(this, EventArgs.Empty);
            }
        }
    }
}
