// Stand-in for UnityEngine's 3D physics as the scripts use it: Rigidbody spins (relative torque as an
// angular acceleration, angular drag, maxAngularVelocity; each fixed step turns the transform) and
// Collider keeps its enabled state. There is no 3D contact detection, so 3D trigger messages never come.
namespace UnityEngine
{
    public enum ForceMode { Acceleration = 5 }

    public class Rigidbody : Component
    {
        const float k_AngularDrag = 0.05f;
        Vector3 m_AngularVelocity, m_AngularAcceleration;

        /// <summary>Radians per second, in world space.</summary>
        public Vector3 angularVelocity => m_AngularVelocity;
        public float maxAngularVelocity { get; set; } = 7f;

        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => m_AngularAcceleration += transform.rotation * torque;

        internal override void EngineFixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            m_AngularVelocity = (m_AngularVelocity + m_AngularAcceleration * dt) * (1f / (1f + dt * k_AngularDrag));
            m_AngularAcceleration = Vector3.zero;
            if (m_AngularVelocity.magnitude > maxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * maxAngularVelocity;
            float speed = m_AngularVelocity.magnitude;
            if (speed > 0) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, m_AngularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
