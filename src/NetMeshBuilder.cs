/*
 * Generates a closed, tapering tube mesh. Rings of vertices are interpolated from mouth to tail,
 * the quads between neighbouring rings are split into two triangles each, and a fan from a single
 * tip vertex caps the tail. NetPhysicsChain uses it for each chain segment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalreTo
{
    public static class NetMeshBuilder
    {
        public static Mesh BuildTaperedSock(int rings, int segments, float mouthRadius, float tailRadius, float length, float dropDepth)
        {
            var vertices = new List<Vector3>(rings * segments + 1);
            var triangles = new List<int>();

            for (int ring = 0; ring < rings; ring++)
            {
                // This needs rings ≥ 2: t runs from 0 at the mouth to 1 at the tail, and with a
                // single ring it becomes 0/0.
                float t = ring / (float)(rings - 1);
                float radius = Mathf.Lerp(mouthRadius, tailRadius, t);
                // The mouth centre sits one mouth radius below the origin, so the top of the mouth
                // ring touches y = 0; the centres then drop by dropDepth and run back along −z.
                Vector3 center = new Vector3(0f, -mouthRadius - dropDepth * t, -length * t);
                for (int seg = 0; seg < segments; seg++)
                {
                    float angle = seg / (float)segments * Mathf.PI * 2f;
                    Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                    vertices.Add(center + offset);
                }
            }

            for (int ring = 0; ring < rings - 1; ring++)
            {
                int ringStart = ring * segments;
                int nextRingStart = (ring + 1) * segments;
                for (int seg = 0; seg < segments; seg++)
                {
                    // Wraps the last segment back to segment 0 to close each ring.
                    int seg1 = (seg + 1) % segments;
                    int a = ringStart + seg;
                    int b = ringStart + seg1;
                    int c = nextRingStart + seg;
                    int d = nextRingStart + seg1;
                    triangles.Add(a); triangles.Add(c); triangles.Add(b);
                    triangles.Add(b); triangles.Add(c); triangles.Add(d);
                }
            }

            int tipIndex = vertices.Count;
            int lastRingStart = (rings - 1) * segments;
            // The tip shares the last ring's centre; for example, 4 rings × 10 segments give 41
            // vertices and 70 triangles.
            vertices.Add(new Vector3(0f, -mouthRadius - dropDepth, -length));
            for (int seg = 0; seg < segments; seg++)
            {
                int seg1 = (seg + 1) % segments;
                int a = lastRingStart + seg;
                int b = lastRingStart + seg1;
                // Wound like the side walls, so the cap faces out of the tail.
                triangles.Add(b); triangles.Add(a); triangles.Add(tipIndex);
            }

            Mesh mesh = new Mesh();
            mesh.name = "OdinFishNetMesh";
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
