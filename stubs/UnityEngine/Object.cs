// Stand-in of the Unity engine: object lifetime, GameObject and components (no rendering, no editor, no native side).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        private static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Gives the type name without its namespace, so a cube reads "Cube (GameObject)",
            // while Unity prints the full type name, as in "Cube (UnityEngine.GameObject)".
            return name + " (" + GetType().Name + ")";
        }

        // Destroy takes effect at the end of the frame, or after t seconds of game time.
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null)
            {
                Engine.ScheduleDestroy(obj, t);
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
            {
                return (T)(Object)CloneHierarchy(go, null, null, null);
            }
            if (original is Component component)
            {
                GameObject copy = CloneHierarchy(component.gameObject, null, null, null);
                return (T)(Object)copy.GetComponent(component.GetType());
            }
            T clone = (T)Activator.CreateInstance(original.GetType(), true);
            Cloner cloner = new Cloner();
            cloner.CopyFields(original, clone);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = CloneHierarchy(source, parent, position, rotation);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return CloneHierarchy(original, null, position, rotation);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return CloneHierarchy(original, parent, position, rotation);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return CloneHierarchy(original, parent, null, null);
        }

        // Copies the hierarchy without waking it, copies every component's fields (references into the
        // hierarchy point at the copies), poses the root, and only then wakes what is active.
        private static GameObject CloneHierarchy(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            Cloner cloner = new Cloner();
            GameObject root = cloner.CopyObjects(original);
            foreach (KeyValuePair<Object, Object> pair in cloner.Map)
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    cloner.CopyFields(source, pair.Value);
                    if (source is Behaviour behaviour)
                    {
                        ((Behaviour)pair.Value).enabled = behaviour.enabled;
                    }
                }
            }
            root.name = original.name + "(Clone)";
            root.transform.SetParentSilently(parent, false);
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            root.WakeHierarchy();
            return root;
        }

        private sealed class Cloner
        {
            public readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>();
            private static readonly object Skip = new object();

            public GameObject CopyObjects(GameObject original)
            {
                GameObject copy = new GameObject(original.name);
                copy.m_activeSelf = original.m_activeSelf;
                copy.layer = original.layer;
                Transform from = original.transform;
                copy.transform.m_localPosition = from.m_localPosition;
                copy.transform.m_localRotation = from.m_localRotation;
                copy.transform.m_localScale = from.m_localScale;
                Map[original] = copy;
                Map[from] = copy.transform;
                foreach (Component component in original.m_components)
                {
                    if (!(component is Transform))
                    {
                        Map[component] = copy.AttachComponent(component.GetType(), false);
                    }
                }
                foreach (Transform child in from.m_children)
                {
                    GameObject childCopy = CopyObjects(child.gameObject);
                    childCopy.transform.SetParentSilently(copy.transform, false);
                }
                return copy;
            }

            // Copies the fields declared below the engine's base classes; runtime-only reference types keep
            // the values the new instance was constructed with.
            public void CopyFields(object source, object target)
            {
                for (Type type = source.GetType(); !IsBaseClass(type); type = type.BaseType)
                {
                    // Every instance field is copied here, private and [NonSerialized] ones
                    // included, unlike Unity's Instantiate, which copies only serialized fields
                    // (public or marked [SerializeField]) and leaves the others as the new
                    // instance's constructor set them.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = CopyValue(field.GetValue(source), 0);
                        if (value != Skip)
                        {
                            field.SetValue(target, value);
                        }
                    }
                }
            }

            private static bool IsBaseClass(Type type)
            {
                return type == typeof(object) || type == typeof(Object) || type == typeof(ScriptableObject)
                    || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour);
            }

            private object CopyValue(object value, int depth)
            {
                if (value == null)
                {
                    return null;
                }
                if (value is Object o)
                {
                    return Map.TryGetValue(o, out Object copy) ? copy : o;
                }
                Type type = value.GetType();
                if (type.IsValueType || value is string)
                {
                    return value;
                }
                if (depth > 8 || value is Delegate)
                {
                    return Skip;
                }
                if (value is Array array)
                {
                    Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        object item = CopyValue(array.GetValue(i), depth + 1);
                        result.SetValue(item == Skip ? null : item, i);
                    }
                    return result;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList result = (IList)Activator.CreateInstance(type);
                    foreach (object item in (IList)value)
                    {
                        object copy = CopyValue(item, depth + 1);
                        result.Add(copy == Skip ? null : copy);
                    }
                    return result;
                }
                if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
                {
                    object result = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            object copy = CopyValue(field.GetValue(value), depth + 1);
                            field.SetValue(result, copy == Skip ? null : copy);
                        }
                    }
                    return result;
                }
                return Skip;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = "";
            return instance;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awake;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        // Called once when the object is first active in the hierarchy.
        internal virtual void Wake()
        {
            m_awake = true;
        }

        internal virtual void OnDestroyed()
        {
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property: changing it runs no callback here, unlike Unity, where enabling or
        /// disabling a behaviour calls its OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        private readonly Transform m_transform;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = (Transform)AttachComponent(typeof(Transform), false);
        }

        public Transform transform => m_transform;
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes, and only activation wakes anything; deactivating calls
            // nothing on the components, unlike Unity, where SetActive(false) runs OnDisable on
            // the enabled behaviours that were active below.
            m_activeSelf = value;
            if (value)
            {
                WakeHierarchy();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return AttachComponent(type, true);
        }

        internal Component AttachComponent(Type type, bool wake)
        {
            // Components named by RequireComponent are not added and a second Transform is not
            // refused, unlike Unity's AddComponent, which adds the required components first and
            // rejects another Transform.
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            Engine.Register(component);
            if (wake && activeInHierarchy)
            {
                component.Wake();
            }
            return component;
        }

        // Wakes every not yet woken component of the active part of this hierarchy, parents first.
        internal void WakeHierarchy()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            WakeActive(this);
        }

        private static void WakeActive(GameObject go)
        {
            if (!go.m_activeSelf || go.m_destroyed)
            {
                return;
            }
            foreach (Component component in go.m_components.ToArray())
            {
                if (!component.m_awake && !component.m_destroyed)
                {
                    component.Wake();
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                WakeActive(child.m_gameObject);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found && !component.m_destroyed)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component component in m_components)
            {
                if (component is T found && !component.m_destroyed)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Parents are searched whether they are active or not, unlike Unity's
            // GetComponentInParent, which by default returns only a component found on an active
            // GameObject.
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length != 0 ? found[0] : default;
        }

        // Without includeInactive, objects of the searched hierarchy that are themselves inactive are skipped.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (go.m_destroyed || (!includeInactive && !go.m_activeSelf))
            {
                return;
            }
            foreach (Component component in go.m_components)
            {
                if (component is T found && !component.m_destroyed)
                {
                    result.Add(found);
                }
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                Collect(child.m_gameObject, includeInactive, result);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Primitives.Get(type);
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { Material.Default };
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                default:
                    go.AddComponent<CapsuleCollider>();
                    break;
            }
            return go;
        }
    }

    // Unit meshes of the primitives: a 1 m cube, a sphere of diameter 1, and a cylinder and a capsule 2 m tall.
    internal static class Primitives
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_meshes = new Dictionary<PrimitiveType, Mesh>();

        public static Mesh Get(PrimitiveType type)
        {
            if (s_meshes.TryGetValue(type, out Mesh mesh))
            {
                return mesh;
            }
            // Every primitive is rings of vertices joined by side quads with no end caps: the cube
            // and cylinder are open at top and bottom, the sphere is five 12-sided rings, and the
            // capsule is the same open cylinder as the cylinder, unlike Unity's finer, closed
            // meshes with rounded capsule ends.
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            int sides = 12;
            float[] heights = type == PrimitiveType.Cube ? new[] { -0.5f, 0.5f }
                : type == PrimitiveType.Sphere ? new[] { -0.5f, -0.25f, 0f, 0.25f, 0.5f }
                : new[] { -1f, 1f };
            if (type == PrimitiveType.Cube)
            {
                sides = 4;
            }
            foreach (float y in heights)
            {
                float radius = type == PrimitiveType.Sphere ? Mathf.Sqrt(0.25f - y * y) : type == PrimitiveType.Cube ? Mathf.Sqrt(0.5f) : 0.5f;
                for (int i = 0; i < sides; i++)
                {
                    float angle = (i + (type == PrimitiveType.Cube ? 0.5f : 0f)) / sides * Mathf.PI * 2f;
                    vertices.Add(new Vector3(Mathf.Cos(angle) * radius, y, Mathf.Sin(angle) * radius));
                }
            }
            for (int ring = 0; ring < heights.Length - 1; ring++)
            {
                for (int i = 0; i < sides; i++)
                {
                    int a = ring * sides + i;
                    int b = ring * sides + (i + 1) % sides;
                    triangles.AddRange(new[] { a, a + sides, b, b, a + sides, b + sides });
                }
            }
            mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            s_meshes[type] = mesh;
            return mesh;
        }
    }
}
