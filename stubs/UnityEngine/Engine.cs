// Stand-in for Unity's player loop: component lifecycle messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy), coroutines, end-of-frame destruction, Instantiate's cloning and
// the clock. A host steps the frames with Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal Coroutine waitFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public static class Engine
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly HashSet<MonoBehaviour> withCoroutines = new HashSet<MonoBehaviour>();
        private static readonly List<Behaviour> updatable = new List<Behaviour>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static readonly string[] messageNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            Behaviour[] frame = updatable.ToArray();
            foreach (Behaviour b in frame)
            {
                if (b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Behaviour b in frame)
            {
                if (b.isActiveAndEnabled && b.started) Send(b, "Update");
            }
            foreach (MonoBehaviour mb in withCoroutines.ToArray())
            {
                foreach (Coroutine c in mb.coroutines.ToArray()) Advance(c);
                mb.coroutines.RemoveAll(c => c.done);
                if (mb.coroutines.Count == 0) withCoroutines.Remove(mb);
            }
            foreach (Behaviour b in frame)
            {
                if (b.isActiveAndEnabled && b.started) Send(b, "LateUpdate");
            }

            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            GameObject.all.RemoveAll(g => g.destroyed);
        }

        /// <summary>Runs frames of deltaTime seconds until the given time has passed.</summary>
        public static void RunFor(float seconds, float deltaTime)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue(type, out var table))
            {
                table = new Dictionary<string, MethodInfo>();
                foreach (string message in messageNames)
                {
                    for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m != null) { table[message] = m; break; }
                    }
                }
                messages[type] = table;
            }
            return table.TryGetValue(name, out MethodInfo found) ? found : null;
        }

        private static void Send(Component c, string message)
        {
            MethodInfo m = Message(c.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                // Failures go to standard error here rather than to Unity's console through
                // Debug.LogException; as in Unity, the frame goes on with the next component.
                Console.Error.WriteLine($"{message} failed: {e.InnerException}");
            }
        }

        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is Behaviour ub && (Message(c.GetType(), "Start") != null || Message(c.GetType(), "Update") != null || Message(c.GetType(), "LateUpdate") != null))
                {
                    updatable.Add(ub);
                }
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.destroyed && !b.enabledCalled && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (c is MonoBehaviour mb && !mb.gameObject.activeInHierarchy) mb.StopAllCoroutines();
        }

        internal static List<(GameObject, bool)> ActiveStates(GameObject root)
        {
            List<(GameObject, bool)> states = new List<(GameObject, bool)>();
            void Walk(Transform t)
            {
                states.Add((t.gameObject, t.gameObject.activeInHierarchy));
                foreach (Transform child in t.children) Walk(child);
            }
            Walk(root.transform);
            return states;
        }

        internal static void ApplyActiveChanges(List<(GameObject, bool)> before)
        {
            foreach ((GameObject go, bool wasActive) in before)
            {
                bool isActive = go.activeInHierarchy;
                if (isActive == wasActive || go.destroyed) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (isActive) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in Enumerable.Reverse(go.components.ToArray())) DestroyComponent(c);
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform silently does nothing here; Unity also refuses it, but
                // logs an error telling the caller to destroy the GameObject instead.
                if (c is Transform) return;
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
                return;
            }
            obj.destroyed = true;
            Object.allObjects.Remove(obj);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            Object.allObjects.Remove(c);
            if (c is Behaviour ub) updatable.Remove(ub);
        }

        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.waitFor != null && !c.waitFor.done) return;
                if (c.resumeAt > Time.time) return;
                c.waitFor = null;
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Coroutine failed: {e}");
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        c.resumeAt = Time.time + w.seconds;
                        return;
                    // Real-time waits run on the same game clock as WaitForSeconds here, whereas
                    // Unity's WaitForSecondsRealtime counts unscaled real time, so in Unity the
                    // two differ whenever the time scale is not 1.
                    case WaitForSecondsRealtime w:
                        c.resumeAt = Time.time + w.seconds;
                        return;
                    case Coroutine other:
                        c.waitFor = other;
                        continue;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        // Instantiate: a deep copy of the hierarchy. Public and [SerializeField] fields are copied,
        // references into the original hierarchy point at the clone's own objects, other fields
        // keep their initialisers; the clone keeps the original's active state.
        internal static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneObjects(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            if (clone.activeInHierarchy)
            {
                foreach ((GameObject go, bool _) in ActiveStates(clone))
                {
                    foreach (Component c in go.components.ToArray()) Activate(c);
                }
            }
            return clone;
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObjects(child.gameObject, map);
                childClone.transform.parentTransform = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // Only value types, strings, Unity objects and arrays or List<T> of these are
                    // copied; a field holding a custom class marked [Serializable] keeps the
                    // clone's initialiser here, whereas Unity's Instantiate deep-copies such
                    // objects field by field.
                    if (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                default:
                    return value;
            }
        }
    }
}
