// Stand-in of the Unity engine: plain physics (bodies move by their forces, velocity and damping; no gravity,
// no collision response; colliders only answer overlap queries and triggers).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange,
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        private Vector3 m_velocityChange;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    m_velocityChange += force * (Time.fixedDeltaTime / mass);
                    break;
                case ForceMode.Acceleration:
                    m_velocityChange += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_velocityChange += force / mass;
                    break;
                default:
                    m_velocityChange += force;
                    break;
            }
        }

        public void MovePosition(Vector3 target)
        {
            // Moves the transform at once, unlike Unity's MovePosition, which takes effect in the
            // next physics step; MoveRotation below does the same with the rotation.
            position = target;
        }

        public void MoveRotation(Quaternion target)
        {
            rotation = target;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic)
            {
                m_velocityChange = Vector3.zero;
                return;
            }
            linearVelocity = (linearVelocity + m_velocityChange) * (1f / (1f + linearDamping * dt));
            angularVelocity *= 1f / (1f + angularDamping * dt);
            m_velocityChange = Vector3.zero;
            position += linearVelocity * dt;
            if (angularVelocity.sqrMagnitude > 1e-8f)
            {
                rotation = Quaternion.Euler(angularVelocity * (dt * Mathf.Rad2Deg)) * rotation;
            }
        }
    }

    // Keeps its settings; the plain physics here solves no joints.
    public class SpringJoint : Component
    {
        public Rigidbody connectedBody;
        public float spring;
        public float damper;
        public float minDistance;
        public float maxDistance;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public Bounds bounds => transform.TransformBounds(LocalBounds());

        internal bool IsLive()
        {
            return enabled && !m_destroyed && gameObject.activeInHierarchy;
        }

        internal abstract Bounds LocalBounds();

        // The point of this collider's world shape nearest to the given point.
        public abstract Vector3 ClosestPoint(Vector3 point);

        internal bool Touches(Vector3 center, float radius)
        {
            return (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;
        }

        internal bool Overlaps(Collider other)
        {
            if (other is SphereCollider sphere)
            {
                return Touches(sphere.WorldCenter, sphere.WorldRadius);
            }
            if (this is SphereCollider self)
            {
                return other.Touches(self.WorldCenter, self.WorldRadius);
            }
            // Pairs without a sphere compare world axis-aligned bounds, so rotated boxes and
            // capsules can overlap here where Unity's exact shapes would not touch.
            return bounds.Intersects(other.bounds);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, size);
        }

        public override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
            return transform.TransformPoint(local);
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, Vector3.one * (radius * 2f));
        }

        public override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - WorldCenter;
            return offset.magnitude <= WorldRadius ? point : WorldCenter + offset.normalized * WorldRadius;
        }
    }

    // Upright along its local y axis.
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
        }

        public override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - center;
            float half = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 axis = new Vector3(0f, Mathf.Clamp(local.y, -half, half), 0f);
            Vector3 offset = local - axis;
            Vector3 nearest = offset.magnitude <= radius ? local : axis + offset.normalized * radius;
            return transform.TransformPoint(nearest + center);
        }
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in Engine.s_colliders)
            {
                if (collider.IsLive() && collider.Touches(position, radius))
                {
                    result.Add(collider);
                }
            }
            return result.ToArray();
        }
    }
}
