// Stand-in for Unity's object model (UnityEngine.CoreModule): Object with its null semantics,
// GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, Resources and the
// serialization attributes. Objects live in one scene; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public enum PrimitiveType { Cube, Cylinder, Sphere }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type requiredType;
        public RequireComponent(Type requiredComponent) { requiredType = requiredComponent; }
    }

    public class Object
    {
        internal static readonly HashSet<Object> allObjects = new HashSet<Object>();
        private string objectName = "";
        internal bool destroyed;

        public Object() { allObjects.Add(this); }

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public override string ToString() => name;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        /// <summary>
        /// t is ignored in this stub, unlike Unity, which waits t seconds before destroying the
        /// object.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) Engine.pendingDestroy.Add(obj);
        }

        /// <summary>
        /// Empty in this stub, while Unity keeps the target alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            GameObject clone = Engine.Clone(source, position, rotation);
            if (original is Component c) return (T)(Object)clone.GetComponent(c.GetType());
            return (T)(Object)clone;
        }

        /// <summary>
        /// Only components of active GameObjects are searched here, so asking for GameObject or
        /// ScriptableObject gives an empty array, unlike Unity, which also finds GameObjects and
        /// loaded ScriptableObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.allObjects.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfState = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            Transform t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfState;
        public bool activeInHierarchy => activeSelfState && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfState) return;
            List<(GameObject, bool)> before = Engine.ActiveStates(this);
            activeSelfState = value;
            Engine.ApplyActiveChanges(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.requiredType) == null) AddComponent(required.requiredType);
            }
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return null;
                RectTransform rect = new RectTransform();
                rect.TakeOver(transform);
                components[0] = rect;
                return rect;
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) Engine.Activate(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// Only an exact name match is found here, while Unity also accepts a slash-separated path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);

        /// <summary>
        /// Every primitive gets a BoxCollider and a mesh with no geometry in this stub, while Unity
        /// gives spheres a SphereCollider and cylinders a CapsuleCollider, with real meshes.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        // Lifecycle bookkeeping for the frame loop.
        internal bool awoken, started, enabledCalled;
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool enabledState = true;

        public bool enabled
        {
            get => enabledState;
            set
            {
                if (value == enabledState) return;
                enabledState = value;
                if (gameObject.activeInHierarchy)
                {
                    if (value) Engine.Activate(this);
                    else Engine.Deactivate(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledState && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Engine.withCoroutines.Add(this);
            Engine.Advance(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }
}
