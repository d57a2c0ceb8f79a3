// Stand-in of the Unity engine: the Transform hierarchy (local pose kept, world pose computed through the parents).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Transform parent => m_parent;

        public Transform Find(string childName)
        {
            // Only direct children are compared here, by exact name. Unity's Transform.Find also
            // takes a slash-separated path such as "a/b" and walks down through it, but this stub
            // matches the whole string against a single child's name.
            foreach (Transform child in m_children)
            {
                if (child.name == childName && !child.m_destroyed)
                {
                    return child;
                }
            }
            return null;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            SetParentSilently(newParent, worldPositionStays);
            gameObject.WakeHierarchy();
        }

        internal void SetParentSilently(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
                m_localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, point);
            return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(local.x / m_localScale.x, local.y / m_localScale.y, local.z / m_localScale.z);
        }

        // World bounds of local bounds: their 8 corners carried through this transform.
        internal Bounds TransformBounds(Bounds local)
        {
            Bounds world = new Bounds(TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                world.Encapsulate(TransformPoint(new Vector3(
                    (i & 1) != 0 ? local.max.x : local.min.x,
                    (i & 2) != 0 ? local.max.y : local.min.y,
                    (i & 4) != 0 ? local.max.z : local.min.z)));
            }
            return world;
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }
}
