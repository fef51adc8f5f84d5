// Stand-in for UnityEngine.Debug: writes each log to standard output on one line, warnings and
// errors prefixed.
using System;

namespace UnityEngine {
    public static class Debug {
        static void Write(string prefix, object message) {
            string text = message == null ? "Null" : message.ToString();
            // Line breaks become spaces here, while Unity keeps a multi-line message as it is.
            text = text.Replace("\r\n", "\n").Replace('\n', ' ').Replace('\r', ' ');
            Console.WriteLine(prefix + text);
        }

        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
    }
}
