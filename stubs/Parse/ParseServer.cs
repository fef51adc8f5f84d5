// Stand-in for the game's Parse server: its users live in a JSON file in the data folder,
// read at each operation and written after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Parse {
    public static class ParseServer {
        // The users file in the data folder: a JSON array of user objects.
        public const string UsersFile = "parse_users.json";

        public static string UsersPath {
            get { return Path.Combine(DataFolder, UsersFile); }
        }

        internal static string DataFolder {
            get { return UnityEngine.Application.persistentDataPath; }
        }

        static readonly object fileLock = new object();
        static readonly Random random = new Random();
        static readonly JsonSerializerOptions writeOptions = new JsonSerializerOptions {
            WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        const string idChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        // ---- operations (each reads the file; changes write it back) ----

        internal static List<Dictionary<string, object>> Users() {
            lock (fileLock) {
                return Load();
            }
        }

        internal static Dictionary<string, object> SignUp(Dictionary<string, object> fields) {
            lock (fileLock) {
                var users = Load();
                var username = Get(fields, "username") as string;
                var password = Get(fields, "password") as string;
                if (string.IsNullOrEmpty(username))
                    throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
                if (string.IsNullOrEmpty(password))
                    throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
                if (users.Exists(u => Get(u, "username") as string == username))
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");

                var now = Now();
                // The password is kept in the file as given, whereas a Parse server stores only a
                // hash of it.
                var user = new Dictionary<string, object> {
                    { "objectId", NewObjectId(users) }, { "username", username }, { "password", password },
                    { "createdAt", now }, { "updatedAt", now }
                };
                foreach (var kv in fields) {
                    if (!user.ContainsKey(kv.Key))
                        user[kv.Key] = kv.Value;
                }
                users.Add(user);
                Save(users);
                return user;
            }
        }

        internal static Dictionary<string, object> LogIn(string username, string password) {
            lock (fileLock) {
                var user = Load().Find(u => Get(u, "username") as string == username);
                if (user == null || password == null || Get(user, "password") as string != password)
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
                return user;
            }
        }

        // Writes the changed fields of a stored user and its new updatedAt, which it returns.
        internal static string SaveUser(string objectId, Dictionary<string, object> changes) {
            // Any stored user can be changed here, with no session check, whereas a Parse server
            // refuses to alter a user without that user's session (error 206).
            lock (fileLock) {
                var users = Load();
                var user = users.Find(u => Get(u, "objectId") as string == objectId);
                if (user == null)
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                foreach (var kv in changes)
                    user[kv.Key] = kv.Value;
                var now = Now();
                user["updatedAt"] = now;
                Save(users);
                return now;
            }
        }

        // The user linked to this Facebook id (its token brought up to date), or a new one.
        internal static Dictionary<string, object> FacebookLogIn(string facebookId, string accessToken) {
            // The access token is taken as given and never checked with Facebook, whereas a Parse
            // server validates it before it links or logs in the user.
            lock (fileLock) {
                var users = Load();
                var user = users.Find(u => FacebookIdOf(u) == facebookId);
                var now = Now();
                if (user == null) {
                    var facebook = new Dictionary<string, object> { { "id", facebookId }, { "access_token", accessToken } };
                    user = new Dictionary<string, object> {
                        { "objectId", NewObjectId(users) }, { "username", NewId(25) }, { "createdAt", now }, { "updatedAt", now },
                        { "authData", new Dictionary<string, object> { { "facebook", facebook } } }
                    };
                    users.Add(user);
                } else {
                    var facebook = (Dictionary<string, object>)((Dictionary<string, object>)user["authData"])["facebook"];
                    if (Get(facebook, "access_token") as string == accessToken)
                        return user;
                    facebook["access_token"] = accessToken;
                    user["updatedAt"] = now;
                }
                Save(users);
                return user;
            }
        }

        static string FacebookIdOf(Dictionary<string, object> user) {
            var authData = Get(user, "authData") as Dictionary<string, object>;
            var facebook = authData == null ? null : Get(authData, "facebook") as Dictionary<string, object>;
            var id = facebook == null ? null : Get(facebook, "id");
            return id == null ? null : Convert.ToString(id, CultureInfo.InvariantCulture);
        }

        // ---- the file ----

        static List<Dictionary<string, object>> Load() {
            var users = new List<Dictionary<string, object>>();
            var path = UsersPath;
            if (!File.Exists(path))
                return users;
            var text = File.ReadAllText(path);
            if (text.Trim().Length == 0)
                return users;
            using (var doc = JsonDocument.Parse(text)) {
                foreach (var element in doc.RootElement.EnumerateArray())
                    users.Add((Dictionary<string, object>)FromJson(element));
            }
            return users;
        }

        static void Save(List<Dictionary<string, object>> users) {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(UsersPath, JsonSerializer.Serialize(users, writeOptions));
        }

        // JSON to plain values: objects as Dictionary<string, object>, arrays as List<object>,
        // whole numbers as long, other numbers as double (MiniJSON's types).
        internal static object FromJson(JsonElement element) {
            return Infinario.MiniJSON.Json.ToObject(element);
        }

        // ---- values ----

        internal static object Get(Dictionary<string, object> dict, string key) {
            object value;
            return dict.TryGetValue(key, out value) ? value : null;
        }

        // A field of a stored user as queries see it; the built-in dates come back as DateTime.
        internal static object Field(Dictionary<string, object> user, string key) {
            switch (key) {
                case "updatedAt":
                    return ParseDate(Get(user, "updatedAt"));
                case "createdAt":
                    return ParseDate(Get(user, "createdAt"));
                case "password":
                case "authData":
                    return null;
                default:
                    return Get(user, key);
            }
        }

        internal static string Now() {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        internal static DateTime? ParseDate(object value) {
            if (value is DateTime)
                return ToUtc((DateTime)value);
            DateTime date;
            var s = value as string;
            if (s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                return date;
            return null;
        }

        static DateTime ToUtc(DateTime date) {
            if (date.Kind == DateTimeKind.Local)
                return date.ToUniversalTime();
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }

        static bool IsNumber(object v) {
            return v is int || v is long || v is short || v is byte || v is sbyte || v is ushort || v is uint
                || v is double || v is float || v is decimal;
        }

        static bool IsWhole(object v) {
            return v is int || v is long || v is short || v is byte || v is sbyte || v is ushort || v is uint;
        }

        // Compares a stored value with a query value (numbers, strings, booleans, dates; a missing
        // value is null); null when they can't be compared.
        internal static int? Compare(object a, object b) {
            if (a is DateTime || b is DateTime) {
                a = a == null ? null : (object)ParseDate(a);
                b = b == null ? null : (object)ParseDate(b);
            }
            if (a == null || b == null)
                return a == null && b == null ? 0 : (int?)null;
            if (IsNumber(a) && IsNumber(b)) {
                if (IsWhole(a) && IsWhole(b))
                    return Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            if (a is string && b is string)
                return string.CompareOrdinal((string)a, (string)b);
            if (a is bool && b is bool)
                return ((bool)a).CompareTo((bool)b);
            if (a is DateTime && b is DateTime)
                return ((DateTime)a).CompareTo((DateTime)b);
            return null;
        }

        // Sort order across types: missing, numbers, strings, booleans, dates, others.
        internal class ValueComparer : IComparer<object> {
            public int Compare(object a, object b) {
                var result = ParseServer.Compare(a, b);
                return result.HasValue ? result.Value : Rank(a).CompareTo(Rank(b));
            }

            static int Rank(object v) {
                if (v == null) return 0;
                if (IsNumber(v)) return 1;
                if (v is string) return 2;
                if (v is bool) return 3;
                if (v is DateTime) return 4;
                return 5;
            }
        }

        // ---- ids ----

        static string NewObjectId(List<Dictionary<string, object>> users) {
            string id;
            do {
                id = NewId(10);
            } while (users.Exists(u => Get(u, "objectId") as string == id));
            return id;
        }

        static string NewId(int length) {
            var chars = new char[length];
            lock (random) {
                for (int i = 0; i < length; i++)
                    chars[i] = idChars[random.Next(idChars.Length)];
            }
            return new string(chars);
        }
    }
}
