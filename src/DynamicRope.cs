using UnityEngine;

namespace CalreTo
{
    // A rope cylinder that follows two moving points, placed like RopeSegmentBuilder's static one.
    public class DynamicRope : MonoBehaviour
    {
        public Transform PointA;
        public Transform PointB;

        private void LateUpdate()
        {
            if (PointA == null || PointB == null)
            {
                return;
            }
            Vector3 a = PointA.position;
            Vector3 b = PointB.position;
            Vector3 difference = b - a;
            float distance = difference.magnitude;
            if (distance < 0.0001f)
            {
                return;
            }

            transform.position = (a + b) / 2f;
            transform.rotation = Quaternion.FromToRotation(Vector3.up, difference / distance);

            // The cylinder is 2 units tall; the parent's scale is divided out so it spans the
            // distance in world space. x and z stay as RopeNetBuilder set them.
            float halfLength = distance / 2f;
            Transform parent = transform.parent;
            if (parent != null && parent.lossyScale.y != 0f)
            {
                halfLength /= parent.lossyScale.y;
            }
            Vector3 scale = transform.localScale;
            scale.y = halfLength;
            transform.localScale = scale;
        }
    }
}
