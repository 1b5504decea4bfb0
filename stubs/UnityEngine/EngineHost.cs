// Stand-in for the Unity engine's player loop, written for this port: the host (example/ or a test)
// builds scenes, presses keys, clicks and steps frames through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly object NoArgument = new object();
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        class PendingInvoke { public MonoBehaviour owner; public string method; public double due; }

        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static string pendingScene;
        static GameObject prefabHolder;
        internal static double now;
        const double Epsilon = 1e-6;

        /// <summary>Builds the objects of the named scene; set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Scene names by build index, for loads by number.</summary>
        public static List<string> SceneNames = new List<string>();
        public static string CurrentScene { get; private set; }
        public static readonly List<string> SceneLoads = new List<string>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested;
        public static bool Quiet;

        /// <summary>An inactive holder for the current scene's prefabs: they neither run nor are found.</summary>
        public static GameObject PrefabHolder
        {
            get
            {
                if (prefabHolder == null)
                {
                    prefabHolder = new GameObject("Prefabs");
                    prefabHolder.active = false;
                }
                return prefabHolder;
            }
        }

        internal static void Register(GameObject go) { Objects.Add(go); }

        /// <summary>Destroys the current scene and builds the named one at once.</summary>
        public static void LoadSceneNow(string name)
        {
            pendingScene = name;
            LoadPendingScene();
        }

        internal static void RequestScene(string name)
        {
            SceneLoads.Add(name);
            pendingScene = name;
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject root in Objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                DestroyTree(root);
            CurrentScene = name;
            building = true;
            try { SceneBuilder?.Invoke(name); }
            finally { building = false; }
            foreach (GameObject root in Objects.Where(g => g.transform.parent == null).ToList())
                Wake(root);
        }

        /// <summary>Runs Awake on every behaviour of an active hierarchy that has not had it yet.</summary>
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken || b.isDestroyed) continue;
                b.awoken = true;
                // Only Awake is sent here. Unlike Unity, which calls OnEnable on each enabled
                // behaviour right after its Awake, no OnEnable follows it.
                CallMessage(b, "Awake");
            }
            foreach (Transform child in go.transform) Wake(child.gameObject);
        }

        /// <summary>One frame: Starts, Updates, due Invokes and coroutines, destroys, then a pending scene load.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            now += deltaTime;
            Time.time = (float)now;
            Time.frameCount++;
            Input.BeginFrame();
            List<MonoBehaviour> live = Objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.awoken)) Wake(b.gameObject);
            foreach (MonoBehaviour b in live)
            {
                if (b.started || !b.enabled || b.isDestroyed) continue;
                b.started = true;
                CallMessage(b, "Start");
            }
            // Each frame sends only Start and Update. Unlike Unity, this loop never sends
            // FixedUpdate or LateUpdate.
            foreach (MonoBehaviour b in live)
                if (b.started && b.enabled && !b.isDestroyed && b.gameObject.activeInHierarchy) CallMessage(b, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (var d in timedDestroy.Where(d => d.Value <= now + Epsilon).ToList())
            {
                timedDestroy.Remove(d);
                QueueDestroy(d.Key);
            }
            FlushDestroy();
            if (pendingScene != null) LoadPendingScene();
        }

        /// <summary>Steps frames of 1/60 s until the given time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            for (int i = 0; i < frames; i++) Step(1f / 60f);
        }

        /// <summary>An NGUI click: reaches the object only through an enabled collider.</summary>
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            Collider collider = go.GetComponent<Collider>();
            if (collider == null || !collider.enabled) return false;
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>The application losing (true) or regaining (false) focus.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                MethodInfo m = FindMethod(b.GetType(), "OnApplicationPause");
                if (m != null) Call(b, m, paused);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                    if (found != null) break;
                }
                methods[(type, name)] = found;
                return found;
            }
        }

        static void CallMessage(MonoBehaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m != null) Call(b, m, NoArgument);
        }

        internal static void Call(MonoBehaviour target, MethodInfo m, object value)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                object arg = value == NoArgument ? null : value;
                if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
                else if (arg != null && !pt.IsInstanceOfType(arg)) arg = Convert.ChangeType(arg, pt);
                args = new[] { arg };
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float seconds)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, due = now + seconds });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.Where(i => i.due <= now + Epsilon).OrderBy(i => i.due).ToList())
            {
                if (!invokes.Remove(i) || i.owner.isDestroyed) continue;
                MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, m, NoArgument);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Advance(c);
            if (!c.finished) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner)) c.finished = true;
        }

        static void Advance(Coroutine c)
        {
            c.waitingFor = null;
            c.waitingWww = null;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    LogException(e);
                    break;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.resumeAt = now + (y is WaitForSeconds w ? w.seconds : 0);
                c.resumeFrame = Time.frameCount + 1;
                c.waitingFor = y as Coroutine;
                c.waitingWww = y as WWW;
                return;
            }
            c.finished = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.finished) continue;
                if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.finished = true;
                    continue;
                }
                if (c.waitingFor != null && !c.waitingFor.finished) continue;
                if (c.waitingWww != null && !c.waitingWww.isDone) continue;
                if (Time.frameCount < c.resumeFrame || c.resumeAt > now + Epsilon) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.finished);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void QueueDestroy(Object obj, float seconds)
        {
            timedDestroy.Add(new KeyValuePair<Object, double>(obj, now + seconds));
        }

        static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                List<Object> batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    if (o is GameObject go) DestroyTree(go);
                    else if (o is Component c) DestroyComponent(c);
                }
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour mb && mb.awoken) CallMessage(mb, "OnDestroy");
            c.isDestroyed = true;
            c.gameObject.components.Remove(c);
            if (c is MonoBehaviour owner)
            {
                invokes.RemoveAll(i => i.owner == owner);
                foreach (Coroutine co in coroutines.Where(co => ReferenceEquals(co.owner, owner))) co.finished = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.isDestroyed) return;
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                // Only OnDestroy is sent. Unity would first send OnDisable to each enabled
                // behaviour of an active object being destroyed.
                if (c is MonoBehaviour mb && mb.awoken) CallMessage(mb, "OnDestroy");
                c.isDestroyed = true;
                if (c is MonoBehaviour owner)
                {
                    invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));
                    foreach (Coroutine co in coroutines.Where(co => ReferenceEquals(co.owner, owner))) co.finished = true;
                }
            }
            go.isDestroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            Objects.Remove(go);
        }

        /// <summary>
        /// Copies a whole hierarchy with its components. Fields that referred inside the copied
        /// hierarchy point at the copy; the engine's own state is copied whole, the game's public
        /// fields as Unity serialises them, and other fields keep their initial values.
        /// </summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject copy = CopyTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
            copy.transform.localPosition = position ?? source.transform.localPosition;
            copy.transform.localRotation = rotation ?? source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            Wake(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.isDestroyed))
            {
                Component d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.gameObject = copy;
                copy.components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialised = t.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField));
                    if (serialised && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}
