using UnityEngine;

namespace CalreTo
{
    // Turns the cloned fishing rod into a small folded net.
    public static class FishNetItemVisualBuilder
    {
        public static void Build(GameObject prefab)
        {
            MeshRenderer[] renderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            // The rod's first materials are reused, so the net matches the game's look.
            Material[] materials = (renderers.Length != 0) ? renderers[0].sharedMaterials : null;
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            GameObject net = new GameObject("FishNetVisual");
            net.transform.SetParent(prefab.transform, false);
            net.AddComponent<MeshFilter>().sharedMesh = NetMeshBuilder.BuildTaperedSock(4, 10, 0.25f, 0.05f, 0.6f, 0.1f);
            MeshRenderer netRenderer = net.AddComponent<MeshRenderer>();
            if (materials != null && materials.Length != 0)
            {
                netRenderer.sharedMaterials = materials;
            }
        }
    }
}
