// Stand-in for the Unity engine's objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and the Transform tree. Message methods (Awake, OnEnable, Start, Update,
// OnDisable, OnDestroy, OnApplicationQuit) are not declared here: PlayerLoop finds a script's
// own by reflection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name;
        internal bool destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// A destroyed object compares equal to null, as in the engine.
        /// </summary>
        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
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
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            PlayerLoop.Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            PlayerLoop.Destroy(obj, t);
        }

        /// <summary>
        /// A null original ends in a NullReferenceException from the Copy call in
        /// PlayerLoop.Instantiate in this stub, unlike Unity, which throws an ArgumentException
        /// saying the object to instantiate is null.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)PlayerLoop.Instantiate(original);
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in PlayerLoop.Components(false))
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal Object Copy()
        {
            return (Object)MemberwiseClone();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            PlayerLoop.roots.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get { return m_Active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            PlayerLoop.ChangeActive(this, () => m_Active = value);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in PlayerLoop.roots.ToArray())
            {
                string rest = name.TrimStart('/');
                int slash = rest.IndexOf('/');
                string first = slash < 0 ? rest : rest.Substring(0, slash);
                if (root.activeInHierarchy && root.name == first)
                {
                    Transform found = slash < 0 ? root.transform : root.transform.Find(rest.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                if (!name.Contains("/"))
                {
                    foreach (Component c in root.transform.GetComponentsInChildren<Transform>(false))
                    {
                        if (c.name == name)
                        {
                            return c.gameObject;
                        }
                    }
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds the components named by RequireComponent first; a RectTransform takes the place of
        /// the Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            if (component is Transform t)
            {
                t.CopyFrom(transform);
                components[0] = t;
                return t;
            }
            components.Add(component);
            PlayerLoop.Added(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set { if (gameObject != null) gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The object itself is searched whether active or not, its children only when active.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T[] found = gameObject.GetComponents<T>().Length > 0 ? gameObject.GetComponents<T>() : GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(gameObject, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Called on a component copied by Instantiate, so it gets its own state.
        /// </summary>
        internal virtual void Cloned()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    PlayerLoop.EnabledChanged(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal override void Cloned()
        {
            awoken = false;
            started = false;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 w = (m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - localPosition;
            w = Quaternion.Inverse(localRotation) * w;
            return new Vector3(w.x / localScale.x, w.y / localScale.y, w.z / localScale.z);
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Finds a child by name or by a path of names separated by '/', inactive ones included.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            PlayerLoop.ChangeActive(gameObject, () =>
            {
                if (m_Parent == null)
                {
                    PlayerLoop.roots.Remove(gameObject);
                }
                else
                {
                    m_Parent.children.Remove(this);
                }
                m_Parent = newParent;
                if (newParent == null)
                {
                    PlayerLoop.roots.Add(gameObject);
                }
                else
                {
                    newParent.children.Add(this);
                }
            });
            // Only world position and rotation are kept here and localScale is left as it was,
            // unlike Unity, which also changes the local scale so that the world scale stays the
            // same under the new parent.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
            {
                child.SetParent(null, true);
            }
        }

        public void SetAsLastSibling()
        {
            // A root object keeps its place in PlayerLoop.roots in this stub, unlike Unity, which
            // moves a root object to the end of the scene's root order.
            if (m_Parent != null)
            {
                m_Parent.children.Remove(this);
                m_Parent.children.Add(this);
            }
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        internal void CopyFrom(Transform other)
        {
            m_Parent = other.m_Parent;
            children = other.children;
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            if (m_Parent != null)
            {
                m_Parent.children[m_Parent.children.IndexOf(other)] = this;
            }
            foreach (Transform child in children)
            {
                child.m_Parent = this;
            }
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These values are only stored in this stub: setting anchoredPosition does not move
        /// localPosition, and nothing lays out by the anchors or sizeDelta. In Unity,
        /// anchoredPosition and the transform's position move together.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
