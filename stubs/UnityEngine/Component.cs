// Stand-in for UnityEngine.Component and Behaviour: a part attached to a GameObject, with the
// lookups and messages forwarded to its object; Behaviour adds `enabled` (OnEnable/OnDisable).
using System;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public override string name {
            get { return (object)go != null ? go.name : base.name; }
            set { if ((object)go != null) go.name = value; else base.name = value; }
        }

        /// <summary>
        /// Unity's Component also offers CompareTag, and this one does not.
        /// </summary>
        public string tag {
            get { return go.tag; }
            set { go.tag = value; }
        }


        // Old API: a component's `active` is its object's.
        public bool active {
            get { return go.active; }
            set { go.active = value; }
        }

        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        // Old shortcut properties.
        public Collider collider { get { return go.collider; } }
        public Collider2D collider2D { get { return go.collider2D; } }
        public Rigidbody2D rigidbody2D { get { return go.rigidbody2D; } }
        public Animation animation { get { return go.animation; } }
        public Camera camera { get { return go.camera; } }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    /// <summary>
    /// Unity's Behaviour also has isActiveAndEnabled, which this one lacks.
    /// </summary>
    public class Behaviour : Component {
        [SerializeField] internal bool m_Enabled = true;
        internal bool awoken;
        internal bool enableCalled;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EngineLoop.SyncBehaviour(this);
            }
        }

    }
}
