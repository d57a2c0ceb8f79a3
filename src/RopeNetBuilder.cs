/*
 * Assembles the physics net behind a ship in one call. A new root is placed at the anchor plus a
 * ship-rotated offset, and a kinematic proxy follows the anchor. Twenty-one shrinking rings are
 * spawned kinematic and chained by spring joints, with ring 0 bridled to the proxy; the ropes are
 * cylinders, static around each ring and dynamic between rings. NetDeployState is added and
 * initialised before the rings so that each ring can register, and the NetFishCollector is created
 * after the loop, which is why the catch zone's Collector link is set last.
 */
using UnityEngine;

namespace CalreTo
{
    public static class RopeNetBuilder
    {
        // RingCount concentric rings shrinking from the mouth, each spring-jointed to the one before it; ring 0 is bridled to a proxy that follows the ship anchor.
        private const int GapCount = 20;
        private const int RingCount = 21;
        private const float RingSpacing = 0.05f;
        private const float MouthRadius = 1.5f;
        private const float RopeRadius = 0.015f;

        private const float RingMass = 0.3f;
        private const int FishRingIndex = 15;
        private const int CreatureRingIndex = 9;
        private const float SpringForce = 300f;
        private const float SpringDamper = 25f;
        private const float RingDrag = 0.6f;
        private const float RingJointMaxDistance = 0.15f;
        // Idle bridle length; NetDeployState blends the ring 0 joint between its idle distance and this one.
        private const float BridleLength = 6f;
        private const float BridleSpringForce = 15f;
        private const float BridleSpringDamper = 3f;

        /// <summary>
        /// The offset is rotated by the ship's rotation, so the root starts 3.5 along the ship's −x
        /// axis and 0.75 below the anchor.
        /// </summary>
        private static readonly Vector3 SpawnOffset = new Vector3(-3.5f, -0.75f, 0f);

        public static GameObject Build(Transform anchor, Rigidbody shipBody, ZNetView shipView, Material[] materials)
        {
            GameObject netVisual = new GameObject("RopeNetVisual");
            netVisual.transform.rotation = shipBody.transform.rotation;
            netVisual.transform.position = anchor.position + shipBody.transform.rotation * SpawnOffset;

            GameObject proxyObject = new GameObject("OdinNetShipAnchorProxy");
            proxyObject.transform.SetParent(netVisual.transform, true);
            Rigidbody proxyBody = proxyObject.AddComponent<Rigidbody>();
            // The proxy is kinematic, so the joints pull the rings toward it while
            // NetShipAnchorProxy moves it onto the anchor each physics step.
            proxyBody.isKinematic = true;
            proxyBody.useGravity = false;
            proxyObject.AddComponent<NetShipAnchorProxy>().Init(anchor);

            Transform[][] pointTransforms = new Transform[RingCount][];
            Transform[] ringTransforms = new Transform[RingCount];
            float[] actualRingRadii = new float[RingCount];
            Rigidbody previousBody = proxyBody;
            float ring0Y = 0f;
            NetCatchZone catchZone = null;
            NetDeployState deployState = netVisual.AddComponent<NetDeployState>();
            deployState.Init(shipBody, anchor);

            for (int i = 0; i < RingCount; i++)
            {
                int numPoints = RingCount;
                // The radius shrinks linearly and never reaches zero: ring 0 is 1.5, ring 15 about
                // 0.43 and ring 20 about 0.07.
                float radius = MouthRadius * (RingCount - i) / RingCount;
                // All rings sit at ring 0's height, which is one mouth radius below the net origin.
                float ringY = i == 0 ? -radius : ring0Y;
                if (i == 0)
                    ring0Y = ringY;
                // Rings step back 0.05 along −z, so ring 20 is 1.0 behind ring 0.
                Vector3 localPos = new Vector3(0f, ringY, -RingSpacing * i);

                GameObject ring = new GameObject($"Ring{i}");
                ring.transform.SetParent(netVisual.transform, false);
                ring.transform.localPosition = localPos;
                ring.transform.localRotation = Quaternion.identity;

                Rigidbody ringBody = ring.AddComponent<Rigidbody>();
                ringBody.mass = RingMass;
                ringBody.useGravity = false;
                ringBody.linearDamping = i == 0 ? 2f : RingDrag;
                ringBody.angularDamping = 2f;
                // Each ring starts kinematic; NetDeployState frees every ring two physics steps
                // after its Start.
                ringBody.isKinematic = true;

                SpringJoint joint = ring.AddComponent<SpringJoint>();
                // Ring 0 hangs from the proxy, and each later ring hangs from the ring built just
                // before it.
                joint.connectedBody = i == 0 ? proxyBody : previousBody;
                joint.minDistance = 0f;

                RingWaterFloat waterFloat = ring.AddComponent<RingWaterFloat>();
                waterFloat.Radius = radius;

                if (i == 0)
                {
                    // The connected anchor is the proxy origin, which is the ship anchor, rather
                    // than the spawn offset; ring 0 starts about 4.2 from the anchor (3.5
                    // sideways, 2.25 down), inside the 6 bridle.
                    joint.autoConfigureConnectedAnchor = false;
                    joint.connectedAnchor = Vector3.zero;
                    joint.spring = BridleSpringForce;
                    joint.damper = BridleSpringDamper;
                    // This is only the initial value; NetDeployState rewrites maxDistance every
                    // physics step, between 5 at idle and 6 when towed.
                    joint.maxDistance = BridleLength;

                    SphereCollider col = ring.AddComponent<SphereCollider>();
                    // Ring 0's trigger sphere, as wide as the mouth, is the catch volume whose
                    // contacts reach NetCatchZone on the same object.
                    col.isTrigger = true;
                    col.radius = radius;

                    catchZone = ring.AddComponent<NetCatchZone>();
                    catchZone.CleatAnchor = anchor;
                    catchZone.DeployState = deployState;
                    catchZone.ShipView = shipView;
                }
                else
                {
                    // Later rings keep their spawn spacing as the joint's rest layout, stretching
                    // to at most 0.15.
                    joint.autoConfigureConnectedAnchor = true;
                    joint.spring = SpringForce;
                    joint.damper = SpringDamper;
                    joint.maxDistance = RingJointMaxDistance;
                }

                ringTransforms[i] = ring.transform;
                actualRingRadii[i] = radius;
                // Only ring 0 passes its joint, and the bridle length is ignored for every other
                // ring.
                deployState.RegisterRing(ringBody, radius, waterFloat, i == 0, i == 0 ? joint : null, BridleLength);

                // Every ring gets numPoints points around its circumference; neighbouring points are joined by static ropes.
                Transform[] ringPointTransforms = new Transform[numPoints];
                for (int p = 0; p < numPoints; p++)
                {
                    // Points are evenly spaced on the ring's circle in its local XY plane, about
                    // 17.1° apart with 21 points, with point 0 on local +x.
                    Vector3 radialLocal = numPoints > 1
                        ? new Vector3(Mathf.Cos(p / (float)numPoints * 2f * Mathf.PI), Mathf.Sin(p / (float)numPoints * 2f * Mathf.PI), 0f) * radius
                        : Vector3.zero;
                    Transform point = new GameObject($"Point{p}").transform;
                    point.SetParent(ring.transform, false);
                    point.localPosition = radialLocal;
                    ringPointTransforms[p] = point;
                }

                if (numPoints >= 3)
                {
                    for (int p = 0; p < numPoints; p++)
                    {
                        // The (p + 1) % numPoints wrap closes the ring with a rope from the last
                        // point back to point 0; the ropes are children of the ring, so they move
                        // with it.
                        AddStaticRope(ring.transform, ringPointTransforms[p].localPosition, ringPointTransforms[(p + 1) % numPoints].localPosition, materials);
                    }
                }

                pointTransforms[i] = ringPointTransforms;
                previousBody = ringBody;
            }

            // Two ropes from the ship anchor to opposite points of ring 0.
            int ring0PointCount = pointTransforms[0].Length;
            // ring0PointCount / 2 is 10 with 21 points, which is about 171° round from point 0.
            AddDynamicRope(netVisual.transform, anchor, pointTransforms[0][0], materials);
            AddDynamicRope(netVisual.transform, anchor, pointTransforms[0][ring0PointCount / 2], materials);

            // Each gap joins every point of ring i to the matching point of ring i+1.
            for (int gap = 0; gap < GapCount; gap++)
            {
                // GapCount is RingCount − 1, so gap + 1 stays in range; with 21 points per ring
                // this makes 420 ropes.
                Transform[] ringAPoints = pointTransforms[gap];
                Transform[] ringBPoints = pointTransforms[gap + 1];
                for (int p = 0; p < ringBPoints.Length; p++)
                {
                    AddDynamicRope(netVisual.transform, ringAPoints[p], ringBPoints[p], materials);
                }
            }

            // Fish collector: shows caught fish and creatures at their rings and limits the net's capacity.
            NetFishCollector collector = netVisual.AddComponent<NetFishCollector>();
            // Ring 15 (radius about 0.43) holds the fish and ring 9 (about 0.86) holds the
            // creatures.
            collector.FishAnchor = ringTransforms[FishRingIndex];
            collector.FishAnchorRadius = actualRingRadii[FishRingIndex];
            collector.CreatureAnchor = ringTransforms[CreatureRingIndex];
            collector.CreatureAnchorRadius = actualRingRadii[CreatureRingIndex];
            collector.ShipView = shipView;
            if (catchZone != null)
                catchZone.Collector = collector;

            return netVisual;
        }

        private static void AddStaticRope(Transform parent, Vector3 localA, Vector3 localB, Material[] materials)
        {
            Vector3 difference = localB - localA;
            float distance = difference.magnitude;
            // Coincident points give FromToRotation no direction, so no rope is made for them.
            if (distance < 0.0001f) return;

            GameObject rope = CreateRopeObject(materials);
            rope.transform.SetParent(parent, false);
            rope.transform.localPosition = (localA + localB) / 2f;
            rope.transform.localRotation = Quaternion.FromToRotation(Vector3.up, difference.normalized);
            // Unity's cylinder primitive is 2 tall and 1 wide, so a y scale of distance/2 spans
            // the two points and an x and z scale of 0.03 gives a rope radius of 0.015.
            rope.transform.localScale = new Vector3(RopeRadius * 2f, distance / 2f, RopeRadius * 2f);
        }

        private static void AddDynamicRope(Transform parent, Transform pointA, Transform pointB, Material[] materials)
        {
            GameObject rope = CreateRopeObject(materials);
            // The cylinder keeps its world pose; only its thickness is set here, and placement
            // between the two points is left to DynamicRope.
            rope.transform.SetParent(parent, true);
            Vector3 scale = rope.transform.localScale;
            scale.x = RopeRadius * 2f;
            scale.z = RopeRadius * 2f;
            rope.transform.localScale = scale;

            DynamicRope dynamicRope = rope.AddComponent<DynamicRope>();
            dynamicRope.PointA = pointA;
            dynamicRope.PointB = pointB;
        }

        private static GameObject CreateRopeObject(Material[] materials)
        {
            GameObject rope = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            // Object.Destroy removes the collider at the end of the frame, so the ropes give no
            // contacts, including with ring 0's catch trigger.
            Object.Destroy(rope.GetComponent<Collider>());
            if (materials != null && materials.Length > 0)
                rope.GetComponent<MeshRenderer>().sharedMaterials = materials;
            return rope;
        }
    }
}
