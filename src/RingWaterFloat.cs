using UnityEngine;

namespace CalreTo
{
    // Pulls a non-kinematic ring toward the water surface (offset down by its radius as the net deploys) and damps its vertical velocity.
    public class RingWaterFloat : MonoBehaviour
    {
        // Strength of the pull; NetDeployState sets it per ring.
        public float InfluenceWeight = 1f;
        /// <summary>
        /// 0 targets the ring centre at the water level, and 1 sinks it by one Radius.
        /// </summary>
        public float OrientationBlend = 1f;
        public float Radius;
        private const float PositionLerpFactor = 0.2f;
        private const float VerticalVelocityDamp = 0.5f;

        private Rigidbody m_body;
        private WaterVolume m_previousVolume;

        private void Awake()
        {
            m_body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (m_body == null || m_body.isKinematic) return;
            if (InfluenceWeight <= 0f) return;

            // The cached volume is passed by ref so the water lookup can reuse it on the next
            // step.
            float waterLevel = Floating.GetWaterLevel(m_body.position, ref m_previousVolume);
            float targetY = waterLevel - (Radius * OrientationBlend);

            Vector3 pos = m_body.position;
            // The Lerp closes 20% of the gap per fixed step at full weight, for example 1 m above
            // target becomes 0.8 m.
            pos.y = Mathf.Lerp(pos.y, targetY, PositionLerpFactor * InfluenceWeight);
            m_body.position = pos;

            Vector3 vel = m_body.linearVelocity;
            // At full weight vertical speed is halved each step; at weight 0 it is unchanged.
            vel.y *= Mathf.Lerp(1f, VerticalVelocityDamp, InfluenceWeight);
            m_body.linearVelocity = vel;
        }
    }
}
