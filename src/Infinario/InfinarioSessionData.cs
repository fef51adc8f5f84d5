/*
 * Session record of start and last-seen timestamps, company token, platform, device, cookie and
 * registered id, converted to and from JSON with MiniJSON. ToDict and the JSON constructor use the
 * same key names, so ToString output parses back into an equal record. A parse failure is caught
 * and only leaves IsValid false, with fields at their defaults or partly filled.
 */
using Infinario.MiniJSON;
using System.Collections.Generic;

namespace Infinario {
    public class InfinarioSessionData {
        public bool IsValid;

        public long StartTsp = long.MinValue;
        public long LastSeenTsp = long.MinValue;
        public string CompanyToken = string.Empty;
        public string Platform = string.Empty;
        public string Device = string.Empty;
        public string Cookie = string.Empty;
        public string Registered = string.Empty;

        public InfinarioSessionData(long lastStartTsp, long lastSeenTsp, string companyToken, string platform, string device, string cookie, string registered) {
            StartTsp = lastStartTsp;
            LastSeenTsp = lastSeenTsp;
            CompanyToken = companyToken;
            Platform = platform;
            Device = device;
            Cookie = cookie;
            Registered = registered;
        }
        public InfinarioSessionData(string json) {
            try {
                Dictionary<string, object> dict = (Dictionary<string, object>)Json.Deserialize(json);
                // Unboxing needs the stored value to be a long; another type, a missing key or
                // non-object JSON throws and ends in the catch.
                StartTsp = (long)dict["lastSessionStartTsp"];
                LastSeenTsp = (long)dict["lastSeenTsp"];
                CompanyToken = dict["companyToken"].ToString();
                Platform = dict["platform"].ToString();
                Device = dict["device"].ToString();
                Cookie = dict["cookieId"].ToString();
                // registeredId is optional; when absent Registered stays empty.
                if (dict.ContainsKey("registeredId")) {
                    Registered = dict["registeredId"].ToString();
                }
                IsValid = true;
            } catch (System.Exception e) {
                string log = string.Empty;
                foreach (char ch in e.StackTrace) {
                    log += ch;
                }
                IsValid = false;
            }
        }

        public Dictionary<string, object> ToDict() {
            Dictionary<string, object> dict = new Dictionary<string, object> {
                {"lastSessionStartTsp", StartTsp},
                {"lastSeenTsp", LastSeenTsp},
                {"companyToken", CompanyToken},
                {"platform", Platform},
                {"device", Device},
                {"cookieId", Cookie}
            };

            // Written only when Registered is non-null, matching its optional read; an empty
            // string is still written.
            if (Registered != null) {
                dict.Add("registeredId", Registered);
            }
            return dict;
        }
        public override string ToString() {
            return Json.Serialize(ToDict());
        }
    }
}
