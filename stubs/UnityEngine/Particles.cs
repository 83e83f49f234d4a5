// Stand-in for UnityEngine's particle system: ParticleSystem with the modules the scripts use (main,
// emission, shape, collision, subEmitters) as struct views onto the system's own state, Particle,
// MinMaxCurve, MinMaxGradient, ParticleCollisionEvent, GetCollisionEvents and ParticleSystemRenderer.
// A system is simulated once a frame (EngineUpdate, over Time.deltaTime times simulationSpeed): it ages
// and moves its particles, removes dead ones and, while playing, emits 10 a second (Unity's default
// rate) at main.startSpeed from its shape (Circle: outward within the arc from the local X axis; other
// shapes: along the local up axis). With the collision module on, a particle inside an enabled 2D
// collider on a layer in collidesWith is a collision event, and OnParticleCollision goes to both sides.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemShapeType { Cone = 4, Box = 5, Circle = 10 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        const float k_RateOverTime = 10f;
        const int k_MaxParticles = 1000;

        readonly List<Particle> m_Particles = new List<Particle>();
        internal readonly List<ParticleCollisionEvent> m_Events = new List<ParticleCollisionEvent>();
        readonly List<ParticleSystem> m_SubEmitters = new List<ParticleSystem>();
        bool m_Playing, m_Emitting;
        float m_EmitDebt;
        int m_Id, m_LastFrame;
        // main
        float m_SimulationSpeed = 1f;
        MinMaxCurve m_StartSpeed = new MinMaxCurve(5f), m_StartLifetime = new MinMaxCurve(5f), m_StartSize = new MinMaxCurve(1f);
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        bool m_PlayOnAwake = true;
        ParticleSystemSimulationSpace m_SimulationSpace;
        // emission
        bool m_EmissionEnabled = true;
        // shape
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        float m_Radius = 1f, m_Arc = 360f;
        Vector3 m_ShapeScale = Vector3.one;
        // collision
        bool m_CollisionEnabled;
        LayerMask m_CollidesWith = ~0;
        int m_MaxCollisionShapes = 256;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);

        public bool isPlaying { get { Wake(); return m_Playing; } }
        public int particleCount { get { Wake(); return m_Particles.Count; } }

        /// <summary>Plays this system and the ones below it.</summary>
        public void Play()
        {
            foreach (var s in GetComponentsInChildren<ParticleSystem>(true))
            {
                s.Wake();
                s.m_Playing = s.m_Emitting = true;
            }
        }

        /// <summary>Stops emitting here and below; live particles finish their lifetime.</summary>
        public void Stop()
        {
            foreach (var s in GetComponentsInChildren<ParticleSystem>(true))
            {
                s.Wake();
                s.m_Emitting = false;
                if (s.m_Particles.Count == 0) s.m_Playing = false;
            }
        }

        public void Emit(int count)
        {
            Wake();
            for (int i = 0; i < count && m_Particles.Count < k_MaxParticles; i++) m_Particles.Add(NewParticle());
            if (m_Particles.Count > 0) m_Playing = true;
        }

        /// <summary>True while this system or one below it has particles or is emitting.</summary>
        public bool IsAlive() => GetComponentsInChildren<ParticleSystem>(true).Any(s => { s.Wake(); return s.m_Emitting || s.m_Particles.Count > 0; });

        public int GetParticles(Particle[] particles)
        {
            Wake();
            int n = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        /// <summary>Replaces the particles with the first size ones; those without lifetime left are dropped.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            Wake();
            m_Particles.Clear();
            m_Particles.AddRange(particles.Take(Mathf.Min(size, particles.Length)).Where(p => p.remainingLifetime > 0));
        }

        // Unity starts a playOnAwake system when its object becomes active. Here that happens on the
        // system's first use or update in a scene, on the first after a gap (reactivation), and for a
        // clone of a running system (fields copied from another instance), which starts empty.
        void Wake()
        {
            if (gameObject == null || gameObject.m_Scene == null || !gameObject.activeInHierarchy) return;
            int id = GetInstanceID();
            bool fresh = m_Id != id;
            if (fresh && m_Id != 0)
            {
                m_Particles.Clear();
                m_Events.Clear();
                m_EmitDebt = 0;
                m_Playing = m_Emitting = false;
            }
            if ((fresh || m_LastFrame < Time.frameCount - 1) && m_PlayOnAwake) m_Playing = m_Emitting = true;
            m_Id = id;
            m_LastFrame = Time.frameCount;
        }

        Particle NewParticle()
        {
            Vector3 pos = Vector3.zero, dir = Vector3.up;
            if (m_ShapeType == ParticleSystemShapeType.Circle)
            {
                float a = Random.Range(0f, m_Arc) * Mathf.Deg2Rad;
                dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
                pos = dir * (m_Radius * Random.value);
            }
            else if (m_ShapeType == ParticleSystemShapeType.Box)
                pos = Vector3.Scale(m_ShapeScale, new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f));
            var p = new Particle { position = pos, velocity = dir * m_StartSpeed.constant, remainingLifetime = m_StartLifetime.constant };
            if (m_SimulationSpace == ParticleSystemSimulationSpace.World)
            {
                p.position = transform.TransformPoint(pos);
                p.velocity = transform.TransformDirection(p.velocity);
            }
            return p;
        }

        internal override void EngineUpdate()
        {
            Wake();
            float dt = Time.deltaTime * m_SimulationSpeed;
            if (dt <= 0) return;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0) m_Particles.RemoveAt(i);
                else m_Particles[i] = p;
            }
            if (m_Playing && m_Emitting && m_EmissionEnabled)
            {
                m_EmitDebt += k_RateOverTime * dt;
                int n = (int)m_EmitDebt;
                m_EmitDebt -= n;
                for (int i = 0; i < n && m_Particles.Count < k_MaxParticles; i++) m_Particles.Add(NewParticle());
            }
            m_Events.Clear();
            if (m_CollisionEnabled) Collide(dt);
            if (!m_Emitting && m_Particles.Count == 0) m_Playing = false;
        }

        // Every particle inside a collider is an event, at the point where this step's move entered
        // it (or where it is, when it was inside already); each side gets one message per object hit.
        void Collide(float dt)
        {
            var colliders = Physics2D.Colliders(m_CollidesWith).Take(m_MaxCollisionShapes).ToList();
            var hit = new List<Collider2D>();
            bool local = m_SimulationSpace == ParticleSystemSimulationSpace.Local;
            foreach (var p in m_Particles)
            {
                Vector3 pos = local ? transform.TransformPoint(p.position) : p.position;
                Vector3 vel = local ? transform.TransformVector(p.velocity) : p.velocity;
                Vector2 prev = pos - vel * dt, dir = ((Vector2)vel).normalized;
                foreach (var c in colliders.Where(c => c.Contains(pos)))
                {
                    float t = c.RayEntry(prev, dir);
                    Vector3 at = t > 0 ? (Vector3)(prev + dir * t) + new Vector3(0, 0, pos.z) : pos;
                    m_Events.Add(new ParticleCollisionEvent(c, at, c.Normal(at), vel));
                    if (!hit.Contains(c)) hit.Add(c);
                }
            }
            if (hit.Count == 0) return;
            var self = gameObject;
            foreach (var go in hit.Select(c => c.gameObject).Distinct().ToList()) Physics2D.SendTo(self, "OnParticleCollision", go);
            foreach (var go in hit.SelectMany(Physics2D.Receivers).Distinct().ToList()) Physics2D.SendTo(go, "OnParticleCollision", self);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) => this.constant = constant;
            public float constant { get; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) => this.color = color;
            public Color color { get; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) => m_System = system;
            public float simulationSpeed { get => m_System.m_SimulationSpeed; set => m_System.m_SimulationSpeed = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) => m_System = system;
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) => m_System = system;
            public ParticleSystemShapeType shapeType { get => m_System.m_ShapeType; set => m_System.m_ShapeType = value; }
            public float radius { get => m_System.m_Radius; set => m_System.m_Radius = value; }
            /// <summary>Degrees of the circle, from the local X axis, that particles leave through.</summary>
            public float arc { get => m_System.m_Arc; set => m_System.m_Arc = value; }
            public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem m_System;
            internal CollisionModule(ParticleSystem system) => m_System = system;
            public bool enabled { get => m_System.m_CollisionEnabled; set => m_System.m_CollisionEnabled = value; }
            public LayerMask collidesWith { get => m_System.m_CollidesWith; set => m_System.m_CollidesWith = value; }
            /// <summary>How many colliders are considered; the rest are ignored.</summary>
            public int maxCollisionShapes { get => m_System.m_MaxCollisionShapes; set => m_System.m_MaxCollisionShapes = value; }
        }

        /// <summary>The systems listed as sub-emitters (kept, not triggered: this stand-in spawns no sub-particles).</summary>
        public struct SubEmittersModule
        {
            readonly ParticleSystem m_System;
            internal SubEmittersModule(ParticleSystem system) => m_System = system;
            public ParticleSystem GetSubEmitterSystem(int index) =>
                index >= 0 && index < m_System.m_SubEmitters.Count ? m_System.m_SubEmitters[index] : null;
            public void SetSubEmitterSystem(int index, ParticleSystem subEmitter)
            {
                while (m_System.m_SubEmitters.Count <= index) m_System.m_SubEmitters.Add(null);
                m_System.m_SubEmitters[index] = subEmitter;
            }
        }
    }

    public struct ParticleCollisionEvent
    {
        internal readonly Collider2D m_Collider;
        internal ParticleCollisionEvent(Collider2D collider, Vector3 intersection, Vector3 normal, Vector3 velocity)
        {
            m_Collider = collider;
            this.intersection = intersection;
            this.normal = normal;
            this.velocity = velocity;
        }
        public Vector3 intersection { get; }
        public Vector3 normal { get; }
        public Vector3 velocity { get; }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>The last update's events on colliders of go, or of the Rigidbody2D on go.</summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            collisionEvents.AddRange(ps.m_Events.Where(e => e.m_Collider && Physics2D.Receivers(e.m_Collider).Contains(go)));
            return collisionEvents.Count;
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
