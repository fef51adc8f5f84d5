// Stand-in for Parse's ParseFacebookUtils: logs in the user linked to a Facebook id (authData),
// creating it the first time.
using System;
using System.Threading.Tasks;

namespace Parse {
    public static class ParseFacebookUtils {
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration) {
            try {
                return Task.FromResult(ParseUser.BecomeCurrent(ParseUser.FromStored(ParseServer.FacebookLogIn(userId, accessToken))));
            } catch (Exception e) {
                return Task.FromException<ParseUser>(e);
            }
        }
    }
}
