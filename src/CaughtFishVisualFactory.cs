using UnityEngine;

namespace CalreTo
{
    /// <summary>
    /// Builds a client-local look-alike of a caught fish or creature: only its meshes and
    /// materials, with no ZNetView, Fish, ItemDrop, Character, collider or rigidbody, so nothing
    /// can catch, pick up or network it.
    /// </summary>
    public static class CaughtFishVisualFactory
    {
        // Slow enough to read as idling inside a trap or net.
        private const float WanderSpeed = 0.15f;

        // Null when the species has no prefab.
        public static GameObject Spawn(string species, Vector3 position, Transform parent, float radius)
        {
            if (string.IsNullOrEmpty(species) || ZNetScene.instance == null)
            {
                return null;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab(species);
            if (prefab == null)
            {
                return null;
            }

            Transform root = prefab.transform;
            GameObject visual = new GameObject(species + "_CaughtVisual");
            // The prefab's own scale is kept, so the look-alike has the fish's size.
            visual.transform.localScale = root.localScale;

            foreach (MeshFilter part in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer partRenderer = part.GetComponent<MeshRenderer>();
                if (partRenderer == null)
                {
                    continue;
                }

                GameObject copy = new GameObject(part.name);
                copy.transform.SetParent(visual.transform, false);
                // The part's pose relative to the prefab root.
                if (part.transform != root)
                {
                    Vector3 partScale = part.transform.lossyScale;
                    Vector3 rootScale = root.lossyScale;
                    copy.transform.localPosition = root.InverseTransformPoint(part.transform.position);
                    copy.transform.localRotation = Quaternion.Inverse(root.rotation) * part.transform.rotation;
                    copy.transform.localScale = new Vector3(
                        rootScale.x != 0f ? partScale.x / rootScale.x : partScale.x,
                        rootScale.y != 0f ? partScale.y / rootScale.y : partScale.y,
                        rootScale.z != 0f ? partScale.z / rootScale.z : partScale.z);
                }
                copy.AddComponent<MeshFilter>().sharedMesh = part.sharedMesh;
                copy.AddComponent<MeshRenderer>().sharedMaterials = partRenderer.sharedMaterials;
            }

            visual.transform.position = position;
            if (parent != null)
            {
                visual.transform.SetParent(parent, true);
            }

            CaughtFishWander wander = visual.AddComponent<CaughtFishWander>();
            wander.Radius = radius;
            wander.Speed = WanderSpeed;
            return visual;
        }
    }

    // Moves the visual slowly between random points within Radius of where it started, facing
    // its motion. Works in the parent's local space, so it moves along with the trap or net.
    internal class CaughtFishWander : MonoBehaviour
    {
        public float Radius;
        public float Speed;

        private Vector3 m_centre;
        private Vector3 m_target;

        private void Start()
        {
            // Taken here rather than at spawn, so a caller that re-parents the visual right
            // after spawning (as FishTrap does) still gets the centre in the new parent's space.
            m_centre = transform.localPosition;
            m_target = m_centre;
        }

        private void Update()
        {
            if (Radius <= 0f)
            {
                return;
            }

            Vector3 current = transform.localPosition;
            Vector3 toTarget = m_target - current;
            if (toTarget.magnitude < 0.01f)
            {
                // A new point on the horizontal disc around the centre.
                Vector2 offset = Random.insideUnitCircle * Radius;
                m_target = m_centre + new Vector3(offset.x, 0f, offset.y);
                return;
            }

            transform.localPosition = Vector3.MoveTowards(current, m_target, Speed * Time.deltaTime);
            transform.localRotation = Quaternion.LookRotation(toTarget.normalized);
        }
    }
}
