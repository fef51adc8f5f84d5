// Stand-in for the Facebook SDK's FB, FBResult and their delegates: a sign-in stand-in. Log-in
// succeeds only when the data folder holds facebook_user.json ({"id", "token", "name", "picture",
// "friends": [ids]}); else it answers cancelled. The Graph API answers /me and /me/friends from
// that file. Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook {
    public enum HttpMethod {
        GET,
        POST,
        DELETE
    }
}

public delegate void FacebookDelegate(FBResult result);

public delegate void InitDelegate();

public class FBResult {
    public string Text { get; private set; }
    public string Error { get; private set; }

    public FBResult(string text, string error = null) {
        Text = text;
        Error = error;
    }
}

public static class FB {
    const string UserFileName = "facebook_user.json";

    static Dictionary<string, object> _user;

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn {
        get { return _user != null; }
    }

    public static string UserId {
        get { return IsLoggedIn ? (string)_user["id"] : ""; }
    }

    public static string AccessToken {
        get { return IsLoggedIn ? (string)_user["token"] : ""; }
    }

    public static void Init(InitDelegate onInitComplete) {
        IsInitialized = true;
        Console.WriteLine("[FB] init");
        if (onInitComplete != null) onInitComplete();
    }

    public static void Login(string scope, FacebookDelegate callback) {
        if (!IsInitialized) {
            Answer(callback, new FBResult("", "FB.Init has not been called"));
            return;
        }
        _user = ReadUserFile();
        if (_user == null) {
            Console.WriteLine("[FB] login cancelled (no " + UserFileName + ")");
            Answer(callback, new FBResult("{\"cancelled\":true}"));
            return;
        }
        Console.WriteLine("[FB] logged in as " + _user.GetValueOrDefault("name") + " (" + UserId + ")");
        var answer = new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken } };
        Answer(callback, new FBResult(Facebook.MiniJSON.Json.Serialize(answer)));
    }

    public static void Logout() {
        if (_user != null) Console.WriteLine("[FB] logged out");
        _user = null;
    }

    // Answers "/me..." (id, name, picture URL) and "/me/friends..." (the friends who use the app).
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback) {
        Console.WriteLine("[FB] API " + method + " " + query);
        string path = (query ?? "").TrimStart('/');
        // A query such as "/me/friends?fields=id" is cut to "me/friends" here, so fields and other
        // parameters are ignored, whereas the Graph API honours them.
        int end = path.IndexOfAny(new[] { '?', '&' });
        if (end >= 0) path = path.Substring(0, end);
        path = path.TrimEnd('/');
        if (!IsLoggedIn) {
            Answer(callback, new FBResult("", "not logged in"));
        } else if (method == Facebook.HttpMethod.GET && path == "me") {
            var me = new Dictionary<string, object> { { "id", _user["id"] }, { "name", _user.GetValueOrDefault("name") }, { "picture", _user.GetValueOrDefault("picture") } };
            Answer(callback, new FBResult(Facebook.MiniJSON.Json.Serialize(me)));
        } else if (method == Facebook.HttpMethod.GET && path == "me/friends") {
            var data = new List<object>();
            // Each entry holds only the friend's id, with no name and no paging, unlike the Graph
            // API's friends list.
            foreach (object id in (List<object>)_user["friends"]) {
                data.Add(new Dictionary<string, object> { { "id", id } });
            }
            var friends = new Dictionary<string, object> { { "data", data } };
            Answer(callback, new FBResult(Facebook.MiniJSON.Json.Serialize(friends)));
        } else {
            Answer(callback, new FBResult("", "unsupported request " + query));
        }
    }

    // There is no one to invite: the request is logged and answered with a new request id.
    public static void AppRequest(string message, FacebookDelegate callback) {
        string requestId = new Random().NextInt64(100000000000000, 999999999999999).ToString();
        Console.WriteLine("[FB] app request " + requestId + ": " + message);
        Answer(callback, new FBResult("{\"request\":\"" + requestId + "\",\"to\":[]}"));
    }

    // Test hook: logs out and forgets Init.
    public static void ResetForTest() {
        _user = null;
        IsInitialized = false;
    }

    static Dictionary<string, object> ReadUserFile() {
        string path = Path.Combine(UnityEngine.Application.persistentDataPath, UserFileName);
        if (!File.Exists(path)) return null;
        var user = Facebook.MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
        if (user == null || !(user.GetValueOrDefault("id") is string) || !(user.GetValueOrDefault("token") is string)) {
            Console.WriteLine("[FB] " + path + " is not a valid user file");
            return null;
        }
        if (!(user.GetValueOrDefault("friends") is List<object>)) user["friends"] = new List<object>();
        return user;
    }

    static void Answer(FacebookDelegate callback, FBResult result) {
        if (result.Error != null) Console.WriteLine("[FB] error: " + result.Error);
        if (callback != null) callback(result);
    }
}
