// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: there is no device, so each
// call is only logged to standard output ("[Android] ...") and answers a default value, a new
// logging object for object results, or the field's name for a static string field.
using System;
using System.Linq;

namespace UnityEngine {
    public class AndroidJavaObject : IDisposable {
        internal readonly string javaName;

        public AndroidJavaObject(string className, params object[] args) {
            javaName = className;
            Log("new " + className + "(" + Args(args) + ")");
        }

        internal AndroidJavaObject(string name, bool quiet) { javaName = name; }

        internal static void Log(string text) { Console.WriteLine("[Android] " + text); }

        internal static string Args(object[] args) {
            if (args == null) return "";
            return string.Join(", ", args.Select(a => a == null ? "null" : a is string s ? "\"" + s + "\"" : a is AndroidJavaObject o ? o.javaName : a.ToString()));
        }

        internal T Answer<T>(string call, string member) {
            Log(javaName + "." + call);
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(javaName + "." + member, true);
            return default(T);
        }

        public void Call(string methodName, params object[] args) { Log(javaName + "." + methodName + "(" + Args(args) + ")"); }

        public T Call<T>(string methodName, params object[] args) {
            return Answer<T>(methodName + "(" + Args(args) + ")", methodName + "()");
        }

        public void CallStatic(string methodName, params object[] args) { Log(javaName + "." + methodName + "(" + Args(args) + ")"); }

        public T CallStatic<T>(string methodName, params object[] args) {
            return Answer<T>(methodName + "(" + Args(args) + ")", methodName + "()");
        }

        /// <summary>
        /// Get reads the same name as GetStatic here, while Unity's Get reads an instance field of
        /// the Java object.
        /// </summary>
        public T Get<T>(string fieldName) { return GetStatic<T>(fieldName); }

        public T GetStatic<T>(string fieldName) {
            if (typeof(T) == typeof(string)) {
                Log(javaName + "." + fieldName);
                return (T)(object)fieldName;
            }
            return Answer<T>(fieldName, fieldName);
        }

        /// <summary>
        /// Nothing is released here, while Unity's Dispose frees the Java object reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className, true) { Log("class " + className); }
    }
}
