// Stand-in for UnityEngine's 2D physics: LayerMask over a fixed table of layer names, Rigidbody2D
// (velocity, forces, drag and torque integrated each fixed step; no solver, bodies are not pushed
// apart), Collider2D with CircleCollider2D and axis-aligned BoxCollider2D, Bounds, Collision2D, Ray2D,
// RaycastHit2D and Physics2D (overlap and raycast queries by geometry; after each fixed step the
// overlapping pairs get the trigger and collision Enter/Stay/Exit messages). All layers collide.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's builtin layers (0-5) and every layer name the scripts use.
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Gameplay_Block_W", "Player_Damage", "Gameplay_Block_B", "Player_Edge",
            "Gameplay_Stream", "Gameplay_Stream_W", "Gameplay_Stream_B", "Menu"
        };
        int m_Mask;

        public int value => m_Mask;
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public class Rigidbody2D : Component
    {
        static readonly Vector2 s_Gravity = new Vector2(0, -9.81f);
        /// <summary>
        /// Angular drag is fixed at 0.05 in this stub. Unity uses 0.05 only as the default of its
        /// settable angularDrag property, which this stub does not have.
        /// </summary>
        const float k_AngularDrag = 0.05f;
        Vector2 m_Velocity, m_Force;
        float m_Torque, m_Mass = 1f;
        RigidbodyType2D m_BodyType;

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        /// <summary>Degrees per second about Z.</summary>
        public float angularVelocity { get; set; }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-4f); }
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        /// <summary>
        /// This value is stored but never read in this stub. In Unity, Interpolate and Extrapolate
        /// smooth the rendered transform between fixed steps.
        /// </summary>
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        /// <summary>
        /// This value is stored but never read in this stub, so every body moves in plain discrete
        /// steps. In Unity, Continuous sweeps fast bodies so they do not pass through colliders
        /// between steps.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value != RigidbodyType2D.Static) return;
                m_Velocity = Vector2.zero;
                angularVelocity = 0;
            }
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
            else m_Force += force;
        }
        public void AddTorque(float torque)
        {
            if (m_BodyType == RigidbodyType2D.Dynamic) m_Torque += torque;
        }

        // Rotational inertia from the attached shapes (a unit factor when there are none).
        float Inertia()
        {
            var shapes = gameObject.GetComponentsInChildren<Collider2D>().Where(c => c.attachedRigidbody == this).ToList();
            return m_Mass * Mathf.Max(shapes.Count == 0 ? 1f : shapes.Average(c => c.InertiaFactor()), 1e-4f);
        }

        // Box2D's order: forces and gravity into velocity, then damping, then the move.
        internal override void EngineFixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                m_Velocity += (s_Gravity * gravityScale + m_Force / m_Mass) * dt;
                m_Velocity *= 1f / (1f + dt * drag);
                if (m_Torque != 0) angularVelocity += m_Torque / Inertia() * Mathf.Rad2Deg * dt;
                angularVelocity *= 1f / (1f + dt * k_AngularDrag);
            }
            m_Force = Vector2.zero;
            m_Torque = 0;
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0) angularVelocity = 0;
            if (m_BodyType == RigidbodyType2D.Static) return;
            var t = transform;
            t.position += new Vector3(m_Velocity.x * dt, m_Velocity.y * dt, 0);
            if (angularVelocity != 0) t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
        }
    }

    /// <summary>
    /// This Bounds holds only extents, not a center. Unity's Bounds also gives center, size, min
    /// and max.
    /// </summary>
    public struct Bounds
    {
        internal Bounds(Vector3 extents) => this.extents = extents;
        public Vector3 extents { get; }
    }

    /// <summary>A 2D shape on its object's world position and scale; the object's rotation is ignored.</summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public Bounds bounds => new Bounds(Extents);

        /// <summary>
        /// The center is just the transform's position. Unity adds the collider's offset, which
        /// this stub does not have.
        /// </summary>
        internal Vector2 Center => transform.position;
        internal abstract Vector2 Extents { get; }
        internal abstract bool Contains(Vector2 p);
        /// <summary>The point of the shape nearest p: p itself when inside.</summary>
        internal abstract Vector2 ClosestPoint(Vector2 p);
        /// <summary>Outward normal of the surface nearest p.</summary>
        internal abstract Vector2 Normal(Vector2 p);
        /// <summary>Distance along a unit direction to where the ray enters the shape (0 when it starts inside), or -1.</summary>
        internal abstract float RayEntry(Vector2 origin, Vector2 dir);
        internal abstract float InertiaFactor();

        internal bool OverlapsCircle(Vector2 c, float r) => (ClosestPoint(c) - c).sqrMagnitude <= r * r;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }
        internal override Vector2 Extents => new Vector2(WorldRadius, WorldRadius);
        internal override bool Contains(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
        internal override Vector2 ClosestPoint(Vector2 p) => Contains(p) ? p : Center + (p - Center).normalized * WorldRadius;
        internal override Vector2 Normal(Vector2 p) => p == Center ? Vector2.up : (p - Center).normalized;
        internal override float InertiaFactor() => 0.5f * WorldRadius * WorldRadius;
        internal override float RayEntry(Vector2 origin, Vector2 dir)
        {
            if (Contains(origin)) return 0;
            Vector2 m = origin - Center;
            float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
            if (b > 0 || disc < 0) return -1;
            return -b - Mathf.Sqrt(disc);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 Extents
        {
            get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f; }
        }
        internal override bool Contains(Vector2 p)
        {
            Vector2 d = p - Center, e = Extents;
            return Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y;
        }
        internal override Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 c = Center, e = Extents;
            return new Vector2(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y));
        }
        internal override Vector2 Normal(Vector2 p)
        {
            if (!Contains(p)) return (p - ClosestPoint(p)).normalized;
            Vector2 d = p - Center, e = Extents;
            return e.x - Mathf.Abs(d.x) < e.y - Mathf.Abs(d.y) ? new Vector2(Mathf.Sign(d.x), 0) : new Vector2(0, Mathf.Sign(d.y));
        }
        internal override float InertiaFactor()
        {
            Vector2 e = Extents;
            return (e.x * e.x + e.y * e.y) / 3f;
        }
        internal override float RayEntry(Vector2 origin, Vector2 dir)
        {
            if (Contains(origin)) return 0;
            Vector2 c = Center, e = Extents;
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 2; i++)
            {
                float o = i == 0 ? origin.x : origin.y, d = i == 0 ? dir.x : dir.y;
                float lo = (i == 0 ? c.x : c.y) - (i == 0 ? e.x : e.y), hi = lo + 2 * (i == 0 ? e.x : e.y);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return -1;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far ? near : -1;
        }
    }

    /// <summary>What a collision message tells one side about the other.</summary>
    public class Collision2D
    {
        readonly Collider2D m_Collider;
        readonly Rigidbody2D m_Rigidbody;

        internal Collision2D(Collider2D other, Collider2D self)
        {
            m_Collider = other;
            m_Rigidbody = other.attachedRigidbody;
            var mine = self.attachedRigidbody;
            relativeVelocity = (m_Rigidbody != null ? m_Rigidbody.velocity : Vector2.zero) - (mine != null ? mine.velocity : Vector2.zero);
        }

        /// <summary>The other body's object when it has a Rigidbody2D, else the other collider's.</summary>
        public GameObject gameObject => m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject;
        public Transform transform => gameObject.transform;
        public Vector2 relativeVelocity { get; }
    }

    public struct Ray2D
    {
        public Ray2D(Vector2 origin, Vector2 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
        public Vector2 origin { get; }
        public Vector2 direction { get; }
    }

    /// <summary>
    /// A hit here carries only the collider, which is null on a miss. Unity's RaycastHit2D also
    /// gives point, normal, distance and fraction, and converts to bool.
    /// </summary>
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider) => this.collider = collider;
        public Collider2D collider { get; }
    }

    public static class Physics2D
    {
        const int k_DefaultRaycastLayers = ~(1 << 2);
        // Pairs that overlapped at the last step (lower instance id first), and whether as a trigger.
        static Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        static Physics2D() => Engine.ResetHooks += () => s_Contacts.Clear();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).FirstOrDefault(c => c.OverlapsCircle(point, radius));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Colliders(k_DefaultRaycastLayers).Where(c => c.OverlapsCircle(point, radius)).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            Collider2D best = null;
            float bestT = float.MaxValue;
            foreach (var c in Colliders(layerMask))
            {
                float t = c.RayEntry(origin, dir);
                if (t >= 0 && t <= distance && t < bestT) { best = c; bestT = t; }
            }
            return new RaycastHit2D(best);
        }

        /// <summary>Enabled colliders on active scene objects whose layer is in the mask.</summary>
        internal static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        /// <summary>The objects a contact on this collider is reported to: its own and its Rigidbody2D's.</summary>
        internal static IEnumerable<GameObject> Receivers(Collider2D c)
        {
            yield return c.gameObject;
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) yield return rb.gameObject;
        }

        /// <summary>Sends a message to every script on an active object, disabled scripts included (as Unity does).</summary>
        internal static void SendTo(GameObject go, string message, object value)
        {
            if (!go || !go.activeInHierarchy) return;
            foreach (var b in go.GetComponents<MonoBehaviour>())
                if (b) Engine.Send(b, message, value);
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca) return b.OverlapsCircle(ca.Center, ca.WorldRadius);
            if (b is CircleCollider2D cb) return a.OverlapsCircle(cb.Center, cb.WorldRadius);
            Vector2 d = a.Center - b.Center, ea = a.Extents, eb = b.Extents;
            return Mathf.Abs(d.x) <= ea.x + eb.x && Mathf.Abs(d.y) <= ea.y + eb.y;
        }

        // Pairs that count: different bodies, one of them a moving body (for collisions, a dynamic one).
        static bool? Kind(Collider2D a, Collider2D b)
        {
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (ra != null && ra == rb) return null;
            bool movingA = ra != null && ra.bodyType != RigidbodyType2D.Static, movingB = rb != null && rb.bodyType != RigidbodyType2D.Static;
            if (a.isTrigger || b.isTrigger) return movingA || movingB ? true : (bool?)null;
            bool dynamic = movingA && ra.bodyType == RigidbodyType2D.Dynamic || movingB && rb.bodyType == RigidbodyType2D.Dynamic;
            return dynamic ? false : (bool?)null;
        }

        /// <summary>Contact detection after a fixed step: Exit for pairs that ended, then Enter or Stay.</summary>
        internal static void EngineStep()
        {
            var live = Colliders(~0).OrderBy(c => c.GetInstanceID()).ToList();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var kind = Kind(live[i], live[j]);
                    if (kind.HasValue && Overlap(live[i], live[j])) now[(live[i], live[j])] = kind.Value;
                }
            var before = s_Contacts;
            s_Contacts = now;
            foreach (var pair in before)
                if (!now.TryGetValue(pair.Key, out var k) || k != pair.Value) Notify(pair.Key, pair.Value, "Exit");
            foreach (var pair in now)
                Notify(pair.Key, pair.Value, before.TryGetValue(pair.Key, out var k) && k == pair.Value ? "Stay" : "Enter");
        }

        static void Notify((Collider2D a, Collider2D b) pair, bool trigger, string phase)
        {
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            Deliver(pair.a, pair.b, message, trigger);
            Deliver(pair.b, pair.a, message, trigger);
        }

        static void Deliver(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (!self || !self.gameObject) return;
            object value = trigger ? (object)other : new Collision2D(other, self);
            foreach (var go in Receivers(self).ToList()) SendTo(go, message, value);
        }
    }
}
