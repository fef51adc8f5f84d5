// Stand-in for Parse's ParseCloud: the game's cloud functions belong to its server, so each call
// is recorded and logged, and answers an empty result.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse {
    public static class ParseCloud {
        // Every call made: the function name and a copy of its parameters (null when none).
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Calls =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters) {
            var copy = parameters == null ? null : new Dictionary<string, object>(parameters);
            lock (Calls) {
                Calls.Add(new KeyValuePair<string, IDictionary<string, object>>(name, copy));
            }
            UnityEngine.Debug.Log("ParseCloud." + name + " " + (copy == null ? "null" : JsonSerializer.Serialize(copy)));
            return Task.FromResult(EmptyResult<T>());
        }

        internal static void ClearCalls() {
            lock (Calls) {
                Calls.Clear();
            }
        }

        // An empty dictionary when T is a dictionary type, else default(T).
        static T EmptyResult<T>() {
            var type = typeof(T);
            if (type.IsInterface && type.IsGenericType) {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>))
                    return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()));
            }
            if (!type.IsInterface && !type.IsAbstract && typeof(System.Collections.IDictionary).IsAssignableFrom(type))
                return (T)Activator.CreateInstance(type);
            return default(T);
        }
    }
}
