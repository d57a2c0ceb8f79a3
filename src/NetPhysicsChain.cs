/*
 * Builds a five-segment tail behind an anchor, under a new root parented to that anchor. Each
 * segment is a gravity-free rigidbody spring-jointed to the segment before it, and the first
 * segment is jointed to the ship body. Each segment has its own tapered mesh, so the radii run
 * continuously from 0.5 at the anchor to 0.05 at the end.
 */
using UnityEngine;

namespace CalreTo
{
    public static class NetPhysicsChain
    {
        // A chain of spring-jointed segments trailing behind the anchor, each with its own tapered mesh.
        private const int SegmentCount = 5;
        private const float SegmentLength = 0.5f;
        private const float MouthRadius = 0.5f;
        private const float TailRadius = 0.05f;
        private const float SegmentMass = 0.5f;
        private const float SpringForce = 50f;
        private const float SpringDamper = 5f;

        public static GameObject Spawn(Transform anchor, Rigidbody shipBody, Material[] materials)
        {
            GameObject chainRoot = new GameObject("OdinFishNetChain");
            chainRoot.transform.SetParent(anchor, false);
            chainRoot.transform.localPosition = Vector3.zero;
            chainRoot.transform.localRotation = Quaternion.identity;

            Rigidbody connectedBody = shipBody;
            Vector3 segTop = anchor.position;
            Vector3 dir = -anchor.forward;

            for (int i = 0; i < SegmentCount; i++)
            {
                // The radii follow the whole chain's taper: segment 0 runs from 0.5 to 0.41, and
                // segment 4 from 0.14 to 0.05.
                float t0 = i / (float)SegmentCount;
                float t1 = (i + 1) / (float)SegmentCount;
                float rTop = Mathf.Lerp(MouthRadius, TailRadius, t0);
                float rBottom = Mathf.Lerp(MouthRadius, TailRadius, t1);

                // The position is advanced before placement, so segment 0 sits one segment length
                // behind the anchor and segment 4 sits 2.5 behind it.
                segTop = segTop + dir * SegmentLength;

                GameObject seg = new GameObject($"Segment{i}");
                seg.transform.SetParent(chainRoot.transform, true);
                seg.transform.position = segTop;
                seg.transform.rotation = anchor.rotation;

                Rigidbody body = seg.AddComponent<Rigidbody>();
                body.mass = SegmentMass;
                body.useGravity = false;
                body.linearDamping = 2f;
                body.angularDamping = 2f;

                SpringJoint joint = seg.AddComponent<SpringJoint>();
                joint.connectedBody = connectedBody;
                // The connected anchor is taken from the spawn layout, so each spring's rest
                // layout is the spawn spacing, stretched to at most maxDistance.
                joint.autoConfigureConnectedAnchor = true;
                joint.spring = SpringForce;
                joint.damper = SpringDamper;
                joint.minDistance = 0f;
                joint.maxDistance = SegmentLength;

                MeshFilter meshFilter = seg.AddComponent<MeshFilter>();
                // Each segment gets its own mesh because each has different end radii; a dropDepth
                // of 0 keeps the mesh straight.
                meshFilter.sharedMesh = NetMeshBuilder.BuildTaperedSock(4, 10, rTop, rBottom, SegmentLength, 0f);
                MeshRenderer renderer = seg.AddComponent<MeshRenderer>();
                if (materials != null && materials.Length > 0)
                    renderer.sharedMaterials = materials;

                connectedBody = body;
            }

            return chainRoot;
        }
    }
}
