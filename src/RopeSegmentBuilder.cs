/*
 * Makes one collider-less rope cylinder between two local points, parented and sized the same way
 * as RopeNetBuilder's static ropes.
 */
using UnityEngine;

namespace CalreTo
{
    public static class RopeSegmentBuilder
    {
        // Builds a cylinder between two points given in the parent's local space.
        public static GameObject CreateStaticSegment(Transform parent, Vector3 localA, Vector3 localB, float radius, Material[] materials)
        {
            Vector3 difference = localB - localA;
            float distance = difference.magnitude;
            // Returns null when the points coincide, so callers must handle the case where no
            // segment is made.
            if (distance < 0.0001f) return null;

            GameObject seg = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Object.Destroy(seg.GetComponent<Collider>());
            if (materials != null && materials.Length > 0)
                seg.GetComponent<MeshRenderer>().sharedMaterials = materials;

            seg.transform.SetParent(parent, false);
            seg.transform.localPosition = (localA + localB) / 2f;
            seg.transform.localRotation = Quaternion.FromToRotation(Vector3.up, difference.normalized);
            // The cylinder primitive is 2 tall and 1 wide, so a y scale of distance/2 spans the
            // points and an x and z scale of 2 × radius sets the thickness.
            seg.transform.localScale = new Vector3(radius * 2f, distance / 2f, radius * 2f);

            return seg;
        }
    }
}
