using UnityEngine;

namespace CalreTo
{
    // Kinematic body that follows a target transform, so ring 0 can be jointed to the ship anchor.
    public class NetShipAnchorProxy : MonoBehaviour
    {
        /// <summary>
        /// Must be on an object with a kinematic Rigidbody, because MovePosition only tracks the
        /// target while the body is kinematic.
        /// </summary>
        private Rigidbody m_body;
        private Transform m_target;

        public void Init(Transform target)
        {
            m_target = target;
            m_body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (m_target == null || m_body == null) return;
            // Moving through the Rigidbody each fixed step lets joints see the motion, unlike
            // setting the transform directly.
            m_body.MovePosition(m_target.position);
            m_body.MoveRotation(m_target.rotation);
        }
    }
}
