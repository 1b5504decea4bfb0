// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms and
// behaviours, written for this port. Unity is not on these machines; EngineHost runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.isDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return aLive == bLive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !this); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { EngineHost.QueueDestroy(obj); }

        /// <summary>Takes effect at the end of the frame in which the delay has passed.</summary>
        public static void Destroy(Object obj, float t) { EngineHost.QueueDestroy(obj, t); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // This marks the root of the hierarchy, so a call on a child keeps its whole tree.
            // Unity instead warns and applies DontDestroyOnLoad only to root objects.
            if (go == null) return;
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return EngineHost.Clone(original, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return EngineHost.Clone(original, position, rotation);
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched, so asking for GameObject gives nothing here, while
            // Unity returns the active game objects.
            return EngineHost.Objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray<Object>();
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool active = true;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineHost.Register(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy { get { return active && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Activation only runs Awake. Unlike Unity, no OnEnable or OnDisable is sent when the
            // object is turned on or off.
            if (value) EngineHost.Wake(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) EngineHost.Wake(this);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c)); }

        public T[] GetComponents<T>() { return components.Where(c => !c.isDestroyed).OfType<T>().ToArray(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy) found.AddRange(GetComponents<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            // This matches whole names only. Unity also treats a name containing '/' as a path
            // down the hierarchy.
            return EngineHost.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public void SendMessage(string methodName) { Send(methodName, EngineHost.NoArgument, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { Send(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, EngineHost.NoArgument, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, options); }

        void Send(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.isDestroyed) continue;
                    MethodInfo m = EngineHost.FindMethod(b.GetType(), methodName);
                    if (m == null) continue;
                    received = true;
                    EngineHost.Call(b, m, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // Positions are only added, ignoring the parent's rotation and scale, which Unity
            // applies. For example, a child at local (1,0,0) under a parent at the origin scaled
            // by 2 gives (1,0,0) here and (2,0,0) in Unity.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
        }

        /// <summary>Setting the parent keeps the world position, as Unity does.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only the world position is kept. Unity also keeps world rotation and scale when
            // worldPositionStays is true.
            if (worldPositionStays) position = world;
            if (gameObject.activeInHierarchy) EngineHost.Wake(gameObject);
        }

        public int childCount { get { return children.Count; } }

        /// <summary>Finds a child by name, or by a path such as "a/b"; inactive children too.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.isDestroyed && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time); }

        public void CancelInvoke() { EngineHost.CancelInvokes(this, null); }

        public void CancelInvoke(string methodName) { EngineHost.CancelInvokes(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double resumeAt;
        internal int resumeFrame;
        internal Coroutine waitingFor;
        internal WWW waitingWww;
        internal bool finished;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
