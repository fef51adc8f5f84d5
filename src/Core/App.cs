using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Game.UI;
using Parse;
using Store;
using UnityEngine;

namespace Core {
    /// <summary>
    /// The application: made in the splash scene and kept across scenes. Holds the saved user
    /// profile, the loaded scene's views controller and the back key.
    /// </summary>
    public class App : MonoBehaviour {
        public enum Scenes {
            Splash,
            Game
        }

        private const string kUserProfileKey = "UserProfile";

        public readonly string kAppVersion = "1.0";

        public static App Instance { get; private set; }

        public event EventHandler BackButtonClick;

        public UserProfile CurrentUserProfile { get; private set; }

        public bool IsTestMode { get; set; }

        private ViewsController _viewsController;

        /// <summary>
        /// The controller of the loaded scene, looked up again after each scene load.
        /// </summary>
        public ViewsController ViewsController {
            get {
                if (_viewsController == null) {
                    _viewsController = FindObjectOfType<ViewsController>();
                }
                return _viewsController;
            }
        }

        private void Awake() {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadUserProfile(false);
        }

        /// <summary>
        /// The store's answers reach the game scene's AdsManager, so purchases start with that
        /// scene.
        /// </summary>
        private void OnLevelWasLoaded(int level) {
            ViewsController.SetAppVersion(kAppVersion);
            if (level == (int)Scenes.Game) {
                PurchasesManager.Init();
            }
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.Escape) && BackButtonClick != null) {
                BackButtonClick(this, EventArgs.Empty);
            }
        }

        public void LoadScene(Scenes scene) {
            Application.LoadLevel(scene.ToString());
        }

        /// <summary>
        /// Reads the profile saved in PlayerPrefs; a new one is made the first time, or when
        /// reset is asked for.
        /// </summary>
        public void LoadUserProfile(bool reset) {
            string xml = PlayerPrefs.GetString(kUserProfileKey);
            if (!reset && !string.IsNullOrEmpty(xml)) {
                using (var reader = new StringReader(xml)) {
                    CurrentUserProfile = (UserProfile)new XmlSerializer(typeof(UserProfile)).Deserialize(reader);
                }
                LogInTempUser(false);
                return;
            }
            CurrentUserProfile = new UserProfile();
            CurrentUserProfile.TempUserLogin = UnityEngine.Random.Range(100000000, 999999999).ToString();
            CurrentUserProfile.TempUserPassword = NewPassword();
            CurrentUserProfile.Name = CurrentUserProfile.TempUserLogin;
            CurrentUserProfile.Country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            SaveUserProfile();
            LogInTempUser(true);
        }

        public void SaveUserProfile() {
            using (var writer = new StringWriter()) {
                new XmlSerializer(typeof(UserProfile)).Serialize(writer, CurrentUserProfile);
                PlayerPrefs.SetString(kUserProfileKey, writer.ToString());
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The leaderboard queries run as the Parse user named by TempUserLogin, with the secret
        /// password kept in the profile: signed up with a new profile, logged in afterwards. A
        /// profile saved before it kept a password logs in with the old one, the login; the
        /// profile keeps a new secret one once the server has it.
        /// </summary>
        private void LogInTempUser(bool signUp) {
            string login = CurrentUserProfile.TempUserLogin;
            string password = CurrentUserProfile.TempUserPassword;
            string secret = password ?? NewPassword();
            if (!signUp) {
                ParseUser.LogInAsync(login, password ?? login).ContinueWith(t => {
                    if (t.IsFaulted) {
                        LogInTempUser(true);
                    } else if (password == null) {
                        t.Result.Password = secret;
                        t.Result.SaveAsync().ContinueWith(s => KeepPassword(s, secret));
                    }
                });
                return;
            }
            var user = new ParseUser { Username = login, Password = secret };
            user["name"] = CurrentUserProfile.Name;
            user["country"] = CurrentUserProfile.Country;
            user["score"] = CurrentUserProfile.MaxScore;
            user.SignUpAsync().ContinueWith(t => {
                if (t.IsFaulted) {
                    Debug.LogError("Parse sign-up failed: " + t.Exception.InnerException.Message);
                }
                KeepPassword(t, secret);
            });
        }

        private void KeepPassword(System.Threading.Tasks.Task stored, string secret) {
            if (!stored.IsFaulted && CurrentUserProfile.TempUserPassword != secret) {
                CurrentUserProfile.TempUserPassword = secret;
                SaveUserProfile();
            }
        }

        private static string NewPassword() {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
        }
    }
}
