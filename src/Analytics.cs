using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Writes the game's analytics events, with their values, to the log.
/// </summary>
public static class Analytics {
    public static void WriteLog(string eventName) {
        Debug.Log("[Analytics] " + eventName);
    }

    public static void WriteLog(string eventName, Dictionary<string, string> values) {
        Debug.Log("[Analytics] " + eventName + " " + string.Join(" ", values.Select(v => v.Key + "=" + v.Value)));
    }
}
