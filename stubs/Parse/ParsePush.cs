// Stand-in for Parse's ParsePush: the push-received event, raised when the host delivers a push.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Parse {
    public class ParsePushNotificationEventArgs : EventArgs {
        public ParsePushNotificationEventArgs(string json) {
            StringPayload = json;
            using (var doc = JsonDocument.Parse(json)) {
                Payload = ParseServer.FromJson(doc.RootElement) as IDictionary<string, object>;
            }
        }

        public string StringPayload { get; private set; }
        public IDictionary<string, object> Payload { get; private set; }
    }

    public static class ParsePush {
        public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

        // Host-facing: a push with this JSON payload arrives (the host's `push JSON` command).
        public static void Deliver(string json) {
            var handler = ParsePushNotificationReceived;
            if (handler != null)
                handler(null, new ParsePushNotificationEventArgs(json));
        }

        internal static void ClearHandlers() {
            ParsePushNotificationReceived = null;
        }
    }
}
