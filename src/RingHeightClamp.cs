using UnityEngine;

namespace CalreTo
{
    // Keeps a ring body at or below MaxLocalY in the reference frame and cancels its upward velocity when clamped.
    public class RingHeightClamp : MonoBehaviour
    {
        public Transform ReferenceFrame;
        public float MaxLocalY;

        private Rigidbody m_body;

        private void Awake()
        {
            m_body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (ReferenceFrame == null || m_body == null) return;

            // The test is done in the reference frame's local space, so "up" follows that frame's
            // tilt.
            Vector3 local = ReferenceFrame.InverseTransformPoint(m_body.position);
            if (local.y <= MaxLocalY) return;

            local.y = MaxLocalY;
            m_body.position = ReferenceFrame.TransformPoint(local);

            Vector3 localVel = ReferenceFrame.InverseTransformDirection(m_body.linearVelocity);
            // Only upward local velocity is cancelled; downward motion is left as is.
            if (localVel.y > 0f)
            {
                localVel.y = 0f;
                m_body.linearVelocity = ReferenceFrame.TransformDirection(localVel);
            }
        }
    }
}
