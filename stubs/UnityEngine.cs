// Stand-in for the Unity engine: a plain object model that keeps the engine rules the mod rests on; it renders and plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Copies the whole hierarchy with every component's fields; plain data, lists and arrays
        /// are copied deep, and references into the hierarchy point at the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            Dictionary<object, object> copies = new Dictionary<object, object>();
            original.Blank(copies);
            foreach (KeyValuePair<object, object> pair in copies.ToList())
            {
                CopyFields(pair.Key, pair.Value, copies);
            }
            // The copy keeps the original's name, unlike Unity, which appends "(Clone)". No Awake
            // or OnEnable runs on the copied components, as it would in Unity.
            GameObject copy = (GameObject)copies[original];
            copy.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> copies)
        {
            for (Type type = from.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(to, Copy(field.GetValue(from), copies));
                }
            }
        }

        static object Copy(object value, Dictionary<object, object> copies)
        {
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            if (copies.TryGetValue(value, out object copy))
                return copy;
            // Objects outside the copied hierarchy, such as clips and materials, are shared.
            if (value is Object)
                return value;
            if (value is Array array)
            {
                Array copied = (Array)array.Clone();
                copies[value] = copied;
                for (int i = 0; i < array.Length; i++)
                {
                    copied.SetValue(Copy(array.GetValue(i), copies), i);
                }
                return copied;
            }
            copy = FormatterServices.GetUninitializedObject(value.GetType());
            copies[value] = copy;
            CopyFields(value, copy, copies);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public Component AddComponent(Type type)
        {
            if (type.IsDefined(typeof(DisallowMultipleComponentAttribute), true) && components.Any(type.IsInstanceOfType))
                return null;
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Self, then the children depth first; an inactive object and all below it are skipped.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeSelf)
                return new T[0];
            return components.OfType<T>().Concat(Enumerable.Range(0, transform.childCount).SelectMany(i => transform.GetChild(i).gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        internal void Blank(Dictionary<object, object> copies)
        {
            copies[this] = FormatterServices.GetUninitializedObject(GetType());
            foreach (Component component in components)
            {
                copies[component] = FormatterServices.GetUninitializedObject(component.GetType());
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Blank(copies);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        /// <summary>
        /// Ignores the parent's rotation and scale, unlike Unity, where a child's world position
        /// passes through them. Here localEulerAngles and localScale move nothing.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Takes a path of direct children, such as "TMove/Cap1"; inactive ones are found too.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
            {
                found = found?.children.Find(child => child.name == name);
            }
            return found;
        }

        /// <summary>
        /// Only the world position is kept when worldPositionStays is true. Unity also keeps world
        /// rotation and scale.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }
    }

    public class MonoBehaviour : Component { }

    public class BoxCollider : Component { }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    public class AudioClip : Object { }

    public class Material : Object { }

    public class DisallowMultipleComponentAttribute : Attribute { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        Keyframe[] frames;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Hands out a copy; only assigning keys changes the curve.
        /// </summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])frames.Clone();
            set => frames = (Keyframe[])value.Clone();
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Min(1f, Math.Max(0f, t));

        /// <summary>
        /// When a equals b, the division gives an infinity clamped to 0 or 1, or NaN if value
        /// equals a too. Unity returns 0 in that case.
        /// </summary>
        public static float InverseLerp(float a, float b, float value) => Math.Min(1f, Math.Max(0f, (value - a) / (b - a)));

        // Math.Round rounds halves to even, as Unity does.
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    /// <summary>
    /// Reads the placeholder's text form: a GameObject a line, two spaces of indent a level, its
    /// name, then the names of its components. An AudioSource gets a blank clip named after its
    /// object.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>
        /// A missing file throws from File.ReadAllLines, unlike Unity, which returns null. A
        /// component name matching no type in this assembly throws from First.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle bundle = new AssetBundle();
            List<Transform> levels = new List<Transform>();
            foreach (string line in File.ReadAllLines(path))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                GameObject g = new GameObject(words[0]);
                foreach (string type in words.Skip(1))
                {
                    Component component = g.AddComponent(typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == type));
                    if (component is AudioSource source)
                        source.clip = new AudioClip { name = g.name };
                }
                if (depth == 0)
                    bundle.roots.Add(g);
                else
                    g.transform.SetParent(levels[depth - 1], false);
                levels.RemoveRange(depth, levels.Count - depth);
                levels.Add(g.transform);
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() => roots.OfType<T>().ToArray();

        /// <summary>
        /// Does nothing, unlike Unity, which frees the bundle and, given true, the objects loaded
        /// from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
        public Material material;
    }
}
