using UnityEngine;

namespace CalreTo
{
    // Keeps a ring body within MaxDistance of the previous body and removes the outward part of its velocity when clamped.
    public class RingDistanceClamp : MonoBehaviour
    {
        public Rigidbody PreviousBody;
        public float MaxDistance;

        private Rigidbody m_body;

        private void Awake()
        {
            m_body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (m_body == null || PreviousBody == null) return;

            Vector3 offset = m_body.position - PreviousBody.position;
            float dist = offset.magnitude;
            // Near-zero distance is skipped to avoid dividing by zero when the direction is
            // normalized.
            if (dist <= MaxDistance || dist < 0.0001f) return;

            Vector3 dir = offset / dist;
            // Setting position directly teleports the body onto the sphere of radius MaxDistance.
            m_body.position = PreviousBody.position + dir * MaxDistance;

            float outwardVel = Vector3.Dot(m_body.linearVelocity, dir);
            // Only the outward velocity is removed, so inward or sideways motion is kept.
            if (outwardVel > 0f)
                m_body.linearVelocity -= dir * outwardVel;
        }
    }
}
