// Stand-in for the engine's 2D physics: bodies, colliders, contacts and queries. Top-down (no
// gravity): bodies move by their velocity in fixed steps; circles and axis-aligned boxes (scaled, not
// rotated) touch, are pushed apart and send their enter message once per new touch; queries give
// hits nearest first. All layers collide with each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        // The first body made hooks the physics step into the engine's fixed steps.
        static Rigidbody2D() { Engine.physicsStep = Physics2D.Step; }

        public Vector2 velocity;
        /// <summary>Degrees per second.</summary>
        public float angularVelocity;
        public float mass = 1, drag;
        /// <summary>A kinematic body moves only by its velocity: forces and contacts do not move it.</summary>
        public bool isKinematic;
        [NonSerialized] Vector2 force;
        [NonSerialized] float? targetRotation;

        public Vector2 position { get => transform.position; set => transform.position = value; }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }

        /// <summary>Force acts over the next step (force / mass x step); Impulse changes the velocity at once (impulse / mass).</summary>
        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }
        /// <summary>A force given in the body's own axes.</summary>
        public void AddRelativeForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.TransformDirection(f), mode);
        /// <summary>Turns the body to the angle (degrees) at the next step.</summary>
        public void MoveRotation(float angle) => targetRotation = angle;
        /// <summary>A sleeping body keeps still until something moves it: its motion and pending force go.</summary>
        public void Sleep() { velocity = Vector2.zero; angularVelocity = 0; force = Vector2.zero; }

        internal float InverseMass => isKinematic ? 0 : 1 / mass;

        internal void Integrate(float dt)
        {
            if (targetRotation.HasValue) { rotation = targetRotation.Value; targetRotation = null; }
            if (!isKinematic) velocity = (velocity + force / mass * dt) / (1 + drag * dt);
            force = Vector2.zero;
            if (velocity != Vector2.zero) position += velocity * dt;
            if (angularVelocity != 0) rotation += angularVelocity * dt;
        }
    }

    /// <summary>A collider is a box core (half extents Half) grown by a radius (Round): a circle is a
    /// point grown by its radius, a box has no rounding. Its centre is the transform's point at offset.</summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => transform.TransformPoint(offset);
        internal virtual Vector2 Half => Vector2.zero;
        internal virtual float Round => 0;

        /// <summary>Rays from the collider's centre that ignore the collider itself.</summary>
        public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity)
            => Physics2D.Fill(Physics2D.Cast(Center, 0, direction, distance, Physics2D.AllLayers, this), results);

        /// <summary>The signed distance from p to this shape grown by extra, and the way out of it at p.</summary>
        internal float Distance(Vector2 p, float extra, out Vector2 normal) => Physics2D.SignedDistance(p, Center, Half, Round + extra, out normal);

        /// <summary>A circle of radius r moved from o along u (unit) for at most max: where it first touches this shape.</summary>
        internal bool Cast(Vector2 o, float r, Vector2 u, float max, out RaycastHit2D hit)
        {
            hit = new RaycastHit2D { collider = this, centroid = o, point = o, normal = -u };
            if (Distance(o, r, out _) <= 0) return true;
            Vector2 c = Center, h = Half;
            float R = Round + r, t0 = 0, t1 = float.PositiveInfinity;
            for (int a = 0; a < 2; a++)
            {
                float oa = a == 0 ? o.x : o.y, ua = a == 0 ? u.x : u.y, lo = (a == 0 ? c.x - h.x : c.y - h.y) - R, hi = (a == 0 ? c.x + h.x : c.y + h.y) + R;
                if (Mathf.Abs(ua) < 1e-9f) { if (oa < lo || oa > hi) return false; continue; }
                float ta = (lo - oa) / ua, tb = (hi - oa) / ua;
                t0 = Mathf.Max(t0, Mathf.Min(ta, tb)); t1 = Mathf.Min(t1, Mathf.Max(ta, tb));
            }
            if (t0 > t1) return false;
            // Entering the grown box at a corner: the shape there is a circle round the core's corner.
            Vector2 p = o + u * t0, q = new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
            if (R > 0 && Mathf.Abs(p.x - q.x) > 1e-5f && Mathf.Abs(p.y - q.y) > 1e-5f)
            {
                Vector2 m = o - q;
                float b = Vector2.Dot(m, u), disc = b * b - (m.sqrMagnitude - R * R);
                // Missed, or the corner lies behind the origin.
                if (disc < 0 || b > 0) return false;
                t0 = -b - Mathf.Sqrt(disc);
            }
            if (t0 > max) return false;
            hit.distance = t0;
            hit.fraction = float.IsInfinity(max) ? 0 : t0 / max;
            hit.centroid = o + u * t0;
            Distance(hit.centroid, r, out Vector2 normal);
            hit.normal = normal;
            hit.point = hit.centroid - normal * r;
            return true;
        }
    }

    /// <summary>A 3D collider: the stand-in has no 3D physics; its messages come by SendMessage.</summary>
    public class Collider : Behaviour { public bool isTrigger; }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float Round { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Half { get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 point, normal;
        public Collider2D collider, otherCollider;
    }

    /// <summary>What OnCollisionEnter2D gets: collider is the other one; contact normals point from it toward this one.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        /// <summary>The object of the body the hit collider is attached to; a collider without a body names itself.</summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public Vector2 relativeVelocity { get; internal set; }
        internal ContactPoint2D[] contacts = new ContactPoint2D[0];
        public int GetContacts(ContactPoint2D[] results) { int n = Math.Min(results.Length, contacts.Length); Array.Copy(contacts, results, n); return n; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct Ray2D
    {
        public Vector2 origin, direction;
        public Ray2D(Vector2 origin, Vector2 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        // Pairs this near still touch; contacts are pushed apart to this small overlap, as the engine leaves them.
        const float ContactOffset = 0.01f, Slop = 0.005f;

        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static Physics2D() { Host.OnReset += () => { ignored.Clear(); touching.Clear(); }; }

        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>The colliders that take part: enabled, on active objects.</summary>
        static Collider2D[] Colliders() => Engine.FindAll(typeof(Collider2D)).Cast<Collider2D>().Where(c => c.enabled).ToArray();

        internal static float SignedDistance(Vector2 p, Vector2 c, Vector2 h, float r, out Vector2 normal)
        {
            Vector2 d = p - c, outside = d - new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y));
            if (outside.sqrMagnitude > 1e-12f) { normal = outside.normalized; return outside.magnitude - r; }
            float gx = h.x - Mathf.Abs(d.x), gy = h.y - Mathf.Abs(d.y);
            normal = gx < gy ? new Vector2(Mathf.Sign(d.x), 0) : new Vector2(0, Mathf.Sign(d.y));
            return -Mathf.Min(gx, gy) - r;
        }

        /// <summary>One fixed step: bodies move, touching pairs are pushed apart, then new touches send their messages.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in Engine.FindAll(typeof(Rigidbody2D)).Cast<Rigidbody2D>()) body.Integrate(dt);
            ignored.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);
            var now = new HashSet<(Collider2D, Collider2D)>();
            var enters = new List<(Collider2D a, Collider2D b, Vector2 n, Vector2 point, Vector2 va, Vector2 vb)>();
            Collider2D[] all = Colliders();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    var key = Key(a, b);
                    if (ra == rb || ignored.Contains(key)) continue;
                    float ia = ra != null ? ra.InverseMass : 0, ib = rb != null ? rb.InverseMass : 0;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Collisions need a dynamic body; triggers any body.
                    if (trigger ? ra == null && rb == null : ia + ib == 0) continue;
                    // n points from a toward b.
                    float depth = -SignedDistance(b.Center, a.Center, a.Half + b.Half, a.Round + b.Round, out Vector2 n);
                    if (depth < -ContactOffset || depth <= 0 && !touching.Contains(key)) continue;
                    now.Add(key);
                    Vector2 va = ra != null ? ra.velocity : Vector2.zero, vb = rb != null ? rb.velocity : Vector2.zero;
                    if (!touching.Contains(key)) enters.Add((a, b, n, ContactPoint(a, b, n, depth), va, vb));
                    if (trigger || depth <= 0) continue;
                    float closing = Vector2.Dot(vb - va, n), w = ia + ib;
                    if (closing < 0)
                    {
                        if (ia > 0) ra.velocity += n * (closing * ia / w);
                        if (ib > 0) rb.velocity -= n * (closing * ib / w);
                    }
                    float push = Mathf.Max(0, depth - Slop) / w;
                    if (ia > 0) ra.position -= n * (push * ia);
                    if (ib > 0) rb.position += n * (push * ib);
                }
            touching = now;
            foreach (var e in enters)
            {
                Deliver(e.a, e.b, -e.n, e.point, e.vb - e.va);
                Deliver(e.b, e.a, e.n, e.point, e.va - e.vb);
            }
        }

        // On the surface of the one a circle touches (a circle leaves along n, pushed out by depth);
        // between two boxes, the middle of their overlap.
        static Vector2 ContactPoint(Collider2D a, Collider2D b, Vector2 n, float depth)
        {
            if (b.Half == Vector2.zero) return b.Center + n * (depth - b.Round);
            if (a.Half == Vector2.zero) return a.Center - n * (depth - a.Round);
            Vector2 ca = a.Center, cb = b.Center, ha = a.Half, hb = b.Half;
            return new Vector2(Mathf.Max(ca.x - ha.x, cb.x - hb.x) + Mathf.Min(ca.x + ha.x, cb.x + hb.x), Mathf.Max(ca.y - ha.y, cb.y - hb.y) + Mathf.Min(ca.y + ha.y, cb.y + hb.y)) / 2;
        }

        // The message goes to the collider's object and, when the body is on another object, to the body's.
        static void Deliver(Collider2D self, Collider2D other, Vector2 normal, Vector2 point, Vector2 relative)
        {
            bool trigger = self.isTrigger || other.isTrigger;
            object arg = trigger ? other : new Collision2D
            {
                collider = other, otherCollider = self, relativeVelocity = relative,
                contacts = new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self } }
            };
            Rigidbody2D body = self.attachedRigidbody;
            var targets = new List<GameObject> { self.gameObject };
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    // As the engine does, a disabled behaviour gets the message too.
                    if (!mb.destroyed && mb.awoken && go.activeInHierarchy) Engine.Send(mb, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", arg);
        }

        internal static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, Collider2D skip = null)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders())
                if (c != skip && (layerMask & 1 << c.gameObject.layer) != 0 && c.Cast(origin, radius, direction.normalized, distance, out RaycastHit2D hit)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>Copies the first hits into results; slots past the count keep what they held.</summary>
        internal static int Fill<T>(List<T> hits, T[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, 0, direction, distance, layerMask).FirstOrDefault();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(origin, 0, direction, distance, layerMask), results);
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Fill(Cast(origin, radius, direction, distance, layerMask), results);

        /// <summary>The colliders the circle overlaps, nearest first.</summary>
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(Colliders().Select(c => (c, d: c.Distance(point, radius, out _))).Where(x => x.d <= 0 && (layerMask & 1 << x.c.gameObject.layer) != 0)
                .OrderBy(x => x.d + radius).Select(x => x.c).ToList(), results);

        /// <summary>The two colliders no longer touch each other (or again do, with ignore false).</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }
    }
}
