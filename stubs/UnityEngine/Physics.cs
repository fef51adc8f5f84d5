// Stand-in for the engine's 3D physics queries: Collider, BoxCollider (box in local space, moved,
// rotated and scaled by its transform) and Physics.RaycastAll against the active, enabled
// box colliders of the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return (object)collider != null ? collider.transform : null; } }
    }

    public class Collider : Component {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal bool Simulated { get { return m_Enabled && !destroyed && go.IsLive && go.activeInHierarchy; } }

        // World-space bounds; empty while the collider or its object is off.
        public virtual Bounds bounds { get { return new Bounds(); } }

        internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit) {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds {
            get {
                if (!Simulated) return new Bounds();
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                Vector3 h = size * 0.5f;
                for (int i = 0; i < 8; i++) {
                    var corner = new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
                    b.Encapsulate(transform.TransformPoint(center + corner));
                }
                return b;
            }
        }

        // Slab test in the box's local space; a box containing the ray origin is hit at distance 0.
        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit) {
            hit = new RaycastHit();
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformVector(ray.direction);
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            // Starting tmin at zero is what reports a box around the ray origin at distance 0.
            // Unity's 3D raycasts leave out colliders that contain the origin, so such hits happen
            // only in this stub.
            float tmin = 0f, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-9f) {
                    if (o[i] < lo[i] - 1e-5f || o[i] > hi[i] + 1e-5f) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax + 1e-6f) return false;
            }
            Vector3 worldPoint = transform.TransformPoint(o + d * tmin);
            float distance = Vector3.Distance(ray.origin, worldPoint);
            if (distance > maxDistance) return false;
            var n = Vector3.zero;
            if (axis >= 0) n[axis] = d[axis] > 0 ? -1f : 1f; else n = -ray.direction;
            hit = new RaycastHit { collider = this, point = worldPoint, distance = distance, normal = transform.TransformDirection(n).normalized };
            return true;
        }
    }

    public static class Physics {
        public const int DefaultRaycastLayers = -5;

        // Hits sorted by distance (ties in creation order).
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            var hits = new List<RaycastHit>();
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.components) {
                    if (c is Collider col && col.Simulated && col.RaycastShape(ray, maxDistance, out RaycastHit hit)) hits.Add(hit);
                }
            }
            // Sorting by distance is a guarantee of this stub. Unity documents the order of
            // RaycastAll results as undefined.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
