// Stand-in for the Infinario SDK's Command: the base of a tracking request (customer ids, route,
// request body). Nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Infinario {
    public abstract class Command {
        public string Cookie { get; protected set; }
        public string Registered { get; protected set; }

        public abstract string Endpoint { get; }
        public abstract object JsonPayload { get; }

        // The stored form; by default the same as the sent one.
        public virtual object JsonSerialize {
            get { return JsonPayload; }
        }

        // The customer ids: the cookie, and the registered id when there is one.
        public Dictionary<string, object> GetIdsDict() {
            var ids = new Dictionary<string, object> { { "cookie", Cookie } };
            if (!string.IsNullOrEmpty(Registered)) ids.Add("registered", Registered);
            return ids;
        }

        // Seconds since the Unix epoch, now.
        public static long Epoch() {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
