/*
 * Hides every MeshRenderer of the cloned rod while keeping the first one's materials. In their
 * place RopeSegmentBuilder adds a segment of radius 0.02 that runs 1.8 units straight up from the
 * prefab's origin, which is then named FishPoleVisual.
 */
using UnityEngine;

namespace CalreTo
{
    // Turns the cloned fishing rod into a plain straight pole.
    public static class FishPoleVisualBuilder
    {
        private const float PoleLength = 1.8f;
        private const float PoleRadius = 0.02f;

        public static void Build(GameObject prefab)
        {
            MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            Material[] materials = (renderers.Length != 0) ? renderers[0].sharedMaterials : null;
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            GameObject pole = RopeSegmentBuilder.CreateStaticSegment(prefab.transform, Vector3.zero, new Vector3(0f, PoleLength, 0f), PoleRadius, materials);
            if (pole != null)
            {
                pole.name = "FishPoleVisual";
            }
        }
    }
}
