// Stand-in for UnityEngine.GameObject: a named node of the scene tree holding components, with
// activation (which drives the MonoBehaviour life cycle), component lookup and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool assetFlag;
        internal bool keepOnLoad;
        readonly Transform tr;

        /// <summary>
        /// This layer is a plain field with no range check, while Unity rejects a layer outside 0
        /// to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// This tag is a plain field, so any string is accepted, while Unity throws when a tag that
        /// is not defined is set.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
            EngineLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tr; } }

        // An asset (made by EngineLoop.MakePrefab) never takes part in the life cycle.
        internal bool IsAsset {
            get { return assetFlag || ((object)tr.parentTransform != null && tr.parentTransform.go.IsAsset); }
        }

        internal bool IsLive { get { return !destroyed && !IsAsset; } }

        // ---- Activation ----
        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy {
            get { return activeSelfFlag && ((object)tr.parentTransform == null || tr.parentTransform.go.activeInHierarchy); }
        }

        public bool active {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value) {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy) EngineLoop.SyncSubtree(this);
        }


        // ---- Components ----
        public Component AddComponent(Type type) {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform)) {
                Debug.LogError("AddComponent: cannot add a component of type " + type);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
                    if (need != null && !need.IsAbstract && GetComponent(need) == null) AddComponent(need);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            if (IsLive && activeInHierarchy) EngineLoop.ActivateComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal void AttachComponent(Component c) {
            c.go = this;
            components.Add(c);
        }

        public Component GetComponent(Type type) {
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type) {
            var list = new List<Component>();
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

        public Component GetComponentInChildren(Type type) {
            var all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public T GetComponentInChildren<T>(bool includeInactive) {
            var all = GetComponentsInChildren(typeof(T), includeInactive);
            return all.Length > 0 ? (T)(object)all[0] : default(T);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
            var list = new List<Component>();
            CollectInChildren(this, type, includeInactive, list);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list) {
            if (includeInactive || go.activeInHierarchy) {
                foreach (var c in go.components) {
                    if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
                }
            }
            foreach (var child in go.tr.children) CollectInChildren(child.go, type, includeInactive, list);
        }

        static T[] Cast<T>(Component[] all) {
            var result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)(object)all[i];
            return result;
        }

        // ---- Old shortcut properties ----
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        // ---- Messages ----
        public void SendMessage(string methodName) {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value) {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options) {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            bool received = EngineLoop.Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }


        // ---- Finding ----
        public static GameObject Find(string name) {
            if (name == null) return null;
            string first = name.TrimStart('/');
            string rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0) {
                rest = first.Substring(slash + 1);
                first = first.Substring(0, slash);
            }
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy || go.name != first) continue;
                if (rest == null) return go;
                if ((object)go.tr.parentTransform != null) continue;
                var t = go.tr.Find(rest);
                if ((object)t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }



    }
}
