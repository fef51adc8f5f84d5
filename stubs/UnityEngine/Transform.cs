// Stand-in for UnityEngine.Transform: position, rotation and scale of a GameObject relative to its
// parent, composed through the whole parent chain, plus the child list (enumerable, Find, GetChild).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }


        public Vector3 position {
            get { return (object)parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return (object)parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = (object)parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale {
            // Multiplies scales component by component along the chain, which matches Unity only
            // while no rotated parent has a non-uniform scale.
            get { return (object)parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPos;
            return (object)parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 v = (object)parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRot) * (v - localPos), localScl);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public Vector3 TransformVector(Vector3 v) {
            Vector3 w = localRot * Vector3.Scale(localScl, v);
            return (object)parentTransform == null ? w : parentTransform.TransformVector(w);
        }

        public Vector3 InverseTransformVector(Vector3 v) {
            Vector3 w = (object)parentTransform == null ? v : parentTransform.InverseTransformVector(v);
            return Divide(Quaternion.Inverse(localRot) * w, localScl);
        }

        static Vector3 Divide(Vector3 v, Vector3 s) {
            return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);
        }

        // ---- Hierarchy ----
        public Transform parent {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root {
            get {
                var t = this;
                while ((object)t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        // Like Unity: with worldPositionStays the world position, rotation and scale are kept.
        public void SetParent(Transform newParent, bool worldPositionStays) {
            if (ReferenceEquals(newParent, parentTransform)) return;
            for (var t = newParent; (object)t != null; t = t.parentTransform) {
                if (ReferenceEquals(t, this)) {
                    Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                    return;
                }
            }
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            if ((object)parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if ((object)newParent != null) newParent.children.Add(this);
            if (worldPositionStays) {
                position = wp;
                rotation = wr;
                localScl = (object)newParent == null ? ws : Divide(ws, newParent.lossyScale);
            }
            if (wasActive != go.activeInHierarchy) EngineLoop.SyncSubtree(go);
        }

        // Used while cloning: attaches without keeping world values or running the life cycle.
        internal void AttachTo(Transform newParent) {
            parentTransform = newParent;
            newParent.children.Add(this);
        }


        /// <summary>
        /// A bad index throws the List's ArgumentOutOfRangeException, where Unity throws a
        /// UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        // Direct children by exact name; a path "a/b" walks down.
        public Transform Find(string name) {
            Transform current = this;
            foreach (var part in name.Split('/')) {
                Transform next = null;
                foreach (var child in current.children) {
                    if (child.name == part) {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }





        /// <summary>
        /// Enumerates a copy of the list, so children added or removed during the loop are not
        /// seen; Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

    }
}
