// Stand-in of the Unity engine: render data (meshes, renderers, materials, textures, sprites, layers, particles).
// Nothing is drawn; these types only hold their data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private readonly List<int[]> m_subMeshes = new List<int[]>();
        private Bounds m_bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        // All sub-meshes' triangles, one after the other; setting them leaves a single sub-mesh.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] subMesh in m_subMeshes)
                {
                    all.AddRange(subMesh);
                }
                return all.ToArray();
            }
            set
            {
                m_subMeshes.Clear();
                m_subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices != null ? inVertices.ToArray() : null;
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (submesh < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh));
            }
            while (m_subMeshes.Count <= submesh)
            {
                m_subMeshes.Add(new int[0]);
            }
            m_subMeshes[submesh] = triangles != null ? triangles.ToArray() : new int[0];
        }

        // Each vertex gets the normalised sum of the (area-weighted) normals of the faces using it.
        public void RecalculateNormals()
        {
            int count = m_vertices.Length;
            float[] nx = new float[count];
            float[] ny = new float[count];
            float[] nz = new float[count];
            foreach (int[] tris in m_subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i];
                    int b = tris[i + 1];
                    int c = tris[i + 2];
                    if (a < 0 || b < 0 || c < 0 || a >= count || b >= count || c >= count)
                    {
                        continue;
                    }
                    Vector3 va = m_vertices[a];
                    Vector3 vb = m_vertices[b];
                    Vector3 vc = m_vertices[c];
                    float ux = vb.x - va.x, uy = vb.y - va.y, uz = vb.z - va.z;
                    float wx = vc.x - va.x, wy = vc.y - va.y, wz = vc.z - va.z;
                    float fx = uy * wz - uz * wy;
                    float fy = uz * wx - ux * wz;
                    float fz = ux * wy - uy * wx;
                    foreach (int v in new int[] { a, b, c })
                    {
                        nx[v] += fx;
                        ny[v] += fy;
                        nz[v] += fz;
                    }
                }
            }
            m_normals = new Vector3[count];
            for (int v = 0; v < count; v++)
            {
                float length = (float)Math.Sqrt(nx[v] * nx[v] + ny[v] * ny[v] + nz[v] * nz[v]);
                m_normals[v] = length > 1e-12f
                    ? new Vector3(nx[v] / length, ny[v] / length, nz[v] / length)
                    : new Vector3(0f, 0f, 0f);
            }
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                return;
            }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 v in m_vertices)
            {
                minX = Math.Min(minX, v.x);
                minY = Math.Min(minY, v.y);
                minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x);
                maxY = Math.Max(maxY, v.y);
                maxZ = Math.Max(maxZ, v.z);
            }
            m_bounds = new Bounds(
                new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_mesh;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        public Mesh mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }
    }

    public class Renderer : Component
    {
        private bool m_enabled = true;
        private Material[] m_materials = new Material[0];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        // A copy each way, so callers can't change the renderer's array behind its back.
        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length != 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                {
                    m_materials = new Material[1];
                }
                m_materials[0] = value;
            }
        }

        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        // World bounds: the mesh bounds' 8 corners carried through the transform.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, new Vector3(0f, 0f, 0f));
                }
                Bounds local = mesh.bounds;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), new Vector3(0f, 0f, 0f));
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) != 0 ? max.x : min.x,
                        (i & 2) != 0 ? max.y : min.y,
                        (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        // Any name is found; the same name gives the same shader.
        public static Shader Find(string name)
        {
            string key = name ?? "";
            Shader shader;
            if (!s_shaders.TryGetValue(key, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = key;
                s_shaders[key] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private static Material s_default;

        public Shader shader;
        public Texture mainTexture;
        public Color color = Color.white;

        // For Object.Instantiate, which fills in the fields.
        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
        }

        // The shared material of new primitives.
        internal static Material Default
        {
            get
            {
                if (s_default == null)
                {
                    s_default = new Material(Shader.Find("Standard"));
                    s_default.name = "Default-Material";
                }
                return s_default;
            }
        }
    }

    public enum TextureFormat
    {
        RGBA32,
        ARGB32,
        RGB24
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public TextureFormat format { get; private set; }

        // For Object.Instantiate, which fills in the fields.
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        // Only the PNG header is read: its IHDR chunk gives the new size. Pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                {
                    return false;
                }
            }
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
            {
                return false;
            }
            int w = ReadBigEndian(data, 16);
            int h = ReadBigEndian(data, 20);
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            width = w;
            height = h;
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = pivot;
            return sprite;
        }
    }

    public struct LayerMask
    {
        // The layers known by name; the rest have none.
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "piece", 8 },
            { "item", 9 },
            { "character", 10 },
            { "vehicle", 11 },
            { "terrain", 12 },
            { "static_solid", 13 },
        };

        private int m_mask;

        public int value
        {
            get { return m_mask; }
            set { m_mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_mask;
        }

        public static implicit operator LayerMask(int mask)
        {
            LayerMask result = new LayerMask();
            result.m_mask = mask;
            return result;
        }

        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && s_layers.TryGetValue(layerName, out layer) ? layer : -1;
        }

        public static string LayerToName(int layer)
        {
            foreach (KeyValuePair<string, int> pair in s_layers)
            {
                if (pair.Value == layer)
                {
                    return pair.Key;
                }
            }
            return "";
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        private bool m_playing;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public void Play()
        {
            m_playing = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            m_playing = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    child.m_playing = false;
                }
            }
        }
    }
}
