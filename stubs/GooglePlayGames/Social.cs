// Stand-in for the engine's Social API (Social.localUser), here with the Google Play Games
// stand-in: the local user never signs in (authentication answers false).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine {
    public static class Social {
        static readonly ILocalUser _localUser = new LocalUser();

        public static ILocalUser localUser {
            get { return _localUser; }
        }

        class LocalUser : ILocalUser {
            public string userName {
                get { return ""; }
            }

            public bool authenticated {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback) {
                Console.WriteLine("[Social] sign-in not available");
                if (callback != null) callback(false);
            }
        }
    }
}
