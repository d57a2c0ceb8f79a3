/*
 * Drives the rope net between a towed shape and an idle shape based on the ship's speed.
 * RopeNetBuilder calls Init, then RegisterRing once per ring, all before Start; two physics steps
 * later the kinematic rings are freed. Each physics step, a 0–1 blend moves toward 1 above the
 * speed threshold or toward 0 below it. That blend sets ring 0's bridle length, every ring's
 * rotation, each RingWaterFloat's pull and sinking depth, and a drift force on the trailing rings.
 * NetCatchZone only catches fish and small creatures while IsDeployed is true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalreTo
{
    public class NetDeployState : MonoBehaviour
    {
        /// <summary>
        /// Ship speed, as the magnitude of its rigidbody velocity, above which the target blend is
        /// 1 (towed); at or below it the target is 0.
        /// </summary>
        private const float SpeedThreshold = 1.5f;
        /// <summary>
        /// Time for a full swing of the blend from 0 to 1 or back.
        /// </summary>
        private const float TransitionSeconds = 6f;
        private const float IdleDriftForce = 0.6f;
        private const float IdleDriftFrequency = 0.35f;
        private const float IdleDriftVerticalScale = 0.2f;
        private const float IdleBridleDistance = 5f;

        private const int KinematicSettleFixedFrames = 2;

        private struct RingEntry
        {
            public Rigidbody Body;
            public float Radius;
            public RingWaterFloat WaterFloat;
            public bool IsRing0;
        }

        private readonly List<RingEntry> m_rings = new List<RingEntry>();
        private Rigidbody m_shipBody;
        private Transform m_anchor;
        private Rigidbody m_ring0Body;
        private SpringJoint m_ring0Joint;
        private float m_deployedBridleDistance;
        /// <summary>
        /// 0 is idle and 1 is towed; it starts at 1 until Init sets it from the ship's current
        /// speed.
        /// </summary>
        private float m_blend = 1f;

        /// <summary>
        /// This is the midpoint of the transition, so from rest the net arms about 3 s after the
        /// ship passes the speed threshold.
        /// </summary>
        public bool IsDeployed => m_blend > 0.5f;

        public void Init(Rigidbody shipBody, Transform anchor)
        {
            m_shipBody = shipBody;
            m_anchor = anchor;
            m_blend = CurrentSpeed() > SpeedThreshold ? 1f : 0f;
        }

        public void RegisterRing(Rigidbody body, float radius, RingWaterFloat waterFloat, bool isRing0, SpringJoint ring0Joint, float deployedBridleDistance)
        {
            m_rings.Add(new RingEntry { Body = body, Radius = radius, WaterFloat = waterFloat, IsRing0 = isRing0 });
            if (isRing0)
            {
                m_ring0Body = body;
                m_ring0Joint = ring0Joint;
                m_deployedBridleDistance = deployedBridleDistance;
            }
        }

        // Wait a fixed number of FixedUpdates before releasing the kinematic rings so the joints settle first.
        private void Start() => StartCoroutine(ReleaseFromKinematicSettle());

        private System.Collections.IEnumerator ReleaseFromKinematicSettle()
        {
            for (int i = 0; i < KinematicSettleFixedFrames; i++)
                yield return new WaitForFixedUpdate();

            foreach (RingEntry entry in m_rings)
            {
                if (entry.Body != null)
                    entry.Body.isKinematic = false;
            }
        }

        private float CurrentSpeed()
        {
            if (m_shipBody == null) return 0f;
            return m_shipBody.linearVelocity.magnitude;
        }

        private void FixedUpdate()
        {
            if (m_shipBody == null)
            {
                // Ship is gone — remove ourselves so the net doesn't outlive it.
                Destroy(gameObject);
                return;
            }

            float target = CurrentSpeed() > SpeedThreshold ? 1f : 0f;
            // The step is fixedDeltaTime / 6 per physics step; at a 0.02 s step that is about
            // 0.0033, so a full swing takes 300 steps.
            m_blend = Mathf.MoveTowards(m_blend, target, Time.fixedDeltaTime / TransitionSeconds);

            // The bridle is loose at idle and tightens to the deployed distance while towing.
            if (m_ring0Joint != null)
                m_ring0Joint.maxDistance = Mathf.Lerp(IdleBridleDistance, m_deployedBridleDistance, m_blend);

            // All rings face from ring 0 toward the anchor in the horizontal plane (ship heading as fallback); pitch blends from 90° at idle to 0° when deployed.
            float idleYaw;
            if (m_ring0Body != null && m_anchor != null)
            {
                Vector3 toAnchor = m_anchor.position - m_ring0Body.position;
                toAnchor.y = 0f;
                // Below 0.0001 squared (1 cm horizontally) the direction is too short for
                // LookRotation, so the ship's yaw is used instead.
                idleYaw = toAnchor.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(toAnchor).eulerAngles.y : m_shipBody.rotation.eulerAngles.y;
            }
            else
            {
                idleYaw = m_shipBody.rotation.eulerAngles.y;
            }
            // At 90° pitch a ring, built in its local XY plane, lies flat on the water; at 0° it
            // stands upright facing the anchor yaw.
            float deployedPitch = Mathf.Lerp(90f, 0f, m_blend);

            for (int i = 0; i < m_rings.Count; i++)
            {
                RingEntry entry = m_rings[i];
                if (entry.Body == null) continue;

                entry.Body.MoveRotation(Quaternion.Euler(deployedPitch, idleYaw, 0f));

                if (entry.WaterFloat != null)
                {
                    // OrientationBlend makes RingWaterFloat sink the ring by up to its radius as
                    // it stands up, which keeps its top edge near the surface.
                    entry.WaterFloat.OrientationBlend = m_blend;
                    // Ring 0 is always held to the surface; the others are pulled with 1 − blend,
                    // for example half strength at blend 0.5 and none once fully towed.
                    entry.WaterFloat.InfluenceWeight = entry.IsRing0 ? 1f : 1f - m_blend;
                }

                // At idle, rings other than ring 0 get a gentle noise-driven drift; the phase is offset per ring so they don't move in lockstep.
                if (!entry.IsRing0 && !entry.Body.isKinematic)
                {
                    float idleWeight = 1f - m_blend;
                    if (idleWeight > 0f)
                    {
                        // Perlin values in 0–1 are remapped to −1..1 per axis, with a different
                        // second coordinate per axis so the axes vary independently; vertical
                        // drift is scaled by 0.2 and the force peaks at 0.6 at full idle.
                        float phase = Time.time * IdleDriftFrequency;
                        float ringPhaseOffset = i * 10.37f;
                        Vector3 drift = new Vector3(
                            Mathf.PerlinNoise(phase + ringPhaseOffset, 0.11f) * 2f - 1f,
                            (Mathf.PerlinNoise(phase + ringPhaseOffset, 3.71f) * 2f - 1f) * IdleDriftVerticalScale,
                            Mathf.PerlinNoise(phase + ringPhaseOffset, 7.23f) * 2f - 1f
                        );
                        entry.Body.AddForce(drift * (IdleDriftForce * idleWeight), ForceMode.Force);
                    }
                }
            }
        }
    }
}
