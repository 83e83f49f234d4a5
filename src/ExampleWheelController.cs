/*
 * Spins the attached Rigidbody about its local X axis with the arrow keys and passes a clamped
 * spin amount to a shader property on motionVectorRenderer.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The divisor of 100 used for the shader value below matches this cap.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Acceleration mode ignores the body's mass; Up and Down apply opposite signs, and Up
            // wins when both are held.
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // E.g. an X angular velocity of -30 gives 0.3, which the clamp below limits to 0.25.
        float angularVelocity = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(angularVelocity, -0.25f, 0.25f));
    }

    static class Uniforms
    {
        /// <summary>
        /// The property ID is looked up once and reused every frame instead of passing the string
        /// name.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
