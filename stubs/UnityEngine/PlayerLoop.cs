// Stand-in for the Unity engine's player loop, driven by a host program: the scene's root objects,
// the message methods called by reflection, Start before the first Update, coroutines and their
// yields, delayed Destroy and Instantiate. No rendering, physics or audio.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<float, Object>> doomed = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static bool loaded;

        /// <summary>
        /// The scene's root objects in order.
        /// </summary>
        public static IReadOnlyList<GameObject> Roots { get { return roots; } }

        /// <summary>
        /// Forgets the scene, the time and the input, so a new scene can be built.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in roots)
            {
                foreach (Transform t in root.transform.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.destroyed = true;
                    t.gameObject.components.ForEach(c => c.destroyed = true);
                }
            }
            roots.Clear();
            coroutines.Clear();
            doomed.Clear();
            loaded = false;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Input.Clear();
        }

        /// <summary>
        /// The scene has been built: Awake and OnEnable run on every active script, as when the
        /// engine loads a scene. Scripts added later get them at once.
        /// </summary>
        public static void Load()
        {
            loaded = true;
            foreach (MonoBehaviour b in Components(false).OfType<MonoBehaviour>().ToArray())
            {
                Wake(b);
            }
        }

        /// <summary>
        /// One frame: Start where not yet run, Update, the coroutines, the end of frame, and the
        /// objects whose Destroy time has come.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] live = Components(false).OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour b in live)
            {
                Begin(b);
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.enabled && b.started && b.gameObject.activeInHierarchy)
                {
                    // Update is the only per-frame message this loop sends, unlike Unity, which
                    // also calls LateUpdate each frame and FixedUpdate on its physics steps.
                    Send(b, "Update");
                }
            }
            Step(false);
            Input.EndFrame();
            Step(true);
            foreach (KeyValuePair<float, Object> d in doomed.Where(d => d.Key <= Time.time).ToArray())
            {
                doomed.Remove(d);
                DestroyNow(d.Value);
            }
        }

        /// <summary>
        /// The application quits: OnApplicationQuit runs on every script of an active object.
        /// </summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent, and no object is destroyed afterwards, so OnDisable
            // and OnDestroy never follow. Unity sends both as it tears the scene down on quit.
            foreach (MonoBehaviour b in Components(false).OfType<MonoBehaviour>().Where(b => b.awoken).ToArray())
            {
                Send(b, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Every component of the scene, depth first, only those of active objects unless asked.
        /// </summary>
        public static IEnumerable<Component> Components(bool includeInactive)
        {
            foreach (GameObject root in roots.ToArray())
            {
                foreach (Transform t in root.transform.GetComponentsInChildren<Transform>(includeInactive))
                {
                    foreach (Component c in t.gameObject.components.ToArray())
                    {
                        yield return c;
                    }
                }
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            string key = type.FullName + "." + message;
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = found;
            }
            return found;
        }

        /// <summary>
        /// Calls a script's own message method, if it has one; an exception is logged and the loop
        /// goes on, as in the engine.
        /// </summary>
        private static void Send(MonoBehaviour b, string message)
        {
            MethodInfo method = Find(b.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                if (method.Invoke(b, null) is IEnumerator routine)
                {
                    StartCoroutine(b, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(b.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!b.awoken && !b.destroyed)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                Send(b, "OnEnable");
            }
        }

        private static void Begin(MonoBehaviour b)
        {
            if (!b.started && b.awoken && b.enabled && b.gameObject.activeInHierarchy)
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        internal static void Added(Component component)
        {
            if (loaded && component is MonoBehaviour b && b.gameObject.activeInHierarchy)
            {
                Wake(b);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (loaded && behaviour is MonoBehaviour b && b.gameObject.activeInHierarchy)
            {
                if (b.enabled)
                {
                    Wake(b);
                }
                else
                {
                    Send(b, "OnDisable");
                }
            }
        }

        /// <summary>
        /// Runs a change of an object's activity or place, then sends OnEnable (after Awake when
        /// first active) or OnDisable to the scripts whose object changed, and stops the
        /// coroutines of those that became inactive.
        /// </summary>
        internal static void ChangeActive(GameObject go, Action change)
        {
            Transform[] tree = go.transform.GetComponentsInChildren<Transform>(true);
            bool[] before = tree.Select(t => t.gameObject.activeInHierarchy).ToArray();
            change();
            if (!loaded)
            {
                return;
            }
            for (int i = 0; i < tree.Length; i++)
            {
                bool now = tree[i].gameObject.activeInHierarchy;
                if (now == before[i])
                {
                    continue;
                }
                foreach (MonoBehaviour b in tree[i].gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (now)
                    {
                        Wake(b);
                    }
                    else
                    {
                        if (b.enabled)
                        {
                            Send(b, "OnDisable");
                        }
                        coroutines.RemoveAll(c => c.owner == b);
                    }
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null))
            {
                doomed.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.SetActive(false);
                foreach (Transform t in go.transform.GetComponentsInChildren<Transform>(true))
                {
                    foreach (Component c in t.gameObject.components)
                    {
                        Gone(c);
                    }
                    t.gameObject.destroyed = true;
                }
                go.transform.SetParent(null, false);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    b.enabled = false;
                }
                Gone(c);
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        private static void Gone(Component c)
        {
            if (c is MonoBehaviour b && b.awoken)
            {
                Send(b, "OnDestroy");
                coroutines.RemoveAll(r => r.owner == b);
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Copies an object with its children and components; references among the copied objects
        /// point at the copies. An asset that is not in the scene is copied alone.
        /// </summary>
        internal static Object Instantiate(Object original)
        {
            Component part = original as Component;
            GameObject source = part != null ? part.gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Clone(source, null, map);
            clone.name = source.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object to))
                        {
                            f.SetValue(c, to);
                        }
                    }
                }
            }
            Transform[] tree = clone.transform.GetComponentsInChildren<Transform>(true);
            if (loaded && clone.activeInHierarchy)
            {
                foreach (MonoBehaviour b in tree.Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToArray())
                {
                    Wake(b);
                }
            }
            return part != null ? map[part] : clone;
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            Transform t = source.transform;
            if (t is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.transform.localPosition = t.localPosition;
            go.transform.localRotation = t.localRotation;
            go.transform.localScale = t.localScale;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            map[source] = go;
            map[t] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                // MemberwiseClone copies every field, private or not, so lists, arrays and other
                // reference values end up shared by the original and the copy. Unity copies only
                // serialized fields and gives the copy its own lists and arrays. The remapping in
                // Instantiate also reaches only fields that hold a UnityEngine.Object directly,
                // not ones held inside lists or arrays, unlike Unity.
                Component copy = (Component)c.Copy();
                copy.gameObject = go;
                copy.Cloned();
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in t.children)
            {
                Clone(child.gameObject, go.transform, map);
            }
            return go;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>
        /// Resumes the coroutines whose yield is over: after Update, or at the end of the frame for
        /// WaitForEndOfFrame.
        /// </summary>
        private static void Step(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (coroutines.Contains(c) && (c.wait is WaitForEndOfFrame) == endOfFrame && Ready(c))
                {
                    Advance(c);
                }
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds w:
                    return Time.time >= c.until;
                case Coroutine inner:
                    return inner.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    c.stack.Clear();
                    break;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                if (c.wait is WaitForSeconds w)
                {
                    c.until = Time.time + w.seconds;
                }
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;
        private float seenAt = -1f;

        /// <summary>
        /// Work finished on another thread counts as done from the frame after the main thread
        /// first sees it, as the engine updates its operations between frames.
        /// </summary>
        public virtual bool isDone
        {
            get
            {
                if (finished && seenAt < 0f)
                {
                    seenAt = Time.time;
                }
                return finished && Time.time > seenAt;
            }
            internal set { finished = value; }
        }

        /// <summary>
        /// The work has finished, whether or not a frame has passed since.
        /// </summary>
        internal bool Finished { get { return finished; } }
        /// <summary>
        /// progress jumps straight from 0 to 1 in this stub, unlike Unity, where an operation
        /// reports values in between while it loads.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }
}
