// Stand-in for the engine's 2D physics, the least that lets the game play: circle and box
// colliders (boxes axis-aligned, scaled by their transform), Rigidbody2D, contact messages
// (OnCollisionEnter2D/Stay2D/Exit2D with a Collision2D) sent each fixed step, and
// Physics2D.RaycastAll. Bodies are not moved by forces: scripts move them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider2D : Behaviour {
        [SerializeField] internal Vector2 m_Offset;

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public Vector2 center { get { return m_Offset; } set { m_Offset = value; } }

        internal bool Simulated { get { return m_Enabled && !destroyed && go.IsLive && go.activeInHierarchy; } }

        public Rigidbody2D attachedRigidbody {
            get {
                for (var t = transform; (object)t != null; t = t.parentTransform) {
                    var rb = t.go.GetComponent<Rigidbody2D>();
                    if ((object)rb != null) return rb;
                }
                return null;
            }
        }

        internal Vector2 WorldCenter { get { return transform.TransformPoint(m_Offset); } }

        // World-space bounds; empty while the collider or its object is off.
        public Bounds bounds {
            get {
                if (!Simulated) return new Bounds();
                Vector2 h = HalfExtents;
                return new Bounds(new Vector3(WorldCenter.x, WorldCenter.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
            }
        }

        internal virtual Vector2 HalfExtents { get { return Vector2.zero; } }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;

        internal float WorldRadius {
            get {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override Vector2 HalfExtents { get { return new Vector2(WorldRadius, WorldRadius); } }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfExtents {
            get {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f);
            }
        }
    }

    public class Rigidbody2D : Component {
        public bool isKinematic;
        bool sleeping;

        // Setting the position moves the body's transform (z kept).
        public Vector2 position {
            get { return transform.position; }
            // The transform moves at once here. Unity applies a position set on the body to its
            // Transform only after the next physics step.
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// Sleep and WakeUp only flip a flag that nothing in this stub reads, so a sleeping body
        /// still gets contacts. In Unity a sleeping body is left out of the simulation until it
        /// wakes.
        /// </summary>
        public void Sleep() { sleeping = true; }
        public void WakeUp() { sleeping = false; }
    }

    public struct ContactPoint2D {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    // Built for the receiving collider: collider/transform/gameObject are the other's,
    // otherCollider is the receiver's own.
    public class Collision2D {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Transform transform { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
        /// <summary>
        /// Always true in this stub. In Unity this tells whether the collision is enabled, and it
        /// can be false, for example when an effector turns the collision off.
        /// </summary>
        public bool enabled { get { return true; } }
    }

    public struct RaycastHit2D {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        // Here the distance from the origin along the ray, as the game's code reads it.
        public float fraction { get; internal set; }
        public Rigidbody2D rigidbody { get { return (object)collider != null ? collider.attachedRigidbody : null; } }

        public Transform transform {
            get {
                if ((object)collider == null) return null;
                var rb = collider.attachedRigidbody;
                return (object)rb != null ? rb.transform : collider.transform;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) { return (object)hit.collider != null; }
    }

    public static class Physics2D {
        public const int DefaultRaycastLayers = -5;

        class Contact {
            public Collider2D a, b;
            public Vector2 point, normalA;
        }

        static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        internal static void Reset() { contacts.Clear(); }

        static List<Collider2D> LiveColliders() {
            var list = new List<Collider2D>();
            foreach (var go in EngineLoop.SceneObjects()) {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) {
                    if (c is Collider2D col && col.Simulated) list.Add(col);
                }
            }
            return list;
        }

        // One fixed step of contacts: Enter for new overlaps, Stay for lasting ones, Exit for pairs
        // that separated or whose collider is off or destroyed.
        internal static void Step() {
            var cols = LiveColliders();
            var touched = new HashSet<long>();
            for (int i = 0; i < cols.Count; i++) {
                for (int j = i + 1; j < cols.Count; j++) {
                    Collider2D a = cols[i], b = cols[j];
                    if (!a.Simulated || !b.Simulated) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // isKinematic is never read, so two kinematic bodies, or a kinematic body and
                    // a collider with no body, still get contact messages here. Unity sends none
                    // for such pairs by default.
                    if ((object)ra == null && (object)rb == null) continue;
                    if ((object)ra != null && ReferenceEquals(ra, rb)) continue;
                    Vector2 point, normalA;
                    if (!Overlap(a, b, out point, out normalA)) continue;
                    long key = Key(a, b);
                    touched.Add(key);
                    Contact c;
                    bool isNew = !contacts.TryGetValue(key, out c);
                    if (isNew) {
                        c = new Contact { a = a, b = b };
                        contacts[key] = c;
                    }
                    c.point = point;
                    c.normalA = normalA;
                    Notify(c, isNew ? "OnCollisionEnter2D" : "OnCollisionStay2D");
                }
            }
            foreach (var key in contacts.Keys.ToArray()) {
                if (touched.Contains(key)) continue;
                var c = contacts[key];
                contacts.Remove(key);
                Notify(c, "OnCollisionExit2D");
            }
        }

        static long Key(Collider2D a, Collider2D b) {
            int x = a.instanceId, y = b.instanceId;
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) | (uint)y;
        }

        static void Notify(Contact c, string message) {
            Send(c.a, c.b, c.point, c.normalA, message);
            Send(c.b, c.a, c.point, -c.normalA, message);
        }

        static void Send(Collider2D receiver, Collider2D other, Vector2 point, Vector2 normal, string message) {
            if (receiver.destroyed) return;
            var orb = other.attachedRigidbody;
            // Each collision carries at most one contact point: the closest point, or the middle
            // of the box overlap. Unity can report two points, for example where box edges touch.
            var collision = new Collision2D {
                collider = other,
                otherCollider = receiver,
                rigidbody = orb,
                otherRigidbody = receiver.attachedRigidbody,
                transform = (object)orb != null ? orb.transform : other.transform,
                gameObject = (object)orb != null ? orb.gameObject : other.gameObject,
                // As in the engine, an exit has no contact points.
                contacts = message == "OnCollisionExit2D" ? new ContactPoint2D[0]
                    : new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = receiver } }
            };
            SendTo(receiver.go, message, collision);
            var rrb = collision.otherRigidbody;
            if ((object)rrb != null && !ReferenceEquals(rrb.go, receiver.go)) SendTo(rrb.go, message, collision);
        }

        static void SendTo(GameObject go, string message, Collision2D collision) {
            if (go.destroyed) return;
            foreach (var comp in go.components.ToArray()) {
                if (!(comp is MonoBehaviour mb) || mb.destroyed) continue;
                var m = EngineLoop.Messages.Find(mb.GetType(), message, 1);
                if (m != null) EngineLoop.Messages.Call(mb, m, new object[] { collision });
            }
        }

        // Overlap test in world space; normalA points from b towards a.
        static bool Overlap(Collider2D a, Collider2D b, out Vector2 point, out Vector2 normalA) {
            var ca = a as CircleCollider2D;
            var cb = b as CircleCollider2D;
            if (ca != null && cb != null) return CircleCircle(ca, cb, out point, out normalA);
            if (ca != null) return CircleBox(ca, b, out point, out normalA);
            if (cb != null) {
                bool hit = CircleBox(cb, a, out point, out normalA);
                normalA = -normalA;
                return hit;
            }
            return BoxBox(a, b, out point, out normalA);
        }

        static bool CircleCircle(CircleCollider2D a, CircleCollider2D b, out Vector2 point, out Vector2 normalA) {
            Vector2 pa = a.WorldCenter, pb = b.WorldCenter;
            float ra = a.WorldRadius, rb = b.WorldRadius;
            Vector2 d = pa - pb;
            float dist = d.magnitude;
            normalA = dist > 1e-6f ? d / dist : Vector2.up;
            point = (pa - normalA * ra + pb + normalA * rb) * 0.5f;
            return dist < ra + rb;
        }

        // normalC points from the box towards the circle.
        static bool CircleBox(CircleCollider2D c, Collider2D box, out Vector2 point, out Vector2 normalC) {
            Vector2 p = c.WorldCenter, bc = box.WorldCenter, h = box.HalfExtents;
            float r = c.WorldRadius;
            Vector2 lo = bc - h, hi = bc + h;
            var closest = new Vector2(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y));
            Vector2 diff = p - closest;
            float dist = diff.magnitude;
            if (dist > 1e-6f) {
                normalC = diff / dist;
                point = closest;
                return dist < r;
            }
            float left = p.x - lo.x, right = hi.x - p.x, down = p.y - lo.y, up = hi.y - p.y;
            float m = Math.Min(Math.Min(left, right), Math.Min(down, up));
            if (m == left) { normalC = Vector2.left; point = new Vector2(lo.x, p.y); }
            else if (m == right) { normalC = Vector2.right; point = new Vector2(hi.x, p.y); }
            else if (m == down) { normalC = Vector2.down; point = new Vector2(p.x, lo.y); }
            else { normalC = Vector2.up; point = new Vector2(p.x, hi.y); }
            return true;
        }

        static bool BoxBox(Collider2D a, Collider2D b, out Vector2 point, out Vector2 normalA) {
            Vector2 pa = a.WorldCenter, pb = b.WorldCenter, ha = a.HalfExtents, hb = b.HalfExtents;
            Vector2 d = pa - pb;
            float px = ha.x + hb.x - Math.Abs(d.x), py = ha.y + hb.y - Math.Abs(d.y);
            normalA = px < py ? new Vector2(d.x >= 0 ? 1f : -1f, 0f) : new Vector2(0f, d.y >= 0 ? 1f : -1f);
            float x0 = Math.Max(pa.x - ha.x, pb.x - hb.x), x1 = Math.Min(pa.x + ha.x, pb.x + hb.x);
            float y0 = Math.Max(pa.y - ha.y, pb.y - hb.y), y1 = Math.Min(pa.y + ha.y, pb.y + hb.y);
            point = new Vector2((x0 + x1) * 0.5f, (y0 + y1) * 0.5f);
            return px > 0 && py > 0;
        }

        internal static bool Contains(Collider2D c, Vector2 p) {
            if (c is CircleCollider2D circle) return (p - circle.WorldCenter).magnitude <= circle.WorldRadius;
            Vector2 d = p - c.WorldCenter, h = c.HalfExtents;
            return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y;
        }

        // ---- Queries ----
        // Hits sorted by distance; a collider containing the origin is hit at distance 0.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var col in LiveColliders()) {
                if ((layerMask & (1 << col.go.layer)) == 0) continue;
                float t;
                Vector2 normal;
                if (!RayShape(col, origin, dir, out t, out normal) || t > distance) continue;
                hits.Add(new RaycastHit2D { collider = col, point = origin + dir * t, normal = normal, distance = t, fraction = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool RayShape(Collider2D col, Vector2 o, Vector2 dir, out float t, out Vector2 normal) {
            t = 0f;
            normal = -dir;
            if (Contains(col, o)) return true;
            if (dir == Vector2.zero) return false;
            if (col is CircleCollider2D circle) {
                Vector2 c = circle.WorldCenter;
                float r = circle.WorldRadius;
                Vector2 m = o - c;
                float b = Vector2.Dot(m, dir), cc = Vector2.Dot(m, m) - r * r;
                if (cc > 0f && b > 0f) return false;
                float disc = b * b - cc;
                if (disc < 0f) return false;
                t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
                normal = (o + dir * t - c).normalized;
                return true;
            }
            Vector2 lo = col.WorldCenter - col.HalfExtents, hi = col.WorldCenter + col.HalfExtents;
            float tmin = 0f, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 2; i++) {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? dir.x : dir.y;
                float li = i == 0 ? lo.x : lo.y, hiI = i == 0 ? hi.x : hi.y;
                if (Math.Abs(di) < 1e-9f) {
                    if (oi < li || oi > hiI) return false;
                    continue;
                }
                float t1 = (li - oi) / di, t2 = (hiI - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            t = tmin;
            float sign = axis == 0 ? (dir.x > 0 ? -1f : 1f) : (dir.y > 0 ? -1f : 1f);
            normal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
            return true;
        }
    }
}
