// Stand-in of the Unity engine: render data (meshes, renderers, materials, textures, sprites, layers, particles).
// Nothing is drawn; these types only hold their data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_triangles = new int[0];

        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_vertices = inVertices.ToArray();
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            // The submesh index is ignored and the list replaces all triangles, so only one
            // submesh exists, unlike Unity, where each index holds its own triangle list.
            m_triangles = inTriangles.ToArray();
        }

        // Each vertex gets the normalised sum of the normals of the faces using it.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i];
                int b = m_triangles[i + 1];
                int c = m_triangles[i + 2];
                Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            normals = System.Array.ConvertAll(sums, sum => sum.normalized);
        }

        public void RecalculateBounds()
        {
            Bounds result = new Bounds(m_vertices.Length != 0 ? m_vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 vertex in m_vertices)
            {
                result.Encapsulate(vertex);
            }
            bounds = result;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] m_materials = new Material[0];

        // A copy each way, so callers can't change the renderer's array behind its back.
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // World bounds: the mesh bounds' 8 corners carried through the transform.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return transform.TransformBounds(filter.sharedMesh.bounds);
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
            // Unity's Shader.Find gives null for a name it doesn't have; here a new shader is made
            // and kept for it.
            if (!s_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private static Material s_default;

        public Shader shader;
        public Texture mainTexture;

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
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
        }

        // The shared material of new primitives.
        internal static Material Default => s_default ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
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

        // For Object.Instantiate, which fills in the fields.
        private Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Only the PNG header is read: its IHDR chunk gives the new size. Pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is accepted: JPG data gives false here, though Unity's LoadImage decodes
            // JPG as well.
            if (data == null || data.Length < 24 || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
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
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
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

        public static int NameToLayer(string layerName)
        {
            return s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Only this system starts, unlike Unity's Play, which by default also plays its child
            // systems.
            isPlaying = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.isPlaying = false;
            }
        }
    }
}
