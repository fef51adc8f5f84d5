// Stand-in for Parse's ParseUser: sign-up, log-in and the current user, over the users kept by
// the server stand-in (ParseServer).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse {
    public class ParseUser : ParseObject {
        bool hasSession;

        public ParseUser() { }

        public static ParseUser CurrentUser { get; private set; }

        public static ParseQuery<ParseUser> Query {
            get { return new ParseQuery<ParseUser>(); }
        }

        public string Username {
            get { return ContainsKey("username") ? this["username"] as string : null; }
            set { this["username"] = value; }
        }

        public string Password {
            set { this["password"] = value; }
        }

        public string Email {
            get { return ContainsKey("email") ? this["email"] as string : null; }
            set { this["email"] = value; }
        }

        // True for the current user when it logged in or signed up.
        public bool IsAuthenticated {
            get {
                var current = CurrentUser;
                return hasSession && current != null && current.ObjectId == ObjectId;
            }
        }

        // Stores this new user (the username must be free) and makes it the current user.
        public Task SignUpAsync() {
            try {
                var stored = ParseServer.SignUp(new Dictionary<string, object>(Data));
                ObjectId = (string)stored["objectId"];
                CreatedAt = ParseServer.ParseDate(stored["createdAt"]);
                UpdatedAt = ParseServer.ParseDate(stored["updatedAt"]);
                Data.Remove("password");
                ClearDirty();
                BecomeCurrent(this);
                return Task.CompletedTask;
            } catch (Exception e) {
                return Task.FromException(e);
            }
        }

        public static Task<ParseUser> LogInAsync(string username, string password) {
            try {
                return Task.FromResult(BecomeCurrent(FromStored(ParseServer.LogIn(username, password))));
            } catch (Exception e) {
                return Task.FromException<ParseUser>(e);
            }
        }

        // Like the real service, a user can only be changed through its own session.
        internal override void Save() {
            if (ObjectId != null && !IsAuthenticated)
                throw new ParseException(ParseException.ErrorCode.UserCannotBeAlteredWithoutSession,
                    "Cannot modify user " + ObjectId + ": it is not the logged-in user.");
            base.Save();
            Data.Remove("password");
        }

        // For tests: forgets the current user, the recorded cloud calls and the push handlers.
        public static void ResetClient() {
            CurrentUser = null;
            ParseCloud.ClearCalls();
            ParsePush.ClearHandlers();
        }

        internal static ParseUser BecomeCurrent(ParseUser user) {
            user.hasSession = true;
            CurrentUser = user;
            return user;
        }

        // A client-side user with every field of a stored one (but its password and authData).
        internal static ParseUser FromStored(Dictionary<string, object> stored) {
            var user = new ParseUser();
            foreach (var kv in stored) {
                switch (kv.Key) {
                    case "objectId": user.ObjectId = kv.Value as string; break;
                    case "createdAt": user.CreatedAt = ParseServer.ParseDate(kv.Value); break;
                    case "updatedAt": user.UpdatedAt = ParseServer.ParseDate(kv.Value); break;
                    case "password":
                    case "authData": break;
                    default: user.Data[kv.Key] = kv.Value; break;
                }
            }
            return user;
        }
    }
}
