// Stand-in for UnityEngine.Object: the base of every engine object, with Unity's "== null" for
// destroyed objects, Instantiate (a real clone with remapped references), deferred Destroy and the
// scene queries FindObjectOfType(s) and DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        static int nextId = 1;

        internal int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }


        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        internal Object CloneShallow() {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = nextId++;
            copy.destroyed = false;
            return copy;
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) {
            return Cloner.Instantiate(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Cloner.Instantiate(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object {
            return (T)Cloner.Instantiate(original, null, null);
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { EngineLoop.ScheduleDestroy(obj, 0f); }

        public static void Destroy(Object obj, float t) { EngineLoop.ScheduleDestroy(obj, t); }


        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go == null) return;
            if ((object)go.transform.parent != null) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.keepOnLoad = true;
        }

        // ---- Finding ----
        public static Object FindObjectOfType(Type type) {
            var all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { found.Add(go); continue; }
                foreach (var c in go.components) {
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            var all = FindObjectsOfType(typeof(T));
            var result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }
    }
}
