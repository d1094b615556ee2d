// Stand-in for the members of the Unity engine that src/ calls: no engine runs here. Objects live
// in plain memory, Awake is called when Unity would call it, and Instantiate copies serialized data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Clone(parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // No scene is ever unloaded here, so every object outlives the scene already.
        public static void DontDestroyOnLoad(Object target) { }

        // Copies as Unity copies serialized data: lists, arrays and [Serializable] classes anew,
        // references to engine objects shared.
        internal static object Copy(object value, bool whole)
        {
            Type t = value?.GetType();
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(copy.GetValue(i), false), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object o in list) copy.Add(Copy(o, false));
                return copy;
            }
            if (value == null || (!whole && (t.IsValueType || value is string || !t.IsDefined(typeof(SerializableAttribute), false)))) return value;
            object made = RuntimeHelpers.GetUninitializedObject(t);
            // A component's own fields only: which object holds it, and whether it woke, stay apart.
            for (Type d = t; d != typeof(object) && d != typeof(Component) && d != typeof(MonoBehaviour); d = d.BaseType)
                foreach (FieldInfo f in d.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(made, Copy(f.GetValue(value), false));
            return made;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type, true));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        // Calls Awake once on each behaviour that is now active in the hierarchy.
        private void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) b.Wake();
            foreach (Transform child in transform.children.ToList()) child.gameObject.Wake();
        }

        // The whole copy is built before any of its Awakes, as in Unity.
        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { active = false };
            copy.transform.parent = parent;
            copy.transform.position = transform.position;
            foreach (Component c in components.Where(c => !(c is Transform))) copy.Attach((Component)Copy(c, true));
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            copy.SetActive(active);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        private bool awake;

        internal void Wake()
        {
            if (awake) return;
            awake = true;
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// The position is stored as set and ignores the parent, unlike Unity, where position is in
        /// world space and a child moves with its parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];

        // As in Unity, the getter gives a copy: a change counts only once the array is set back.
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors;

        public Material() { colors = new Dictionary<string, Color>(); }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get => colors["_Color"];
            set => colors["_Color"] = value;
        }

        public bool HasProperty(string property) => colors.ContainsKey(property);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b) { a = x.a * y.a };

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        /// <summary>
        /// NextDouble never reaches 1, unlike Unity's value, which can return 1.0 itself.
        /// </summary>
        public static float value => (float)rng.NextDouble();

        // The upper bound is excluded, as in Unity's integer Range.
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }
}
