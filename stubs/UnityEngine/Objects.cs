// Stand-in for the Unity engine's object model: Object, GameObject with components, Transform,
// MonoBehaviour, renderers, Input and Debug. AddComponent and Instantiate call Awake as Unity does;
// Destroy calls OnDestroy at once instead of at the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";
        internal bool destroyed;

        /// <summary>
        /// Only this bool conversion sees destruction. == and != are not overloaded here, so a
        /// destroyed object still compares unequal to null, whereas Unity's == reports it as null.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is not GameObject go)
            {
                // Unity also clones a component passed to Instantiate, together with its
                // GameObject; this stub throws for anything but a GameObject.
                throw new ArgumentException("only GameObjects are instantiated here");
            }
            GameObject copy = go.CloneTree(null);
            copy.name = go.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.AwakeTree();
            return copy as T;
        }

        /// <summary>The first component of type T on a live GameObject.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            // Inactive GameObjects are searched too, unlike Unity's FindObjectOfType, which skips
            // them by default.
            foreach (GameObject go in GameObject.live)
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    Destroy(c);
                }
                go.destroyed = true;
                GameObject.live.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                Call(c, "OnDestroy");
            }
        }

        internal static void Call(object target, string method)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(target, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal virtual Component CloneFor(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>The host's part of Unity's frame: Update on every enabled behaviour of an active object.</summary>
        public static void RunUpdates()
        {
            foreach (GameObject go in GameObject.live.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.enabled && !b.destroyed)
                    {
                        Call(b, "Update");
                    }
                }
            }
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// position and rotation are plain fields. Setting parent leaves them as they are, and
        /// moving a parent does not move its children, unlike Unity, where a child follows its
        /// parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            live.Add(this);
        }

        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here. No OnEnable or OnDisable runs, and a component added while
        /// its object was inactive does not get Awake on activation, as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelfValue = value;

        /// <summary>Adds a component and, as Unity does on an active object, runs its Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy)
            {
                Call(c, "Awake");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            // The Transform is never put in components, so GetComponent<Transform>() gives null
            // here, unlike Unity, which returns the object's Transform.
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal GameObject CloneTree(Transform parent)
        {
            GameObject copy = new GameObject(name);
            copy.activeSelfValue = activeSelfValue;
            copy.transform.position = transform.position;
            copy.transform.rotation = transform.rotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.parent = parent;
            foreach (Component c in components)
            {
                copy.components.Add(c.CloneFor(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.CloneTree(copy.transform);
            }
            return copy;
        }

        internal void AwakeTree()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                Call(c, "Awake");
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.AwakeTree();
            }
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial = new Material();
        Material instance;

        /// <summary>As in Unity, the first read makes this renderer its own copy of the shared material.</summary>
        public Material material => instance ??= new Material { color = sharedMaterial.color };

        internal override Component CloneFor(GameObject owner)
        {
            Renderer r = (Renderer)base.CloneFor(owner);
            r.instance = null;
            return r;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    /// <summary>
    /// Keys held and keys pressed this frame, both set by the host: Press holds a key and marks
    /// it pressed, EndFrame clears the pressed marks.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// Names are parsed as KeyCode member names, ignoring case. Unity's spaced names such as
        /// "left shift" therefore give false, and an unknown name gives false where Unity throws.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode key) && held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static void Press(KeyCode key)
        {
            held.Add(key);
            down.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        public static void EndFrame() => down.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes a PNG file's size from its header; false when the data is no PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is recognised, and only its size is read. Unity's LoadImage also takes
            // JPG and loads the pixels.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }
}
